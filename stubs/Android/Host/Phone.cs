// A stand-in of the Android host: the phone that runs the app, and the API through which the
// example (examples/Phone) and the tests drive it as a user would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.ViewPager.Widget;

namespace Android.Host
{
    /// <summary>A dialog as the user sees it.</summary>
    public sealed record ShownDialog(string Title, string Message, IReadOnlyList<string> Buttons, IReadOnlyList<string> Items);

    /// <summary>
    /// The phone. Start it with the app's assembly; then act as the user (Tap, Drag, Type, Check,
    /// Pick, Press, Back, Home, Away) and call RunUntilIdle before looking at the screen. Views are
    /// named by their Resource.Id name. One phone runs at a time; its files lie in the folder
    /// that the environment variable CALRARA_ANDROID_DATA names (default: calrara-android in the
    /// temp folder).
    /// </summary>
    public sealed class Phone : IDisposable
    {
        readonly List<Dialog> _dialogs = new();
        readonly Dictionary<string, SharedPreferences> _preferences = new();
        readonly Dictionary<string, Java.Lang.Object> _services = new();
        (string Text, Activity Activity) _snackbar;
        Spinner _openSpinner;

        Phone(Assembly app)
        {
            DataDir = Environment.GetEnvironmentVariable("CALRARA_ANDROID_DATA") is { Length: > 0 } dir
                ? dir : Path.Combine(Path.GetTempPath(), "calrara-android");
            Directory.CreateDirectory(DataDir);
            Resources = new ResourceTable(app);
            AppResources = new Android.Content.Res.Resources(Resources);
            Looper = new MainLooper();
            Screens = new Screens(this);
            Browser = new Browser(this);
            Broadcasts = new LocalBroadcastManager();
        }

        public static Phone Current { get; private set; }

        public MainLooper Looper { get; }
        public string DataDir { get; }
        public bool Wifi { get; set; } = true;
        public TimeSpan QuietPeriod { get; set; } = TimeSpan.FromMilliseconds(50);

        internal ResourceTable Resources { get; }
        internal Android.Content.Res.Resources AppResources { get; }
        internal Screens Screens { get; }
        internal Browser Browser { get; }
        internal LocalBroadcastManager Broadcasts { get; }
        internal Application Application { get; private set; }

        /// <summary>Creates the app's [Application] class and runs its OnCreate, launches the MainLauncher activity and runs until idle.</summary>
        public static Phone Start(Assembly app)
        {
            Current?.Dispose();
            var phone = Current = new Phone(app);
            try
            {
                phone.Looper.Invoke(() =>
                {
                    var types = app.GetTypes();
                    var applicationType = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null)
                        ?? throw new InvalidOperationException("No class has [Application].");
                    phone.Application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                    phone.Application.OnCreate();
                    var launcher = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                        ?? throw new InvalidOperationException("No activity has MainLauncher = true.");
                    phone.Screens.Start(new Intent(Intent.ActionMain, launcher));
                });
                phone.RunUntilIdle();
            }
            catch
            {
                phone.Dispose();
                throw;
            }
            return phone;
        }

        /// <summary>Waits until the app is idle (see MainLooper.RunUntilIdle); a crash of the app is thrown here.</summary>
        public void RunUntilIdle(TimeSpan? timeout = null) => Looper.RunUntilIdle(QuietPeriod, timeout ?? TimeSpan.FromSeconds(30));

        /// <summary>The activity on top of the back stack, or null when the app has closed.</summary>
        public Activity CurrentActivity => Looper.Invoke(() => Screens.Top);

        /// <summary>The started fragments of the current activity, with their child fragments.</summary>
        public IReadOnlyList<Fragment> Fragments => Looper.Invoke(() =>
        {
            IEnumerable<Fragment> Started(IEnumerable<Fragment> fragments) => fragments
                .Where(f => f.State >= FragmentState.Started).SelectMany(f => Started(f.ChildFragments).Prepend(f));
            return Started((Screens.Top as FragmentActivity)?.Fragments.Fragments ?? Enumerable.Empty<Fragment>()).ToList();
        });

        /// <summary>The dialog showing on the current screen, or null.</summary>
        public ShownDialog Dialog => Looper.Invoke(() => TopDialog() is { } d
            ? new ShownDialog(d.Title, (d as AlertDialog)?.Message, (d as AlertDialog)?.Buttons.Select(b => b.Text).ToList() ?? new List<string>(),
                (d as AlertDialog)?.Items ?? Array.Empty<string>())
            : null);

        /// <summary>The text of the last snackbar shown on the current activity, or null.</summary>
        public string Snackbar => Looper.Invoke(() => _snackbar.Activity == Screens.Top ? _snackbar.Text : null);

        /// <summary>The page the browser shows (its URL), or null when it has handed back to the app.</summary>
        public string BrowserUrl => Browser.Url;

        /// <summary>The title of the current activity's action bar (its label by default).</summary>
        public string Title => Looper.Invoke(() => (Screens.Top as AppCompatActivity)?.SupportActionBar?.Title ?? Label(Screens.Top));

        /// <summary>The visible views of the current screen, depth first: the dialog's, then the activity's.</summary>
        public IReadOnlyList<(View View, int Depth)> Screen() => Looper.Invoke(() => Shown().ToList());

        /// <summary>The Resource.Id name of a view, or null.</summary>
        public string IdName(View view) => view.Id == 0 ? null : Resources.Name("id", view.Id);

        /// <summary>A view's class and state in one line, e.g. CheckBox [x] "Over 18" (disabled).</summary>
        public string Describe(View view) => Looper.Invoke(() =>
            string.Join(" ", new[] { view.ElementName?.Split('.').Last() ?? view.GetType().Name, view.Describe(),
                view.Enabled ? "" : "(disabled)", view.BackgroundName ?? "" }.Where(s => s.Length > 0)));

        /// <summary>The first visible view with this id, in the dialog first, or null.</summary>
        public View Find(string id) => Looper.Invoke(() => FindShown(id));

        /// <summary>Row n of a list (RecyclerView, ListView).</summary>
        public View Row(string listId, int row) => Looper.Invoke(() => RowOf(Require(listId), row));

        /// <summary>
        /// Taps a view: the nearest clickable one from it upwards takes the click. A spinner opens
        /// for Pick, a swipe-refresh layout is pulled. While a dialog shows, only its views can be
        /// touched.
        /// </summary>
        public void Tap(string id) => Looper.Invoke(() => TapView(Require(id)));

        /// <summary>Taps row n of a list, or selects page n of a pager or tab n of a tab layout.</summary>
        public void Tap(string id, int row) => Looper.Invoke(() =>
        {
            var view = Require(id);
            Touchable(view);
            if (view is ViewPager pager)
                pager.SetCurrentItem(row, true);
            else if (view is Google.Android.Material.Tabs.TabLayout tabs && tabs.Pager != null)
                tabs.Pager.SetCurrentItem(row, true);
            else
                TapView(RowOf(view, row));
        });

        /// <summary>Taps the view with id child in row n of a list.</summary>
        public void Tap(string id, int row, string child) => Looper.Invoke(() =>
            TapView(RowOf(Require(id), row).Find(Resources.Id("id", child)) ?? throw new ArgumentException($"Row {row} of {id} has no {child}.")));

        /// <summary>
        /// Drags a finger across a view: down at from, moves, up at to; positions in thousandths
        /// of the view's width.
        /// </summary>
        public void Drag(string id, int from, int to) => Looper.Invoke(() =>
        {
            var view = Require(id);
            Touchable(view);
            foreach (var (action, at) in new[] { (MotionEventActions.Down, from), (MotionEventActions.Move, (from + to) / 2), (MotionEventActions.Up, to) })
                view.OnTouchEvent(new MotionEvent(action, at * view.Width / 1000f));
        });

        /// <summary>Types into a text field, replacing its text.</summary>
        public void Type(string id, string text) => Looper.Invoke(() =>
        {
            var field = Require(id) as EditText ?? throw new ArgumentException(id + " is not a text field.");
            Touchable(field);
            if (!field.Enabled || !field.FocusableInTouchMode)
                throw new InvalidOperationException(id + " does not take input.");
            field.RequestFocus();
            field.Text = text;
        });

        /// <summary>Ticks (or clears) a check box by tapping it when it is not in that state.</summary>
        public void Check(string id, bool on = true) => Looper.Invoke(() =>
        {
            var box = Require(id) as CompoundButton ?? throw new ArgumentException(id + " is not a check box.");
            if (box.Checked != on)
                TapView(box);
        });

        /// <summary>Picks item n of the dialog's list, or entry n of the spinner opened by a tap.</summary>
        public void Pick(int n) => Looper.Invoke(() =>
        {
            if (TopDialog() is AlertDialog { Items: { } items } dialog)
            {
                if (n < 0 || n >= items.Length)
                    throw new ArgumentOutOfRangeException(nameof(n), $"The dialog has {items.Length} items.");
                dialog.Click(n, dialog.ItemsHandler);
            }
            else if (_openSpinner?.IsShown == true)
            {
                _openSpinner.SetSelection(n);
                _openSpinner = null;
            }
            else
                throw new InvalidOperationException("No dialog list or open spinner to pick from.");
        });

        /// <summary>Presses the dialog's button with this text.</summary>
        public void Press(string text) => Looper.Invoke(() =>
        {
            var dialog = TopDialog() as AlertDialog ?? throw new InvalidOperationException("No dialog is showing.");
            var button = dialog.Buttons.FirstOrDefault(b => b.Text == text);
            if (button.Text == null)
                throw new ArgumentException($"The dialog has no button \"{text}\".");
            dialog.Click(button.Which, button.Handler);
        });

        /// <summary>The back key: closes a dialog or an open spinner, else goes to the activity.</summary>
        public void Back() => Looper.Invoke(() =>
        {
            if (TopDialog() is { } dialog)
                dialog.Cancel();
            else if (_openSpinner != null)
                _openSpinner = null;
            else
                (Screens.Top ?? throw new InvalidOperationException("The app is closed.")).OnBackPressed();
        });

        /// <summary>The up arrow of the action bar: OnOptionsItemSelected with Android.Resource.Id.Home, else up to the parent activity.</summary>
        public void Home() => Looper.Invoke(() =>
        {
            var activity = Screens.Top as AppCompatActivity;
            if (activity?.SupportActionBar?.HomeAsUp != true)
                throw new InvalidOperationException("The screen shows no up arrow.");
            var parent = Screens.Attribute(activity)?.ParentActivity;
            if (!activity.OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home)) && parent != null)
                Screens.NavigateUp(activity, new Intent(activity, parent));
        });

        /// <summary>The user switches to another app and back: the current activity stops, then starts and resumes again.</summary>
        public void Away() => Screens.Visit(() => true);

        /// <summary>Kills the app's process: no more callbacks run.</summary>
        public void Dispose()
        {
            Looper.Stop();
            if (Current == this)
                Current = null;
        }

        internal Java.IO.File DataFolder(string relative)
        {
            var path = Path.Combine(DataDir, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        internal ISharedPreferences SharedPreferences(string name)
        {
            lock (_preferences)
            {
                if (!_preferences.TryGetValue(name, out var preferences))
                    _preferences[name] = preferences = new SharedPreferences(Path.Combine(DataFolder("shared_prefs").Path, name + ".xml"));
                return preferences;
            }
        }

        internal Java.Lang.Object SystemService(string name)
        {
            lock (_services)
            {
                if (!_services.TryGetValue(name, out var service))
                    _services[name] = service = name switch
                    {
                        Context.InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                        Context.SensorService => new Android.Hardware.SensorManager.Manager(),
                        Context.ConnectivityService => new Android.Net.ConnectivityManager(),
                        _ => null,
                    };
                return service;
            }
        }

        internal string Label(Activity activity) =>
            activity == null ? null : Resources.Resolve(Screens.Attribute(activity)?.Label) ?? activity.GetType().Name;

        internal void Show(Dialog dialog)
        {
            _dialogs.Remove(dialog);
            _dialogs.Add(dialog);
        }

        internal void DismissDialogsOf(Activity activity)
        {
            foreach (var dialog in _dialogs.Where(d => d.Context == activity).ToList())
                dialog.Dismiss();
        }

        internal void ShowSnackbar(string text) => _snackbar = (text, Screens.Top);

        Dialog TopDialog()
        {
            _dialogs.RemoveAll(d => !d.Showing);
            return _dialogs.LastOrDefault(d => d.Context is not Activity || d.Context == Screens.Top);
        }

        /// <summary>The views at the top of the dialog, then of the activity's content.</summary>
        IEnumerable<View> Roots()
        {
            if (TopDialog() is { } dialog)
                foreach (var view in dialog.Frame.Children)
                    yield return view;
            if (Screens.Top != null)
                foreach (var view in Screens.Top.Decor.Content.Children)
                    yield return view;
        }

        /// <summary>The visible views under Roots(), depth first; a hidden view hides its subtree.</summary>
        IEnumerable<(View View, int Depth)> Shown()
        {
            IEnumerable<(View, int)> Walk(View view, int depth) => view.Visibility != ViewStates.Visible ? Enumerable.Empty<(View, int)>()
                : ((view as ViewGroup)?.Children ?? new List<View>()).SelectMany(c => Walk(c, depth + 1)).Prepend((view, depth));
            return Roots().SelectMany(r => Walk(r, 0));
        }

        View FindShown(string id)
        {
            var value = Resources.Id("id", id);
            if (value == 0)
                throw new ArgumentException($"Resource.Id has no {id}.");
            return Shown().Select(s => s.View).FirstOrDefault(v => v.Id == value);
        }

        View Require(string id) => FindShown(id) ?? throw new ArgumentException($"No visible view {id} on the screen.");

        static View RowOf(View list, int row)
        {
            if (list is not (RecyclerView or ListView))
                throw new ArgumentException("Not a list: " + list.GetType().Name);
            var rows = ((ViewGroup)list).Children;
            if (row < 0 || row >= rows.Count)
                throw new ArgumentOutOfRangeException(nameof(row), $"The list has {rows.Count} rows.");
            return rows[row];
        }

        /// <summary>A view the user can touch: on the screen, and in the dialog when one shows.</summary>
        void Touchable(View view)
        {
            if (!view.IsShown)
                throw new InvalidOperationException("The view is not on the screen.");
            if (TopDialog() is { } dialog && view.Root != dialog.Frame)
                throw new InvalidOperationException("A dialog covers the screen.");
        }

        void TapView(View view)
        {
            Touchable(view);
            switch (view)
            {
                case Spinner spinner when spinner.Enabled:
                    _openSpinner = spinner;
                    return;
                case SwipeRefreshLayout refresh:
                    refresh.Pull();
                    return;
            }
            for (var target = view; target != null; target = target.Parent)
            {
                if (target.Clickable)
                {
                    if (!target.Enabled)
                        throw new InvalidOperationException("The view is disabled.");
                    target.PerformClick();
                    return;
                }
            }
            throw new InvalidOperationException("Nothing there takes a tap.");
        }

        sealed class MenuItem : Java.Lang.Object, IMenuItem
        {
            public MenuItem(int itemId) { ItemId = itemId; }

            public int ItemId { get; }
        }
    }
}
