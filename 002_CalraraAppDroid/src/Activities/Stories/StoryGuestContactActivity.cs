/*
 * Runs a guest sign-up screen that collects a first name, last name and email, plus a list of
 * recipient contacts, and hands them to a presenter. OnCreate binds the views and creates the
 * presenter. OnStart wires the click handlers and attaches this view, and OnStop undoes both in
 * reverse. The presenter reports back through OnSaving, OnContactsUpdated, OnSaveComplete and
 * OnError. Contact entry is an in-layout panel that takes the place of the main buttons and list,
 * and _hasContacts decides whether Save is enabled once the panel closes.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.TextField;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using Calrara.App.Droid.Activities.Books;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Calrara.App.Presenters;
using Calrara.App.Services;

namespace Calrara.App.Droid.Activities.Stories
{
	[Activity(Label = "StoryGuestContactActivity", NoHistory = true)]
	public class StoryGuestContactActivity : BaseActivity, IStoryGuestContactView
	{
		/// <summary>
		/// Intent extra key read in OnCreate. When the extra is absent, the screen treats the book
		/// as physical, because the default is true.
		/// </summary>
		public const string STORY_GUEST_CONTACT_IS_PHYSICAL = "STORY_GUEST_CONTACT_IS_PYSICAL";
		private const string TAG = "CALRARA StoryGuestContactActivity";
		private const string DataScheme = "org.calrara.reader";

		private ProgressBar _progressBar;

		private IStringResolver _stringResolver;

		private TextInputLayout _firstNameLayout;
		private TextInputLayout _lastNameLayout;
		private TextInputLayout _emailInputLayout;
		private TextInputLayout _emailConfirmInputLayout;

		private TextInputLayout _emailContactInputLayout;
		private TextInputLayout _emailContactConfirmInputLayout;

		private EditText _firstNameText;
		private EditText _lastNameText;
		private EditText _emailEditText;

		private EditText _emailConfirmEditText;


		private EditText _emailContactText;
		private EditText _emailContactConfirmText;

		private TextView _emptyContactTextView;
		private ListView _contactListView;
		private LinearLayout _contactEntryLayout;

		private Button _saveButton;
		private Button _cancelButton;
		private Button _addRecipientButton;

		private Button _addContactSaveButton;
		private Button _addContactCancelButton;

		private IStoryGuestContactPresenter _storyGuestContactPresenter;

		/// <summary>
		/// Set only by OnContactsUpdated. HideContactDialog reads it to choose between the list and
		/// the empty message, and to enable or disable Save.
		/// </summary>
		private bool _hasContacts;
		/// <summary>
		/// Chooses where OnSaveComplete navigates: StoryEditActivity when true, BookListActivity
		/// when false.
		/// </summary>
		private bool _isPhysicalBook;

		protected override int LayoutResource => Resource.Layout.activity_story_guest_contact;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			_stringResolver = App.Container.GetService<IStringResolver>();

			_isPhysicalBook = Intent.GetBooleanExtra(STORY_GUEST_CONTACT_IS_PHYSICAL, true);

			SupportActionBar?.SetDisplayHomeAsUpEnabled(true);
			_firstNameLayout = FindViewById<TextInputLayout>(Resource.Id.first_name_layout);
			_lastNameLayout = FindViewById<TextInputLayout>(Resource.Id.last_name_layout);

			_emailInputLayout = FindViewById<TextInputLayout>(Resource.Id.email_layout);
			_emailConfirmInputLayout = FindViewById<TextInputLayout>(Resource.Id.email_confirm_layout);
			_emailContactInputLayout = FindViewById<TextInputLayout>(Resource.Id.email_contact_layout);
			_emailContactConfirmInputLayout = FindViewById<TextInputLayout>(Resource.Id.email_contact_confirm_layout);

			_firstNameText = FindViewById<EditText>(Resource.Id.first_name_input);
			_lastNameText = FindViewById<EditText>(Resource.Id.last_name_input);
			_emailEditText = FindViewById<EditText>(Resource.Id.email_input);
			_emailConfirmEditText = FindViewById<EditText>(Resource.Id.email_confirm_input);

			_emailContactText = FindViewById<EditText>(Resource.Id.email_contact_input);
			_emailContactConfirmText = FindViewById<EditText>(Resource.Id.email_contact_confirm_input);

			_saveButton = FindViewById<Button>(Resource.Id.save_button);
			_cancelButton = FindViewById<Button>(Resource.Id.cancel_button);
			_addRecipientButton = FindViewById<Button>(Resource.Id.add_recipient_button);

			_addContactSaveButton = FindViewById<Button>(Resource.Id.contact_save_button);
			_addContactCancelButton = FindViewById<Button>(Resource.Id.contact_cancel_button);

			_emptyContactTextView = FindViewById<TextView>(Resource.Id.empty_contact_information);
			_contactListView = FindViewById<ListView>(Resource.Id.contact_list);
			_contactEntryLayout = FindViewById<LinearLayout>(Resource.Id.contact_entry);

			_progressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);

			// The presenter exists from here on, but it only receives this view in OnStart, so
			// callbacks need the view attached first.
			_storyGuestContactPresenter = new StoryGuestContactPresenter();
		}

		protected override void OnDestroy()
		{
			if (_storyGuestContactPresenter != null)
			{
				// Nulling after Dispose makes the null checks in OnStart and OnStop skip the
				// disposed presenter.
				_storyGuestContactPresenter.Dispose();
				_storyGuestContactPresenter = null;
			}
			base.OnDestroy();
		}

		protected override async void OnStart()
		{
			base.OnStart();
			SetToolbarColor(App.isGuestMode);
			// Every += here has a matching -= in OnStop. Keep the two lists in step, or a
			// restarted activity will run a handler twice per click.
			_saveButton.Click += _saveButton_Click;
			_cancelButton.Click += _cancelButton_Click;
			_addRecipientButton.Click += recipientButton_Click;
			_addContactCancelButton.Click += contactCancelButton_Click;
			_addContactSaveButton.Click += contactSaveButton_Click;
			if (_storyGuestContactPresenter != null)
			{
				Log.Debug(TAG, "Attaching view");
				// The handlers are already wired when this await runs, so buttons respond while
				// the attach is still in progress.
				await _storyGuestContactPresenter.AttachViewAsync(this);
			}
		}

		protected override void OnStop()
		{
			if (_storyGuestContactPresenter != null)
			{
				Log.Debug(TAG, "Detaching view");
				// Detaches before the handlers are removed, so no presenter callback arrives while
				// the buttons are half unwired.
				_storyGuestContactPresenter.DetachView();
			}

			_saveButton.Click -= _saveButton_Click;
			_cancelButton.Click -= _cancelButton_Click;
			_addRecipientButton.Click -= recipientButton_Click;
			_addContactCancelButton.Click -= contactCancelButton_Click;
			_addContactSaveButton.Click -= contactSaveButton_Click;
			base.OnStop();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					return true;
			}

			return base.OnOptionsItemSelected(item);
		}

		void _cancelButton_Click(object sender, EventArgs e)
		{
			Finish();
		}

		/// <summary>
		/// Runs the checks in a fixed order and stops at the first failure, so only one field shows
		/// an error and takes focus. For example, an empty first name stops before any email check
		/// runs.
		/// </summary>
		async void _saveButton_Click(object sender, EventArgs e)
		{
			var contactService = App.Container.GetService<ContactService>();
			var hashHelper = App.Container.GetService<IHashHelper>();

			if (!ValidateFirstName(_firstNameLayout, _firstNameText))
			{
				return;
			}

			if (!ValidateLastName(_lastNameLayout, _lastNameText))
			{
				return;
			}

			if (!ValidateEmail(_emailInputLayout, _emailEditText))
			{
				return;
			}

			if (!ValidateEmailIsWellFormed(_emailInputLayout, _emailEditText))
			{
				return;
			}

			if (!ValidateConfirmEmail(_emailConfirmInputLayout, _emailConfirmEditText, _emailEditText))
			{
				return;
			}

			string firstName = _firstNameText.Text;
			string lastName = _lastNameText.Text;
			string email = _emailEditText.Text.Trim().ToLowerInvariant();

			var account = new Guest
			{
				first_name = firstName,
				last_name = lastName,
				email = email
			};

			await _storyGuestContactPresenter.SaveAsync(account);
		}

		/// <summary>
		/// Validates the contact panel's own fields in the same order as the main form. The list on
		/// screen changes only when OnContactsUpdated is called.
		/// </summary>
		void contactSaveButton_Click(object sender, EventArgs e)
		{
			if (!ValidateEmail(_emailContactInputLayout, _emailContactText))
			{
				return;
			}

			if (!ValidateEmailIsWellFormed(_emailContactInputLayout, _emailContactText))
			{
				return;
			}

			if (!ValidateConfirmEmail(_emailContactConfirmInputLayout, _emailContactConfirmText, _emailContactText))
			{
				return;
			}

			// Normalised the same way as the guest email, so the same address typed in different
			// case gives the same value.
			string rEmail = _emailContactText.Text.Trim().ToLowerInvariant();
			Contact recipient = new Contact
			{
				email = rEmail
			};
			_storyGuestContactPresenter.ContactAdded(recipient);
		}

		void contactCancelButton_Click(object sender, EventArgs e)
		{
			HideContactDialog();
		}

		void recipientButton_Click(object sender, EventArgs e)
		{
			ShowContactDialog();
		}

		/// <summary>
		/// The title is looked up from messageId through the string resolver. Pressing OK opens
		/// AuthActivity with ClearTop and SingleTop, which reuses an existing instance and clears
		/// activities above it, then finishes this one.
		/// </summary>
		public void OnError(int messageId, string messageDetail)
		{
			var errorTitle = _stringResolver.GetString(messageId);

			ShowErrorDialog(errorTitle, messageDetail, () =>
			{
				// send to login activity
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
			var alert = builder.Create();
			alert.SetTitle(errorTitle);
			alert.SetMessage(errorMessage);
			alert.SetCanceledOnTouchOutside(false);
			// onOk runs only from this button. Touching outside the dialog does not dismiss it.
			alert.SetButton(GetString(Resource.String.ok), (c, ev) =>
			{
				onOk();
			});
			alert.Show();
		}

		/// <summary>
		/// Save stays disabled and the progress bar visible while a save is running. Passing false
		/// re-enables Save whatever _hasContacts holds.
		/// </summary>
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

		/// <summary>
		/// On API 23 and above, the method returns without navigating if VerifyCameraPermissions
		/// reports false.
		/// </summary>
		public void OnSaveComplete(string accountId)
		{
			if ((int)Build.VERSION.SdkInt >= 23)
			{
				if (!CameraHelperStatic.VerifyCameraPermissions(this))
				{
					return;
				}
			}

			Intent intent;
			if (_isPhysicalBook)
			{
				intent = new Intent(this, typeof(StoryEditActivity));
				// The two destinations read the account id under different extra keys,
				// "account_id" here and "ARG_ACCOUNT_ID" below.
				intent.PutExtra("account_id", accountId);
				StartActivity(intent);
			}
			else
			{
				intent = new Intent(this, typeof(BookListActivity));
				intent.PutExtra("ARG_ACCOUNT_ID", accountId);
				StartActivity(intent);
			}
		}


		private bool ValidateFirstName(TextInputLayout nameLayout, EditText nameEditText)
		{
			return ValidateEditLayout(nameLayout, nameEditText, Resource.String.validation_required_account_first_name);
		}

		private bool ValidateLastName(TextInputLayout nameLayout, EditText nameEditText)
		{
			return ValidateEditLayout(nameLayout, nameEditText, Resource.String.validation_required_account_last_name);
		}

		private bool ValidateEmail(TextInputLayout emailInputLayout, EditText emailEditText)
		{
			return ValidateEditLayout(emailInputLayout, emailEditText, Resource.String.validation_required_account_email);
		}

		private bool ValidateEmailIsWellFormed(TextInputLayout emailInputLayout, EditText emailEditText)
		{
			var emailCheck = new System.Text.RegularExpressions.Regex("^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$");
			var m = emailCheck.Match(emailEditText.Text.Trim());
			if (!m.Success)
			{
				emailInputLayout.Error = GetString(Resource.String.validation_invalid_email);
				RequestFocus(emailEditText);
				return false;
			}
			emailInputLayout.ErrorEnabled = false;
			return true;
		}

		/// <summary>
		/// Returns false without a mismatch message when the confirm field is empty, because
		/// ValidateEditLayout has already shown the required error.
		/// </summary>
		private bool ValidateConfirmEmail(TextInputLayout confirmInputLayout, EditText confirmEditText, EditText emailEditText)
		{
			//validate email
			if (ValidateEditLayout(confirmInputLayout, confirmEditText, Resource.String.validation_required_account_confirm_email))
			{
				//ensure matching emails
				if (confirmEditText.Text.Trim().ToLowerInvariant().Equals(emailEditText.Text.Trim().ToLowerInvariant()))
				{
					confirmInputLayout.ErrorEnabled = false;
					return true;
				}
				else
				{
					confirmInputLayout.Error = GetString(Resource.String.validation_invalid_confirm_email);
					RequestFocus(confirmEditText);
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// The error is shown on the layout, while focus goes to the checkbox itself.
		/// </summary>
		private bool ValidateConfirmAge(TextInputLayout confirmAgeLayout, CheckBox checkBox)
		{
			if (!checkBox.Checked)
			{
				confirmAgeLayout.Error = GetString(Resource.String.validation_confirm_over_eighteen);
				RequestFocus(checkBox);
				return false;
			}
			confirmAgeLayout.ErrorEnabled = false;
			return true;
		}

		private bool ValidateEditLayout(TextInputLayout textInputLayout, EditText editText, int stringId)
		{
			// Text made only of spaces counts as empty.
			if (string.IsNullOrWhiteSpace(editText.Text.Trim()))
			{
				textInputLayout.Error = GetString(stringId);
				RequestFocus(editText);
				return false;
			}

			// Clears an error left on this layout by an earlier failed attempt.
			textInputLayout.ErrorEnabled = false;
			return true;
		}

		private void RequestFocus(View view)
		{
			// The keyboard is requested only when the view actually took focus.
			if (view.RequestFocus())
			{
				Window.SetSoftInputMode(SoftInput.StateVisible);
			}
		}

		/// <summary>
		/// Builds a new adapter on every call, replacing the whole list. Closing the panel
		/// afterwards shows the list, because _hasContacts is now true.
		/// </summary>
		public void OnContactsUpdated(List<Contact> contacts)
		{
			GuestContactAdapter ga = new GuestContactAdapter(this, contacts);
			_contactListView.Adapter = ga;
			_hasContacts = true;
			_saveButton.Enabled = true;
			HideContactDialog();
		}

		/// <summary>
		/// Switches the layout into contact-entry mode. Main inputs are disabled, the main buttons
		/// and list are hidden, and the entry panel is shown.
		/// </summary>
		private void ShowContactDialog()
		{
			_firstNameText.Enabled = false;
			_lastNameLayout.Enabled = false;
			_emailEditText.Enabled = false;
			_emailConfirmEditText.Enabled = false;

			_saveButton.Visibility = ViewStates.Gone;
			_addRecipientButton.Visibility = ViewStates.Gone;
			_cancelButton.Visibility = ViewStates.Gone;

			_addContactSaveButton.Visibility = ViewStates.Visible;
			_addContactCancelButton.Visibility = ViewStates.Visible;

			_emptyContactTextView.Visibility = ViewStates.Gone;
			_contactListView.Visibility = ViewStates.Gone;

			_contactEntryLayout.Visibility = ViewStates.Visible;

			// Clears errors and text left from the last entry, so the panel always opens blank.
			_emailContactInputLayout.ErrorEnabled = false;
			_emailContactConfirmInputLayout.ErrorEnabled = false;

			_emailContactText.Text = "";
			_emailContactConfirmText.Text = "";
		}

		/// <summary>
		/// Reverses ShowContactDialog. Save is enabled only when at least one contact update has
		/// arrived.
		/// </summary>
		private void HideContactDialog()
		{
			_firstNameText.Enabled = true;
			_lastNameLayout.Enabled = true;
			_emailEditText.Enabled = true;
			_emailConfirmEditText.Enabled = true;

			_saveButton.Visibility = ViewStates.Visible;
			_addRecipientButton.Visibility = ViewStates.Visible;
			_cancelButton.Visibility = ViewStates.Visible;

			_addContactSaveButton.Visibility = ViewStates.Gone;
			_addContactCancelButton.Visibility = ViewStates.Gone;

			if (_hasContacts)
			{
				_emptyContactTextView.Visibility = ViewStates.Gone;
				_contactListView.Visibility = ViewStates.Visible;
				_saveButton.Enabled = true;
			}
			else
			{
				_emptyContactTextView.Visibility = ViewStates.Visible;
				_contactListView.Visibility = ViewStates.Gone;
				_saveButton.Enabled = false;
			}

			_contactEntryLayout.Visibility = ViewStates.Gone;
		}
	}
}
