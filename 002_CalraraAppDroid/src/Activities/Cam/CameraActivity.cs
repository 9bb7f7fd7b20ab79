/*
 * Shows a live camera preview on a TextureView and either takes one photo or records one video
 * with the legacy Camera API and MediaRecorder, optionally beside a WebView that shows pages of a
 * book whose path arrives in the intent. Lifecycle methods attach and detach a presenter, and
 * public methods that nothing here calls itself, such as StartPreviewAsync, StartRecordingAsync,
 * ToggleCamerasAsync, ShowRecording(true), OnLoading and OnEPubPageRead, are left for that
 * presenter to drive. An accelerometer listener keeps a coarse device rotation that is combined
 * with the camera's own rotation to turn the saved photo or to set the video's orientation hint.
 * The open camera, the recorder, the previewing and recording flags and the chosen facing are
 * shared fields. A preview must be running before a picture is taken, the cameras are swapped or a
 * recorder is prepared.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Hardware;
using Android.Media;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Google.Android.Material.TabLayout;
using Microsoft.Extensions.DependencyInjection;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Java.IO;
using Java.Util;
using View = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;
using Google.Android.Material.Snackbar;
using Calrara;
using Calrara.App.Services;
using Calrara.App.Presenters;
using Calrara.App.Droid.Helpers;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Android.Runtime;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace Calrara.App.Droid.Activities.Cam
{
    //https://stackoverflow.com/questions/12910503/android-camera-intent-how-to-get-full-sized-photo-instead-of-thumbnail
    [Activity(Label = "CameraActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
    public class CameraActivity : Activity, ICameraView, Android.Hardware.Camera.IPictureCallback, ISensorEventListener
    {
        /// <summary>
        /// Hides the reader WebView while a page loads and shows it again once loading has
        /// finished, so the view only becomes visible after a whole page has loaded.
        /// </summary>
        public class ReaderWebViewClient : WebViewClient
        {
            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                view.Visibility = ViewStates.Visible;
            }

            public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
            {
                // Gone rather than Invisible, so the view also gives up its layout space until
                // OnPageFinished makes it visible.
                view.Visibility = ViewStates.Gone;
                base.OnPageStarted(view, url, favicon);
            }
        }

        private const String TAG = "CALRARA Camera";
        /// <summary>
        /// Intent extra key: the value "Photo" selects photo mode, and any other value selects
        /// video mode.
        /// </summary>
        public const String CAMERA_MODE = "CameraMode";
        /// <summary>
        /// Intent extra key: the value "Front" selects the front camera, and any other value
        /// selects the back camera.
        /// </summary>
        public const String CAMERA_FACING = "CameraFacing";
        /// <summary>
        /// Defaults that stay in force when the intent carries no mode or facing extra.
        /// </summary>
        private CameraMode _cameraMode = CameraMode.Video;
        private CameraFacingSelection _facing = CameraFacingSelection.Front;

        #region properties
        /// <summary>
        /// Bundle key for the saved facing, stored as an int rather than the string form used in
        /// the intent.
        /// </summary>
        private const String CameraFacingKey = "CameraFacing";
        private IStringResolver _stringResolver;
        /// <summary>
        /// Null while no camera is open; PrepareCamera sets it and ReleaseCamera clears it. Around
        /// recording it is unlocked for the MediaRecorder and locked again afterwards.
        /// </summary>
        private Android.Hardware.Camera _camera;
        private ViewGroup _mainLayout;
        private RelativeLayout _topOverlay;
        private RelativeLayout _bottomOverlay;
        private LinearLayout _previewContainer;
        private TextureView _previewTextureView;
        private TextView _orientationTextView;
        private TextView _rotationTextView;
        private WebView _readerView;
        private MediaRecorder _mediaRecorder;
        private Java.IO.File _outputFile;
        private ProgressBar _progressBar;
        private Button _shutterRelease;
        private Button _frontBackButton;
        private Button _nextPage;
        private Button _prevPage;
        /// <summary>
        /// Preview size chosen in PrepareCamera; PrepareVideoRecorder reuses it as the recorded
        /// frame size.
        /// </summary>
        private Android.Hardware.Camera.Size _cameraSize;
        /// <summary>
        /// Set only after PrepareVideoPreview succeeds and cleared by StopVideoPreview. It gates
        /// the photo shutter, the camera swap and recorder preparation.
        /// </summary>
        private Boolean _isPreviewing;
        /// <summary>
        /// Set only once MediaRecorder.Start has returned without throwing. StopRecorder calls Stop
        /// only while it is set, and OnConfigurationChanged leaves the layout alone while it is
        /// set.
        /// </summary>
        private Boolean _isRecording;
        /// <summary>
        /// Filled through the out parameter of the camera helper and passed on to rotation,
        /// orientation and camcorder profile lookups.
        /// </summary>
        private int _cameraId;
        private SensorManager _sensorManager;
        private Sensor _accelerationSensor;
        /// <summary>
        /// One of 0, 90, 180 or 270, written by updateOrientation; it stays 0 until a usable
        /// accelerometer reading arrives.
        /// </summary>
        private int _currentDeviceRotation;
        private RelativeLayout _readerLayout;

        private String _contentFilePath;
        /// <summary>
        /// True only when the intent supplied a non-blank "file_path"; this switches the reader
        /// panel, its buttons and the reader lifecycle calls on.
        /// </summary>
        private Boolean _hasContentSource { get => !String.IsNullOrWhiteSpace(_contentFilePath); }
        #endregion

        #region view and presenter
        /// <summary>
        /// Created in OnCreate, then disposed and set to null in OnDestroy.
        /// </summary>
        public ICameraPresenter _cameraPresenter { get; set; }

        /// <summary>
        /// Because the Activity attribute declares orientation and screen size changes, a rotation
        /// reaches OnConfigurationChanged instead of recreating the activity, so the layout choice
        /// here covers only the first start.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _stringResolver = App.Container.GetService<IStringResolver>();

            if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait)
            {
                SetContentView(Resource.Layout.activity_camera_portrait);
            }
            else
            {
                SetContentView(Resource.Layout.activity_camera);
            }

            SetupView();

            // The swap button stays visible only when the device reports exactly two cameras.
            if (CameraHelperStatic.NumberOfCameras() != 2)
            {
                _frontBackButton.Visibility = ViewStates.Gone;
            }

            //https://developer.android.com/guide/topics/sensors/sensors_motion#sensors-motion-accel
            _sensorManager = (SensorManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.SensorService);
            // Null on devices without an accelerometer; OnStart and OnStop check for that before
            // registering or unregistering.
            _accelerationSensor = _sensorManager.GetDefaultSensor(SensorType.Accelerometer);

            // Only created here; the view is attached in OnResume, which comes after OnCreate.
            _cameraPresenter = new CameraPresenter(); 
        }

        /// <summary>
        /// Runs again after every SetContentView, because a new layout replaces all views and their
        /// click handlers must be hooked up again. The intent extras are read again on each run as
        /// well.
        /// </summary>
        private void SetupView()
        {
            _mainLayout = FindViewById<ViewGroup>(Resource.Id.main_layout);
            _topOverlay = FindViewById<RelativeLayout>(Resource.Id.camera_top_overlay);
            _bottomOverlay = FindViewById<RelativeLayout>(Resource.Id.camera_bottom_overlay);
            _previewTextureView = FindViewById<TextureView>(Resource.Id.camera_preview);
            _readerView = FindViewById<WebView>(Resource.Id.camera_reader);
            _shutterRelease = FindViewById<Button>(Resource.Id.camera_video_shutter_release);
            _shutterRelease.Click += RecordButton_Click;
            _frontBackButton = FindViewById<Button>(Resource.Id.camera_front_back_button);
            _frontBackButton.Click += FrontBackButton_ClickAsync;
            _orientationTextView = FindViewById<TextView>(Resource.Id.camera_orientation_debug);
            _rotationTextView = FindViewById<TextView>(Resource.Id.camera_rotation_debug);
            _previewContainer = FindViewById<LinearLayout>(Resource.Id.camera_preview_container);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.camera_progress_bar);
            if (Intent != null)
            {
                if (Intent.HasExtra(CAMERA_MODE))
                {
                    var cameraMode = Intent.GetStringExtra(CAMERA_MODE);
                    // Exact, case-sensitive comparison; any other string, including "photo", falls
                    // through to video mode.
                    if (cameraMode == "Photo")
                    {
                        _cameraMode = CameraMode.Photo;
                    }
                    else
                    {
                        _cameraMode = CameraMode.Video;
                        // When the intent has no mode extra, this drawable and the keep-screen-on
                        // flag are not applied, even though the field default is video.
                        _shutterRelease.Background = ContextCompat.GetDrawable(this, Resource.Drawable.baseline_fiber_manual_record_red_36dp);
                        Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
                    }
                }

                if (Intent.HasExtra(CAMERA_FACING))
                {
                    var facing = Intent.GetStringExtra(CAMERA_FACING);
                    if (facing == "Front")
                    {
                        _facing = CameraFacingSelection.Front;
                    }
                    else
                    {
                        _facing = CameraFacingSelection.Back;
                    }
                }

                // Null when the extra is absent, which makes _hasContentSource false.
                _contentFilePath = Intent.GetStringExtra("file_path");
            }

            // Video mode hides both overlays, while photo mode shows them; their heights are set
            // later in AdjustOverlaySizes.
            if (_cameraMode == CameraMode.Video)
            {
                //Keep top and bottom bars hidden for timer
                _topOverlay.Visibility = ViewStates.Invisible;
                _bottomOverlay.Visibility = ViewStates.Invisible;
            }
            else
            {
                _topOverlay.Visibility = ViewStates.Visible;
                _bottomOverlay.Visibility = ViewStates.Visible;
            }

            _readerLayout = FindViewById<RelativeLayout>(Resource.Id.reader_frame_layout);
            // With a content file, the page buttons are wired up and the WebView is configured
            // before the reader panel is shown.
            if (_hasContentSource)
            {
                _nextPage = FindViewById<Button>(Resource.Id.camera_reader_next_page);
                _prevPage = FindViewById<Button>(Resource.Id.camera_reader_previous_page);
                _nextPage.Click += OnNextPage;
                _prevPage.Click += OnPreviousPage;

                //-- reader layout
                _readerView.Settings.DisplayZoomControls = false;
                _readerView.Settings.BuiltInZoomControls = true;
                _readerView.Settings.LoadWithOverviewMode = true;
                _readerView.Settings.UseWideViewPort = true;

                _readerView.SetWebViewClient(new ReaderWebViewClient());

                _readerLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                // Without a content file, the reader panel and the cancel, retake and done images
                // are hidden, and the screen is held in portrait.
                _readerLayout.Visibility = ViewStates.Gone;

                FindViewById<ImageView>(Resource.Id.camera_cancel).Visibility = ViewStates.Gone;
                FindViewById<ImageView>(Resource.Id.camera_retake).Visibility = ViewStates.Gone;
                FindViewById<ImageView>(Resource.Id.camera_done).Visibility = ViewStates.Gone;

                RequestedOrientation = ScreenOrientation.Portrait;
            }
        }

        /// <summary>
        /// The presenter is disposed before the page button handlers are removed; both buttons are
        /// null when there is no content source.
        /// </summary>
        protected override void OnDestroy()
        {
            if (_cameraPresenter != null)
            {
                _cameraPresenter.Dispose();
                _cameraPresenter = null;
            }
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

        private void OnNextPage(object sender, EventArgs e)
        {
            _cameraPresenter.ReadNextEPubPage();
        }

        private void OnPreviousPage(object sender, EventArgs e)
        {
            _cameraPresenter.ReadPreviousEPubPage();
        }

        /// <summary>
        /// Async void, so the framework does not wait for the reattach. While recording, the
        /// current layout and preview surface are kept as they are. Otherwise the presenter is
        /// detached before the views are replaced and attached again after SetupView has found the
        /// new views.
        /// </summary>
        public override async void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            if (_isRecording)
            {
                //nothing to do here
            }
            else
            {
                if (newConfig.Orientation == Android.Content.Res.Orientation.Portrait)
                {
                    _cameraPresenter.DetachView();
                    SetContentView(Resource.Layout.activity_camera_portrait);
                }
                else
                {
                    _cameraPresenter.DetachView();
                    SetContentView(Resource.Layout.activity_camera);
                }

                SetupView();

                await _cameraPresenter.AttachViewAsync(this);

                if (_hasContentSource)
                {
                    // Loads the reader's current page into the newly created WebView.
                    _cameraPresenter?.ReadCurrentEPubPage();
                }
            }
        }

        /// <summary>
        /// Only the facing survives here; the camera mode and the content path are read from the
        /// intent again.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle savedInstanceState)
        {
            base.OnSaveInstanceState(savedInstanceState);
            //Save the current facing state
            savedInstanceState.PutInt(CameraFacingKey, (int)_facing);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            // Falls back to the enum value 0 when the key is missing from the bundle.
            _facing = (CameraFacingSelection)savedInstanceState.GetInt(CameraFacingKey, 0);
        }

        /// <summary>
        /// Starts the accelerometer updates that feed _currentDeviceRotation; OnStop removes the
        /// listener again.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            //Register for acceleration sensors if exist
            if (_accelerationSensor != null)
            {
                _sensorManager.RegisterListener(this, _accelerationSensor, SensorDelay.Normal);
            }
        }

        protected override void OnStop()
        {
            //Unregister for sensors
            if (_accelerationSensor != null)
            {
                _sensorManager.UnregisterListener(this, _accelerationSensor);
            }
            // The reader is destroyed on stop and recreated in OnResume, so each visible session
            // opens the book again.
            if (_hasContentSource)
            {
                _cameraPresenter.DestroyEPubReader();
            }
            base.OnStop();
        }

        /// <summary>
        /// Async void: the buttons are enabled before the presenter attach is awaited, and the
        /// reader is created only after that attach completes.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            // OnPause disabled the buttons.
            _shutterRelease.Enabled = true;
            _frontBackButton.Enabled = true;

            //Get a new camera object and preview
            await _cameraPresenter.AttachViewAsync(this);

            if (_hasContentSource)
            {
                _cameraPresenter.CreateEPubReader(_contentFilePath);
            }
        }

        /// <summary>
        /// StopPreview stops any recording and releases the camera before the presenter is
        /// detached.
        /// </summary>
        protected override void OnPause()
        {
            StopPreview();
            // false also disables the buttons and shows progress. OnResume enables the buttons
            // again and the presenter's attach hides the progress.
            ShowRecording(false);

            _cameraPresenter.DetachView();
            base.OnPause();
        }

        /// <summary>
        /// Measured sizes are known by the time the window gains focus, so AdjustOverlaySizes can
        /// read them here.
        /// </summary>
        public override void OnWindowFocusChanged(Boolean hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);

            if (_cameraMode == CameraMode.Photo)
            {
                //Adjust the overlay sizes to match the preview size
                AdjustOverlaySizes();
            }
        }
        #endregion

        #region onclick
        /// <summary>
        /// In photo mode the button triggers a still capture whose JPEG arrives in OnPictureTaken;
        /// in video mode the presenter decides what happens.
        /// </summary>
        private async void RecordButton_Click(object sender, EventArgs e)
        {
            if (_cameraMode == CameraMode.Photo)
            {
                // Ignored unless a preview is running, as there is no camera to take it.
                if (!_isPreviewing) { return; }
                _shutterRelease.Enabled = false;
                _frontBackButton.Enabled = false;
                _progressBar.Visibility = ViewStates.Visible;
                // No shutter or raw callback is given; this activity receives only the JPEG data.
                _camera.TakePicture(null, null, this);
            }
            else
            {
                await _cameraPresenter.RecordAsync();
            }
        }

        //https://stackoverflow.com/questions/12844929/change-camera-combobox-that-changes-camera-that-captures-the-preview
        private async void FrontBackButton_ClickAsync(object sender, EventArgs e)
        {
            // A swap is ignored while no preview is running.
            if (_isPreviewing)
            {
                await _cameraPresenter.SwapCameras();
            }
        }
        #endregion

        #region camera
        /// <summary>
        /// The preview size is stored, and the previewing flag set, only when PrepareCamera
        /// succeeds.
        /// </summary>
        private Boolean PrepareVideoPreview()
        {
            if (!PrepareCamera(out var cameraSize))
            {
                return false;
            }

            _cameraSize = cameraSize;
            _isPreviewing = true;
            return true;
        }

        /// <summary>
        /// Requires a running preview. In photo mode it returns true without creating a recorder.
        /// </summary>
        private Boolean PrepareVideoRecorder()
        {
            if (!_isPreviewing)
            {
                Log.Error(TAG, "Attempt to start recorder with no preview");
                return false;
            }

            if ((_cameraMode == CameraMode.Video) && !PrepareMediaRecorder(_cameraSize))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stop is followed by release, which also relocks the camera for the activity's own use.
        /// </summary>
        public void StopRecording()
        {
            if (_cameraMode == CameraMode.Video)
            {
                StopRecorder();
                ReleaseRecorder();
            }
        }

        /// <summary>
        /// Public so the presenter can close the activity.
        /// </summary>
        public void FinishActivity()
        {
            Finish();
        }

        private void StopVideoPreview()
        {
            ReleaseCamera();
            _isPreviewing = false;
        }

        /// <summary>
        /// Opens a camera with a fallback order and starts its preview. A front request falls back
        /// to the back camera, and a back request falls back to the front camera; _facing is
        /// updated to match whichever camera opened. For example, on a device with only a back
        /// camera, a front request finds none, switches _facing to Back and opens the back camera.
        /// Returns false only when no camera opens or the texture cannot be used.
        /// </summary>
        private Boolean PrepareCamera(out Android.Hardware.Camera.Size cameraSize)
        {
            cameraSize = null;

            if (_facing == CameraFacingSelection.Front)
            {
                //https://developer.android.com/reference/android/hardware/Camera.html#open
                //https://developer.android.com/reference/android/hardware/Camera.CameraInfo.html#CAMERA_FACING_FRONT
                _camera = CameraHelperStatic.GetDefaultFrontFacingCameraInstance(out _cameraId);
                // go back if front is selected but not found
                if (_camera == null) { _facing = CameraFacingSelection.Back; }
            }

            if (_facing == CameraFacingSelection.Back)
            {
                _camera = CameraHelperStatic.GetDefaultBackFacingCameraInstance(out _cameraId);
                if (_camera == null)
                {
                    //Go to front camera if back not found
                    _camera = CameraHelperStatic.GetDefaultFrontFacingCameraInstance(out _cameraId);
                    if (_camera == null)
                    {
                        //No camera at all
                        return false;
                    }

                    _facing = CameraFacingSelection.Front;
                }
            }

            if (_camera == null) { return false; }

            var cameraParameters = _camera.GetParameters();
            //Gets the optimal video size for the preview
            cameraSize = CameraHelperStatic.GetOptimalVideoSize(cameraParameters.SupportedVideoSizes, cameraParameters.SupportedPreviewSizes, _previewTextureView.Width);
            cameraParameters.SetPreviewSize(cameraSize.Width, cameraSize.Height);

            if (_cameraMode == CameraMode.Photo)
            {
                //Gets the picture size matching the preview
                var optimalPhotoSize = CameraHelperStatic.GetMatchingPictureSize(cameraParameters.SupportedPictureSizes, _previewTextureView.Width, _previewTextureView.Height);
                cameraParameters.SetPictureSize(optimalPhotoSize.Width, optimalPhotoSize.Height);
                //Check if RGB 565 format is supported: if not use JPEG
                if (cameraParameters.SupportedPictureFormats.Contains(new Java.Lang.Integer((int)ImageFormatType.Rgb565)))
                {
                    cameraParameters.PictureFormat = ImageFormatType.Rgb565;
                }
                else
                {
                    cameraParameters.PictureFormat = ImageFormatType.Jpeg;
                }
            }

            // All parameter changes are applied in one call before the preview texture is
            // attached.
            _camera.SetParameters(cameraParameters);

            try
            {
                _camera.SetPreviewTexture(_previewTextureView.SurfaceTexture);
            }
            catch (Java.IO.IOException ioe)
            {
                Log.Error(TAG, "Surface texture is unavailable or unsuitable" + ioe.Message);
                return false;
            }

            // Sets the preview's display rotation from the activity and camera id before the
            // preview starts.
            CameraHelperStatic.SetCameraDisplayOrientation(this, _cameraId, _camera);

            _camera.StartPreview();

            return true;
        }

        /// <summary>
        /// Follows MediaRecorder's setup order: the camera is unlocked, then handed over, then the
        /// sources, profile, output file and orientation hint are set, and Prepare comes last. Any
        /// failure releases the recorder, which locks the camera again, and returns false.
        /// </summary>
        private Boolean PrepareMediaRecorder(Android.Hardware.Camera.Size cameraSize)
        {
            _mediaRecorder = new MediaRecorder();

            // The camera must be unlocked before the MediaRecorder can use it.
            _camera.Unlock();

            _mediaRecorder.SetCamera(_camera);
            _mediaRecorder.SetAudioSource(AudioSource.Default);
            _mediaRecorder.SetVideoSource(VideoSource.Camera);

            //http://developer.android.com/reference/android/media/CamcorderProfile.html#QUALITY_HIGH
            //Quality must be chosen that device supports it.

            var profile = GetBestCamcorderQualityOrNull(_cameraId, cameraSize);
            // If no profile or output file is available, the recorder is released, the camera
            // locked again and the method returns false.
            if (profile == null) { ReleaseMediaRecorder(); return false; }

            _mediaRecorder.SetProfile(profile);

            _outputFile = CameraHelperStatic.GetTmpOutputImageFile(Constants.MEDIA_TYPE_VIDEO);
            if (_outputFile == null) { ReleaseMediaRecorder(); return false; }

            _mediaRecorder.SetOutputFile(_outputFile.Path);

            //Fix output video orientation
            var rotation = CameraHelperStatic.GetCameraRotation(_cameraId);
            //HTC one M9 back camera gives 90 degrees rotation
            //Samsung galaxy S5 front camera gives 270 degrees rotation

            if (_facing == CameraFacingSelection.Back)
            {
                // Back camera: the device rotation is added and wrapped, for example 90 + 270 =
                // 360, which gives 0.
                rotation = (rotation + _currentDeviceRotation) % 360;
            }
            else
            {
                //Front facing
                rotation += _currentDeviceRotation;
                // The sum is brought into 0..359 before it is mirrored, so the hint is never
                // negative: for example 270 + 180 gives 90, and 360 - 90 gives 270.
                rotation = (360 - rotation % 360) % 360;
            }

            // The hint only tags the file's playback rotation; the recorded frames themselves are
            // not turned.
            _mediaRecorder.SetOrientationHint(rotation);
            try
            {
                _mediaRecorder.Prepare();
            }
            catch (Java.Lang.IllegalStateException e)
            {
                Log.Error(TAG, "IllegalStateException preparing MediaRecorder: " + e.Message);
                ReleaseMediaRecorder();
                return false;
            }
            catch (Java.IO.IOException e)
            {
                Log.Error(TAG, "IOException preparing MediaRecorder: " + e.Message);
                ReleaseMediaRecorder();
                return false;
            }
            catch (System.Exception e)
            {
                Log.Error(TAG, "Unexpected exception preparing MediaRecorder: " + e.Message);
                ReleaseMediaRecorder();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries 480p, 720p, 1080p and then High in that order, and returns the first profile the
        /// camera has, so the lowest listed quality wins. That profile's codec is set to H264 and
        /// its frame size is replaced by the preview size. For example, a camera without 480p but
        /// with 720p and 1080p gets the 720p profile carrying the preview's width and height.
        /// Returns null when none of the four exist.
        /// </summary>
        private static CamcorderProfile GetBestCamcorderQualityOrNull(int cameraId, Android.Hardware.Camera.Size cameraSize)
        {
            var camcorderProfilesList = new List<CamcorderQuality>();
            camcorderProfilesList.Add(CamcorderQuality.Q480p);
            camcorderProfilesList.Add(CamcorderQuality.Q720p);
            camcorderProfilesList.Add(CamcorderQuality.Q1080p);
            camcorderProfilesList.Add(CamcorderQuality.High);

            foreach (var profile in camcorderProfilesList)
            {
                if (CamcorderProfile.HasProfile(cameraId, profile))
                {
                    var cpHigh = CamcorderProfile.Get(cameraId, profile);
                    cpHigh.VideoCodec = VideoEncoder.H264;
                    cpHigh.VideoFrameWidth = cameraSize.Width;
                    cpHigh.VideoFrameHeight = cameraSize.Height;

                    return cpHigh;
                }
            }

            return null;
        }

        /// <summary>
        /// Does nothing unless recording. A Stop that throws has left an unusable file, which is
        /// deleted, and the flag is cleared in both cases.
        /// </summary>
        private void StopRecorder()
        {
            if (_isRecording)
            {
                try
                {
                    _mediaRecorder.Stop();
                }
                catch (Java.Lang.RuntimeException e)
                {
                    Log.Error(TAG, "RuntimeException: stop() is called immediately after start(): " + e.Message);
                    //If stop called after less than a second recording stops and the output file is corrupt - delete the file
                    _outputFile.Delete();
                }

                _isRecording = false;
            }
        }

        /// <summary>
        /// Locks the camera even when no recorder existed, as long as a camera is open.
        /// </summary>
        private void ReleaseRecorder()
        {
            ReleaseMediaRecorder();
            //Lock back
            if (_camera != null)
            {
                _camera.Lock();
            }
        }

        /// <summary>
        /// Reset before Release, then the field is nulled so that a second call does nothing.
        /// </summary>
        private void ReleaseMediaRecorder()
        {
            if (_mediaRecorder != null)
            {
                _mediaRecorder.Reset();
                _mediaRecorder.Release();
                _mediaRecorder = null;
                _camera.Lock();
            }
        }

        /// <summary>
        /// Stops the preview before releasing the camera and nulls the field, so a second call does
        /// nothing.
        /// </summary>
        private void ReleaseCamera()
        {
            if (_camera != null)
            {
                _camera.StopPreview();
                _camera.Release();
                _camera = null;
            }
        }

        /// <summary>
        /// Treats the visible window as a square as wide as the preview and splits the leftover
        /// height between the two overlays, with the odd pixel going to the bottom. For example, a
        /// 1080 by 1921 preview leaves 841, so the top gets 420 and the bottom 421.
        /// </summary>
        private void AdjustOverlaySizes()
        {
            //Fetch preview sizes
            var width = _previewTextureView.MeasuredWidth;
            var height = _previewTextureView.MeasuredHeight;

            Log.Debug(TAG, string.Format("Preview size W: {0}, H: {1}", width, height));

            var windowHeight = width;
            var borderSize = height - windowHeight;
            var topOverlayHeight = borderSize / 2;
            var bottomOverlayHeight = borderSize - topOverlayHeight;

            //Adjust top overlay size to match preview
            var lpTop = (RelativeLayout.LayoutParams)_topOverlay.LayoutParameters;
            lpTop.Height = topOverlayHeight;
            _topOverlay.LayoutParameters = lpTop;

            //Adjust bottom overlay size to match preview
            var lpBottom = (RelativeLayout.LayoutParams)_bottomOverlay.LayoutParameters;
            lpBottom.Height = bottomOverlayHeight;
            _bottomOverlay.LayoutParameters = lpBottom;
        }
        #endregion

        #region picture
        /// <summary>
        /// Async void camera callback. The preview is stopped while the data is saved on a worker
        /// thread, and on success the activity finishes.
        /// </summary>
        public async void OnPictureTaken(byte[] data, Android.Hardware.Camera camera)
        {
            camera.StopPreview();

            var isSaved = await SavePictureAsync(data);
            if (!isSaved)
            {
                OnError((int)StringEnum.save_picture_failed);
                _progressBar.Visibility = ViewStates.Invisible;
                // The preview and the buttons come back so the photo can be taken again.
                _camera?.StartPreview();
                _shutterRelease.Enabled = true;
                _frontBackButton.Enabled = true;
            }
            else
            {
                Finish();
            }
        }

        /// <summary>
        /// Runs on a worker thread and uses the same rotation rule as the video hint. For example,
        /// with a front camera reporting 270 and a device rotation of 0, the result is 360 - 270 =
        /// 90.
        /// </summary>
        private async Task<bool> SavePictureAsync(byte[] data)
        {

            var isSaved = await Task.Run(() =>
            {
                var rotation = CameraHelperStatic.GetCameraRotation(_cameraId);
                //HTC one M9 back camera gives 90 degrees rotation
                //Samsung galaxy S5 front camera gives 270 degrees rotation

                if (_facing == CameraFacingSelection.Back)
                {
                    rotation = (rotation + _currentDeviceRotation) % 360;
                }
                else
                {
                    //Front facing
                    rotation += _currentDeviceRotation;
                    rotation = (360 - rotation % 360) % 360;
                }

                // Returns whether the helper managed to save both the image and its thumbnail.
                return CameraHelperStatic.SaveTmpImageAndThumbnailForOrientation(data, rotation);
            });
            return isSaved;
        }
        #endregion

        #region callbacks
        /// <summary>
        /// The int is an id that the string resolver turns into text, which is shown in a long
        /// Snackbar on the main layout.
        /// </summary>
        public void OnError(int error)
        {
            var errorText = _stringResolver.ResolveStringID(error);
            var bar = Snackbar.Make(_mainLayout, errorText, Snackbar.LengthLong);
            bar.Show();
        }

        /// <summary>
        /// When loading ends, it also refreshes the camera rotation text next to hiding the
        /// progress bar.
        /// </summary>
        public void OnLoading(Boolean loading)
        {
            if (loading)
            {
                _progressBar.Visibility = ViewStates.Visible;
            }
            else
            {
                _rotationTextView.Text = CameraHelperStatic.GetCameraRotation(_cameraId).ToString();
                _progressBar.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Releases the current camera, flips the facing and opens the other one. PrepareCamera may
        /// flip _facing back if the requested camera does not exist.
        /// </summary>
        public async Task ToggleCamerasAsync()
        {
            //Stop current session
            StopVideoPreview();

            //Switch cameras
            _facing = (_facing == CameraFacingSelection.Back) ? CameraFacingSelection.Front : CameraFacingSelection.Back;
            //Get a new camera object and preview
            await StartPreviewAsync();

            _rotationTextView.Text = CameraHelperStatic.GetCameraRotation(_cameraId).ToString();
        }

        /// <summary>
        /// Opens the camera and starts the preview on a worker thread, returning false when
        /// PrepareVideoPreview fails.
        /// </summary>
        public async Task<Boolean> StartPreviewAsync()
        {
            var isSuccessfull = await Task.Run(() =>
            {
                if (PrepareVideoPreview())
                {
                    Log.Debug(TAG, "Started preview");
                }
                else
                {
                    return false;
                }

                return true;
            });

            return isSuccessfull;
        }

        /// <summary>
        /// Unregisters the accelerometer before the recorder is prepared, so the orientation hint
        /// uses the rotation held at that moment, and disables the swap button for the length of
        /// the recording.
        /// </summary>
        public async Task<Boolean> StartRecordingAsync()
        {
            //Unregister for sensors
            _sensorManager.UnregisterListener(this, _accelerationSensor);
            _frontBackButton.Enabled = false;

            var isSuccessfull = await Task.Run(() =>
            {
                if (PrepareVideoRecorder())
                {
                    Log.Debug(TAG, "Starting recorder");

                    try
                    {
                        // _isRecording is set only after Start returns; if Start throws, the flag
                        // stays false and false is returned.
                        _mediaRecorder.Start();
                        _isRecording = true;
                    }
                    catch (System.Exception e)
                    {
                        Log.Error(TAG, "Failed to start recorder: " + e.Message);
                        return false;
                    }

                    Log.Debug(TAG, "Started recorder");
                }
                else
                {
                    return false;
                }

                return true;
            });

            return isSuccessfull;
        }

        /// <summary>
        /// Any recording is stopped before the camera is released, because the recorder is still
        /// using that camera.
        /// </summary>
        public void StopPreview()
        {
            StopRecording();
            StopVideoPreview();
        }

        /// <summary>
        /// True shows the stop drawable. False shows the record drawable and also disables both
        /// buttons and shows the progress bar.
        /// </summary>
        public void ShowRecording(Boolean on)
        {
            if (on)
            {
                _shutterRelease.Background = ContextCompat.GetDrawable(this, Resource.Drawable.baseline_stop_red_36dp);
            }
            else
            {
                _shutterRelease.Enabled = false;
                _frontBackButton.Enabled = false;
                _progressBar.Visibility = ViewStates.Visible;

                _shutterRelease.Background = ContextCompat.GetDrawable(this, Resource.Drawable.baseline_fiber_manual_record_red_36dp);
            }
        }
        #endregion

        #region acceleration sensor callbacks
        /// <summary>
        /// Copies the event's values into a plain float array before handing them to
        /// updateOrientation.
        /// </summary>
        void ISensorEventListener.OnSensorChanged(SensorEvent e)
        {
            //https://developer.android.com/reference/android/hardware/SensorManager
            //values[0]: Acceleration minus Gx on the x-axis
            //values[1]: Acceleration minus Gy on the y-axis
            //values[2]: Acceleration minus Gz on the z-axis
            if (e.Sensor == _accelerationSensor)
            {
                var values = new float[e.Values.Count];
                e.Values.CopyTo(values, 0);
                updateOrientation(values);
            }
        }

        /// <summary>
        /// Maps an acceleration reading to one of four rotations. Readings whose summed absolute
        /// values fall outside 4 to 20 are skipped, and then the larger of the x and y components
        /// decides between portrait and landscape. For example, (0.5, 9.6, 1.0) sums to 11.1, y is
        /// larger and positive, giving 0; (-9.5, 1.0, 1.0) is landscape with a negative x, giving
        /// 90.
        /// </summary>
        private void updateOrientation(float[] values)
        {
            if (values.Length != 3)
            {
                Log.Debug(TAG, "updateOrientation: invalid number of values: " + values.Length);
                return;
            }

            //Normalize the sensor values
            var totalVelocity = System.Math.Abs(values[0]) + System.Math.Abs(values[1]) + System.Math.Abs(values[2]);
            if (totalVelocity < 4 || totalVelocity > 20)
            {
                Log.Debug(TAG, "totalVelocity is invalid: " + totalVelocity);
                return;
            }

            if (System.Math.Abs(values[1]) > System.Math.Abs(values[0]))
            {
                //Portrait
                if (values[1] > 0)
                {
                    _currentDeviceRotation = 0;
                }
                else
                {
                    _currentDeviceRotation = 180;
                }
            }
            else
            {
                //Landscape
                if (values[0] > 0)
                {
                    _currentDeviceRotation = 270;
                }
                else
                {
                    _currentDeviceRotation = 90;
                }
            }

            // Shows the chosen rotation in the orientation text view.
            _orientationTextView.Text = _currentDeviceRotation.ToString();
        }

        /// <summary>
        /// Accuracy changes are ignored.
        /// </summary>
        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
        {
        }
        #endregion

        /// <summary>
        /// Hides the view and scrolls it to the top before loading the new HTML;
        /// ReaderWebViewClient makes it visible again once the page has finished loading.
        /// </summary>
        public void OnEPubPageRead(string data, string baseUrlString)
        {
            _readerView.Visibility = ViewStates.Gone;
            _readerView.ScrollTo(0, 0);

            // The base URL is the book's asset folder, so the page's relative links load from it.
            _readerView?.LoadDataWithBaseURL("file://" + baseUrlString + "/", data, "text/html", "utf-8", null);
        }
    }
}
