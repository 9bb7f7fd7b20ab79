// A stand-in of the Android host: Android.Widget. The widgets keep their state and raise their
// events; lists build their rows through the app's adapters on a layout pass posted to the looper.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        string _text = "";

        public TextView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        internal string Hint { get; set; }

        /// <summary>Setting the text, by code or by typing, raises AfterTextChanged, as on Android.</summary>
        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
            }
        }

        public void SetText(int resid) => Text = Context.GetString(resid);

        /// <summary>
        /// The visibility flag is ignored in this stub, unlike Android, where hiding the cursor of
        /// an editable text view stops it from being drawn.
        /// </summary>
        public virtual void SetCursorVisible(bool visible) { }

        internal override void Inflated(LayoutAttributes attrs)
        {
            base.Inflated(attrs);
            _text = attrs.Text("text") ?? "";
            Hint = attrs.Text("hint");
        }

        internal override string Describe() =>
            $"\"{Text}\"" + (Text.Length == 0 && Hint != null ? $" (hint: {Hint})" : "");
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        internal override bool IsClickableByDefault => true;
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
            FocusableInTouchMode = true;
        }

        internal override bool IsClickableByDefault => true;

        internal override string Describe() => base.Describe() + (FocusableInTouchMode ? "" : " (read-only)");
    }

    public abstract class CompoundButton : Button
    {
        bool _checked;

        protected CompoundButton(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            internal CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }

            public bool IsChecked { get; }
        }

        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        internal override void PerformClick()
        {
            Toggle();
            base.PerformClick();
        }

        internal override void Inflated(LayoutAttributes attrs)
        {
            base.Inflated(attrs);
            _checked = attrs["checked"] == "true";
        }

        internal override string Describe() => (Checked ? "[x] " : "[ ] ") + base.Describe();
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        internal string Image { get; private set; }

        public virtual void SetImageBitmap(Android.Graphics.Bitmap bm) =>
            Image = bm == null ? null : $"bitmap {bm.Width}x{bm.Height}";

        public virtual void SetImageResource(int resId) =>
            Image = "@drawable/" + Phone.Current.Resources.Name("drawable", resId);

        public virtual void SetImageURI(Android.Net.Uri uri) => Image = uri?.ToString();

        internal override void Inflated(LayoutAttributes attrs)
        {
            base.Inflated(attrs);
            Image = attrs["src"];
        }

        internal override string Describe() => Image == null ? "" : "image " + Image;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        internal override bool IsClickableByDefault => true;
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public new class LayoutParams : ViewGroup.LayoutParams { }

        internal override ViewGroup.LayoutParams NewLayoutParams() => new LayoutParams();
    }

    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }

    public interface ISpinnerAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object ?? this[position]?.ToString();
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly Context _context;
        readonly IList<T> _objects;

        /// <summary>
        /// The row layout id is ignored in this stub, and GetView always builds a plain TextView,
        /// unlike Android, which inflates the given layout for each row.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            _context = context;
            _objects = objects;
        }

        /// <summary>
        /// This has an empty body in this stub, unlike Android, which keeps this layout for the
        /// drop-down rows of a spinner.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }

        public override int Count => _objects.Count;
        public override Java.Lang.Object GetItem(int position) => _objects[position]?.ToString();
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView as TextView ?? new TextView(_context);
            view.Text = _objects[position]?.ToString();
            return view;
        }
    }

    /// <summary>Lists (ListView, Spinner) build their rows on a layout pass posted to the looper.</summary>
    public abstract class AdapterView : ViewGroup
    {
        IAdapter _adapter;

        protected AdapterView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public class ItemSelectedEventArgs : EventArgs
        {
            internal ItemSelectedEventArgs(int position) { Position = position; }

            public int Position { get; }
        }

        internal IAdapter RowAdapter
        {
            get => _adapter;
            set
            {
                if (_adapter is BaseAdapter old)
                    old.Changed -= RequestLayout;
                _adapter = value;
                if (value is BaseAdapter adapter)
                    adapter.Changed += RequestLayout;
                AdapterChanged();
                RequestLayout();
            }
        }

        internal virtual void AdapterChanged() { }

        internal override void Layout() => LayoutRows(Enumerable.Range(0, _adapter?.Count ?? 0).ToList());

        /// <summary>Shows the adapter's views of these positions, handing back the old row as convertView.</summary>
        internal void LayoutRows(List<int> positions)
        {
            var old = Children.ToList();
            RemoveAllViews();
            for (var i = 0; i < positions.Count; i++)
                AddView(_adapter.GetView(positions[i], i < old.Count ? old[i] : null, this));
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public IListAdapter Adapter { set => RowAdapter = value; }

        internal override string Describe() => $"{Children.Count} rows";
    }

    public class Spinner : AdapterView
    {
        int _selected = -1;
        int _notified = -1;

        public Spinner(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public ISpinnerAdapter Adapter { set => RowAdapter = value; }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        internal override bool IsClickableByDefault => true;

        internal IEnumerable<string> Entries => Enumerable.Range(0, RowAdapter?.Count ?? 0)
            .Select(i => RowAdapter.GetItem(i)?.ToString());

        public void SetSelection(int position)
        {
            _selected = position;
            RequestLayout();
        }

        internal override void AdapterChanged() => _selected = RowAdapter?.Count > 0 ? 0 : -1;

        /// <summary>The layout pass shows the selected entry and reports a new selection, as a spinner does.</summary>
        internal override void Layout()
        {
            LayoutRows(_selected >= 0 && _selected < (RowAdapter?.Count ?? 0) ? new List<int> { _selected } : new List<int>());
            if (_selected >= 0 && _selected != _notified && Children.Count > 0)
            {
                _notified = _selected;
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(_selected));
            }
        }

        internal override string Describe() =>
            $"\"{(_selected >= 0 ? Entries.ElementAtOrDefault(_selected) : "")}\" of {RowAdapter?.Count ?? 0} entries";
    }

    public class VideoView : View
    {
        string _path;
        bool _playing;

        public VideoView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public event EventHandler Prepared;

        public virtual int Duration { get; private set; } = -1;
        internal int Position { get; private set; }

        /// <summary>Prepared is raised on the looper with the duration read from the file.</summary>
        public virtual void SetVideoPath(string path)
        {
            _path = path;
            _playing = false;
            Duration = -1;
            // A missing file only leaves Duration at -1 here and raises no event, unlike Android,
            // which reports the failure through the video view's error callback.
            if (!File.Exists(path))
                return;
            var duration = Placeholders.Mp4Duration(path);
            Phone.Current.Looper.Post(() =>
            {
                if (_path != path)
                    return;
                Duration = duration;
                Prepared?.Invoke(this, EventArgs.Empty);
            });
        }

        public virtual void SeekTo(int msec) => Position = msec;

        /// <summary>
        /// This does nothing in this stub, unlike Android, which attaches the controller so that it
        /// shows play and seek controls for the video.
        /// </summary>
        public virtual void SetMediaController(MediaController controller) { }

        /// <summary>The stand-in plays the whole video at once, on the looper.</summary>
        public virtual void Start()
        {
            if (Duration < 0)
                return;
            _playing = true;
            Phone.Current.Looper.Post(() =>
            {
                if (!_playing)
                    return;
                _playing = false;
                Position = Duration;
            });
        }

        internal override string Describe() => $"{Path.GetFileName(_path)} {Position}/{Duration} ms" + (_playing ? " playing" : "");
    }

    public class MediaController : FrameLayout
    {
        public MediaController(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        /// <summary>
        /// The view is ignored in this stub, unlike Android, which positions the controller
        /// relative to it.
        /// </summary>
        public virtual void SetAnchorView(View view) { }
    }
}
