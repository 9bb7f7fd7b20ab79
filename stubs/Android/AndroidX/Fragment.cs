// A stand-in of the Android host: AndroidX fragments. A fragment manager moves its fragments
// through their lifecycle with its activity (or parent fragment); transactions run on the looper.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        FragmentManagerImpl _childManager;

        public Fragment() { }

        internal FragmentState State { get; private set; }
        internal FragmentManagerImpl Manager { get; set; }
        internal ViewGroup Container { get; set; }
        internal string FragmentTag { get; set; }
        internal View RootView { get; private set; }

        public Bundle Arguments { get; set; }
        public FragmentActivity Activity => Manager?.Activity;
        public virtual Context Context => Activity;
        /// <summary>
        /// When the fragment has no activity, this throws NullReferenceException here, unlike
        /// AndroidX, which throws IllegalStateException for a fragment that is not attached to a
        /// context.
        /// </summary>
        public Resources Resources => Activity.Resources;
        public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);
        public bool IsResumed => State == FragmentState.Resumed;
        public virtual bool UserVisibleHint { get; set; } = true;

        public FragmentManager ChildFragmentManager =>
            _childManager ??= new FragmentManagerImpl(() => Activity, id => RootView?.Find(id));

        internal IEnumerable<Fragment> ChildFragments => _childManager?.Fragments ?? Enumerable.Empty<Fragment>();

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }

        /// <summary>Runs the lifecycle callbacks, one step at a time, up or down to the state.</summary>
        internal void MoveTo(FragmentState target)
        {
            while (State < target)
            {
                switch (State)
                {
                    case FragmentState.Initializing:
                        // The saved state is always null in this stub, because it has no step that
                        // saves or restores fragment state, whereas Android passes the restored
                        // bundle after recreation.
                        OnCreate(null);
                        break;
                    case FragmentState.Created:
                        RootView = OnCreateView(LayoutInflater, Container, null);
                        if (RootView != null)
                        {
                            Container?.AddView(RootView);
                            OnViewCreated(RootView, null);
                        }
                        break;
                    case FragmentState.ViewCreated:
                        OnStart();
                        break;
                    case FragmentState.Started:
                        OnResume();
                        break;
                }
                State++;
                _childManager?.MoveTo(State);
            }
            while (State > target)
            {
                _childManager?.MoveTo(State - 1);
                switch (State)
                {
                    case FragmentState.Started:
                        OnStop();
                        break;
                    case FragmentState.ViewCreated:
                        OnDestroyView();
                        RootView?.Parent?.RemoveView(RootView);
                        RootView = null;
                        break;
                    case FragmentState.Created:
                        OnDestroy();
                        break;
                }
                State--;
            }
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        internal readonly FragmentManagerImpl Fragments;

        public FragmentActivity()
        {
            Fragments = new FragmentManagerImpl(() => this, id => Decor.Find(id));
        }

        public virtual FragmentManager SupportFragmentManager => Fragments;

        internal override void FragmentsMoveTo(FragmentState state) => Fragments.MoveTo(state);
    }

    public abstract class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager() { }

        public abstract Fragment FindFragmentByTag(string tag);
        public abstract FragmentTransaction BeginTransaction();
    }

    public abstract class FragmentTransaction : Java.Lang.Object
    {
        internal FragmentTransaction() { }

        public abstract FragmentTransaction Remove(Fragment fragment);
        public abstract FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag);
        public abstract int Commit();
    }

    sealed class FragmentManagerImpl : FragmentManager
    {
        readonly List<Fragment> _fragments = new();
        readonly Func<FragmentActivity> _activity;
        readonly Func<int, View> _findView;
        int _commits;

        public FragmentManagerImpl(Func<FragmentActivity> activity, Func<int, View> findView)
        {
            _activity = activity;
            _findView = findView;
        }

        public FragmentActivity Activity => _activity();
        public FragmentState State { get; private set; }
        public IEnumerable<Fragment> Fragments => _fragments.ToList();

        public override Fragment FindFragmentByTag(string tag) => _fragments.LastOrDefault(f => f.FragmentTag == tag);

        public override FragmentTransaction BeginTransaction() => new Transaction(this);

        public void Add(Fragment fragment, ViewGroup container, string tag)
        {
            fragment.Manager = this;
            fragment.Container = container;
            fragment.FragmentTag = tag;
            _fragments.Add(fragment);
            fragment.MoveTo(State);
        }

        public void Remove(Fragment fragment)
        {
            if (_fragments.Remove(fragment))
                fragment.MoveTo(FragmentState.Initializing);
        }

        public void MoveTo(FragmentState state)
        {
            State = state;
            foreach (var fragment in Fragments)
                fragment.MoveTo(state);
        }

        sealed class Transaction : FragmentTransaction
        {
            readonly FragmentManagerImpl _manager;
            readonly List<Action> _operations = new();

            public Transaction(FragmentManagerImpl manager) { _manager = manager; }

            public override FragmentTransaction Remove(Fragment fragment)
            {
                _operations.Add(() => _manager.Remove(fragment));
                return this;
            }

            public override FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
            {
                _operations.Add(() =>
                {
                    var container = _manager._findView(containerViewId) as ViewGroup
                        ?? throw new ArgumentException($"No view found for id 0x{containerViewId:x} for fragment {fragment.GetType().Name}");
                    foreach (var old in _manager._fragments.Where(f => f.Container == container).ToList())
                        _manager.Remove(old);
                    _manager.Add(fragment, container, tag);
                });
                return this;
            }

            /// <summary>The transaction runs later on the looper, as on Android.</summary>
            public override int Commit()
            {
                Phone.Current.Looper.Post(() => _operations.ForEach(o => o()));
                // This returns a running count of commits per manager in this stub, unlike
                // AndroidX, which returns the back stack entry id only after AddToBackStack and a
                // negative number otherwise.
                return ++_manager._commits;
            }
        }
    }

    /// <summary>Shows the current page's fragment only; other pages are destroyed when left.</summary>
    public abstract class FragmentStatePagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        readonly FragmentManager _manager;

        public FragmentStatePagerAdapter(FragmentManager fm) { _manager = fm; }

        public abstract Fragment GetItem(int position);

        internal override Java.Lang.Object InstantiatePage(ViewGroup pager, int position)
        {
            var fragment = GetItem(position);
            fragment.UserVisibleHint = false;
            fragment.UserVisibleHint = true;
            ((FragmentManagerImpl)_manager).Add(fragment, pager, null);
            return fragment;
        }

        internal override void DestroyPage(ViewGroup pager, Java.Lang.Object page) =>
            ((FragmentManagerImpl)_manager).Remove((Fragment)page);
    }
}
