/*
 * Asks the attached story list presenter to refresh whenever a broadcast it is registered for
 * arrives, and does nothing when no presenter is set.
 */
using Android.Content;
using Calrara.App.Presenters;

namespace Calrara.App.Droid.Activities.Stories
{
    class StoryListBroadcastReceiver : BroadcastReceiver
    {
        public IStoryListPresenter StoryPresenter { get; set; }

        public override void OnReceive(Context context, Intent intent)
        {
            StoryPresenter?.RefreshAsync();
        }
    }
}
