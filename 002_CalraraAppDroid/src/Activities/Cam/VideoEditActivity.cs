/*
 * Lets the user pick start and end points of a recorded video with a two-thumb slider and trims
 * the video through the presenter. OnResume finds the video file and loads it into the VideoView.
 * When the video is prepared, its duration is stored and passed to the presenter. OnDataLoaded
 * maps saved positions in milliseconds onto the slider, where 1000 stands for the full length, and
 * Slider_View_Changed maps thumb moves back to milliseconds. The clip button asks for
 * confirmation, then trims with the current positions and closes the screen.
 */
using System;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Snackbar;
using Calrara.App.Droid.Helpers;
using Calrara.App.Droid.Widgets;
using Calrara.App.Presenters;
using Calrara.App.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Calrara.App.Droid.Activities.Cam
{
    [Activity(Label = "VideoEditActivity")]
    public class VideoEditActivity : BaseActivity, IVideoEditView
    {
        private const string TAG = "CALRARA Video Edit";
        public const string ARG_ITEM_ID = "item_id";
        protected override int LayoutResource => Resource.Layout.video_edit_layout;

        private VideoView _videoView;
        private string _storyId;
        /// <summary>
        /// Duration in milliseconds taken from the VideoView once it is prepared; it is zero before
        /// that and is the divisor in OnDataLoaded.
        /// </summary>
        private int _videoLength;
        private Button _clipButton;
        private ProgressBar _progressBar;
        /// <summary>
        /// The trim positions in milliseconds are written only in Slider_View_Changed; OnDataLoaded
        /// moves the slider without setting them.
        /// </summary>
        private int _startMillis;
        private int _endMillis;
        private SliderView _sliderView;

        public IVideoEditPresenter _videoEditPresenter { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SupportActionBar?.SetDisplayHomeAsUpEnabled(true);

            _videoView = FindViewById<VideoView>(Resource.Id.videoView);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);
            _clipButton = FindViewById<Button>(Resource.Id.clip_button);
            _clipButton.Click += ClipButton_Click;

            _sliderView = FindViewById<SliderView>(Resource.Id.slider_main);
            // The slider stays hidden until OnDataLoaded has set its thumbs.
            _sliderView.Visibility = ViewStates.Invisible;
            _sliderView.ThumbChangedListener = Slider_View_Changed;

            // Prepared fires after SetVideoPath has loaded the file, so Duration is valid here;
            // the presenter call is posted to the UI thread.
            _videoView.Prepared += (sender, e) =>
            {
                _videoLength = _videoView.Duration;
                RunOnUiThread(() => { _videoEditPresenter.VideoPrepared(_videoLength); });
            };

            if (Intent.HasExtra(ARG_ITEM_ID))
            {
                _storyId = Intent.GetStringExtra(ARG_ITEM_ID);
            }

            // The presenter is built even when no item id was passed, in which case _storyId is
            // null.
            _videoEditPresenter = new VideoEditPresenter(_storyId);
        }

        protected override async void OnStart()
        {
            base.OnStart();

            SetToolbarColor(App.isGuestMode);

            await _videoEditPresenter.AttachViewAsync(this);
        }

        protected override void OnStop()
        {
            // The view is detached on every stop and attached again in OnStart.
            _videoEditPresenter.DetachView();
            base.OnStop();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The shared temporary video file is tried first, then the one for this story; if
            // neither exists the screen closes. This runs on every resume, so the video is
            // reloaded when the user comes back.
            var file = CameraHelperStatic.GetTmpOutputImageFile(Constants.MEDIA_TYPE_VIDEO);
            if (!file.Exists())
            {
                file = CameraHelperStatic.GetTmpOutputImageFile(_storyId, Constants.MEDIA_TYPE_VIDEO);
                if (!file.Exists())
                {
                    Log.Debug(TAG, "Video file doesn't exist.");
                    Finish();
                    return;
                }
            }

            _videoView.SetVideoPath(file.AbsolutePath);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        private void ClipButton_Click(object sender, EventArgs eventArgs)
        {
            // The button stays disabled while the dialog is open; only Cancel, or dismissing the
            // dialog, enables it again, because OK closes the activity after trimming.
            _clipButton.Enabled = false;
            ShowVideoEditSureDialog(async () =>
                {
                    await _videoEditPresenter.TrimAndSaveTrimPositionsAsync(_startMillis, _endMillis);
                    this.Finish();
                },
                () => { _clipButton.Enabled = true; });
        }

        private void ShowVideoEditSureDialog(Action onOk, Action onCancel)
        {
            var builder = new AlertDialog.Builder(this);
            var alert = builder.Create();

            alert.SetTitle(GetString(Resource.String.video_edit_title));
            alert.SetMessage(GetString(Resource.String.video_edit_message));

            // The first button is the positive action; SetButton2 adds the negative one.
            alert.SetButton(GetString(Resource.String.video_edit_confirm), (c, ev) => { onOk(); });

            alert.SetButton2(GetString(Resource.String.video_edit_cancel), (c, ev) => { onCancel(); });
            // Back or a touch outside the dialog cancels it as the Cancel button does.
            alert.CancelEvent += (c, ev) => { onCancel(); };
            alert.Show();
        }

        /// <summary>
        /// Thumb values run from 0 to 1000 across the video. For example, with thumbEnd 500 and
        /// _videoLength 8000, _endMillis = 500 * 8000 / 1000 = 4000 ms. The long cast keeps the
        /// product from overflowing int for videos longer than about 35 minutes. The start thumb is
        /// handled last, so when both change the video is left at the start point.
        /// </summary>
        private bool Slider_View_Changed(bool startThumbChanged, bool endThumbChanged, int thumbStart, int thumbEnd)
        {
            if (endThumbChanged)
            {
                _endMillis = (int)((long)thumbEnd * _videoLength / 1000);
                _videoView.SeekTo(_endMillis);
            }

            if (startThumbChanged)
            {
                _startMillis = (int)((long)thumbStart * _videoLength / 1000);
                _videoView.SeekTo(_startMillis);
            }

            return true;
        }

        public void OnError(int error)
        {
            var resolver = App.Container.GetService<IStringResolver>();
            int message = resolver.ResolveStringID(error);
            Snackbar.Make(_videoView, message, Snackbar.LengthLong).Show();
        }

        public void OnLoading(bool loading)
        {
            _progressBar.Visibility = loading ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// Only the start of saving is handled: the clip button is disabled and the progress bar
        /// shown. A false value changes nothing.
        /// </summary>
        public void OnSaving(bool saving)
        {
            if (saving)
            {
                _clipButton.Enabled = false;
                _progressBar.Visibility = ViewStates.Visible;
            }
        }

        public void OnDataLoaded(int startMillis, int endMillis)
        {
            // -1 means no saved position, so the defaults are the whole video, from 0 to
            // _videoLength.
            if (startMillis == -1)
            {
                startMillis = 0;
            }

            if (endMillis == -1)
            {
                endMillis = _videoLength;
            }
            // This relies on _videoLength already holding the duration, since a zero length makes
            // the integer division throw. For example, start 2000 and end -1 on an 8000 ms video
            // give an end of 8000 * 1000 / 8000 = 1000 and a start of 2000 * 1000 / 8000 = 250.
            var end = (int)(endMillis * 1000L / _videoLength);
            _sliderView.EndValue = end;
            var start = (int)(startMillis * 1000L / _videoLength);
            _sliderView.StartValue = start;
            _sliderView.Visibility = ViewStates.Visible;

            // The player is left at the chosen start so the first frame shown matches the left
            // thumb.
            _videoView.SeekTo(startMillis);
        }
    }
}
