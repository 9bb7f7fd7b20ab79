/*
 * List screen callbacks for errors, unauthorized access, loading and refreshing flags, and
 * replacement story arrays; IsSpotlightListView is the only member that returns a value.
 */
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public interface IStoryListView : IView
    {
        void OnError(int messageId);
        void OnUnauthorized();
        void OnLoading(bool loading);
        void OnRefreshing(bool refreshing);
        void OnDataChanged(StoryDetailsModel[] values);
        bool IsSpotlightListView();
    }
}
