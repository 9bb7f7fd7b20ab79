// A stand-in of the Android host: the AndroidX widgets, app bar, broadcasts and browser tabs that
// 002 calls. Lists and pagers build their rows and pages on a layout pass posted to the looper.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.App
{
    public abstract class ActionBar : Java.Lang.Object
    {
        internal ActionBar() { }

        internal bool HomeAsUp { get; private protected set; }

        public abstract void SetDisplayHomeAsUpEnabled(bool showHomeAsUp);

        public virtual string Title { get; set; }

        /// <summary>The bar of a toolbar, or of the window when the activity sets none.</summary>
        internal sealed class Bar : ActionBar
        {
            readonly AndroidX.AppCompat.Widget.Toolbar _toolbar;

            public Bar(AndroidX.AppCompat.Widget.Toolbar toolbar, string title, bool homeAsUp)
            {
                _toolbar = toolbar;
                Title = title;
                HomeAsUp = homeAsUp;
            }

            public override string Title
            {
                get => base.Title;
                set
                {
                    base.Title = value;
                    if (_toolbar != null)
                        _toolbar.Title = value;
                }
            }

            public override void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
        }
    }

    /// <summary>The action bar shows the activity's label, and an up arrow when it has a parent activity.</summary>
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        ActionBar _actionBar;

        public virtual ActionBar SupportActionBar => _actionBar ??= NewBar(null);

        public virtual void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => _actionBar = NewBar(toolbar);

        ActionBar NewBar(AndroidX.AppCompat.Widget.Toolbar toolbar) =>
            new ActionBar.Bar(toolbar, Phone.Current.Label(this), Screens.Attribute(this)?.ParentActivity != null);
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        internal string Title { get; set; }

        internal override string Describe() => $"\"{Title}\"";
    }

    public class AppCompatCheckBox : CheckBox
    {
        public AppCompatCheckBox(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class Guideline : View
    {
        public Guideline(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        /// <summary>
        /// This has an empty body in this stub, unlike ConstraintLayout, which moves the guideline
        /// to this fraction of the parent and lays out the views constrained to it.
        /// </summary>
        public virtual void SetGuidelinePercent(float ratio) { }
    }
}

namespace AndroidX.CoordinatorLayout.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }
}

namespace AndroidX.Core.App
{
    public class NavUtils : Java.Lang.Object
    {
        public static void NavigateUpTo(Activity sourceActivity, Intent upIntent) => Phone.Current.Screens.NavigateUp(sourceActivity, upIntent);
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Drawable GetDrawable(Context context, int id) => new Drawable("@drawable/" + Phone.Current.Resources.Name("drawable", id));
    }
}

namespace AndroidX.Core.Widget
{
    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }
}

namespace AndroidX.LocalBroadcastManager.Content
{
    /// <summary>Delivers a broadcast to the receivers registered for its action, later on the looper.</summary>
    public sealed class LocalBroadcastManager : Java.Lang.Object
    {
        readonly List<(BroadcastReceiver Receiver, string Action)> _receivers = new();

        internal LocalBroadcastManager() { }

        public static LocalBroadcastManager GetInstance(Context context) => Phone.Current.Broadcasts;

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            // This stub stores and matches only the filter's single action, unlike Android, whose
            // filters can hold several actions and also match data type, scheme and categories.
            lock (_receivers)
                _receivers.Add((receiver, filter.Action));
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers)
                _receivers.RemoveAll(r => r.Receiver == receiver);
        }

        public bool SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> receivers;
            lock (_receivers)
                receivers = _receivers.Where(r => r.Action == intent.Action).Select(r => r.Receiver).ToList();
            foreach (var receiver in receivers)
                Phone.Current.Looper.Post(() =>
                {
                    bool registered;
                    lock (_receivers)
                        registered = _receivers.Any(r => r.Receiver == receiver);
                    if (registered)
                        receiver.OnReceive(Application.Context, intent);
                });
            return receivers.Count > 0;
        }
    }
}

namespace AndroidX.Browser.CustomTabs
{
    // 002 imports this namespace and uses none of its types.
    static class NamespacePlaceholder { }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public event EventHandler Refresh;

        internal bool IsRefreshing { get; private set; }

        public virtual bool Refreshing { set => IsRefreshing = value; }

        /// <summary>
        /// The colors are ignored in this stub, unlike AndroidX, which uses them for the refresh
        /// progress spinner.
        /// </summary>
        public virtual void SetColorSchemeResources(params int[] colorResIds) { }

        /// <summary>The pull-to-refresh gesture.</summary>
        internal void Pull()
        {
            IsRefreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }

        internal override string Describe() => IsRefreshing ? "(refreshing)" : "";
    }
}

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>Every item has a row: the adapter creates and binds them on a layout pass.</summary>
    public class RecyclerView : ViewGroup
    {
        readonly List<ViewHolder> _holders = new();
        Adapter _adapter;

        public RecyclerView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public virtual void SetAdapter(Adapter adapter)
        {
            if (_adapter != null)
                _adapter.Recycler = null;
            _adapter = adapter;
            if (adapter != null)
                adapter.Recycler = this;
            foreach (var holder in _holders)
                holder.Position = -1;
            _holders.Clear();
            RemoveAllViews();
            RequestLayout();
        }

        /// <summary>
        /// Decorations are dropped in this stub, unlike AndroidX, which calls them to add offsets
        /// and to draw over or under the rows, for example dividers.
        /// </summary>
        public virtual void AddItemDecoration(ItemDecoration decor) { }

        internal override void Layout()
        {
            var count = _adapter?.ItemCount ?? 0;
            while (_holders.Count > count)
            {
                var last = _holders[^1];
                last.Position = -1;
                RemoveView(last.ItemView);
                _holders.Remove(last);
            }
            for (var i = 0; i < count; i++)
            {
                if (i == _holders.Count)
                {
                    // The view type is always 0 here, because this stub never asks the adapter for
                    // one, unlike AndroidX, which passes the result of GetItemViewType (0 by
                    // default).
                    var created = _adapter.OnCreateViewHolder(this, 0);
                    _holders.Add(created);
                    AddView(created.ItemView);
                }
                _holders[i].Position = i;
                _adapter.OnBindViewHolder(_holders[i], i);
            }
        }

        internal override string Describe() => $"{_holders.Count} rows";

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView Recycler { get; set; }

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public void NotifyDataSetChanged() => Recycler?.RequestLayout();

            /// <summary>
            /// This rebinds every row in this stub, unlike AndroidX, which rebinds only the row at
            /// this position.
            /// </summary>
            public void NotifyItemChanged(int position) => Recycler?.RequestLayout();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            public ViewHolder(View itemView) { ItemView = itemView; }

            internal int Position { get; set; } = -1;

            public View ItemView { get; }
            public int AdapterPosition => Position;
        }

        public abstract class ItemDecoration : Java.Lang.Object { }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Vertical = 1;

        public DividerItemDecoration(Context context, int orientation) { }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionNone = -2;

        internal event Action Changed;

        public abstract int Count { get; }

        // PositionUnchanged
        public virtual int GetItemPosition(Java.Lang.Object @object) => -1;

        public virtual void NotifyDataSetChanged() => Changed?.Invoke();

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

        internal abstract Java.Lang.Object InstantiatePage(ViewGroup pager, int position);
        internal abstract void DestroyPage(ViewGroup pager, Java.Lang.Object page);
    }

    /// <summary>Holds the current page only; a tap on row n by the host selects page n.</summary>
    public class ViewPager : ViewGroup
    {
        PagerAdapter _adapter;
        Java.Lang.Object _page;
        int _pagePosition = -1;
        int _current;

        public ViewPager(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public class PageSelectedEventArgs : EventArgs
        {
            internal PageSelectedEventArgs(int position) { Position = position; }

            public int Position { get; }
        }

        public virtual PagerAdapter Adapter
        {
            set
            {
                if (_adapter != null)
                {
                    _adapter.Changed -= RequestLayout;
                    DestroyPage();
                }
                _adapter = value;
                _current = 0;
                if (value != null)
                    value.Changed += RequestLayout;
                RequestLayout();
            }
        }

        public virtual int CurrentItem => _current;

        internal int Count => _adapter?.Count ?? 0;
        internal string PageTitle(int position) => _adapter?.GetPageTitleFormatted(position)?.ToString();

        public virtual void SetCurrentItem(int item, bool smoothScroll)
        {
            if (Count == 0)
                return;
            item = Math.Clamp(item, 0, Count - 1);
            if (item == _current && _page != null)
                return;
            var changed = item != _current;
            _current = item;
            if (changed)
                PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            RequestLayout();
        }

        internal override void Layout()
        {
            if (_page != null && (_pagePosition != _current || _current >= Count || _adapter.GetItemPosition(_page) == PagerAdapter.PositionNone))
                DestroyPage();
            if (Count == 0)
                return;
            _current = Math.Min(_current, Count - 1);
            if (_page == null)
            {
                _pagePosition = _current;
                _page = _adapter.InstantiatePage(this, _current);
            }
        }

        void DestroyPage()
        {
            if (_page != null)
                _adapter.DestroyPage(this, _page);
            _page = null;
            _pagePosition = -1;
        }

        internal override string Describe() => Count == 0 ? "no pages" : $"page {_current + 1} of {Count}";
    }
}
