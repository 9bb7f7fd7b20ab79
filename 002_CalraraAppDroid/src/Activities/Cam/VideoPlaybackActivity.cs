/*
 * Plays a story's video, with an e-book reader pane next to it when the story has an e-book file.
 * The layout depends on orientation, and rotation is handled in place: OnConfigurationChanged
 * swaps the content view, runs SetUpView again and attaches the presenter again. SetUpView looks
 * up the views, wires their handlers, decides whether the reader is shown and loads the video.
 * OnStop removes those handlers, tears down the e-book reader when the file exists, and detaches
 * the presenter. The presenter drives the screen through OnLoading, OnDataLoaded and
 * OnEPubPageRead, and the page buttons ask it for the next or previous e-book page.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Google.Android.Material.Snackbar;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Droid.Helpers;
using Calrara.App.Presenters;
using Calrara.App.Services;

namespace Calrara.App.Droid.Activities.Cam
{
    /// <summary>
    /// Orientation, screen-size and keyboard changes do not recreate the activity; they reach
    /// OnConfigurationChanged instead.
    /// </summary>
    [Activity(Label = "PlaybackActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden)]
    public class VideoPlaybackActivity : BaseActivity, IVideoPlaybackView
    {
        private const string TAG = "CALRARA Playback";
        public const string ARG_ITEM_ID = "item_id";
        private VideoView _videoView;
        private MediaController _mediaController;
        private string _storyId;
        private Button _videoStart;

        private Button _nextPage;
        private Button _prevPage;
        private ImageButton _fullScreenButton;
        private ProgressBar _progressBar;
        private LinearLayout _readerLayout;
        private WebView _readerView;
        private IVideoPlaybackPresenter _videoPlaybackPresenter { get; set; }

        private int _videoLength;

        /// <summary>
        /// Portrait uses the normal layout and any other orientation uses the fullscreen layout,
        /// the same choice OnConfigurationChanged makes.
        /// </summary>
        protected override int LayoutResource
        {
            get
            {
                if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait)
                {
                    return Resource.Layout.video_playback_layout;
                }
                else
                {
                    return Resource.Layout.video_playback_fullscreen_layout;
                }
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (Intent.HasExtra(ARG_ITEM_ID))
            {
                _storyId = Intent.GetStringExtra(ARG_ITEM_ID);
            }

            // The presenter is built even when no item id was passed; SetUpView then closes the
            // screen because the id is blank.
            _videoPlaybackPresenter = new VideoPlaybackPresenter(_storyId);
        }

        /// <summary>
        /// SetContentView replaces every view, so the fields still point at the old views until
        /// SetUpView looks them up again.
        /// </summary>
        public override async void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            if (newConfig.Orientation == Android.Content.Res.Orientation.Portrait)
            {
                SetContentView(Resource.Layout.video_playback_layout);
            }
            else
            {
                SetContentView(Resource.Layout.video_playback_fullscreen_layout);
            }

            // As in OnStart, the new views are looked up before the view is attached, so the
            // presenter's callbacks reach them.
            SetUpView();

            await _videoPlaybackPresenter.AttachViewAsync(this);
        }

        protected override async void OnStart()
        {
            base.OnStart();

            this.SetUpView();

            await _videoPlaybackPresenter.AttachViewAsync(this);
        }

        protected override void OnStop()
        {
            // Handlers attached in SetUpView are detached so a restarted activity does not stack
            // them on the same views.
            _videoView.Prepared -= OnVideoPlayerPrepared;
            _fullScreenButton.Click -= FullScreenButton_Click;
            _videoStart.Click -= VideoStartButton_Click;
            // The page buttons exist only when SetUpView found an e-book file, and both are
            // assigned together, so checking one is enough.
            if (_nextPage != null)
            {
                _nextPage.Click -= OnNextPage;
                _prevPage.Click -= OnPreviousPage;
            }

            // The presence of the story's e-book file is what decides whether an e-book reader
            // exists to tear down.
            if (File.Exists(CameraHelperStatic.GetTmpOutputImageFilePath(_storyId, Constants.MEDIA_TYPE_EBOOK)))
            {
                _videoPlaybackPresenter.DestroyEPubReader();
            }

            _videoPlaybackPresenter.DetachView();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            // The presenter is disposed once and the field cleared.
            if (_videoPlaybackPresenter != null)
            {
                _videoPlaybackPresenter.Dispose();
                _videoPlaybackPresenter = null;
            }

            // The page handlers are removed here as well, for the case where the activity is
            // destroyed after SetUpView without OnStop running.
            if (_nextPage != null)
            {
                _nextPage.Click -= OnNextPage;
            }

            if (_prevPage != null)
            {
                _prevPage.Click -= OnPreviousPage;
            }

            base.OnDestroy();
        }

        private void OnVideoPlayerPrepared(object sender, EventArgs e)
        {
                // Stores the duration in milliseconds before the presenter is told the video is
                // ready.
                _videoLength = _videoView.Duration;
            _videoPlaybackPresenter.VideoPreparedAsync();
        }

        private void SetUpView()
        {
            _videoView = FindViewById<VideoView>(Resource.Id.surface_view);
            // A new media controller is made on each setup and anchored to the newly looked-up
            // VideoView below.
            _mediaController = new MediaController(this);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);
            _fullScreenButton = FindViewById<ImageButton>(Resource.Id.video_fullscreen_button);
            // SetUpView runs on every start and rotation; OnStop removes these handlers again.
            _fullScreenButton.Click += FullScreenButton_Click;
            _videoStart = FindViewById<Button>(Resource.Id.video_start_button);
            _videoStart.Click += VideoStartButton_Click;
            _videoView.Prepared += OnVideoPlayerPrepared;

            _readerLayout = FindViewById<LinearLayout>(Resource.Id.reader_layout);
            // The reader pane and page buttons are shown only when the story has an e-book file;
            // otherwise the video takes the whole screen.
            if (File.Exists(CameraHelperStatic.GetTmpOutputImageFilePath(_storyId, Constants.MEDIA_TYPE_EBOOK)))
            {
                // The WebView has zoom enabled but its on-screen zoom buttons hidden, and it fits
                // wide pages to the screen width.
                _readerView = FindViewById<WebView>(Resource.Id.reader_view);
                _readerView.Settings.DisplayZoomControls = false;
                _readerView.Settings.BuiltInZoomControls = true;
                _readerView.Settings.LoadWithOverviewMode = true;
                _readerView.Settings.UseWideViewPort = true;
                _readerView.SetWebViewClient(new CameraActivity.ReaderWebViewClient());
                _nextPage = FindViewById<Button>(Resource.Id.nextpageButton);
                _prevPage = FindViewById<Button>(Resource.Id.prevpageButton);

                _nextPage.Click += OnNextPage;
                _prevPage.Click += OnPreviousPage;
                _readerLayout.Visibility = ViewStates.Visible;
                // Asks the presenter to read the current e-book page for the reader pane.
                _videoPlaybackPresenter.ReadCurrentEPubPage();
            }
            else
            {
                // Without an e-book the fullscreen toggle has nothing to hide, so it is removed,
                // and the guideline is moved to the bottom edge so the video takes the full
                // height. The guideline may be missing from a layout, hence the null check.
                _fullScreenButton.Visibility = ViewStates.Gone;
                _readerLayout.Visibility = ViewStates.Gone;

                var layoutGuideline = FindViewById<Guideline>(Resource.Id.horizontal_bottom);
                layoutGuideline?.SetGuidelinePercent(1.0f);
            }

            // Finish only schedules the close; execution continues into the file lookup below.
            if (string.IsNullOrWhiteSpace(_storyId))
            {
                Log.Debug(TAG, "Story Id is null or whitespace.");
                Finish();
            }

            var file = CameraHelperStatic.GetTmpOutputImageFile(_storyId, Constants.MEDIA_TYPE_VIDEO);
            
            if (!file.Exists())
            {
                Log.Debug(TAG, "Video file doesn't exist.");
                Finish();
                return;
            }
            // The controller is attached to the video view and anchored to it for its playback
            // bar.
            _videoView.SetVideoPath(file.AbsolutePath);
            _videoView.SetMediaController(_mediaController);
            _mediaController.SetAnchorView(_videoView);
            
        }

        private void VideoStartButton_Click(object sender, EventArgs e)
        {
            // The start button is hidden once playback begins; OnLoading shows it again when
            // loading ends.
            _videoStart.Visibility = ViewStates.Gone;
            _videoView.Start();
        }

        private void FullScreenButton_Click(object sender, EventArgs e)
        {
            // Toggles the reader pane. A visible pane is hidden, the guideline goes to 1.0 so the
            // video takes the whole height, and the icon becomes arrows_out. A hidden pane is
            // shown, the guideline goes to 0.5 so the screen splits in half, and the icon becomes
            // arrows_in.
            if (_readerLayout.Visibility == ViewStates.Visible)
            {
                _fullScreenButton.SetImageResource(Resource.Drawable.arrows_out);
                _readerLayout.Visibility = ViewStates.Gone;
                var layoutGuideline = FindViewById<Guideline>(Resource.Id.horizontal_bottom);
                layoutGuideline?.SetGuidelinePercent(1.0f);
            }
            else
            {
                _fullScreenButton.SetImageResource(Resource.Drawable.arrows_in);
                _readerLayout.Visibility = ViewStates.Visible;
                var layoutGuideline = FindViewById<Guideline>(Resource.Id.horizontal_bottom);
                layoutGuideline?.SetGuidelinePercent(0.5f);
            }
        }

        public void OnError(int error)
        {
            var resolver = App.Container.GetService<IStringResolver>();
            int message = resolver.ResolveStringID(error);
            Snackbar.Make(_videoView, message, Snackbar.LengthLong).Show();
        }

        public void OnLoading(bool loading)
        {
            // The progress bar and the start button swap places, so playback cannot be started
            // while loading.
            if (loading)
            {
                _progressBar.Visibility = ViewStates.Visible;
                _videoStart.Visibility = ViewStates.Invisible;
            }
            else
            {
                _progressBar.Visibility = ViewStates.Invisible;
                _videoStart.Visibility = ViewStates.Visible;
            }
        }

        public void OnDataLoaded()
        {
            // Rewinds to the first frame once the presenter's data is ready.
            _videoView.SeekTo(0);
        }

        public void OnEPubPageRead(string data, string baseUrl)
        {
            // The reader is hidden and scrolled to the top before the new page is loaded into it.
            _readerView.Visibility = ViewStates.Gone;
            _readerView.ScrollTo(0, 0);
            // The base URL is the book's asset folder, so the page's relative links load from it.
            _readerView?.LoadDataWithBaseURL("file://" + baseUrl + "/", data, "text/html", "utf-8", null);
        }

        private void OnNextPage(object sender, EventArgs e)
        {
            _videoPlaybackPresenter.ReadNextEPubPage();
        }

        private void OnPreviousPage(object sender, EventArgs e)
        {
            _videoPlaybackPresenter.ReadPreviousEPubPage();
        }
    }
}
