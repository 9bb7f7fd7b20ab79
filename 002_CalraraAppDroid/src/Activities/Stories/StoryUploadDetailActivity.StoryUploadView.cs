/*
 * Completes IStoryUploadView for the detail screen with bodies that do nothing, so progress
 * updates, data-change signals, moves to a new story and the contact, upload and delete dialogs
 * have no effect here. The one-argument OnError is the only member that acts: it hands the error
 * code on to the activity's two-argument OnError, with null as the second argument.
 */
namespace Calrara.App.Droid.Activities.Stories
{
    /// <summary>
    /// The rest of IStoryUploadView: the detail screen only attaches and detaches the presenter,
    /// which reaches none of these but OnError.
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
            
        }

        public void TransitionToNewStory()
        {
            
        }

        public void TransitionToNewStoryGuestMode()
        {
            
        }

        public void TransitionToNewElectronicStory()
        {
            
        }

        public void TransitionToNewElectronicStoryGuestMode()
        {
            
        }

        public void ShowAddContactDialog(string storyId, string accountId, int position)
        {
            
        }

        public void ShowUploadConfirmDialog(string storyId)
        {
            
        }

        public void ShowDeleteConfirmDialog(string storyId)
        {
            
        }
    }
}
