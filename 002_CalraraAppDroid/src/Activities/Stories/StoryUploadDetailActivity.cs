/*
 * Pages through uploaded stories, one StoryUploadDetailFragment per story, in a ViewPager whose
 * adapter is refilled whenever the upload presenter calls OnDataChanged. The story id from the
 * launching intent picks the first page once data arrives, and afterwards _currentPosition follows
 * the pager so the floating button can open StoryEditActivity for the story on screen. The
 * presenter is attached in OnStart and detached in OnStop together with the button and page
 * listeners, and is disposed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Snackbar;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Models.View;
using Calrara.App.Presenters;
using Calrara.App.Services;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Droid.Activities.Stories
{
    [Activity]
    public partial class StoryUploadDetailActivity : BaseActivity, IStoryUploadView
    {
        private ProgressBar _progressBar;
        private FloatingActionButton _fab;
        /// <summary>
        /// -1 means no page is known yet.
        /// </summary>
        private int _currentPosition = -1;
        private ViewPager _pager;
        private ScreenSlidePagerAdapter _pagerAdapter;
        private IStoryUploadPresenter _storyUploadPresenter;
        /// <summary>
        /// Read only on a fresh start; after recreation the pager restores its own page instead.
        /// </summary>
        private string _initialItemId;
        /// <summary>
        /// Starts as an empty array so Count and the position check are valid before any data
        /// arrives.
        /// </summary>
        private StoryModel[] _stories;

        protected override int LayoutResource => Resource.Layout.activity_story_upload_detail;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SupportActionBar?.SetDisplayHomeAsUpEnabled(true);

            _fab = FindViewById<FloatingActionButton>(Resource.Id.fab);

            _progressBar = FindViewById<ProgressBar>(Resource.Id.progress);

            _stories = new StoryModel[0];

            _pager = FindViewById<ViewPager>(Resource.Id.viewpager);
            // The adapter and the activity share this array until OnDataChanged replaces both.
            _pagerAdapter = new ScreenSlidePagerAdapter(SupportFragmentManager, _stories);
            _pager.Adapter = _pagerAdapter;

            // Each activity instance gets a fresh cache, handed to the presenter at construction.
            var cache = new StoryUploadDetailPresenterCache();
            _storyUploadPresenter = new StoryUploadPresenter(cache);

            // Skipped on recreation so the launch id doesn't override the page the pager restores.
            if (savedInstanceState == null && Intent != null)
            {
                // retrieve args
                _initialItemId = Intent.GetStringExtra("item_id");
            }
        }

        protected override void OnDestroy()
        {
            if (_storyUploadPresenter != null)
            {
                _storyUploadPresenter.Dispose();
                _storyUploadPresenter = null;
            }

            base.OnDestroy();
        }

        protected override async void OnStart()
        {
            base.OnStart();

            _fab.Click += FloatingActionButton_Click;
            _pager.PageSelected += ViewPager_PageSelected;

            // Called on every start with the current App.isGuestMode value.
            SetToolbarColor(App.isGuestMode);

            await _storyUploadPresenter?.AttachViewAsync(this);
        }

        protected override void OnStop()
        {
            _storyUploadPresenter?.DetachView();

            _fab.Click -= FloatingActionButton_Click;
            _pager.PageSelected -= ViewPager_PageSelected;
            
            base.OnStop();
        }

        private void FloatingActionButton_Click(object sender, EventArgs e)
        {
            // _currentPosition starts at -1 and is set by a page selection, by a match on the
            // initial id or by the pager's page when data arrives without one, so this check also
            // covers a tap before any data or selection arrives.
            if (_currentPosition < _stories.Length && _currentPosition >= 0)
            {
                // The edit screen receives the id as a string under "item_id".
                Guid itemId = _stories[_currentPosition].id;

                var intent = new Intent(this, typeof(StoryEditActivity));
                intent.PutExtra("item_id", itemId.ToString());
                StartActivity(intent);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:

                    // Up goes explicitly to MainActivity rather than just finishing this screen.
                    AndroidX.Core.App.NavUtils.NavigateUpTo(this, new Intent(this, typeof(MainActivity)));

                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void ViewPager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            _currentPosition = e.Position;
        }

        // IStoryUploadView

        public void OnError(int error, string messageDetail)
        {
            // The presenter's error code is mapped to an Android string resource id before
            // display.
            var stringResolver = App.Container.GetService<IStringResolver>();
            int resId = stringResolver.ResolveStringID(error);

            // Anchored on the pager so the snackbar attaches to this screen's view hierarchy.
            Google.Android.Material.Snackbar.Snackbar.Make(_pager, resId, Snackbar.LengthLong)
                .Show();
        }

        public void OnUnauthorized()
        {
            // Goes back to sign-in with ClearTop plus SingleTop, and this screen is finished.
            var intent = new Intent(this, typeof(AuthActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.AddFlags(ActivityFlags.SingleTop);
            StartActivity(intent);
            Finish();
        }

        public void OnLoading(bool loading)
        {
            if (loading)
            {
                // Invisible rather than Gone keeps the pager's layout space, so the page area
                // doesn't collapse while the spinner shows.
                _pager.Visibility = ViewStates.Invisible;
                _progressBar.Visibility = ViewStates.Visible;
            }
            else
            {
                _pager.Visibility = ViewStates.Visible;
                _progressBar.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Nothing is shown for refreshing, uploading or the badge on this screen; these members
        /// exist only to satisfy IStoryUploadView.
        /// </summary>
        public void OnRefreshing(bool refreshing)
        {
            
        }

        public void OnDataChanged(StoryUploadModel[] values)
        {
            // The activity's array and the adapter's are replaced together, and the setter makes
            // the pager rebuild its pages.
            _pagerAdapter.Stories = _stories = values;

            // get first position
            if (!String.IsNullOrWhiteSpace(_initialItemId))
            {
                // Ids are compared as strings, the same form the launching intent carries.
                _currentPosition = _stories.FindIndex(s => s.id.ToString() == _initialItemId);

                // Once found, the id is cleared so a later reload keeps the page the user swiped to.
                if (_currentPosition >= 0 && _currentPosition < _stories.Length)
                {
                    // Passing false jumps to the page without the slide animation.
                    _pager.SetCurrentItem(_currentPosition, false);
                    _initialItemId = null;
                }
            }
            else
            {
                // A recreated activity gets no selection event for the page the pager shows.
                _currentPosition = _pager.CurrentItem;
            }
        }

        public void OnUploading(bool uploading)
        {
            
        }

        public void UpdateBadge(int length)
        {
            
        }

        private class ScreenSlidePagerAdapter : FragmentStatePagerAdapter
        {
            private StoryModel[] _items;

            public ScreenSlidePagerAdapter(AndroidX.Fragment.App.FragmentManager fm, StoryModel[] items) : base(fm)
            {
                _items = items;
            }

            /// <summary>
            /// With an empty array the pager shows no pages.
            /// </summary>
            public override int Count => _items.Length;

            public override AndroidX.Fragment.App.Fragment GetItem(int position)
            {
                // Each page gets only the story id in its arguments; the fragment loads everything
                // else itself, and the arguments let Android recreate it.
                var story = _items[position];

                Bundle arguments = new Bundle();
                arguments.PutString(StoryUploadDetailFragment.ARG_ITEM_ID, story.id.ToString());
                var fragment = new StoryUploadDetailFragment();
                fragment.Arguments = arguments;

                return fragment;
            }

            public override int GetItemPosition(Java.Lang.Object @object)
            {
                // PositionNone makes the pager treat every existing page as gone after
                // NotifyDataSetChanged, so fragments are rebuilt from the new array instead of
                // keeping stories that moved or were removed.
                return PositionNone;
            }

            /// <summary>
            /// Write-only; assigning a new array triggers the rebuild.
            /// </summary>
            public StoryModel[] Stories
            {
                set
                {
                    _items = value;
                    NotifyDataSetChanged();
                }
            }
        }
    }
}
