// A stand-in of the Android host: Android.App. The host (Android.Host.Screens) creates the
// activities and runs their lifecycle; dialogs are known to the host while they show.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Type ParentActivity { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    /// <summary>The host creates the class marked [Application] first and runs its OnCreate.</summary>
    public class Application : ContextWrapper
    {
        /// <summary>
        /// The handle and ownership arguments are ignored in this stub; in Xamarin.Android they
        /// bind the object to its existing Java peer.
        /// </summary>
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        public static Context Context => Phone.Current.Application;

        public virtual void OnCreate() { }
    }

    public class Activity : ContextThemeWrapper
    {
        internal readonly DecorView Decor;

        public Activity()
        {
            Decor = new DecorView(this);
        }

        internal ActivityState State { get; set; }
        internal bool IsFinishing { get; set; }

        public virtual Intent Intent { get; internal set; }
        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public virtual Window Window { get; } = new PhoneWindow();
        public virtual IWindowManager WindowManager { get; } = new PhoneWindowManager();
        public virtual ScreenOrientation RequestedOrientation { get; set; }

        public T FindViewById<T>(int id) where T : View => (T)Decor.Find(id);

        public virtual void SetContentView(int layoutResID)
        {
            Decor.Content.RemoveAllViews();
            LayoutInflater.From(this).Inflate(layoutResID, Decor.Content, true);
        }

        public virtual void Finish() => Phone.Current.Screens.Finish(this);

        public void RunOnUiThread(Action action)
        {
            var looper = Phone.Current.Looper;
            if (looper.IsCurrentThread)
                action();
            else
                looper.Post(action);
        }

        // Permissions are granted: nothing is asked.
        public void RequestPermissions(string[] permissions, int requestCode) { }

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        public virtual void OnWindowFocusChanged(bool hasFocus) { }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        // The host's entries to the lifecycle callbacks.
        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformSaveInstanceState(Bundle state) => OnSaveInstanceState(state);
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();

        internal virtual void FragmentsMoveTo(FragmentState state) { }

        sealed class PhoneWindow : Window { }

        sealed class PhoneWindowManager : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }

    public class Dialog : Java.Lang.Object
    {
        internal Dialog(Context context)
        {
            Context = context;
            Frame = new DialogFrame(this);
        }

        internal Context Context { get; }
        internal DialogFrame Frame { get; }
        internal string Title { get; private set; }
        internal bool Showing { get; private set; }

        public void SetTitle(string title) => Title = title;

        public event EventHandler CancelEvent;

        /// <summary>
        /// The flag is ignored in this stub; on Android it decides whether a touch outside the
        /// dialog cancels it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }

        public void Show()
        {
            Showing = true;
            Phone.Current.Show(this);
        }

        public void Dismiss() => Showing = false;

        /// <summary>Back (or a touch outside): the cancel handlers run, then the dialog closes.</summary>
        internal void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        const int ButtonPositive = -1;
        const int ButtonNegative = -2;

        internal readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons = new();

        internal AlertDialog(Context context) : base(context) { }

        internal string Message { get; private set; }
        internal string[] Items { get; set; }
        internal EventHandler<DialogClickEventArgs> ItemsHandler { get; set; }

        public void SetMessage(string message) => Message = message;

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(ButtonPositive, text, handler);

        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(ButtonNegative, text, handler);

        void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons.RemoveAll(b => b.Which == which);
            Buttons.Add((text, which, handler));
        }

        /// <summary>A button or an item runs its handler, then closes the dialog, as on a phone.</summary>
        internal void Click(int which, EventHandler<DialogClickEventArgs> handler)
        {
            handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog;

            public Builder(Context context) { _dialog = new AlertDialog(context); }

            public virtual Builder SetTitle(int titleId)
            {
                _dialog.SetTitle(_dialog.Context.GetString(titleId));
                return this;
            }

            public virtual Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Items = _dialog.Context.Resources.GetStringArray(itemsId);
                _dialog.ItemsHandler = handler;
                return this;
            }

            public virtual Builder SetView(View view)
            {
                _dialog.Frame.RemoveAllViews();
                _dialog.Frame.AddView(view);
                return this;
            }

            /// <summary>
            /// Create hands back the one dialog this builder has filled, so calling it twice gives
            /// the same object; on Android each call builds a new dialog.
            /// </summary>
            public virtual AlertDialog Create() => _dialog;
        }
    }
}
