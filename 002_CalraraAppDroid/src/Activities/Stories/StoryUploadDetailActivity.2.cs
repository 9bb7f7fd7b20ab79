using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.LocalBroadcastManager.Content;
using Calrara.App.Droid.Activities.Books;
using Calrara.App.Droid.Helpers;

namespace Calrara.App.Droid.Activities.Stories
{
    /// <summary>
    /// The rest of IStoryUploadView: the navigation and confirmations the presenter asks for, as
    /// the upload list has them.
    /// </summary>
    public partial class StoryUploadDetailActivity
    {
        public void OnError(int error)
        {
            OnError(error, null);
        }

        public void OnProgressChanged(string storyId, string progress)
        {
            
        }

        public void SignalDataChanged()
        {
            LocalBroadcastManager.GetInstance(this).SendBroadcast(new Intent("org.calrara.reader.storyDataChanged"));
        }

        public void TransitionToNewStory() => StartNewStory(typeof(StoryEditActivity), null);

        public void TransitionToNewStoryGuestMode() => StartNewStory(typeof(StoryGuestContactActivity), true);

        public void TransitionToNewElectronicStory() => StartNewStory(typeof(BookListActivity), null);

        public void TransitionToNewElectronicStoryGuestMode() => StartNewStory(typeof(StoryGuestContactActivity), false);

        private void StartNewStory(Type activityType, bool? isPhysical)
        {
            if ((int)Build.VERSION.SdkInt >= 23 && !CameraHelperStatic.VerifyCameraPermissions(this))
            {
                return;
            }

            var intent = new Intent(this, activityType);
            if (isPhysical.HasValue)
            {
                intent.PutExtra(StoryGuestContactActivity.STORY_GUEST_CONTACT_IS_PHYSICAL, isPhysical.Value);
            }
            StartActivity(intent);
        }

        /// <summary>
        /// The story's recipients are chosen on the contact list screen.
        /// </summary>
        public void ShowAddContactDialog(string storyId, string accountId, int position)
        {
            var intent = new Intent(this, typeof(ContactListActivity));
            intent.PutExtra(ContactListActivity.ARG_ITEM_ID, storyId);
            intent.PutExtra(ContactListActivity.ARG_IS_EDITABLE, true);
            StartActivity(intent);
        }

        public void ShowUploadConfirmDialog(string storyId)
        {
            if (!new NetworkHelper().IsWifiConnected)
            {
                ShowConfirmDialog(Resource.String.error_wifi_title, Resource.String.error_wifi_message, Resource.String.error_wifi_ok, null, () => { });
                return;
            }

            ShowConfirmDialog(Resource.String.story_upload_commit_title, Resource.String.story_upload_commit_warning,
                Resource.String.story_upload_commit_ok, Resource.String.story_upload_commit_cancel,
                () => _storyUploadPresenter?.UploadNowAsync(storyId));
        }

        public void ShowDeleteConfirmDialog(string storyId)
        {
            ShowConfirmDialog(Resource.String.story_delete_dialog_title, Resource.String.story_delete_areyousure,
                Resource.String.story_delete_delete_stay, Resource.String.story_delete_cancel_stay,
                async () =>
                {
                    await _storyUploadPresenter.DeleteStoryAsync(storyId);
                    Finish();
                });
        }

        private void ShowConfirmDialog(int titleId, int messageId, int okId, int? cancelId, Action onOk)
        {
            var dialog = new AlertDialog.Builder(this).Create();
            dialog.SetTitle(GetString(titleId));
            dialog.SetMessage(GetString(messageId));
            dialog.SetButton(GetString(okId), (c, ev) => onOk());
            if (cancelId.HasValue)
            {
                dialog.SetButton2(GetString(cancelId.Value), (c, ev) => { });
            }
            dialog.Show();
        }
    }
}
