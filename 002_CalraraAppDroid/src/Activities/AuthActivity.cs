using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Calrara.App.Droid.Helpers;
using Calrara.App.Services;
using Calrara.Sdk.Helpers;

namespace Calrara.App.Droid.Activities
{
    /// <summary>
    /// The launcher and the sign-in entry that every error and expired session returns to. The
    /// sign-in opens ID.me in the browser, whose redirect comes back to SignInActivity.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true, NoHistory = true)]
    public class AuthActivity : BaseActivity
    {
        private Button _signInButton;

        protected override int LayoutResource => Resource.Layout.activity_auth;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _signInButton = FindViewById<Button>(Resource.Id.signin_button);

            // Only the launcher's start goes on by itself when a bearer token is stored; a
            // session that expired comes back here with the token still stored and must sign in.
            var bearerToken = KeyValueStoreFactory.EditGroup(AppConstants.PREFS_NAME).Get(AppConstants.BEARER_TOKEN_KEY);
            if (Intent?.Action == Intent.ActionMain && !string.IsNullOrWhiteSpace(bearerToken))
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            _signInButton.Click += SignInButton_Click;
        }

        protected override void OnStop()
        {
            _signInButton.Click -= SignInButton_Click;

            base.OnStop();
        }

        private void SignInButton_Click(object sender, EventArgs e)
        {
            if (!new NetworkHelper().IsWifiConnected)
            {
                ShowNoWifiDialog();
                return;
            }

            var idMe = App.Settings.IdMe;
            var oAuth2Helper = new OAuth2Helper();
            var url = oAuth2Helper.CreateAuthorizatonRequestUrl(
                idMe.AuthorizeEndpoint, idMe.ClientId, idMe.RedirectUri, "code", idMe.Scope, usePKCE: true);

            // SignInActivity pairs this verifier with the code that the redirect brings.
            KeyValueStoreFactory.EditGroup(AppConstants.PREFS_NAME).Put(AppConstants.CODE_VERIFIER_KEY, oAuth2Helper.CodeVerifier);

            StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
        }

        private void ShowNoWifiDialog()
        {
            var dialog = new AlertDialog.Builder(this).Create();
            dialog.SetTitle(GetString(Resource.String.signin_no_wifi_dialog_title));
            dialog.SetMessage(GetString(Resource.String.signin_no_wifi_dialog_message));
            dialog.SetButton(GetString(Resource.String.signin_no_wifi_dialog_ok_text), (c, ev) => { });
            dialog.Show();
        }
    }
}
