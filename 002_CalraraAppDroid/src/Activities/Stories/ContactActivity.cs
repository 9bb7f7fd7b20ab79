/*
 * Collects a nickname, an email typed twice and an age confirmation, checks them, and hands a new
 * Contact to the contact presenter for saving. The presenter is built in OnCreate from the story
 * id in the intent, attached in OnStart and detached in OnStop. It reports back through the
 * IContactView callbacks: OnDataLoaded supplies the account id whose contacts the save handler
 * reads, OnLoading and OnSaving lock the save button, OnSaveComplete closes the screen and OnError
 * offers a way back to sign-in. A save runs the validators in a fixed order and stops at the first
 * failure, which leaves its message on that field's layout and moves focus there.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Microsoft.Extensions.DependencyInjection;
using Google.Android.Material.TextField;
using Android.Util;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Snackbar;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Calrara.App.Presenters;
using Calrara.App.Services;

namespace Calrara.App.Droid.Activities.Stories
{
    [Activity(Label = "Contact")]
    public class ContactActivity : AppCompatActivity, IContactView
    {
        /// <summary>
        /// Intent extra key under which callers pass the story id; it is read once in OnCreate.
        /// </summary>
        public const string ARG_ITEM_ID = "item_id";

        private const string TAG = "CALRARA ContactActivity";

        private const string DataScheme = "org.calrara.reader";
        private ProgressBar _progressBar;
        private IStringResolver _stringResolver;
        private TextInputLayout _nickNameInputLayout;
        private TextInputLayout _emailInputLayout;
        private TextInputLayout _confirmInputLayout;
        private TextInputLayout _confirmAgeLayout;
        private EditText _nickNameEditText;
        private EditText _emailEditText;
        private EditText _confirmEditText;
        private CheckBox _confirmAgeCheckbox;
        private Button _saveButton;
        private Button _cancelButton;
        private IContactPresenter _contactPresenter;
        /// <summary>
        /// Set only by OnDataLoaded; the save handler passes it to ReadContactsAsync to fetch the
        /// contacts that the uniqueness checks compare against.
        /// </summary>
        private String _accountId;
        /// <summary>
        /// Stays null when the intent carries no ARG_ITEM_ID, and is passed to the presenter as is.
        /// </summary>
        private String _storyId;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Resolved before any view exists because OnError needs it to turn message ids into
            // dialog titles.
            _stringResolver = App.Container.GetService<IStringResolver>();

            SetContentView(Resource.Layout.activity_contact);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            var actionbar = SupportActionBar;
            // SupportActionBar can be null, so the Up arrow is enabled only when an action bar
            // exists.
            if (actionbar != null)
            {
                actionbar.SetDisplayHomeAsUpEnabled(true);
            }

            _nickNameInputLayout = FindViewById<TextInputLayout>(Resource.Id.nickname_layout);
            _emailInputLayout = FindViewById<TextInputLayout>(Resource.Id.email_address_layout);
            _confirmInputLayout = FindViewById<TextInputLayout>(Resource.Id.confirm_email_address_layout);
            _confirmAgeLayout = FindViewById<TextInputLayout>(Resource.Id.confirm_age_layout);
            _nickNameEditText = FindViewById<EditText>(Resource.Id.nickname);
            _emailEditText = FindViewById<EditText>(Resource.Id.email_address);
            _confirmEditText = FindViewById<EditText>(Resource.Id.confirm_email);
            _saveButton = FindViewById<Button>(Resource.Id.button_save_button);
            _cancelButton = FindViewById<Button>(Resource.Id.button_cancel_button);
            _confirmAgeCheckbox = FindViewById<CheckBox>(Resource.Id.confirm_age);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progress);

            if (Intent.HasExtra(ARG_ITEM_ID))
            {
                _storyId = Intent.GetStringExtra(ARG_ITEM_ID);
            }

            // Created once per activity instance and released in OnDestroy; attaching happens
            // later, in OnStart.
            _contactPresenter = new ContactPresenter(_storyId);

        }

        protected override void OnDestroy()
        {
            // The field is cleared after Dispose so later null checks see the presenter as gone.
            if (_contactPresenter != null)
            {
                _contactPresenter.Dispose();
                _contactPresenter = null;
            }

            base.OnDestroy();
        }

        protected override async void OnStart()
        {
            base.OnStart();

            // Handlers are added here and removed in OnStop, so each start holds exactly one
            // subscription and a restart doesn't make one tap save twice.
            _saveButton.Click += _saveButton_Click;
            _cancelButton.Click += _cancelButton_Click;

            if (_contactPresenter != null)
            {
                Log.Debug(TAG, "Attaching view");
                // OnStart is async void, so it can return to Android before attaching finishes and
                // presenter callbacks may arrive after the screen is already showing.
                await _contactPresenter.AttachViewAsync(this);
            }
        }

        protected override void OnStop()
        {
            if (_contactPresenter != null)
            {
                Log.Debug(TAG, "Detaching view");
                // Paired with the attach in OnStart; the presenter object itself lives on until
                // OnDestroy.
                _contactPresenter.DetachView();
            }

            _saveButton.Click -= _saveButton_Click;
            _cancelButton.Click -= _cancelButton_Click;
            base.OnStop();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Up closes this activity rather than starting a parent, returning to whatever
                // screen opened it.
                case Android.Resource.Id.Home:

                    // Respond to the action bar's Up/Home button
                    Finish();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void _cancelButton_Click(object sender, EventArgs e)
        {
            // Leaves without saving; nothing typed is kept.
            Finish();
        }

        private async void _saveButton_Click(object sender, EventArgs e)
        {
            // Services are fetched from the app's DI container on each tap instead of being held
            // in fields.
            var contactService = App.Container.GetService<ContactService>();
            var hashHelper = App.Container.GetService<IHashHelper>();
            // Contacts are fetched before validation so the nickname and email uniqueness checks
            // can run against them; this await happens even when an earlier field is empty.
            var contacts = await contactService.ReadContactsAsync(_accountId);

            // Each check sets its own error and returns false, so only the first failing field
            // shows a message and gets focus; an empty nickname together with a bad email reports
            // just the nickname.
            if (!ValidateNickName(_nickNameInputLayout, _nickNameEditText))
                return;

            if (!ValidateNickNameIsUnique(_nickNameInputLayout, _nickNameEditText, contacts))
                return;

            if (!ValidateEmail(_emailInputLayout, _emailEditText))
                return;

            if (!ValidateEmailIsWellFormed(_emailInputLayout, _emailEditText))
                return;

            if (!ValidateEmailIsUnique(_emailInputLayout, _emailEditText, contacts))
                return;

            if (!ValidateConfirmEmail(_confirmInputLayout, _confirmEditText, _emailEditText))
                return;

            if (!ValidateConfirmAge(_confirmAgeLayout, _confirmAgeCheckbox))
                return;

            var nickName = _nickNameEditText.Text.Trim();
            var email = _emailEditText.Text.Trim().ToLowerInvariant();
            var emailConfirmed = _confirmEditText.Text.Trim();

            // The confirmation copy is not lower-cased, so this comparison ignores case;
            // ValidateConfirmEmail has already matched the two, so this branch is normally taken.
            if (email.Equals(emailConfirmed, StringComparison.OrdinalIgnoreCase))
            {
                var contact = new Contact();
                // Each save mints a fresh id, so saving twice creates two contacts with different
                // ids.
                contact.id = Guid.NewGuid();
                contact.nick_name = nickName;
                contact.email = email;
                contact.email_hash = hashHelper.GetHashString(email);

                // The screen closes only when the presenter later calls OnSaveComplete.
                await _contactPresenter.SaveAsync(contact);
            }
        }

        public void OnError(int messageId, string messageDetail)
        {
            // messageId goes through the string resolver to form the title, while messageDetail is
            // shown as given.
            string errorTitle = _stringResolver.GetString(messageId);

            ShowErrorDialog(errorTitle, messageDetail, () =>
            {
                // ClearTop with SingleTop returns to an existing AuthActivity in the task,
                // dropping the screens above it and reusing that instance; this activity is then
                // finished as well.
                var intent = new Intent(this, typeof(AuthActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.AddFlags(ActivityFlags.SingleTop);
                StartActivity(intent);
                Finish();
            });
        }

        private void ShowErrorDialog(string errorTitle, string errorMessage, Action onOk)
        {
            var builder = new Android.App.AlertDialog.Builder(this);
            var dialog = builder.Create();
            dialog.SetTitle(errorTitle);
            dialog.SetMessage(errorMessage);
            // Only taps outside are blocked; the dialog stays cancelable with Back, and cancelling
            // does not run onOk.
            dialog.SetCanceledOnTouchOutside(false);
            // onOk runs from the single button's click, and the dialog then dismisses itself.
            dialog.SetButton(GetString(Resource.String.dialog_btn_ok), (ev, args) =>
            {
                onOk();
            });

            dialog.Show();
        }

        /// <summary>
        /// While true, the save button is disabled and the spinner shown; false restores both.
        /// OnSaving applies the same lock.
        /// </summary>
        public void OnLoading(bool loading)
        {
            if (loading)
            {
                _saveButton.Enabled = false;
                _progressBar.Visibility = ViewStates.Visible;
            }
            else
            {
                _saveButton.Enabled = true;
                _progressBar.Visibility = ViewStates.Gone;
            }
        }

        public void OnSaving(bool saving)
        {
            if (saving)
            {
                _saveButton.Enabled = false;
                _progressBar.Visibility = ViewStates.Visible;
            }
            else
            {
                _saveButton.Enabled = true;
                _progressBar.Visibility = ViewStates.Gone;
            }
        }

        public void OnSaveComplete()
        {
            Finish();
        }

        private bool ValidateNickName(TextInputLayout nickNameLayout, EditText nickNameEditText)
        {
            // An empty or whitespace-only nickname fails with the nickname prompt as its message.
            if (!ValidateEditLayout(nickNameLayout, nickNameEditText, Resource.String.nickname_prompt))
            {
                return false;
            }

            return true;
        }

        private bool ValidateEmail(TextInputLayout emailInputLayout, EditText emailEditText)
        {
            if (!ValidateEditLayout(emailInputLayout, emailEditText, Resource.String.email_address_prompt))
            {
                return false;
            }

            return true;
        }

        private bool ValidateEmailIsWellFormed(TextInputLayout emailInputLayout, EditText emailEditText)
        {
            var regex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
            var emailMatch = regex.Match(emailEditText.Text.Trim());
            if (!emailMatch.Success)
            {
                emailInputLayout.Error = GetString(Resource.String.email_address_err_format);
                RequestFocus(emailEditText);
                return false;
            }

            // Turning ErrorEnabled off clears any message left by an earlier failed attempt.
            emailInputLayout.ErrorEnabled = false;
            return true;
        }

        private bool ValidateEmailIsUnique(TextInputLayout emailInputLayout, EditText emailEditText, List<Contact> contacts)
        {
            var hashHelper = App.Container.GetService<IHashHelper>();

            // Normalised exactly as in the save handler, so the hash matches stored email_hash
            // values whatever the case or surrounding spaces.
            var email = emailEditText.Text.Trim().ToLowerInvariant();
            var emailHash = hashHelper.GetHashString(email);

            foreach (var c in contacts)
            {
                // Only hashes are compared, never a contact's plain email, and the first hit stops
                // the loop.
                if (emailHash.Equals(c.email_hash))
                {
                    emailInputLayout.Error = GetString(Resource.String.email_exists_prompt);
                    RequestFocus(emailEditText);
                    return false;
                }
            }

            emailInputLayout.ErrorEnabled = false;
            return true;
        }

        private bool ValidateNickNameIsUnique(TextInputLayout nicknameInputLayout, EditText nicknameEditText, List<Contact> contacts)
        {
            var hashHelper = App.Container.GetService<IHashHelper>();
            // The nickname is trimmed but not case-folded, and the match is ordinal, so "Sam" and
            // "sam" count as different nicknames.
            var nickName = nicknameEditText.Text.Trim();

            foreach (var c in contacts)
            {
                if (nickName.Equals(c.nick_name))
                {
                    nicknameInputLayout.Error = GetString(Resource.String.email_exists_prompt);
                    RequestFocus(nicknameEditText);
                    return false;
                }
            }

            nicknameInputLayout.ErrorEnabled = false;
            return true;
        }

        private bool ValidateConfirmEmail(TextInputLayout confirmInputLayout, EditText confirmEditText, EditText emailEditText)
        {
            if (ValidateEditLayout(confirmInputLayout, confirmEditText, Resource.String.confirm_email_address_prompt))
            {
                var confirmEmail = confirmEditText.Text.Trim().ToLowerInvariant();
                var email = emailEditText.Text.Trim().ToLowerInvariant();

                if (confirmEmail.Equals(email))
                {
                    confirmInputLayout.ErrorEnabled = false;
                    return true;
                }
                else
                {
                    confirmInputLayout.Error = GetString(Resource.String.confirm_email_address_err_nomatch);
                    RequestFocus(confirmEditText);
                    return false;
                }
            }

            // Reached only when the confirmation field is blank, whose error has already been set.
            return false;
        }

        private bool ValidateConfirmAge(TextInputLayout confirmAgeLayout, CheckBox checkBox)
        {
            // The message goes on the layout around the checkbox, and saving stays blocked until
            // the box is ticked.
            if (!checkBox.Checked)
            {
                confirmAgeLayout.Error = GetString(Resource.String.confirm_age_err_prompt);
                RequestFocus(checkBox);
                return false;
            }

            confirmAgeLayout.ErrorEnabled = false;
            return true;
        }

        private bool ValidateEditLayout(TextInputLayout textInputLayout, EditText editText, int stringId)
        {
            // Trimming first makes input of only spaces count as empty, so "   " fails with the
            // given prompt.
            if (String.IsNullOrWhiteSpace(editText.Text.Trim()))
            {
                textInputLayout.Error = GetString(stringId);
                RequestFocus(editText);
                return false;
            }

            textInputLayout.ErrorEnabled = false;
            return true;
        }

        private void RequestFocus(View view)
        {
            // The soft keyboard is requested only when the view actually took focus.
            if (view.RequestFocus())
            {
                Window.SetSoftInputMode(SoftInput.StateVisible);
            }
        }

        public void OnDataLoaded(string accountId)
        {
            // Only stored here; it is read on the next save tap.
            _accountId = accountId;
        }
    }
}
