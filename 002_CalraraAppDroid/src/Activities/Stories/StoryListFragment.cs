/*
 * Shows stories in a swipe-to-refresh list and sends row actions to the detail, playback, download
 * and edit screens. OnCreateView builds a new presenter with its own detail cache, an empty list
 * adapter, and a local broadcast receiver that asks the presenter to refresh when story data
 * changes. OnStart subscribes the refresh and adapter events and attaches this fragment as the
 * presenter's view; OnStop undoes both, and OnDestroy disposes the presenter. Story arrays arrive
 * in OnDataChanged, which switches between the list and the empty text. When the layout has a
 * detail container, an item click shows the details beside the list instead of opening an
 * activity.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Calrara.App.Presenters;
using Calrara.App.Services;
using Calrara.Sdk.Models.V1;
using Calrara.App.Droid.Activities.Cam;
using Calrara.App.Droid.Helpers;
using Android.Content;
using Google.Android.Material.Snackbar;
using Android.Views;
using Android.Widget;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.SwipeRefreshLayout.Widget;
using Microsoft.Extensions.DependencyInjection;
using System.IO;

namespace Calrara.App.Droid.Activities.Stories
{
    public class StoryListFragment : Fragment, IStoryListView, IFragmentVisible
    {

        private const string TAG = "CALRARA StoryListFragment";

        private IStoryListPresenter _storyPresenter { get; set; }

        private SimpleStoryRecyclerViewAdapter _itemsAdapter;
        private RecyclerView _recyclerView;
        private SwipeRefreshLayout _refreshLayout;
        private ProgressBar _progressBar;
        private TextView _emptyTextView;
        private bool _isTwoPane;
        private StoryDetailPresenterCache _storyDetailCache;
        private StoryListBroadcastReceiver dataChangedReceiver;

        /// <summary>
        /// The fragment is created with an empty argument bundle so that Arguments is not null.
        /// </summary>
        public static StoryListFragment NewInstance()
        {
            StoryListFragment fragment = new StoryListFragment();
            fragment.Arguments = new Bundle();
            return fragment;
        }


        public override Android.Views.View OnCreateView(
            Android.Views.LayoutInflater inflater, 
            Android.Views.ViewGroup container, 
            Bundle savedInstanceState)
        {
            var itemsValues = new StoryDetailsModel[0];
            _storyDetailCache = new StoryDetailPresenterCache();
            // Each view creation builds a new presenter and cache that replace any earlier ones.
            _storyPresenter = new StoryListPresenter(_storyDetailCache);

            View view = inflater.Inflate(Resource.Layout.fragment_things, container, false);

            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.simple_story_list);
            // The list starts empty, and rows appear once the presenter delivers data.
            SetupRecyclerView(_recyclerView, itemsValues);

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.storyListProgressBar);
            _emptyTextView = view.FindViewById<TextView>(Resource.Id.emptyTextView);

            _refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.storyListSwipeRefresh);
            _refreshLayout.SetColorSchemeResources(Resource.Color.accentColor);
            // Two-pane mode depends on the layout: only a layout that has the detail container
            // sets it.
            if (view.FindViewById<FrameLayout>(Resource.Id.storyDetailContainer) != null)
                _isTwoPane = true;

            dataChangedReceiver = new StoryListBroadcastReceiver();
            dataChangedReceiver.StoryPresenter = _storyPresenter;
            // Registered with the local broadcast manager on the application context, so only
            // in-app broadcasts with the story-data-changed action trigger a refresh. It is
            // unregistered in OnDestroyView.
            LocalBroadcastManager.GetInstance(Android.App.Application.Context).RegisterReceiver(dataChangedReceiver, new IntentFilter("org.calrara.reader.storyDataChanged"));

            return view;

        }

        public override void OnDestroyView()
        {
            // Pairs with the registration in OnCreateView, so the receiver of a destroyed view
            // stops refreshing the presenter.
            LocalBroadcastManager.GetInstance(Android.App.Application.Context).UnregisterReceiver(dataChangedReceiver);
            base.OnDestroyView();
        }

        private void SetupRecyclerView(RecyclerView recyclerView, StoryDetailsModel[] items)
        {
            _itemsAdapter = new SimpleStoryRecyclerViewAdapter(Activity, items, _isTwoPane);
            recyclerView.SetAdapter(_itemsAdapter);
        }

        public override async void OnStart()
        {
            base.OnStart();
            _refreshLayout.Refresh += Refresher_Refresh;
            // These handlers are attached here and detached in OnStop, matching the presenter's
            // attach and detach.
            _itemsAdapter.ItemClick += Adapter_ItemClick;
            _itemsAdapter.UpperButtonClick += Adapter_DownloadOrViewButtonClick;
            _itemsAdapter.LowerButtonClick += Adapter_EditButtonClick;

            await _storyPresenter.AttachViewAsync(this);

        }

        public override void OnStop()
        {
            _storyPresenter.DetachView();
            _refreshLayout.Refresh -= Refresher_Refresh;
            _itemsAdapter.ItemClick -= Adapter_ItemClick;
            _itemsAdapter.UpperButtonClick -= Adapter_DownloadOrViewButtonClick;
            _itemsAdapter.LowerButtonClick -= Adapter_EditButtonClick;
            base.OnStop();
        }


        public override void OnDestroy()
        {
            if (_storyPresenter != null)
            {
                _storyPresenter.Dispose();
                _storyPresenter = null;
            }
            base.OnDestroy();
        }


        private void Adapter_ItemClick(object sender, RecyclerClickEventArgs e)
        {
            // The tag is the story id string that the adapter set when it bound the row.
            string itemId = (string)e.View.Tag;
            if (_isTwoPane)
            {
                ShowSecondPaneFragmentForId(itemId);
            }
            else
            {
                Intent intent = new Intent(Context, typeof(StoryDetailActivity));
                intent.PutExtra("item_id", itemId);
                // The detail activity reads this value under its spotlight argument key.
                intent.PutExtra("is_spotlight", IsSpotlightListView());
                Context.StartActivity(intent);
            }

        }

        private void RemoveSecondPaneItem(string itemID)
        {
            // Detail fragments are tagged with their story id when shown, so the id finds them
            // here.
            var fragment = ChildFragmentManager.FindFragmentByTag(itemID);
            if (fragment != null)
            {
                ChildFragmentManager
                .BeginTransaction()
                .Remove(fragment)
                .Commit();
            }
        }

        private void ShowSecondPaneFragmentForId(string itemId)
        {
            Bundle arguments = new Bundle();
            arguments.PutString("item_id", itemId);
            StoryDetailFragment fragment = new StoryDetailFragment();
            fragment.Arguments = arguments;
            // Replace removes any detail fragment already in the container and tags the new one
            // with the story id.
            ChildFragmentManager
                .BeginTransaction()
                .Replace(Resource.Id.storyDetailContainer, fragment, itemId)
                .Commit();
        }

        private void Adapter_DownloadOrViewButtonClick(object sender, RecyclerClickEventArgs e)
        {
            string storyId = (string)e.View.Tag;

            // The story's video file marks a downloaded video; the adapter uses the same
            // check to choose the play or download icon.
            if (File.Exists(CameraHelperStatic.GetTmpOutputImageFilePath(storyId, Constants.MEDIA_TYPE_VIDEO)))
            {
                Intent intent = new Intent(
                    Android.App.Application.Context, typeof(VideoPlaybackActivity));
                intent.PutExtra("item_id", storyId);
                StartActivity(intent);
            }
            else
            {
                // The download starts without being awaited, and the row is bound again at once,
                // so its icon shows the file state at that moment.
                _storyPresenter.DownloadStoryAsync(_itemsAdapter.Stories[e.Position]);
                _itemsAdapter.NotifyItemChanged(e.Position);
            }
        }

        private void Adapter_EditButtonClick(object sender, RecyclerClickEventArgs e)
        {
            string itemId = (string)e.View.Tag;
            Intent intent = new Intent(Context, typeof(StoryEditActivity));
            intent.PutExtra("item_id", itemId);
            // These are the same extras the detail activity's edit button sets, without the video
            // paths.
            intent.PutExtra("has_been_uploaded", true);
            StartActivity(intent);
        }


        private async void Refresher_Refresh(object sender, EventArgs e)
        {
            // The swipe spinner follows OnRefreshing, which sets the layout's refreshing state.
            await _storyPresenter.RefreshAsync();
        }


        /// <summary>
        /// Nothing happens on becoming visible; data loads when the presenter is attached in
        /// OnStart.
        /// </summary>
        public void BecameVisible()
        {
        }

        public void OnError(int error)
        {
            // Maps the presenter's error code to a string resource and shows it for a long
            // duration, anchored to the refresh layout.
            IStringResolver stringResolver = App.Container.GetService<IStringResolver>();
            var errorMessageID = stringResolver.ResolveStringID(error);
            Snackbar.Make(_refreshLayout, errorMessageID, Snackbar.LengthLong).Show();
        }

        public void OnUnauthorized()
        {
            // The login screen opens with the task above it cleared, and then the host activity
            // finishes.
            var loginIntent = new Intent(Activity, typeof(AuthActivity));
            loginIntent.AddFlags(ActivityFlags.ClearTop);
            loginIntent.AddFlags(ActivityFlags.SingleTop);
            StartActivity(loginIntent);
            Activity.Finish();
        }

        public void OnLoading(bool loading)
        {
            if (loading)
            {
                // During a full load the whole refresh layout, list included, is hidden behind the
                // progress bar; the swipe spinner is used only for refreshes.
                _refreshLayout.Visibility = Android.Views.ViewStates.Gone;
                _progressBar.Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                _refreshLayout.Visibility = Android.Views.ViewStates.Visible;
                _progressBar.Visibility = Android.Views.ViewStates.Gone;
            }
        }

        public void OnRefreshing(bool refreshing)
        {
            _refreshLayout.Refreshing = refreshing;
        }

        /// <summary>
        /// Null and empty both show the empty text, and the adapter gets an empty array for null,
        /// since its ItemCount reads the array's Length.
        /// </summary>
        public void OnDataChanged(StoryDetailsModel[] values)
        {
            // For example, a null array and a zero-length array both hide the list and show the
            // empty text.
            if (values == null || values.Length == 0)
            {
                _recyclerView.Visibility = Android.Views.ViewStates.Gone;
                _emptyTextView.Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                _recyclerView.Visibility = Android.Views.ViewStates.Visible;
                _emptyTextView.Visibility = Android.Views.ViewStates.Gone;
            }

            _itemsAdapter.Stories = values ?? new StoryDetailsModel[0];
        }

        public bool IsSpotlightListView()
        {
            // True only for the SpotlightStoryListFragment subclass; a plain instance reports
            // false.
            return (this is SpotlightStoryListFragment);
        }

    }
}
