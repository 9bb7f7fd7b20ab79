/*
 * Shows one story, chosen by the id in the fragment arguments. A fresh presenter is built in
 * OnViewCreated, attached in OnStart, detached in OnStop and disposed in OnDestroyView. The
 * presenter reports back through OnLoading, OnDataLoaded and OnError. OnDataLoaded picks which
 * buttons show, based on whether the story's video file is on the device and whether the stored
 * account id matches the story's creator. The host activity's collapsing toolbar gets the story
 * title only while the fragment is visible. That happens at load time, or later through OnVisible
 * once data has arrived.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using Google.Android.Material.AppBar;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Snackbar;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Droid.Activities.Cam;
using Calrara.App.Helpers;
using Calrara.App.Presenters;
using Calrara.App.Services;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Droid.Activities.Stories
{
    using System.IO;

    public class StoryDetailFragment : AndroidX.Fragment.App.Fragment, IStoryDetailView
    {
        private NestedScrollView _storyDetailView;
        private ProgressBar _progressBar;
        private ImageView _iconImageView;
        private TextView _titleTextView;
        private TextView _fileSizeTextView;
        private TextView _descriptionTextView;
        private TextView _creatorTextView;
        private TextView _uploadDateTextView;
        private ImageButton _videoPlaybackButton;
        private ImageButton _videoDownloadButton;
        private Button _videoDeleteButton;
        private FloatingActionButton _fab;
        private ImageButton _storyDetailEditButton;

        private const string TAG = "CALRARA StoryDetailFragment";

        /// <summary>
        /// The same key reads this fragment's argument and passes the story id to each activity
        /// launched from here.
        /// </summary>
        public const string ARG_ITEM_ID = "item_id";

        private IStoryDetailPresenter _storyDetailPresenter;
        private string _storyId;
        /// <summary>
        /// Null until OnDataLoaded runs. OnVisible uses it to tell whether the title can be shown
        /// yet.
        /// </summary>
        private StoryDetailsModel _storyModel;
        private Button _sharedContactsButton;

        /// <summary>
        /// Mandatory empty constructor for the fragment manager to instantiate the
        /// fragment (e.g. upon screen orientation changes).
        /// </summary>
        public StoryDetailFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Arguments is read without a null check. When the key is absent, only an error is
            // logged, and _storyId stays null when it reaches the presenter.
            if (Arguments.ContainsKey(ARG_ITEM_ID))
            {
                _storyId = Arguments.GetString(ARG_ITEM_ID);
            }
            else
            {
                Android.Util.Log.Error(TAG, $"Expected story ID");
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // A new cache and presenter are made each time the view is created. OnDestroyView
            // disposes them, so the two stay paired across view rebuilds.
            var cache = new StoryDetailPresenterCache();
            _storyDetailPresenter = new StoryDetailPresenter(cache, _storyId);
        }

        public override void OnDestroyView()
        {
            if (_storyDetailPresenter != null)
            {
                _storyDetailPresenter.Dispose();
                _storyDetailPresenter = null;
            }

            base.OnDestroyView();
        }

        public override async void OnStart()
        {
            base.OnStart();

            // These views come from OnCreateView, which runs before OnStart. Handlers are added
            // here and removed in OnStop, so they are never doubled.
            _videoPlaybackButton.Click += VideoPlayButton_Click;
            if (_storyDetailEditButton != null)
            {
                _storyDetailEditButton.Click += StoryDetailEditButton_Click;
            }
            _videoDownloadButton.Click += VideoDownloadButton_Click;
            _videoDeleteButton.Click += VideoDeleteButton_Click;
            _sharedContactsButton.Click += SharedContactButton_Click;

            // Attaching comes after the handlers are wired, so the buttons respond while the data
            // is loading.
            await _storyDetailPresenter.AttachViewAsync(this);
        }

        private void VideoPlayButton_Click(object sender, EventArgs e)
        {
            var intent = new Android.Content.Intent(
                Android.App.Application.Context, typeof(VideoPlaybackActivity));

            intent.PutExtra(ARG_ITEM_ID, _storyId);

            StartActivity(intent);
        }

        private void VideoDownloadButton_Click(object sender, EventArgs e)
        {
            _storyDetailPresenter.DownloadVideo();
        }

        private void VideoDeleteButton_Click(object sender, EventArgs e)
        {
            _storyDetailPresenter.DeleteLocalVideoFile();
        }
        
        private void StoryDetailEditButton_Click(object sender, EventArgs e)
        {
            var intent = new Android.Content.Intent(
                Android.App.Application.Context, typeof(StoryEditActivity));

            intent.PutExtra(ARG_ITEM_ID, _storyId);

            StartActivity(intent);
        }

        private void SharedContactButton_Click(object sender, EventArgs e)
        {
            var intent = new Android.Content.Intent(
                this.Context, typeof(ContactListActivity));

            intent.PutExtra(ARG_ITEM_ID, _storyId);
            // The contact list gets the story id and is_editable set to false.
            intent.PutExtra("is_editable", false);

            StartActivity(intent);
        }

        public override void OnStop()
        {
            _storyDetailPresenter.DetachView();

            _videoPlaybackButton.Click -= VideoPlayButton_Click;
            if (_storyDetailEditButton != null)
            {
                _storyDetailEditButton.Click -= StoryDetailEditButton_Click;
            }
            _videoDownloadButton.Click -= VideoDownloadButton_Click;
            _videoDeleteButton.Click -= VideoDeleteButton_Click;
            _sharedContactsButton.Click -= SharedContactButton_Click;

            base.OnStop();
        }

        public override void OnResume()
        {
            base.OnResume();
            Android.Util.Log.Debug(TAG, "OnResume");

            // Visibility can arrive in either order. Resuming while already marked visible, or
            // being marked visible while already resumed, both lead to OnVisible.
            if (UserVisibleHint)
            {
                OnVisible();
            }
        }

        public override bool UserVisibleHint
        {
            set
            {
                base.UserVisibleHint = value;
                Android.Util.Log.Debug(TAG, "setUserVisibleHint");

                if (value && IsResumed)
                {
                    OnVisible();
                }
            }
        }

        /// <summary>
        /// Before data loads only a log line is written. OnDataLoaded then sets the title itself
        /// when the fragment is visible.
        /// </summary>
        private void OnVisible()
        {
            if (_storyModel != null)
            {
                var toolBarLayout = Activity.FindViewById<CollapsingToolbarLayout>(Resource.Id.toolbar_layout);

                if (toolBarLayout != null)
                {
                    toolBarLayout.Title = _storyModel.title;
                    Android.Util.Log.Debug(TAG, "Title: " + _storyModel.title);
                }
            }
            else
            {
                Android.Util.Log.Debug(TAG, "Story title delayed");
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_story_detail, container, false);

            _storyDetailView = view.FindViewById<NestedScrollView>(Resource.Id.storyDetailViewScrollView);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            _iconImageView = view.FindViewById<ImageView>(Resource.Id.storyDetailCaptureImageImageView);
            _titleTextView = view.FindViewById<TextView>(Resource.Id.storyDetailTitleTextView);
            _descriptionTextView = view.FindViewById<TextView>(Resource.Id.storyDetailDescriptionTextView);
            _fileSizeTextView = view.FindViewById<TextView>(Resource.Id.storyDetailFileSizeTextView);
            _creatorTextView = view.FindViewById<TextView>(Resource.Id.storyDetailCreatorTextView);
            _uploadDateTextView = view.FindViewById<TextView>(Resource.Id.storyDetailUploadDateTextView);
            _videoPlaybackButton = view.FindViewById<ImageButton>(Resource.Id.storyDetailViewVideoPlaybackImageButton);
            _videoDownloadButton = view.FindViewById<ImageButton>(Resource.Id.storyMetaViewDownloadVideoImageButton);
            _videoDeleteButton = view.FindViewById<Button>(Resource.Id.storyMetaViewDeleteVideoButton);
            _sharedContactsButton = view.FindViewById<Button>(Resource.Id.storyDetailViewSharedContactsButton);

            return view;
        }

        public void OnError(int error)
        {
            var resolver = App.Container.GetService<IStringResolver>();

            // The presenter's error code is mapped to a string resource id, which the Snackbar
            // displays.
            var safeErrorMessageId = resolver.ResolveStringID(error);
            var errorSnackbar = Snackbar.Make(
                _storyDetailView, safeErrorMessageId, Snackbar.LengthLong);

            errorSnackbar.Show();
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

        public void OnDataLoaded(StoryDetailsModel story)
        {
            _storyModel = story;
            _titleTextView.Text = story.title;
            _descriptionTextView.Text = story.description;
            // The labels are fixed English text. The date shows the full month name, formatted by
            // the current culture.
            _creatorTextView.Text = $"Uploaded By:\n{story.account.first_name} {story.account.last_name}";
            _uploadDateTextView.Text = $"Uploaded:\n{story.created.ToString("MMMM dd yyyy", CultureInfo.CurrentCulture)}";

            // The story's image, or a bundled placeholder image when it is absent.
            var bitmap = CameraHelperStatic.GetThumbnailBitmap(_storyId, MediaTypes.MEDIA_TYPE_IMAGE);
            if (bitmap != null)
            {
                _iconImageView.SetImageBitmap(bitmap);
            }
            else
            {
                _iconImageView.SetImageResource(Resource.Drawable.cameraimage);
            }

            // Only visible when you are the story creator
            if (_storyModel.account_id.ToString() == KeyValueStoreFactory.EditGroup("CalraraPrefs").Get("AccountId"))
            {
                if (_storyDetailEditButton != null)
                {
                    _storyDetailEditButton.Visibility = ViewStates.Visible;
                }
            }

            // Video is on device
            var fileName = CameraHelperStatic.GetTmpOutputImageFilePath(_storyId, MediaTypes.MEDIA_TYPE_VIDEO);

            // A video file on the device offers play, delete and the file size. Without it, only
            // download can show.
            if (File.Exists(fileName))
            {
                _videoPlaybackButton.Visibility = ViewStates.Visible; // Play Video
                _videoDeleteButton.Visibility = ViewStates.Visible; // Delete video
                _videoDownloadButton.Visibility = ViewStates.Gone; // Download video
                _fileSizeTextView.Visibility = ViewStates.Visible; // File size

                var bookPath = CameraHelperStatic.GetTmpOutputImageFilePath(_storyId, MediaTypes.MEDIA_TYPE_E_BOOK);
                if (File.Exists(bookPath))
                    {
                    // With the e-book present, the size shown is the sum of both files. For
                    // example, 3 MB plus 1 MB is shown as 4 MB.
                    var fileLength = new FileInfo(fileName).Length + new FileInfo(bookPath).Length;
                    _fileSizeTextView.Text = $"File Size: {CameraHelperStatic.GetFormattedFileSize(fileLength)}";
                }
                else
                {
                    // Without the e-book file, the size shown covers the video alone.
                    _fileSizeTextView.Text = $"File Size: {CameraHelperStatic.GetFormattedFileSizeByPath(fileName)}";
                }
            }
            else // Video not on device
            {
                _videoPlaybackButton.Visibility = ViewStates.Gone;
                _videoDeleteButton.Visibility = ViewStates.Gone;
                // A null or empty download URL hides the download button too, leaving no video
                // action at all.
                _videoDownloadButton.Visibility = string.IsNullOrEmpty(story.video_download_url) ? ViewStates.Gone : ViewStates.Visible;
                _fileSizeTextView.Visibility = ViewStates.Gone;
            }

            var toolBarLayout = Activity.FindViewById<CollapsingToolbarLayout>(Resource.Id.toolbar_layout);

            // When the fragment is not visible, the title is left alone here and set later by
            // OnVisible.
            if (toolBarLayout != null && UserVisibleHint)
            {
                toolBarLayout.Title = _storyModel.title;
                Android.Util.Log.Debug(TAG, "Title after load: " + _storyModel.title);
            }

            // The floating button belongs to the host activity. It is only ever shown here, never
            // hidden, and only for the creator while the internet is connected.
            _fab = Activity.FindViewById<FloatingActionButton>(Resource.Id.fab);

            if (_storyModel != null && _fab != null)
            {
                if (_storyModel.account_id.ToString() == KeyValueStoreFactory.EditGroup("CalraraPrefs").Get("AccountId"))
                {
                    if (App.Container.GetService<INetworkHelper>().IsInternetConnected)
                    {
                        _fab.Visibility = ViewStates.Visible;
                    }
                }
            }

            var keyValueStore = KeyValueStoreFactory.EditGroup("CalraraPrefs");
            var accountId = keyValueStore.Get("AccountId");

            // For non-creators the shared contacts button is hidden. It is never made visible
            // here, so for the creator it keeps its layout visibility.
            if (story.account_id.ToString() != accountId)
            {
                _sharedContactsButton.Visibility = ViewStates.Gone;
            }
        }
    }
}
