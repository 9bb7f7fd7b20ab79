/*
 * Upload queue presenter contract that mixes asynchronous operations keyed by a story id string
 * with synchronous notices for starting a new story, an upload or a delete.
 */
using Calrara.App.Models.View;
using System;
using System.Threading.Tasks;

namespace Calrara.App.Presenters
{
    public interface IStoryUploadPresenter : IPresenter<IStoryUploadView>, IDisposable
    {
        Task RefreshAsync();
        Task UploadNowAsync(string id);
        Task DeleteStoryAsync(string id);
        Task<bool> IsUploaded(string id);
        void NewStoryInitiated(StoryType type);
        void UploadInitiated(string storyId);
        /// <summary>
        /// Asynchronous counterpart of UploadInitiated that also carries a list position.
        /// </summary>
        Task UploadInitiatedAsync(string storyId, int position);
        Task MarkStoryForUploadAsync(string id);
        void DeleteInitiatied(string storyId);
        /// <summary>
        /// Takes an array of upload models and returns an array, so callers should use the returned
        /// value.
        /// </summary>
        StoryUploadModel[] SetStatusOnStories(StoryUploadModel[] stories);
    }
}
