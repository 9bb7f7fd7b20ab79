/*
 * Shows the contacts shared for a story, either read-only or as a checklist the user can edit. The
 * story id and an editable flag come from the intent and are passed to the presenter, which fills
 * the list through OnDataLoaded. In editable mode, tapping a row flips its isSelected flag and
 * marks the list as edited. Leaving through Done, Up or Back saves the selected contacts when
 * something was edited, then closes the screen. Click handlers are wired in OnStart and removed in
 * OnStop.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.FloatingActionButton;
using Calrara.App.Presenters;
using Calrara.App.Models;
using Android.Views;
using Calrara.App.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using Google.Android.Material.Snackbar;

namespace Calrara.App.Droid.Activities.Stories
{
    /// <summary>
    /// A locale change is handled in place instead of recreating the activity.
    /// </summary>
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale)]
    public class ContactListActivity : BaseActivity, IContactListView
    {
        protected override int LayoutResource => Resource.Layout.contact_list_layout;

        public const string ARG_ITEM_ID = "item_id";
        public const string ARG_IS_EDITABLE = "is_editable";
        private string _storyId;
        private bool _isEditable;
        /// <summary>
        /// Set on the first row tap and never cleared; only when it is true does OnExit save.
        /// </summary>
        private bool _hasEdited = false;
        private IContactListPresenter _contactListPresenter;
        private Button _doneButton;
        private ProgressBar _progressBar;
        private RecyclerView _recyclerView;
        private FloatingActionButton _fab;
        private ContactRecyclerViewAdapter _contactsAdapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SupportActionBar?.SetDisplayHomeAsUpEnabled(true);

            if (this.Intent != null)
            {
                _storyId = Intent.GetStringExtra(ARG_ITEM_ID);
                _isEditable = Intent.GetBooleanExtra(ARG_IS_EDITABLE, false);
                // Every later use of the presenter assumes this branch ran.
                _contactListPresenter = new ContactListPresenter(_storyId, _isEditable);
            }

            this.SupportActionBar.Title = _isEditable ? "Edit Shared Contacts" : "View Shared Contacts";
            _doneButton = FindViewById<Button>(Resource.Id.DoneButton);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);
            _recyclerView = FindViewById<RecyclerView>(Resource.Id.recycler_view);
            _fab = FindViewById<FloatingActionButton>(Resource.Id.fab);

            var dividerItemDecoration = new DividerItemDecoration(_recyclerView.Context, DividerItemDecoration.Vertical);
            _recyclerView.AddItemDecoration(dividerItemDecoration);

            // The adapter starts with an empty list, which OnDataLoaded replaces.
            _recyclerView.SetAdapter(_contactsAdapter = new ContactRecyclerViewAdapter(new List<Contact>(), _isEditable));
        }

        private void ContactsAdapterOnItemClick(object sender, RecyclerClickEventArgs e)
        {
            // The row's checkbox is not clickable itself, so the tap toggles it here and flips the
            // model flag to match.
            e.View.FindViewById<CheckBox>(Resource.Id.contact_checkbox)?.Toggle();
            _contactsAdapter.Contacts[e.Position].isSelected = !_contactsAdapter.Contacts[e.Position].isSelected;
            _hasEdited = true;
            App.EditStoryDetailModleIsChanged = true;
        }

        protected override async void OnStart()
        {
            base.OnStart();

            // Handlers are attached only after the view is attached, and row taps are wired only
            // in editable mode.
            await _contactListPresenter.AttachViewAsync(this);

            if (_isEditable)
            {
                _contactsAdapter.ItemClick += ContactsAdapterOnItemClick;
            }

            _doneButton.Click += DoneButton_Click;
            _fab.Click += NewContact_Click;
        }

        protected override void OnStop()
        {
            base.OnStop();

            if (_isEditable)
            {
                _contactsAdapter.ItemClick -= ContactsAdapterOnItemClick;
            }

            _doneButton.Click -= DoneButton_Click;
            _fab.Click -= NewContact_Click;
        }

        private void DoneButton_Click(object sender, EventArgs e)
        {
            OnExit();
        }

        private void NewContact_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(ContactActivity));
            intent.PutExtra(ARG_ITEM_ID, _storyId);
            StartActivity(intent);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnExit();
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        public override void OnBackPressed()
        {
            // OnExit is async void and returns at its first await, so the back navigation goes on
            // without waiting for a save.
            OnExit();
            base.OnBackPressed();
        }

        private async void OnExit()
        {
            if (_hasEdited)
            {
                // Only selected contacts are passed: for example, with three contacts of which two
                // are checked, a list of two is saved. Finish runs after the save completes.
                await _contactListPresenter.SaveAsync(_contactsAdapter.Contacts.FindAll(c => c.isSelected));
            }
            Finish();
        }

        public void OnError(int messageId, string messageDetail)
        {
            string tempMessage = App.Container.GetService<IStringResolver>().GetString(messageId);
            // Any error shows a dialog whose OK button closes the screen.
            ShowErrorDialog(tempMessage, messageDetail, () => { this.Finish(); });
        }

        private void ShowErrorDialog(string errorTitle, string errorMessage, System.Action onOk)
        {
            var builder = new AlertDialog.Builder(this);
            var alert = builder.Create();
            alert.SetTitle(errorTitle);
            alert.SetMessage(errorMessage);
            // A touch outside the dialog does not dismiss it.
            alert.SetCanceledOnTouchOutside(false);
            alert.SetButton(GetString(Resource.String.ok_button), (c, ev) => { onOk(); });
            alert.Show();
        }

        public void OnLoading(bool loading)
        {
            _progressBar.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
            _recyclerView.Visibility = loading ? ViewStates.Gone : ViewStates.Visible;
            // The add button appears only when loading is done and the list is editable.
            _fab.Visibility = !loading && _isEditable ? ViewStates.Visible : ViewStates.Gone;
        }

        public void OnDataLoaded(List<Contact> contacts)
        {
            _contactsAdapter.Contacts = contacts;
        }
    }
}
