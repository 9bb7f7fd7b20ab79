/*
 * Runs a two-page help screen shown before video recording, with one full-screen overlay per page
 * and a continue button on each. The presenter is created in OnCreate, attached in OnStart and
 * disposed in OnDestroy. ShowHelp makes one overlay visible and ties its continue button to
 * PageDone for that page. HelpDone passes the "don't show again" checkbox state to the presenter.
 * StartVideoIntent opens CameraActivity for front-camera video, forwarding any file path this
 * screen was started with.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.Snackbar;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Presenters;
using Calrara.App.Services;

namespace Calrara.App.Droid.Activities.Cam
{
    /// <summary>
    /// NoHistory keeps this screen out of the back stack once the user leaves it, so returning from
    /// the camera does not land here again.
    /// </summary>
    [Activity(Label = "CameraHelpActivity", NoHistory = true)]
    public class CameraHelpActivity : BaseActivity, ICameraHelpView
    {
        protected override int LayoutResource => Resource.Layout.camera_help_layout;

        private RelativeLayout _cameraRotateHelpOverlay;
        private RelativeLayout _tripodHelpOverlay;

        private Button _cameraRotationHelpContinueButton;
        private Button _tripodRotationHelpContinueButton;

        private AppCompatCheckBox _dontShowAgainCheckBox;

        public ICameraHelpPresenter _cameraHelpPresenter { get; set; }
        private string _contentFilePath;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _cameraRotateHelpOverlay = FindViewById<RelativeLayout>(Resource.Id.camera_rotate_help_overlay);
            _tripodHelpOverlay = FindViewById<RelativeLayout>(Resource.Id.tripod_help_overlay);

            _cameraRotationHelpContinueButton = FindViewById<Button>(Resource.Id.camera_rotation_help_continue_button);
            _tripodRotationHelpContinueButton = FindViewById<Button>(Resource.Id.tripod_help_continue_button);

            _dontShowAgainCheckBox = FindViewById<AppCompatCheckBox>(Resource.Id.dont_show_again_checkbox);

            // A new presenter is built for each activity instance; OnDestroy disposes it and
            // clears the reference.
            _cameraHelpPresenter = new CameraHelpPresenter();

            // May be null when the caller sent no file_path extra; StartVideoIntent forwards it
            // only when it is not blank.
            _contentFilePath = Intent.GetStringExtra("file_path");
        }

        protected override async void OnStart()
        {
            base.OnStart();

            // Both continue buttons lose their click listener before the view is attached;
            // ShowHelp sets up a handler only for the page it shows.
            _cameraRotationHelpContinueButton.SetOnClickListener(null);
            _tripodRotationHelpContinueButton.SetOnClickListener(null);

            await _cameraHelpPresenter.AttachViewAsync(this);
        }

        protected override void OnDestroy()
        {
            if (_cameraHelpPresenter != null)
            {
                _cameraHelpPresenter.Dispose();
                _cameraHelpPresenter = null;
            }
            base.OnDestroy();
        }

        public void OnError(int error)
        {
            // The error code is mapped to an Android string resource id by the resolver service
            // from the app container.
            var resolver = App.Container.GetService<IStringResolver>();
            int message = resolver.ResolveStringID(error);
            Snackbar.Make(_cameraRotateHelpOverlay, message, Snackbar.LengthLong).Show();
        }

        public void OnLoading(bool loading)
        {
           
        }

        public void ShowHelp(int page)
        {
            // FIRST_PAGE shows the tripod overlay and any other page number shows the rotation
            // overlay, with the other overlay hidden. The lambda captures page, so PageDone is
            // told which page was on screen when continue was tapped.
            if (page == CameraHelpPresenter.FIRST_PAGE)
            {
                _tripodHelpOverlay.Visibility = ViewStates.Visible;
                _tripodRotationHelpContinueButton.SetOnClickListener(null);
                _tripodRotationHelpContinueButton.Click += (sender, e) =>
                {
                    _cameraHelpPresenter.PageDone(page);
                };

                _cameraRotateHelpOverlay.Visibility = ViewStates.Gone;
                _cameraRotationHelpContinueButton.SetOnClickListener(null);
            }
            else
            {
                _cameraRotateHelpOverlay.Visibility = ViewStates.Visible;
                _cameraRotationHelpContinueButton.SetOnClickListener(null);
                _cameraRotationHelpContinueButton.Click += (sender, e) =>
                {
                    _cameraHelpPresenter.PageDone(page);
                };

                _tripodHelpOverlay.Visibility = ViewStates.Gone;
                _tripodRotationHelpContinueButton.SetOnClickListener(null);
            }
        }

        public void HelpDone()
        {
            // The checkbox value is read at the moment HelpDone is called, not when it is toggled.
            _cameraHelpPresenter.HelpDone(_dontShowAgainCheckBox.Checked);
        }

        public void StartVideoIntent()
        {
            Intent intent = new Intent(this, typeof(CameraActivity));
            intent.PutExtra("CameraMode", "Video");
            intent.PutExtra("CameraFacing", "Front");
            // Without a non-blank path the camera activity gets no file_path extra at all.
            if (!string.IsNullOrWhiteSpace(_contentFilePath))
            {
                intent.PutExtra("file_path", _contentFilePath);
            }
            this.StartActivity(intent);
        }
    }
}
