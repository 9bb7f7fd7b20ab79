/*
 * Shows the stories waiting for upload in a swipe-to-refresh list and passes every user action to
 * a story upload presenter, which calls back into the same fragment through IStoryUploadView to
 * change the screen. Taps on a row or its buttons raise adapter events. The handlers read the
 * story id from the row's tag and call the presenter. The presenter then asks for confirmation,
 * contact or error dialogs, or for a move to another screen. OnCreateView builds the presenter,
 * the adapter and a local broadcast receiver. OnStart subscribes to events and attaches the view,
 * OnStop undoes both, and OnDestroy disposes the presenter. The detail presenter cache is shared
 * by the presenter and OnProgressChanged, which writes to it directly.
 */
using System;
using System.Threading.Tasks;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;
using Calrara.App.Droid.Activities;
using Calrara.App.Droid.Activities.Books;
using Calrara.App.Droid.Helpers;
using Calrara.App.Models;
using Calrara.App.Models.View;
using Calrara.App.Presenters;
using Calrara.App.Services;

using static AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager;
using static Android.Manifest;
using static Calrara.App.Models.View.StoryUploadModel;
using Microsoft.Extensions.DependencyInjection;

namespace Calrara.App.Droid.Activities.Stories
{
    /// <summary>
    /// Acts as the presenter's view. Its public callbacks are called by the presenter, and in
    /// two-pane layouts it also hosts a detail child fragment.
    /// </summary>
    public class StoryUploadFragment : Fragment, IStoryUploadView, IFragmentVisible
    {
        const string TAG = "CALRARA StoryUploadFragment";

        /// <summary>
        /// Gives the new fragment an empty Arguments bundle, so Arguments is never null on this
        /// instance.
        /// </summary>
        public static StoryUploadFragment NewInstance() =>
            new StoryUploadFragment { Arguments = new Android.OS.Bundle() };

        /// <summary>
        /// Replaced on each OnCreateView and disposed and set to null in OnDestroy. The null checks
        /// in UploadedAsync, OnUploadAllButtonClick and the upload commit callback depend on this.
        /// </summary>
        private IStoryUploadPresenter _storyUploadPresenter {get; set; }
        private IStringResolver _stringResolver;
        private SimpleStoryUploadRecyclerViewAdapter _itemsAdapter;//item list adapter
        private RecyclerView _recyclerView;

        private Android.Widget.ProgressBar _progressBar;
        private Android.Widget.TextView _emptyTextView;
        private SwipeRefreshLayout _refreshLayout;

        /// <summary>
        /// The detail fragment now in the second pane. SetSecondPaneToItem sets it,
        /// RemoveSecondPaneItem clears it, and OnDataChanged passes status data to it.
        /// </summary>
        private Fragment _currentDetailFragment;

        /// <summary>
        /// Created by OnUploading(true) and dismissed by OnUploading(false), so a false call
        /// expects an earlier true call.
        /// </summary>
        private Android.App.AlertDialog _progressDialog;
        /// <summary>
        /// Holds the contact selector dialog so its button handlers can dismiss it. It is assigned
        /// just before Show, so no button can be clicked while it is unset.
        /// </summary>
        private Android.App.AlertDialog _confirmDialog;

        /// <summary>
        /// Once set to true it stays true for the life of the fragment instance, because
        /// OnCreateView only ORs into it.
        /// </summary>
        bool _isTwoPane;

        /// <summary>
        /// Passed to the presenter and also updated directly by OnProgressChanged, so the list and
        /// the detail presenters see the same story array.
        /// </summary>
        private StoryUploadDetailPresenterCache _storyUploadDetailCache;
        private ILog _log;

        private StoryUploadBroadcastReceiver uploadDataChangedReceiver;

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // Services come from the app container on each view creation. The error callbacks use
            // them later.
            _log = App.Container.GetService<ILog>();
            _stringResolver = App.Container.GetService<IStringResolver>();
            // The adapter starts with zero items, and the real list arrives later through
            // OnDataChanged.
            var storyUploadModels = new StoryUploadModel[] { };
            _storyUploadDetailCache = new StoryUploadDetailPresenterCache();
            // Each new view gets a new presenter built on the cache created just above.
            _storyUploadPresenter = new StoryUploadPresenter(_storyUploadDetailCache);

            var view = inflater.Inflate(Resource.Layout.fragment_story_upload_list, container, false);
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.story_upload_list);
            SetupRecyclerView(_recyclerView, storyUploadModels);

            _progressBar = view.FindViewById<Android.Widget.ProgressBar>(Resource.Id.story_upload_progress_bar);
            _emptyTextView = view.FindViewById<Android.Widget.TextView>(Resource.Id.story_upload_empty_text);
            _refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.story_upload_refresher);
            _refreshLayout.SetColorSchemeResources(Resource.Color.colorInstructionGreen);

            // A layout that contains the detail container means list and detail are shown side by
            // side.
            _isTwoPane |= view.FindViewById<Android.Widget.FrameLayout>(Resource.Id.story_upload_detail_container) != null;

            // The receiver keeps a reference to the presenter and asks it to refresh whenever the
            // story data changed action is broadcast.
            uploadDataChangedReceiver = new StoryUploadBroadcastReceiver {
                StoryPresenter = _storyUploadPresenter
            };
            // Registers with the in-process LocalBroadcastManager. The action string must match
            // the one sent by SignalDataChanged.
            GetInstance(Android.App.Application.Context).RegisterReceiver(uploadDataChangedReceiver, new Android.Content.IntentFilter("org.calrara.reader.storyDataChanged"));

            return view;
        }

        public override void OnDestroyView()
        {
            // Matches the registration in OnCreateView, so a recreated view does not leave a
            // second receiver refreshing a presenter that has been replaced.
            GetInstance(Android.App.Application.Context).UnregisterReceiver(uploadDataChangedReceiver);

            base.OnDestroyView();
        }

        void SetupRecyclerView(RecyclerView recyclerView, StoryUploadModel[] items)
        {
            _itemsAdapter = new SimpleStoryUploadRecyclerViewAdapter(Activity, items, _isTwoPane);
            recyclerView.SetAdapter(_itemsAdapter);
        }

        /// <summary>
        /// An async void lifecycle override. Handlers are attached before AttachViewAsync is
        /// awaited, and any exception thrown while attaching is not caught here.
        /// </summary>
        public override async void OnStart()
        {
            base.OnStart();

            _refreshLayout.Refresh += Refresher_Refresh;
            _itemsAdapter.ItemClick += Adapter_ItemClick;
            _itemsAdapter.UpperButtonClick += Adapter_UploadItemButtonClick;
            _itemsAdapter.LowerButtonClick += Adapter_DeleteButtonClick;

            await _storyUploadPresenter.AttachViewAsync(this);
        }

        public override void OnStop()
        {
            // The presenter is detached before the handlers are removed, so it stops calling into
            // this view while the fragment is stopped.
            _storyUploadPresenter.DetachView();

            // Removes exactly the handlers added in OnStart. Without this, each restart would add
            // another subscription and run every click twice.
            _refreshLayout.Refresh -= Refresher_Refresh;
            _itemsAdapter.ItemClick -= Adapter_ItemClick;
            _itemsAdapter.UpperButtonClick -= Adapter_UploadItemButtonClick;
            _itemsAdapter.LowerButtonClick -= Adapter_DeleteButtonClick;

            base.OnStop();
        }

        public override void OnDestroy()
        {
            // The null check lets OnDestroy run safely when the presenter was never created or has
            // already been disposed.
            if (_storyUploadPresenter != null)
            {
                _storyUploadPresenter.Dispose();
                _storyUploadPresenter = null;
            }

            base.OnDestroy();
        }

        private void Adapter_ItemClick(object sender, RecyclerClickEventArgs e)
        {
            // The tag is the story id string that the adapter sets in OnBindViewHolder.
            var itemID = (string)e.View.Tag;

            // In two-pane mode the detail fragment is swapped in place. Otherwise a detail
            // activity is started with the same "item_id" extra key that the fragment arguments
            // use.
            if (_isTwoPane) {
                SetSecondPaneToItem(itemID);
            }
            else {
                var intent = new Android.Content.Intent(Context, typeof(StoryUploadDetailActivity));
                intent.PutExtra("item_id", itemID);
                Context.StartActivity(intent);
            }
        }

        private void RemoveSecondPaneItem(string itemID)
        {
            // Detail fragments are tagged with their story id, so the lookup finds something only
            // when that story is the one shown. Otherwise nothing changes.
            var frag = ChildFragmentManager.FindFragmentByTag(itemID);
            if (frag != null) {
                ChildFragmentManager.BeginTransaction().Remove(frag).Commit();
                _currentDetailFragment = null;
            }
        }

        private void SetSecondPaneToItem(string itemId) {
            var args = new Android.OS.Bundle();
            args.PutString("item_id", itemId);
            var newFragment = new StoryUploadDetailFragment() { Arguments = args };
            // Replace removes any earlier detail fragment in the container. Using the story id as
            // the tag lets RemoveSecondPaneItem find this one later.
            ChildFragmentManager.BeginTransaction().Replace(Resource.Id.story_upload_detail_container, newFragment, itemId).Commit();
            _currentDetailFragment = newFragment;
        }

        private void Adapter_UploadItemButtonClick(object sender, RecyclerClickEventArgs e)
        {
            var itemID = (string)e.View.Tag;
            // Passes one story id. OnUploadAllButtonClick calls the same method with null instead.
            _storyUploadPresenter.UploadInitiated(itemID);
        }

        private void Adapter_DeleteButtonClick(object sender, RecyclerClickEventArgs e)
        {
            var itemID = (string)e.View.Tag;
            _storyUploadPresenter.DeleteInitiatied(itemID);
        }

        // helper methods
        private async Task<bool> UploadedAsync(string itemId)
        {
            // Returns true when the presenter is gone, so ShowDeleteConfirmDialog then shows the
            // ordinary delete prompt.
            if (_storyUploadPresenter != null)
                return await _storyUploadPresenter.IsUploaded(itemId);

            return true;
        }

        /// <summary>
        /// Warning shown before deleting a story that is not uploaded. The first button runs onOk
        /// and the second only closes the dialog.
        /// </summary>
        private void ShowDeleteNotUploadedAreYouSureDialog(Action onOk)
        {
            var alert = new Android.App.AlertDialog.Builder(Context);
            var dialog = alert.Create();
            dialog.SetTitle(GetString(Resource.String.story_delete_delete_dialog_title));
            dialog.SetMessage(GetString(Resource.String.story_delete_delete_notuploaded));
            dialog.SetButton(GetString(Resource.String.story_delete_delete), (c, ev) => onOk());
            dialog.SetButton2(GetString(Resource.String.story_delete_cancel), (c, ev) => { });

            dialog.Show();
        }

        /// <summary>
        /// Confirmation shown before deleting a story that is already uploaded. It uses the "stay"
        /// button labels and has the same button behaviour as the warning above.
        /// </summary>
        private void ShowDeleteAreYouSureDialog(Action onOk)
        {
            var alert = new Android.App.AlertDialog.Builder(Context);
            var dialog = alert.Create();
            dialog.SetTitle(GetString(Resource.String.story_delete_dialog_title));
            dialog.SetMessage(GetString(Resource.String.story_delete_areyousure));
            dialog.SetButton(GetString(Resource.String.story_delete_delete_stay), (c, ev) => onOk());
            dialog.SetButton2(GetString(Resource.String.story_delete_cancel_stay), (c, ev) => { });

            dialog.Show();
        }

        /// <summary>
        /// An async void event handler. The presenter reports the refresh state back through
        /// OnRefreshing.
        /// </summary>
        private async void Refresher_Refresh(object sender, EventArgs e)
        {
            await _storyUploadPresenter.RefreshAsync();
        }

        public void BecameVisible() {
        }

        /// <summary>
        /// Compares the chosen label with the story_type_story string: a match gives Electronic and
        /// any other entry gives Physical.
        /// </summary>
        public void OnActionButtonClick()
        {
            ShowStoryTypeSelectorDialog(
                    result => _storyUploadPresenter.NewStoryInitiated(
                        result.Equals(GetString(Resource.String.story_type_story)) ? StoryType.Electronic : StoryType.Physical));
        }

        public void OnUploadAllButtonClick()
        {
            // Does nothing after OnDestroy has set the presenter to null.
            _storyUploadPresenter?.UploadInitiated(null);
        }

        private void ShowStoryTypeSelectorDialog(Action<string> onSelected) {
            var builder = new Android.App.AlertDialog.Builder(Context);
            builder.SetTitle(Resource.String.story_type_please_select_story_type);
            // ev.Which is the index of the tapped entry. The same string array is read again to
            // turn that index into the label passed to onSelected.
            builder.SetItems(
                Resource.Array.story_type,
                (c, ev) => onSelected(Resources.GetStringArray(Resource.Array.story_type)[ev.Which]));
            var dialog = builder.Create();
            dialog.Show();
        }

        private void ShowUploadCommitDialog(Action onOk)
        {
            var alert = new Android.App.AlertDialog.Builder(Context);
            var dialog = alert.Create();
            dialog.SetTitle(GetString(Resource.String.story_upload_commit_title));
            dialog.SetMessage(GetString(Resource.String.story_upload_commit_warning));
            dialog.SetButton(GetString(Resource.String.story_upload_commit_ok), (c, ev) => onOk());
            dialog.SetButton2(GetString(Resource.String.story_upload_commit_cancel), (c, ev) => { });

            dialog.Show();
        }

        /// <summary>
        /// Information only. Its single button just closes the dialog.
        /// </summary>
        private void ShowNoWifiDialog()
        {
            var alert = new Android.App.AlertDialog.Builder(Context);
            var dialog = alert.Create();
            dialog.SetTitle(GetString(Resource.String.error_wifi_title));
            dialog.SetMessage(GetString(Resource.String.error_wifi_message));
            dialog.SetButton(GetString(Resource.String.error_wifi_ok), (c, ev) => { });

            dialog.Show();
        }
        //IErrorView implementation
        public void OnError(int error)
        {
            // This local variable hides the field. The error code is turned into a string resource
            // id, which the Snackbar shows anchored to the refresh layout.
            IStringResolver _stringResolver = App.Container.GetService<IStringResolver>();
            var messageId = _stringResolver.ResolveStringID(error);

            Snackbar.Make(_refreshLayout, messageId, Snackbar.LengthLong).Show();
        }

        //IAuthView implementation
        public void OnError(int messageId, string messageDetail)
        {
            // Uses the resolver field set in OnCreateView to get the dialog title, and the detail
            // text as the message.
            var errorTitle = _stringResolver.GetString(messageId);
            this.ShowErrorDialog(errorTitle, messageDetail, () => {});
        }

        private void ShowErrorDialog(string errorTitle, string errorMessage, Action onOk)
        {
            var alert = new Android.App.AlertDialog.Builder(Activity);
            var dialog = alert.Create();
            dialog.SetTitle(errorTitle);
            dialog.SetMessage(errorMessage);
            // The user has to press the button, because a touch outside the dialog does not close
            // it.
            dialog.SetCanceledOnTouchOutside(false);
            dialog.SetButton(GetString(Resource.String.auth_ok_button), (c, ev) => onOk());
            dialog.Show();
        }

        public void OnUnauthorized()
        {
            // ClearTop with SingleTop reuses an AuthActivity already in the back stack and clears
            // the activities above it. The host activity is then finished.
            ShowUnauthorizedDialog(() => {
                // go back to login window
                var intent = new Android.Content.Intent(Activity, typeof(AuthActivity));
                intent.AddFlags(Android.Content.ActivityFlags.ClearTop);
                intent.AddFlags(Android.Content.ActivityFlags.SingleTop);
                StartActivity(intent);
                Activity.Finish();
            });
        }

        private void ShowUnauthorizedDialog(Action onOk)
        {
            var alert = new Android.App.AlertDialog.Builder(Activity);
            var dialog = alert.Create();
            dialog.SetTitle(GetString(Resource.String.auth_dialog_session_expiry_title));
            dialog.SetMessage(GetString(Resource.String.auth_dialog_session_expiry_message));
            dialog.SetCanceledOnTouchOutside(false);
            dialog.SetButton(GetString(Resource.String.auth_dialog_session_expiry_ok), (c, ev) => onOk());
            dialog.Show();
        }

        // IStoryUploadView implementation
        public void OnLoading(bool loading)
        {
            // While loading, the progress bar takes the place of the whole refresh layout.
            if (loading) {
                _refreshLayout.Visibility = Android.Views.ViewStates.Gone;
                _progressBar.Visibility = Android.Views.ViewStates.Visible;
            } else {
                _refreshLayout.Visibility = Android.Views.ViewStates.Visible;
                _progressBar.Visibility = Android.Views.ViewStates.Gone;
            }
        }

        public void OnUploading(bool uploading)
        {
            if (uploading) {
                // Inflated with no parent, because the dialog supplies the container for the view.
                var dialogView = LayoutInflater.Inflate(Resource.Layout.story_upload_progress_dialog, null);
                var alertBuilder = new Android.App.AlertDialog.Builder(Context);
                alertBuilder.SetView(dialogView);
                _progressDialog = alertBuilder.Create();
                _progressDialog.SetCanceledOnTouchOutside(false);
                _progressDialog.Show();
                // Keeps the screen on while an upload runs. SetFlags with 0 and the same mask
                // clears the flag when the upload ends.
                Activity.Window.SetFlags(Android.Views.WindowManagerFlags.KeepScreenOn, Android.Views.WindowManagerFlags.KeepScreenOn);
            } else {
                _progressDialog.Dismiss();
                Activity.Window.SetFlags(0, Android.Views.WindowManagerFlags.KeepScreenOn);
            }
        }

        public void OnRefreshing(bool refreshing)
        {
            // Drives the swipe spinner, which also turns on by itself when the user pulls.
            _refreshLayout.Refreshing = refreshing;
        }

        public void OnDataChanged(StoryUploadModel[] values)
        {
            // A null array is treated like an empty one, for visibility and for the adapter, whose
            // ItemCount reads its Length.
            if ((values == null) || (values.Length == 0)) {
                _recyclerView.Visibility = Android.Views.ViewStates.Gone;
                _emptyTextView.Visibility = Android.Views.ViewStates.Visible;
            } else {
                _recyclerView.Visibility = Android.Views.ViewStates.Visible;
                _emptyTextView.Visibility = Android.Views.ViewStates.Gone;
            }

            _itemsAdapter.Stories = values ?? new StoryUploadModel[0];
            // Only a detail fragment that implements IStoryUploadDetailView is sent the data, and
            // it gets the original values, which may be null.
            if (_currentDetailFragment != null) {
                (_currentDetailFragment as IStoryUploadDetailView)?.OnStatusDataLoaded(values);
            }
        }

        /// <summary>
        /// Rebuilds the list from stored data and then overwrites one story's status text. For
        /// example, storyId "42" with progress "50%" makes the row whose id is 42 show "50%". It
        /// runs on the UI thread because it updates views.
        /// </summary>
        public void OnProgressChanged(string storyId, string progress) {
            Activity.RunOnUiThread(async () => {
                try {
                    StoryService storyService = App.Container.GetService<StoryService>();

                    // The account id is read from the "CalraraPrefs" key-value group and then used
                    // to load that account's stories.
                    var keyValueStore = KeyValueStoreFactory.EditGroup("CalraraPrefs");
                    var accountId = await keyValueStore.GetAsync("AccountId");

                    StoryUploadModel[] updatedStories = await storyService.ReadUploadedStoriesAsync(accountId);
                    // The presenter works out each story's status before the progress text
                    // replaces the status of one story.
                    var storyUploadModels = _storyUploadPresenter.SetStatusOnStories(updatedStories);

                    for (int i = 0; i < updatedStories.Length; i++) {
                        // Ids are compared as strings and only the first match is changed.
                        if (storyId.Equals(storyUploadModels[i].id.ToString())) {
                            storyUploadModels[i].upload_status = progress;
                            break;
                        }
                    }

                    // The cache is updated before the list, so detail presenters and rows show the
                    // same array.
                    _storyUploadDetailCache.OnDataChanged(storyUploadModels);
                    OnDataChanged(storyUploadModels);
              } catch (Exception exception) {
                    // Errors are logged and not rethrown, because this async lambda has no caller
                    // that could handle them.
                    _log.Error("UpdateStatus", "OnReceive failed: " + exception.Message);
                }
            });
        }

        public void SignalDataChanged()
        {
            // Its own receiver also gets this action, so sending it refreshes this fragment's
            // presenter as well as any other listeners.
            var intent = new Android.Content.Intent("org.calrara.reader.storyDataChanged");
            GetInstance(Activity).SendBroadcast(intent);
        }

        /// <summary>
        /// Once contacts are confirmed, the story is marked for upload, its detail pane is removed
        /// if it is showing, and only the row at the given position is redrawn.
        /// </summary>
        public async void ShowAddContactDialog(string storyId, string accountId, int position)
        {
            await ShowAddContactDialogAsync(async () => {
                await _storyUploadPresenter.MarkStoryForUploadAsync(storyId);
                if (_isTwoPane)
                    RemoveSecondPaneItem(storyId);
                _itemsAdapter.NotifyItemChanged(position);
            },accountId);
        }

        async Task ShowAddContactDialogAsync(Action onOk, string accountId)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.contact_selector_dialog, null);
            var builder = new Android.App.AlertDialog.Builder(Context);

            var dialogTitle = view.FindViewById<Android.Widget.TextView>(Resource.Id.dialog_title);
            dialogTitle.SetText(Resource.String.contact_story_title);

            var dialogMessage = view.FindViewById<Android.Widget.TextView>(Resource.Id.dialog_message);
            dialogMessage.SetText(Resource.String.contact_story_message);

            var emptyTextView = view.FindViewById<Android.Widget.TextView>(Resource.Id.contacts_empty_text);

            var errorInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.contact_selector_error_input_layout);

            var contactListView = view.FindViewById<Android.Widget.ListView>(Resource.Id.contact_list_view);
            ContactService contactService = App.Container.GetService<ContactService>();

            // Contacts are loaded before the dialog is built, so the dialog appears only after
            // this await finishes.
            var contacts = await contactService.ReadContactsAsync(accountId);

            ContactAdapter contactAdapter = new ContactAdapter(Activity, contacts);
            contactListView.Adapter = contactAdapter;

            var okButton = view.FindViewById<Android.Widget.Button>(Resource.Id.contact_add_button);
            // With no contacts the add button is disabled, the list is hidden and the empty text
            // is shown.
            if (contacts.Count == 0)
            {
                okButton.Enabled = false;
                emptyTextView.Visibility = Android.Views.ViewStates.Visible;
                contactListView.Visibility = Android.Views.ViewStates.Gone;
            }
            // A selection that fails validation leaves the dialog open with an error. Otherwise
            // every contact, with its selection flag, is saved before onOk runs.
            okButton.Click += async (sender, e) =>
            {
                var _contacts = contactAdapter.Contacts;
                if (!ValidateContactsSelected(errorInputLayout, _contacts)) {
                    return;
                }

                await contactService.UpdateContactsAsync(_contacts);
                _confirmDialog.Dismiss();

                onOk();
            };

            var cancelButton = view.FindViewById<Android.Widget.Button>(Resource.Id.contact_cancel_button);
            cancelButton.Click += (sender, e) =>
            {
                _confirmDialog.Dismiss();
            };

            var manageButton = view.FindViewById<Android.Widget.Button>(Resource.Id.contact_store_button);
            // Guest mode hides the manage contacts button, and no click handler is attached to it.
            if (App.isGuestMode) {
                manageButton.Visibility = Android.Views.ViewStates.Gone;
            } else {
                manageButton.Click += (sender, e) =>
                {
                    // The dialog is closed before the contact screen opens, so it is not left
                    // showing behind that screen.
                    _confirmDialog.Dismiss();
                    var intent = new Android.Content.Intent(Context, typeof(ContactActivity));
                    StartActivity(intent);
                };
            }

            builder.SetView(view);
            _confirmDialog = builder.Create();
            _confirmDialog.Show();
        }

        /// <summary>
        /// Returns true on the first selected contact and clears the error. An empty list or a list
        /// with nothing selected sets the error text and returns false.
        /// </summary>
        private bool ValidateContactsSelected(TextInputLayout errorInputLayout, System.Collections.Generic.List<Contact> newContacts)
        {
            foreach (var newContact in newContacts)
            {
                if (newContact.isSelected)
                {
                    errorInputLayout.ErrorEnabled = false;
                    return true;
                }
            }
            errorInputLayout.Error = GetString(Resource.String.contact_add_none_selected);
            return false;
        }

        public void ShowUploadConfirmDialog(string storyId)
        {
            NetworkHelper nh = new NetworkHelper();
            // Without Wi-Fi only the information dialog is shown and the commit prompt never
            // opens.
            if (!nh.IsWifiConnected) {
                ShowNoWifiDialog();
                return;
            }

            ShowUploadCommitDialog(() => {
                // The upload task is started but not awaited, so this callback returns at once.
                _storyUploadPresenter?.UploadNowAsync(storyId);
            });
        }

        public void ShowDeleteConfirmDialog(string storyId)
        {
            // Runs the upload check on the thread pool and waits on Result, so this method returns
            // only after the answer is known. A story that is not uploaded gets the stronger
            // warning.
            var uploadedTask = Task.Run(async () => {
                return await UploadedAsync(storyId);
            });

            if (!uploadedTask.Result) {
                ShowDeleteNotUploadedAreYouSureDialog(async () => {
                    await _storyUploadPresenter.DeleteStoryAsync(storyId);
                    if (_isTwoPane)
                        RemoveSecondPaneItem(storyId);
                });
                return;
            }

            // Delete and removal of the detail pane are the same as in the branch above. Only the
            // wording of the prompt differs.
            ShowDeleteAreYouSureDialog(async () => {
                await _storyUploadPresenter.DeleteStoryAsync(storyId);
                if (_isTwoPane)
                    RemoveSecondPaneItem(storyId);
            });
        }

        public void TransitionToNewStory()
        {
            // Runtime permissions exist from API 23 on. If VerifyCameraPermissions returns false,
            // the method returns without navigating, and below API 23 the check is skipped.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 23) {
                if (!CameraHelperStatic.VerifyCameraPermissions(Activity)) {
                    return;
                }
            }

            var intent = new Android.Content.Intent(Context, typeof(StoryEditActivity));
            Context.StartActivity(intent);
        }

        public void TransitionToNewStoryGuestMode()
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 23) {
                if (!CameraHelperStatic.VerifyCameraPermissions(Activity)) {
                    return;
                }
            }

            var intent = new Android.Content.Intent(Context, typeof(StoryGuestContactActivity));
            // true marks a physical story for the guest contact screen. The electronic guest path
            // below passes false.
            intent.PutExtra("STORY_GUEST_CONTACT_IS_PYSICAL", true);
            Context.StartActivity(intent);
        }

        public void TransitionToNewElectronicStory() {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 23) {
                if (!CameraHelperStatic.VerifyCameraPermissions(Activity)) {
                    return;
                }
            }

            // Outside guest mode, a new electronic story starts from the book list instead of the
            // story editor.
            var intent = new Android.Content.Intent(Context, typeof(BookListActivity));
            Context.StartActivity(intent);
        }

        public void TransitionToNewElectronicStoryGuestMode() {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 23) {
                if (!CameraHelperStatic.VerifyCameraPermissions(Activity)) {
                    return;
                }
            }

            var intent = new Android.Content.Intent(Context, typeof(StoryGuestContactActivity));
            intent.PutExtra("STORY_GUEST_CONTACT_IS_PYSICAL", false);
            Context.StartActivity(intent);
        }

        public void UpdateBadge(int length)
        {
        }
    }

    /**
     * Simple recylcler view implementation that populates a holder.
     */
    public class SimpleStoryUploadRecyclerViewAdapter : BaseRecycleViewAdapter
    {
        /// <summary>
        /// Holds the parent activity, the current story array and the two-pane flag given by the
        /// fragment.
        /// </summary>
        private readonly Android.App.Activity _parentActivity;
        private StoryUploadModel[] _items;
        private readonly bool _isTwoPane;

        public SimpleStoryUploadRecyclerViewAdapter(Android.App.Activity parent, StoryUploadModel[] items, bool twoPane)
        {
            _parentActivity = parent;
            _items = items;
            _isTwoPane = twoPane;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
        {
            var view = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.upload_list_item, parent, false);
            // Gives the holder the base adapter's OnClick, OnLongClick, OnUpperButtonClick and
            // OnLowerButtonClick as its callbacks.
            return new ViewUploadHolder(view, OnClick, OnLongClick, OnUpperButtonClick, OnLowerButtonClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (ViewUploadHolder)holder;
            viewHolder.TitleTextView.Text = _items[position].title;
            viewHolder.DescriptionTextView.Text = _items[position].description;
            // The button image and enabled state are reset on every bind, because holders are
            // reused across rows and may still carry another row's state.
            viewHolder.TopButton.SetImageResource(Resource.Drawable.ic_cloud_upload_black_24dp);
            viewHolder.TopButton.Enabled = true;
            viewHolder.StatusTextView.Text = _items[position].upload_status;
            var storyId = _items[position].id;
            // Stores the story id as a string. Every click handler in the fragment reads it back
            // from this tag.
            viewHolder.ItemView.Tag = storyId.ToString();
            viewHolder.IconImageView.SetImageResource(Resource.Drawable.ic_description_black_24dp);

            // The default icon is set first and the thumbnail replaces it only when one exists, so
            // a reused holder never keeps another story's picture.
            var thumbnail = CameraHelperStatic.GetThumbnailBitmap(storyId.ToString(), Constants.MEDIA_TYPE_THUMBNAIL);
            if (thumbnail != null) {
                viewHolder.IconImageView.SetImageBitmap(thumbnail);
            }
        }

        public override int ItemCount => _items.Length;

        /**<summary>
         * Get Stories. Also chainging this property
         * will notify changes and update the list view
         * </summary> 
         */
        public StoryUploadModel[] Stories {
            get => _items;
            set {
                _items = value;
                NotifyDataSetChanged();
            }
        }
    }

    /// <summary>
    /// Finds the row's views once and turns the row and button clicks into RecyclerClickEventArgs.
    /// </summary>
    public class ViewUploadHolder : RecyclerView.ViewHolder
    {
        public Android.Widget.ImageView IconImageView { get; private set; }
        public Android.Widget.TextView TitleTextView { get; private set; }
        public Android.Widget.TextView DescriptionTextView { get; private set; }
        public Android.Widget.TextView StatusTextView { get; private set; }
        public Android.Widget.ImageButton TopButton { get; set; }
        public Android.Widget.ImageButton LowerButton { get; set; }

        public ViewUploadHolder(Android.Views.View view, Action<RecyclerClickEventArgs> clickListener, Action<RecyclerClickEventArgs> longClickListener,
            Action<RecyclerClickEventArgs> topButtonClickListener, Action<RecyclerClickEventArgs> lowerButtonClickListener) : base(view)
        {
            IconImageView = view.FindViewById<Android.Widget.ImageView>(Resource.Id.upload_item_icon);
            TitleTextView = view.FindViewById<Android.Widget.TextView>(Resource.Id.upload_item_title);
            DescriptionTextView = view.FindViewById<Android.Widget.TextView>(Resource.Id.upload_item_description);
            StatusTextView = view.FindViewById<Android.Widget.TextView>(Resource.Id.upload_item_status);

            TopButton = view.FindViewById<Android.Widget.ImageButton>(Resource.Id.upload_item_button_top);
            // AdapterPosition is read at click time, so a reused holder reports its current
            // position. View is the whole row, so button clicks also carry the row's id tag.
            TopButton.Click += (sender, e) => topButtonClickListener(new RecyclerClickEventArgs { View = view, Position = AdapterPosition });
            LowerButton = view.FindViewById<Android.Widget.ImageButton>(Resource.Id.upload_item_button_lower);
            LowerButton.Click += (sender, e) => lowerButtonClickListener(new RecyclerClickEventArgs { View = view, Position = AdapterPosition });

            view.Click += (sender, e) => clickListener(new RecyclerClickEventArgs { View = view, Position = AdapterPosition });
            view.LongClick += (sender, e) => longClickListener(new RecyclerClickEventArgs { View = view, Position = AdapterPosition });
        }
    }

    /// <summary>
    /// Triggers a presenter refresh whenever the story data changed broadcast arrives.
    /// </summary>
    class StoryUploadBroadcastReceiver : Android.Content.BroadcastReceiver
    {
        public IStoryUploadPresenter StoryPresenter { get; set; }

        public override void OnReceive(Android.Content.Context context, Android.Content.Intent intent)
        {
            // RefreshAsync is started but not awaited, so OnReceive returns at once.
            if (StoryPresenter != null)
                StoryPresenter?.RefreshAsync();
        }
    }
}
