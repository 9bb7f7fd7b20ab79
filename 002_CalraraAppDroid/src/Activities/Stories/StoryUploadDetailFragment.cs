/*
 * Shows one story's title, description, upload status, camera image and video thumbnail, and sets
 * the host activity's collapsing toolbar title to this story while it is the page in view. The
 * story id comes from the fragment arguments. A presenter built per view in OnViewCreated is
 * attached in OnStart, detached in OnStop and disposed in OnDestroyView, and it answers through
 * OnLoading, OnDataLoaded, OnStatusDataLoaded and OnError. Because a pager also builds
 * neighbouring pages, the title is written only while UserVisibleHint is true, either when data
 * arrives or later, through OnVisible, from OnResume or the hint setter.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using Android.Graphics;
using Google.Android.Material.AppBar;
using Google.Android.Material.Snackbar;
using Fragment = AndroidX.Fragment.App.Fragment;
using Calrara.App.Droid.Helpers;
using Calrara.App.Models.View;
using Calrara.App.Presenters;
using Calrara.App.Services;

namespace Calrara.App.Droid.Activities.Stories
{
    public class StoryUploadDetailFragment : Fragment, IStoryUploadDetailView
    {
        private const string TAG = "CALRARA StoryUploadDetailFragment";

        /// <summary>
        /// The same key the pager adapter uses for the arguments, and the extra key
        /// VideoPlaybackActivity receives.
        /// </summary>
        public const string ARG_ITEM_ID = "item_id";

        private FrameLayout _storyDetailLayout;
        private NestedScrollView _storyDetailView;
        private ProgressBar _progressBar;
        private ImageView _iconImageView;
        private ImageView _videoThumbNailView;
        private TextView _titleTextView;
        private TextView _descriptionTextView;
        private TextView _statusTextView;

        private IStoryUploadDetailPresenter _storyUploadDetailPresenter;
        private string _storyId;
        /// <summary>
        /// Kept so OnVisible can set the title when the page comes into view after its data has
        /// loaded.
        /// </summary>
        private StoryUploadModel _storyModel;

        /// <summary>
        /// Android recreates fragments through this parameterless constructor, which is why the
        /// story id travels in Arguments.
        /// </summary>
        public StoryUploadDetailFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (Arguments.ContainsKey(ARG_ITEM_ID))
            {
                _storyId = Arguments.GetString(ARG_ITEM_ID);
            }
            else
            {
                // Without an id, _storyId stays null and OnStatusDataLoaded ignores every status
                // list.
                Log.Error(TAG, "Expected story ID");
            }

        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var cache = new StoryUploadDetailPresenterCache();
            // Built here rather than in OnCreate so its life matches the view it updates;
            // OnDestroyView disposes it.
            _storyUploadDetailPresenter = new StoryUploadDetailPresenter(cache, _storyId);
        }

        public override void OnDestroyView()
        {
            if (_storyUploadDetailPresenter != null)
            {
                _storyUploadDetailPresenter.Dispose();
                _storyUploadDetailPresenter = null;
            }

            base.OnDestroyView();
        }

        public override async void OnStart()
        {
            base.OnStart();

            await _storyUploadDetailPresenter?.AttachViewAsync(this);
        }

        void VideoThumbNailView_Click(object sender, EventArgs e)
        {
            // The story id is passed on so the playback screen can find this story's video.
            var intent = new Intent(Android.App.Application.Context, typeof(Calrara.App.Droid.Activities.Cam.VideoPlaybackActivity));
            intent.PutExtra(StoryUploadDetailFragment.ARG_ITEM_ID, _storyId);
            StartActivity(intent);
        }

        public override void OnStop()
        {
            _storyUploadDetailPresenter?.DetachView();
            base.OnStop();
        }

        public override void OnResume()
        {
            base.OnResume();
            Log.Debug(TAG, "OnResume");

            // Handles a page that was already marked visible before it resumed; the setter below
            // handles a hint that arrives after resume.
            if (UserVisibleHint)
                OnVisible();
        }

        public override bool UserVisibleHint
        {
            set
            {
                base.UserVisibleHint = value;
                Log.Debug(TAG, "setUserVisibleHint");

                // IsResumed keeps the host toolbar untouched before the fragment resumes; OnResume
                // picks up that case instead.
                if (value && IsResumed)
                    OnVisible();
            }
        }

        private void OnVisible()
        {
            // Set title directly since its delayed otherwise
            if (_storyModel != null)
            {
                // The toolbar belongs to the host activity, so it is looked up there and skipped
                // if the layout has none.
                var collapsingToolbarLayout = Activity.FindViewById<CollapsingToolbarLayout>(Resource.Id.toolbar_layout);
                if (collapsingToolbarLayout != null)
                {
                    collapsingToolbarLayout.Title = _storyModel.title;
                    Log.Debug(TAG, $"Title: {_storyModel.title}");
                }
            }
            else
            {
                Log.Debug(TAG, $"Story title delayed");
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.fragment_story_upload_detail, container, false);

            _storyDetailLayout = rootView.FindViewById<FrameLayout>(Resource.Id.story_detail_layout);
            _storyDetailView = rootView.FindViewById<NestedScrollView>(Resource.Id.story_detail_view);
            _progressBar = rootView.FindViewById<ProgressBar>(Resource.Id.progress);

            _iconImageView = rootView.FindViewById<ImageView>(Resource.Id.icon);
            _videoThumbNailView = rootView.FindViewById<ImageView>(Resource.Id.image);

            _titleTextView = rootView.FindViewById<TextView>(Resource.Id.title);
            _descriptionTextView = rootView.FindViewById<TextView>(Resource.Id.description);
            _statusTextView = rootView.FindViewById<TextView>(Resource.Id.status);

            return rootView;
        }

        public void OnError(int error)
        {
            var stringResolver = App.Container.GetService<IStringResolver>();
            int resId = stringResolver.ResolveStringID(error);

            // Anchored on the detail frame so the message appears on this page.
            Google.Android.Material.Snackbar.Snackbar.Make(_storyDetailLayout, resId, Snackbar.LengthLong)
                .Show();
        }

        public void OnLoading(bool loading)
        {
            if (loading)
            {
                _storyDetailView.Visibility = ViewStates.Gone;
                _progressBar.Visibility = ViewStates.Visible;
            }
            else
            {
                _storyDetailView.Visibility = ViewStates.Visible;
                _progressBar.Visibility = ViewStates.Gone;
            }
        }

        public void OnStatusDataLoaded(StoryUploadModel[] stories)
        {
            // Every entry whose id string equals _storyId sets the status, so with duplicates the
            // last one wins and no match leaves the current text.
            if (_storyId != null)
            {
                foreach (var story in stories)
                {
                    if (story.id.ToString().Equals(_storyId))
                    {
                        _statusTextView.Text = story.upload_status;
                    }
                }
            }
        }

        public void OnDataLoaded(StoryUploadModel story)
        {
            _storyModel = story;

            // These fields are filled whether or not the page is visible; only the toolbar title
            // waits for visibility.
            _titleTextView.Text = story.title;
            _descriptionTextView.Text = story.description;
            _statusTextView.Text = story.upload_status;

            // The media types passed to the CameraHelperStatic calls pick which stored image is
            // read for the story.
            var bitmap = CameraHelperStatic.GetThumbnailBitmap(_storyId, Constants.MEDIA_TYPE_IMAGE);

            // There's always a camera image, but the video image might not be downloaded yet for web stories.
            if (bitmap != null)
            {
                _iconImageView.SetImageBitmap(bitmap);
            }
            else
            {
                _iconImageView.SetImageResource(Resource.Drawable.placeholder_camera);
            }
            
            var videoBitmap = CameraHelperStatic.GetVideoBitmap(_storyId, Constants.MEDIA_TYPE_VIDEO);

            // With no video bitmap yet nothing changes here, so playback isn't offered until a
            // load finds one.
            if (videoBitmap != null)
            {
                _videoThumbNailView.SetImageBitmap(videoBitmap);
                // Removing before adding keeps a single handler when data loads more than once, so
                // one tap opens playback once.
                _videoThumbNailView.Click -= VideoThumbNailView_Click;
                _videoThumbNailView.Click += VideoThumbNailView_Click;
            }

            // Set title directly since its delayed by a frame from the load
            var collapsingToolbarLayout = Activity.FindViewById<CollapsingToolbarLayout>(Resource.Id.toolbar_layout);
            // Off-screen pages skip this; OnVisible sets the title from _storyModel when they come
            // into view.
            if (collapsingToolbarLayout != null && UserVisibleHint)
            {
                collapsingToolbarLayout.Title = _storyModel.title;
                Log.Debug(TAG, $"Title after load: {_storyModel.title}");
            }
        }
    }
}
