/*
 * Shows stories one per page in a view pager, each page a StoryDetailFragment built from a story
 * id. OnCreate sets up the views, an empty pager adapter and a story list presenter. OnStart wires
 * the button and page events and attaches this activity as the presenter's view, and OnStop undoes
 * both. Story arrays arrive through OnDataChanged, which hands the same array to the pager adapter
 * and moves once to the story named by the launching intent. The floating button opens the editor
 * for the selected page, which is tracked in _currentPosition.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Models.View;
using Calrara.App.Presenters;
using Calrara.App.Services;
using Calrara.Sdk.Models.V1;
using Android.Content;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Snackbar;
using AndroidX.Core.App;


namespace Calrara.App.Droid.Activities.Stories
{
    [Android.App.Activity]
    public class StoryDetailActivity : BaseActivity, IStoryListView
    {
        /// <summary>
        /// Intent extra key for the spotlight flag; the story list fragment uses the same key when
        /// it opens this activity.
        /// </summary>
        public const string ARG_IS_SPOTLIGHT = "is_spotlight";
        private ProgressBar _progressBar;
        private FloatingActionButton _fab;
        private IStringResolver _stringResolver;
        private ViewPager _pager;
        ScreenSlidePagerAdapter _pagerAdapter;
        IStoryListPresenter _storyListPresenter;
        private string _initialItemId;
        private StoryModel[] _stories;
        /// <summary>
        /// A value of -1 means no page is known yet, and the edit button does nothing until a page
        /// is selected or the initial story is found.
        /// </summary>
        private int _currentPosition = -1;
        protected override int LayoutResource => Resource.Layout.activity_detail;
        private bool _isSpotlight;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _stringResolver = App.Container.GetService<IStringResolver>();

            if (this.Intent != null)
            {
                _isSpotlight = this.Intent.GetBooleanExtra(ARG_IS_SPOTLIGHT, false);
            }

            SupportActionBar?.SetDisplayHomeAsUpEnabled(true);
            _fab = FindViewById<FloatingActionButton>(Resource.Id.fab);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.storyListProgressBar);

            // Starts with an empty array so the pager and the button's bounds check work before
            // any data arrives.
            _stories = new StoryModel[0];
            _pager = FindViewById<ViewPager>(Resource.Id.pager);
            _pagerAdapter = new ScreenSlidePagerAdapter(SupportFragmentManager, _stories);
            _pager.Adapter = _pagerAdapter;

            StoryDetailPresenterCache storyDetailCache = new StoryDetailPresenterCache();
            _storyListPresenter = new StoryListPresenter(storyDetailCache);
            
            // The launching item id is read only on a fresh start. After recreation it stays null,
            // so new data does not force the pager back to that story.
            if (savedInstanceState == null)
            {
                _initialItemId = this.Intent.GetStringExtra("item_id");
            }
        }

        protected override void OnDestroy()
        {
            // The presenter is disposed and cleared here because OnStop only detaches the view.
            if (_storyListPresenter != null)
            {
                _storyListPresenter.Dispose();
                _storyListPresenter = null;
            }

            base.OnDestroy();
        }

        protected override async void OnStart()
        {
            base.OnStart();
            // These handlers are added here and removed in OnStop, so each start and stop cycle
            // leaves one subscription of each.
            _fab.Click += FloatingActionButton_ClickAsync;
            _pager.PageSelected += ViewPager_PageSelected;
            this.SetToolbarColor(App.isGuestMode);
            // OnStart returns before attaching finishes, and the view callbacks update the screen
            // as results arrive.
            await _storyListPresenter.AttachViewAsync(this);
        }

        protected override void OnStop()
        {
            _storyListPresenter.DetachView();
            _fab.Click -= FloatingActionButton_ClickAsync;
            _pager.PageSelected -= ViewPager_PageSelected;
            base.OnStop();
        }

        private async void FloatingActionButton_ClickAsync(object sender, EventArgs e)
        {
            // The bounds check also covers the starting -1 and an array that shrank after a
            // reload.
            if (_currentPosition < _stories.Length && _currentPosition >= 0)
            {
                var storyId = _stories[_currentPosition].id;
                var videoImageId = _stories[_currentPosition].video_image_id;
                var title = _stories[_currentPosition].title;
                var description = _stories[_currentPosition].description;
                Intent intent = new Intent(this, typeof(StoryEditActivity));
                intent.PutExtra("item_id", storyId.ToString());
                // The editor is always told that a story opened from here has been uploaded.
                intent.PutExtra("has_been_uploaded", true);
                // Video extras are added only when the story has a video image id and the fetched
                // video has a non-blank book path. Title and description are then added only if
                // they are not blank.
                if (videoImageId.HasValue)
                {
                    var video = await _storyListPresenter.GetVideoForStoryAsync(storyId.ToString());

                    if (video != null && !string.IsNullOrWhiteSpace(video.book_path))
                    {
                        intent.PutExtra("resource_path", video.book_path);
                        intent.PutExtra("file_path", video.content_file);
                        if (!string.IsNullOrWhiteSpace(title))
                        {
                            intent.PutExtra("title", title);
                        }
                        if (!string.IsNullOrWhiteSpace(description))
                        {
                            intent.PutExtra("description", description);
                        }
                    }
                }
                this.StartActivity(intent);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var id = item.ItemId;
            if (id == Android.Resource.Id.Home)
            {
                // Up navigation goes to MainActivity explicitly.
                NavUtils.NavigateUpTo(this, new Intent(this, typeof(MainActivity)));
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        private void ViewPager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            _currentPosition = e.Position;
        }

        public void OnError(int error)
        {
            var errorMessageID = _stringResolver.ResolveStringID(error);
            // Shows the string resolved from the presenter's error code, anchored to the pager.
            Snackbar.Make(_pager, errorMessageID, Snackbar.LengthLong).Show();
        }

        public void OnUnauthorized()
        {
            var loginIntent = new Intent(this, typeof(AuthActivity));
            // With ClearTop and SingleTop, an AuthActivity already in the task is reused and the
            // activities above it are removed; this activity then finishes.
            loginIntent.AddFlags(ActivityFlags.ClearTop);
            loginIntent.AddFlags(ActivityFlags.SingleTop);
            StartActivity(loginIntent);
            Finish();
        }

        public void OnLoading(bool loading)
        {
            if (loading)
            {
                // Invisible, not Gone, keeps the pager's layout space while the progress bar
                // shows.
                _pager.Visibility = Android.Views.ViewStates.Invisible;
                _progressBar.Visibility = ViewStates.Visible;
            }
            else
            {
                _pager.Visibility = Android.Views.ViewStates.Visible;
                _progressBar.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// This screen has no refresh indicator, so the refreshing state is ignored.
        /// </summary>
        public void OnRefreshing(bool refreshing)
        {
        }
        
        public void OnDataChanged(StoryDetailsModel[] values)
        {
            // The activity and the adapter hold the same array, so a pager position indexes
            // _stories directly.
            _pagerAdapter.Stories = _stories = values;
            if (!String.IsNullOrWhiteSpace(_initialItemId))
            {
                // Not found gives -1, which leaves the pager on its current page. Once found, the id
                // is cleared so a later reload keeps the page the user swiped to.
                _currentPosition = _stories.FindIndex(s => s.id.ToString() == _initialItemId);
                if (_currentPosition >= 0 && _currentPosition < _stories.Length)
                {
                    _pager.SetCurrentItem(_currentPosition, false);
                    _initialItemId = null;
                }
            }
        }

        public bool IsSpotlightListView()
        {
            // The value comes from the intent extra read in OnCreate and is false when the extra
            // is absent.
            return _isSpotlight;
        }

        /// <summary>
        /// Builds one detail fragment per story, and FragmentStatePagerAdapter keeps the state of
        /// pages that leave the screen.
        /// </summary>
        private class ScreenSlidePagerAdapter : FragmentStatePagerAdapter
        {
            private StoryModel[] _items;

            public ScreenSlidePagerAdapter(FragmentManager fm, StoryModel[] items) : base(fm)
            {
                _items = items;
            }

            public override int Count => _items.Length;


            public override Fragment GetItem(int position)
            {
                StoryModel content = _items[position];
                Bundle arguments = new Bundle();
                // The fragment's only argument is the story id.
                arguments.PutString("item_id", content.id.ToString());
                Fragment fragment = new StoryDetailFragment();
                fragment.Arguments = arguments;
                return fragment;

            }

            public override int GetItemPosition(Java.Lang.Object @object)
            {
                // Returning PositionNone marks every existing page as gone. After
                // NotifyDataSetChanged the pager then rebuilds all pages from the new array
                // instead of keeping fragments for old positions.
                return PositionNone;
            }

            public StoryModel[] Stories
            {
                // Write-only; a new array triggers a full page rebuild through GetItemPosition.
                set
                {
                    _items = value;
                    NotifyDataSetChanged();
                }
            }


        }
    }
}
