/*
 * Runs the sign-in screen that a browser redirect opens. OnCreate reads the code from the redirect
 * URI, stores it beside a previously saved code verifier, and builds a presenter from the two. Any
 * other launch goes straight to the main activity. The presenter is attached in OnStart, detached
 * in OnStop and disposed in OnDestroy, and drives the screen through the ISignInView callbacks.
 * The account form stays hidden until OnCreateAccount is called. On save, the fields are validated
 * and then sent to the presenter as an AccountCreateModel.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.CoordinatorLayout.Widget;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Presenters;
using Calrara.App.Services;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Droid.Activities
{
    /// <summary>
    /// NoHistory drops this activity from the back stack once it is left. The intent filter lets a
    /// browsable VIEW link with the DataScheme scheme and any path launch it.
    /// </summary>
    [Activity(Label = "Sign in", ParentActivity = typeof(AuthActivity), NoHistory = true)]
    [IntentFilter(
        new[] { Intent.ActionView }, 
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
        DataScheme = DataScheme, 
        DataPathPattern = "*"
    )]
    public class SignInActivity : BaseActivity, ISignInView
    {
        private const string TAG = "CALRARA SignInActivity";
        // The same constant feeds the intent filter attribute and the scheme check in OnCreate.
        // Changing it changes which redirect URIs open this screen and which ones are accepted.
        private const string DataScheme = "org.calrara.reader";

        private IStringResolver _stringResolver;
        private Calrara.App.Services.SignInService _signInService;
        private Calrara.App.Services.AccountService _accountService;

        private CoordinatorLayout _mainLayout;
        private LinearLayout _signInView;
        private ProgressBar _progressBar;

        private TextInputLayout _firstNameInputLayout;
        private TextInputLayout _lastNameInputLayout;
        private TextInputLayout _emailInputLayout;
        private TextInputLayout _phoneInputLayout;
        private TextInputLayout _zipInputLayout;
        private EditText _firstNameEditText;
        private EditText _lastNameEditText;
        private EditText _emailEditText;
        private EditText _phoneEditText;
        private EditText _zipEditText;
        private FloatingActionButton _saveButton;

        protected override int LayoutResource => Resource.Layout.activity_signin;

        // Set only when the launch intent carries the expected scheme, and null otherwise. The
        // lifecycle methods check it before calling it.
        private ISignInPresenter _signInPresenter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _stringResolver = App.Container.GetService<IStringResolver>();

            _firstNameInputLayout = FindViewById<TextInputLayout>(Resource.Id.nameOnBackTextInputLayout);
            _lastNameInputLayout = FindViewById<TextInputLayout>(Resource.Id.bodyTextInputLayout);
            _emailInputLayout = FindViewById<TextInputLayout>(Resource.Id.emailTextInputLayout);
            _phoneInputLayout = FindViewById<TextInputLayout>(Resource.Id.phoneInputLayout);
            _zipInputLayout = FindViewById<TextInputLayout>(Resource.Id.zipInputLayout);

            _firstNameEditText = FindViewById<EditText>(Resource.Id.firstNameEditText);
            _lastNameEditText = FindViewById<EditText>(Resource.Id.lastNameEditText);
            _emailEditText = FindViewById<EditText>(Resource.Id.emailEditText);
            _phoneEditText = FindViewById<EditText>(Resource.Id.phoneEditText);
            _zipEditText = FindViewById<EditText>(Resource.Id.zipEditText);

            _saveButton = FindViewById<FloatingActionButton>(Resource.Id.fabSave);


            _mainLayout = FindViewById<CoordinatorLayout>(Resource.Id.main_layout);

            _signInView = FindViewById<LinearLayout>(Resource.Id.signinView);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);

            // The form stays hidden until the presenter calls OnCreateAccount. A returning account
            // goes through OnSignInComplete and never sees it.
            _signInView.Visibility = ViewStates.Gone;

            _firstNameEditText.AfterTextChanged += (sender, e) => ValidateFirstName();
            _lastNameEditText.AfterTextChanged += (sender, e) => ValidateLastName();
            _emailEditText.AfterTextChanged += (sender, e) => ValidateEmail();
            _phoneEditText.AfterTextChanged += (sender, e) => ValidatePhone();
            _zipEditText.AfterTextChanged += (sender, e) => ValidateZip();

            _signInService = App.Container.GetService<SignInService>();
            _accountService = App.Container.GetService<AccountService>();

            // A launch with no data, or with data under another scheme, skips the sign-in flow and
            // goes straight to the main activity.
            if (Intent?.Data != null && Intent.Data.Scheme == DataScheme)
            {
                var intentUri = Intent.Data;

                // GetQueryParameter gives null when the URI has no code parameter, and that null
                // is stored and passed on unchanged.
                string code = Intent.Data.GetQueryParameter("code");

                // The query is stripped before logging, so the code itself never reaches the debug
                // log.
                Android.Util.Log.Debug(TAG, $"Intent uri={intentUri.BuildUpon().ClearQuery().Build().ToString()}");

                var keyValueStore = KeyValueStoreFactory.EditGroup("CalraraPrefs");
                // The code is saved under AccessCode in the CalraraPrefs group. The verifier is
                // read back from that same group, and the presenter receives both values.
                keyValueStore.Put("AccessCode", code);

                var codeVerifier = keyValueStore.Get("CodeVerifier");

                _signInPresenter = new SignInPresenter(code, codeVerifier);
            }
            else
            {
                NavigateToMainActivity();
            }
        }

        protected override void OnDestroy()
        {
            if (_signInPresenter != null)
            {
                _signInPresenter.Dispose();
                _signInPresenter = null;
            }

            base.OnDestroy();
        }

        // The save handler is wired before the await, so it exists even while the attach is still
        // running.
        protected override async void OnStart()
        {
            base.OnStart();

            _saveButton.Click += _saveButton_Click;

            if (_signInPresenter != null)
            {
                Android.Util.Log.Debug(TAG, "Attaching view");
                await _signInPresenter.AttachViewAsync(this);
            }
        }

        protected override void OnStop()
        {
            if (_signInPresenter != null)
            {
                Android.Util.Log.Debug(TAG, "Detaching view");
                _signInPresenter.DetachView();
            }

            // Removing the handler here pairs with adding it in OnStart, so a stop-and-start cycle
            // never leaves two handlers on the button.
            _saveButton.Click -= _saveButton_Click;

            base.OnStop();
        }

        private async void _saveButton_Click(object sender, EventArgs e)
        {
            // The || chain stops at the first failure, so only that one field gets an error and
            // focus. For example, with first name and email both blank, only first name is
            // flagged.
            if(!ValidateFirstName() 
                || !ValidateLastName()
                || !ValidateEmail()
                || !ValidatePhone()
                || !ValidateZip())
            {
                return;
            }

            // Every value is trimmed, so leading or trailing spaces typed by the user are not
            // sent.
            var accountCreateModel = new AccountCreateModel()
            {
                first_name = _firstNameEditText.Text.Trim(),
                last_name = _lastNameEditText.Text.Trim(),
                email = _emailEditText.Text.Trim(),
                zip = _zipEditText.Text.Trim(),
                phone = _phoneEditText.Text.Trim()
            };

            await _signInPresenter.SaveAsync(accountCreateModel);
        }

        public void OnError(int messageId, string messageDetail)
        {
            // The title comes from a message id and the detail text is shown as given. Pressing OK
            // returns to AuthActivity, clearing the activities above it, and then closes this one.
            string title = _stringResolver.GetString(messageId);

            ShowErrorDialog(title, messageDetail, () => {
                var intent = new Intent(this, typeof(AuthActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.AddFlags(ActivityFlags.SingleTop);
                StartActivity(intent);
                Finish();
            });
        }

        private void ShowErrorDialog(string errorTitle, string errorMessage, Action onOk)
        {
            var builder = new AlertDialog.Builder(this);
            var dialog = builder.Create();
            dialog.SetTitle(errorTitle);
            dialog.SetMessage(errorMessage);
            // Touching outside the dialog does not dismiss it, so OK is the way to reach the onOk
            // action.
            dialog.SetCanceledOnTouchOutside(false);

            dialog.SetButton(GetString(Resource.String.ok), (c, ev) => {
                onOk();
            });
            dialog.Show();
        }

        // A load swaps the save button for the progress bar, so saving cannot start mid-load.
        public void OnLoading(bool loading)
        {
            if (loading)
            {
                _saveButton.Visibility = ViewStates.Gone;
                _progressBar.Visibility = ViewStates.Visible;
            }
            else
            {
                _saveButton.Visibility = ViewStates.Visible;
                _progressBar.Visibility = ViewStates.Gone;
            }
        }

        // Shows the same swap as OnLoading, applied while a save is in progress.
        public void OnSaving(bool saving)
        {
            if (saving)
            {
                _saveButton.Visibility = ViewStates.Gone;
                _progressBar.Visibility = ViewStates.Visible;
            }
            else
            {
                _saveButton.Visibility = ViewStates.Visible;
                _progressBar.Visibility = ViewStates.Gone;
            }
        }

        // Fills the form from the token response. First and last name are locked when present,
        // while email and zip stay editable even when prefilled. Phone is never prefilled.
        public void OnDataLoaded(AccessTokenResponseModel tokenResponse)
        {
            Android.Util.Log.Debug(TAG, "OnDataLoaded");

            if (!string.IsNullOrWhiteSpace(tokenResponse.first_name))
            {
                _firstNameEditText.Text = tokenResponse.first_name;
                SetReadOnly(_firstNameEditText);
            }

            if (!string.IsNullOrWhiteSpace(tokenResponse.last_name))
            {
                _lastNameEditText.Text = tokenResponse.last_name;
                SetReadOnly(_lastNameEditText);
            }

            if (!string.IsNullOrWhiteSpace(tokenResponse.email))
            {
                _emailEditText.Text = tokenResponse.email;
            }

            if (!string.IsNullOrWhiteSpace(tokenResponse.zip))
            {
                _zipEditText.Text = tokenResponse.zip;
            }

            // Focus goes to the first missing field, and to the phone when none is missing.
            if (string.IsNullOrWhiteSpace(tokenResponse.first_name))
            {
                RequestFocus(_firstNameEditText);
            }
            else if (string.IsNullOrWhiteSpace(tokenResponse.last_name))
            {
                RequestFocus(_lastNameEditText);
            }
            else if (string.IsNullOrWhiteSpace(tokenResponse.email))
            {
                RequestFocus(_emailEditText);
            }
            else if (string.IsNullOrWhiteSpace(tokenResponse.zip))
            {
                RequestFocus(_zipEditText);
            }
            else
            {
                RequestFocus(_phoneEditText);
            }
        }

        public void OnSignInComplete()
        {
            NavigateToMainActivity();
        }

        public void OnCreateAccount()
        {
            _signInView.Visibility = ViewStates.Visible;
        }

        private void NavigateToMainActivity()
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.AddFlags(ActivityFlags.SingleTop);
            StartActivity(intent);
            Finish();
        }

        // Blocks focus, clicks, long clicks and the cursor, so the prefilled text stays visible
        // but the user cannot edit it.
        private void SetReadOnly(EditText editText)
        {
            editText.Focusable = false;
            editText.FocusableInTouchMode = false;
            editText.Clickable = false;
            editText.LongClickable = false;
            editText.SetCursorVisible(false);
        }

        private bool ValidateFirstName()
        {
            return ValidateEditLayout(_firstNameInputLayout, _firstNameEditText, Resource.String.error_first_name);
        }

        private bool ValidateLastName()
        {
            return ValidateEditLayout(_lastNameInputLayout, _lastNameEditText, Resource.String.error_last_name);
        }

        private bool ValidateEmail()
        {
            return ValidateEditLayout(_emailInputLayout, _emailEditText, Resource.String.error_email);
        }

        // Phone is never required. It passes even when empty, and the model gets whatever trimmed
        // text is there.
        private bool ValidatePhone()
        {
            return true;
        }

        private bool ValidateZip()
        {
            return ValidateEditLayout(_zipInputLayout, _zipEditText, Resource.String.error_zip);
        }

        // Text made only of whitespace counts as empty. On failure it sets the error text and
        // focuses the field. On success, turning ErrorEnabled off clears an earlier error. This
        // also runs on every text change, so emptying a field shows its error at once.
        private bool ValidateEditLayout(TextInputLayout textInputLayout, EditText editText, int stringId)
        {
            if (string.IsNullOrWhiteSpace(editText.Text.Trim()))
            {
                textInputLayout.Error = GetString(stringId);
                RequestFocus(editText);

                return false;
            }
            else
            {
                textInputLayout.ErrorEnabled = false;
            }

            return true;
        }

        private void RequestFocus(View view)
        {
            // The keyboard is forced visible only when the view actually takes focus. Fields
            // locked by SetReadOnly refuse focus, so they never raise it.
            if (view.RequestFocus())
            {
                Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
            }
        }
    }
}
