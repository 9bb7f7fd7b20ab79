/*
 * Story list presenter contract: refresh and download are asynchronous, GetVideoForStoryAsync
 * fetches a video model by story id string, and the presenter is disposable.
 */
using Calrara.App.Models.View;
using System;
using System.Threading.Tasks;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public interface IStoryListPresenter : IPresenter<IStoryListView>, IDisposable
    {
        Task RefreshAsync();
        Task DownloadStoryAsync(StoryDetailsModel story);
        Task<VideoBookClientModel> GetVideoForStoryAsync(string id);
    }
}
