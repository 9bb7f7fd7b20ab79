// A stand-in of the Android host: Android.Views. Views keep their state and raise their events
// when the host taps or drags them; nothing is measured, and a view draws on a canvas that draws
// nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View : Java.Lang.Object
    {
        EventHandler _click;
        bool? _clickable;
        bool _layoutPending;

        public View(Context context, IAttributeSet attrs = null) { Context = context; }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public class LongClickEventArgs : EventArgs { }

        internal ViewGroup Parent { get; set; }
        internal string ElementName { get; set; }
        internal View FocusedView { get; set; }
        internal string BackgroundName { get; private set; }

        public virtual int Id { get; set; }
        public virtual Context Context { get; }
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual Java.Lang.Object Tag { get; set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public virtual Drawable Background { set { BackgroundName = value?.Name; } }
        public virtual bool Clickable { get => _clickable ?? IsClickableByDefault; set => _clickable = value; }
        public virtual bool LongClickable { get; set; }
        public virtual bool Focusable { get; set; } = true;
        public virtual bool FocusableInTouchMode { get; set; }
        public virtual bool IsFocused => Root.FocusedView == this;
        public virtual IBinder WindowToken => Root is HostRoot root ? root.Token : null;

        // No layout pass: every view reports the size of a 1080x1920 phone screen.
        public int Width => 1080;
        public int Height => 1920;
        public int MeasuredWidth => Width;
        public int MeasuredHeight => Height;

        public event EventHandler Click
        {
            add { _click += value; Clickable = true; }
            remove { _click -= value; }
        }

        // The host has no long press.
        public event EventHandler<LongClickEventArgs> LongClick
        {
            add { }
            remove { }
        }

        /// <summary>002 passes only null, which drops the handlers added through Click.</summary>
        public virtual void SetOnClickListener(IOnClickListener l) => _click = null;

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        /// <summary>
        /// Focus needs FocusableInTouchMode as well, as if the phone were always in touch mode;
        /// outside touch mode, Android asks only for Focusable.
        /// </summary>
        public bool RequestFocus()
        {
            if (!Focusable || !FocusableInTouchMode || !Enabled || !IsShown)
                return false;
            Root.FocusedView = this;
            return true;
        }

        /// <summary>
        /// Scrolling changes nothing here; Android moves the view's scroll offset and redraws it.
        /// </summary>
        public virtual void ScrollTo(int x, int y) { }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        protected virtual void OnDraw(Canvas canvas) { }

        /// <summary>Asks for a draw pass, posted to the looper; a view that is not shown then draws nothing.</summary>
        public void Invalidate() => Phone.Current.Looper.Post(() =>
        {
            if (IsShown)
                OnDraw(new Canvas());
        });

        public virtual void SetBackgroundResource(int resid) =>
            BackgroundName = Phone.Current.Resources.Name("color", resid) is { } color ? "@color/" + color : "@drawable/" + Phone.Current.Resources.Name("drawable", resid);

        internal virtual bool IsClickableByDefault => false;

        internal View Root => Parent == null ? this : Parent.Root;

        internal virtual bool IsShown => Visibility == ViewStates.Visible && Parent != null && Parent.IsShown;

        internal virtual View Find(int id) => Id == id && id != 0 ? this : null;

        internal virtual void PerformClick() => _click?.Invoke(this, EventArgs.Empty);

        /// <summary>Asks for a layout pass, posted to the looper once however often it is asked.</summary>
        internal void RequestLayout()
        {
            if (_layoutPending)
                return;
            _layoutPending = true;
            Phone.Current.Looper.Post(() =>
            {
                _layoutPending = false;
                Layout();
            });
        }

        internal virtual void Layout() { }

        /// <summary>Applies the layout XML attributes of this view's element.</summary>
        internal virtual void Inflated(LayoutAttributes attrs)
        {
            Visibility = attrs["visibility"] switch
            {
                "gone" => ViewStates.Gone,
                "invisible" => ViewStates.Invisible,
                _ => ViewStates.Visible,
            };
            Enabled = attrs["enabled"] != "false";
            if (attrs["clickable"] != null)
                Clickable = attrs["clickable"] == "true";
        }

        /// <summary>The host's one-line description of the view's state.</summary>
        internal virtual string Describe() => "";
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

    /// <summary>A finger at x on a view, as the host delivers a drag.</summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float _x;

        internal MotionEvent(MotionEventActions action, float x)
        {
            Action = action;
            _x = x;
        }

        public MotionEventActions Action { get; }

        public float GetX() => _x;
    }

    public abstract class ViewGroup : View
    {
        internal readonly List<View> Children = new();

        protected ViewGroup(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public class LayoutParams : Java.Lang.Object
        {
            public int Height { get; set; } = -1;
        }

        internal virtual LayoutParams NewLayoutParams() => new LayoutParams();

        internal void AddView(View child)
        {
            child.Parent?.RemoveView(child);
            child.Parent = this;
            child.LayoutParameters ??= NewLayoutParams();
            Children.Add(child);
        }

        internal void RemoveView(View child)
        {
            if (Children.Remove(child))
                child.Parent = null;
        }

        internal void RemoveAllViews()
        {
            foreach (var child in Children.ToList())
                RemoveView(child);
        }

        internal override View Find(int id) =>
            base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }

    public class TextureView : View
    {
        public TextureView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        /// <summary>
        /// The texture exists from construction; Android gives null until the view is attached and
        /// its surface is available.
        /// </summary>
        public Android.Graphics.SurfaceTexture SurfaceTexture { get; } = new Android.Graphics.SurfaceTexture();
    }

    public abstract class LayoutInflater : Java.Lang.Object
    {
        readonly Context _context;

        internal LayoutInflater(Context context) { _context = context; }

        public static LayoutInflater From(Context context) => new ContextInflater(context);

        public virtual View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot) =>
            LayoutBuilder.Inflate(_context, resource, root, attachToRoot);

        sealed class ContextInflater : LayoutInflater
        {
            public ContextInflater(Context context) : base(context) { }
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

    public class Display : Java.Lang.Object
    {
        internal Display() { }

        /// <summary>
        /// Always upright; Android reports the display's current rotation.
        /// </summary>
        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
    }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 0x80 }

    [Flags]
    public enum SoftInput { StateVisible = 4, StateAlwaysVisible = 5 }

    public abstract class Window : Java.Lang.Object
    {
        internal Window() { }

        public virtual void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { }

        public virtual void SetSoftInputMode(SoftInput mode) { }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags { None = 0 }

    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;
    }
}
