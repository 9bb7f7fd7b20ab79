/*
 * Declares a story-detail presenter that downloads a video asynchronously and deletes the local
 * video file.
 */
using System.Threading.Tasks;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public interface IStoryDetailPresenter : IPresenter<IStoryDetailView>
    {
        Task DownloadVideo();
        void DeleteLocalVideoFile();
    }
}
