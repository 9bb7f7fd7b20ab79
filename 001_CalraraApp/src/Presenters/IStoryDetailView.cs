/*
 * Declares story-detail callbacks for errors, a loading flag, and the loaded StoryDetailsModel.
 */
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public interface IStoryDetailView : IView
    {
        void OnError(int messageId);
        void OnLoading(bool loading);
        void OnDataLoaded(StoryDetailsModel story);
    }
}
