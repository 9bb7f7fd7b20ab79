// A stand-in of the Android host: layout inflation from the app's Resources/layout XML files, and
// the window roots (an activity's decor, a dialog's frame) that views show in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    /// <summary>The top of a window; a view shows when it and its parents are visible in a showing window.</summary>
    abstract class HostRoot : FrameLayout
    {
        protected HostRoot(Context context) : base(context) { }

        internal IBinder Token { get; } = new Binder();

        internal abstract bool Showing { get; }

        internal override bool IsShown => Visibility == ViewStates.Visible && Showing;

        sealed class Binder : Java.Lang.Object, IBinder { }
    }

    sealed class DecorView : HostRoot
    {
        readonly Activity _activity;

        public DecorView(Activity activity) : base(activity)
        {
            _activity = activity;
            AddView(Content = new FrameLayout(activity) { ElementName = "content" });
        }

        public FrameLayout Content { get; }

        internal override bool Showing => Phone.Current?.Screens.Top == _activity;
    }

    sealed class DialogFrame : HostRoot
    {
        readonly Dialog _dialog;

        public DialogFrame(Dialog dialog) : base(dialog.Context) { _dialog = dialog; }

        internal override bool Showing => _dialog.Showing;
    }

    /// <summary>The attributes of a layout element; the indexer reads the android: ones.</summary>
    sealed class LayoutAttributes : IAttributeSet
    {
        const string AndroidNamespace = "http://schemas.android.com/apk/res/android";
        readonly XElement _element;
        readonly ResourceTable _resources;

        public LayoutAttributes(XElement element, ResourceTable resources)
        {
            _element = element;
            _resources = resources;
        }

        public string this[string name] => GetAttributeValue(AndroidNamespace, name);

        public string GetAttributeValue(string namespaceUri, string name) => (string)_element.Attribute(XName.Get(name, namespaceUri ?? ""));

        /// <summary>A text attribute, with an "@string/x" reference resolved.</summary>
        public string Text(string name) => _resources.Resolve(this[name]);
    }

    static class LayoutBuilder
    {
        public static View Inflate(Context context, int layout, ViewGroup root, bool attachToRoot)
        {
            var element = Phone.Current.Resources.Layout(layout).Root;
            if (element.Name.LocalName == "merge")
            {
                foreach (var child in element.Elements())
                    root.AddView(Create(child, context, root));
                return root;
            }
            var view = Create(element, context, root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        static View Create(XElement element, Context context, ViewGroup parent)
        {
            var resources = Phone.Current.Resources;
            var attrs = new LayoutAttributes(element, resources);
            var name = element.Name.LocalName;
            if (name == "include")
            {
                var included = Inflate(context, resources.Reference((string)element.Attribute("layout")), parent, false);
                if (attrs["id"] != null)
                    included.Id = resources.Reference(attrs["id"]);
                return included;
            }

            var type = ViewType(name, resources);
            var view = type != null
                ? (View)Activator.CreateInstance(type, context, attrs)
                : element.HasElements ? new FrameLayout(context, attrs) : new View(context, attrs);
            view.ElementName = name;
            view.Id = resources.Reference(attrs["id"]);
            view.LayoutParameters = parent?.NewLayoutParams() ?? new ViewGroup.LayoutParams();
            view.Inflated(attrs);
            if (view is ViewGroup group)
                foreach (var child in element.Elements())
                    group.AddView(Create(child, context, group));
            return view;
        }

        /// <summary>
        /// An element name to its view class: short names are Android.Widget, Android.Views and
        /// Android.Webkit classes; full names (Java packages such as androidx.recyclerview.widget.
        /// RecyclerView or com.google.android.material..., or the app's own .NET names) match the
        /// full class names of this stand-in and of the app, ignoring case. Unknown names become
        /// a plain View, or a FrameLayout when they have children.
        /// </summary>
        static Type ViewType(string name, ResourceTable resources)
        {
            if (name.StartsWith("com."))
                name = name[4..];
            return resources.ViewTypes.TryGetValue(name, out var type) ? type : null;
        }
    }
}
