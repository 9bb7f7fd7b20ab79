/*
 * Detail screen callbacks: a numeric error id, a loading flag, one loaded upload model, or an
 * array carrying status data.
 */
using Calrara.App.Models.View;

namespace Calrara.App.Presenters
{
    public interface IStoryUploadDetailView : IView
    {
        void OnError(int messageId);
        void OnLoading(bool loading);
        void OnDataLoaded(StoryUploadModel story);
        void OnStatusDataLoaded(StoryUploadModel[] stories);
    }
}
