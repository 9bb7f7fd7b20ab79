/*
 * Upload screen callbacks: error overloads with and without detail text, an unauthorized notice,
 * busy flags, per-story progress, transitions to four new-story variants, confirmation dialogs and
 * a badge count.
 */
using Calrara.App.Models.View;

namespace Calrara.App.Presenters
{
    public interface IStoryUploadView : IView
    {
        void OnError(int messageId);
        void OnError(int messageId, string messageDetail);
        void OnUnauthorized();
        void OnLoading(bool loading);
        void OnRefreshing(bool refreshing);
        void OnDataChanged(StoryUploadModel[] values);
        void OnUploading(bool uploading);
        /// <summary>
        /// Progress arrives as a string rather than a number, paired with the id of the story it
        /// belongs to.
        /// </summary>
        void OnProgressChanged(string id, string progress);
        void SignalDataChanged();
        void TransitionToNewStory();
        void TransitionToNewStoryGuestMode();
        void TransitionToNewElectronicStory();
        void TransitionToNewElectronicStoryGuestMode();
        /// <summary>
        /// Takes the story id, account id and list position together, which matches the position
        /// parameter of the presenter's UploadInitiatedAsync.
        /// </summary>
        void ShowAddContactDialog(string storyId, string accountId, int position);
        void ShowUploadConfirmDialog(string storyId);
        void ShowDeleteConfirmDialog(string storyId);
        void UpdateBadge(int length);
    }
}
