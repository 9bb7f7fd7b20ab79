/*
 * Shows the upload status of a single story. StoryUploadDetailPresenterCache acts as an event hub:
 * code that loads the upload list calls OnLoading and OnDataChanged, and each subscribed detail
 * presenter receives those events. A StoryUploadDetailPresenter subscribes in its constructor and
 * unsubscribes in Dispose. When the list changes it passes its own story, found by id, to the
 * view. On attach it reads that story's upload record and turns its client_status into a localized
 * status text.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Models;
using Calrara.App.Models.View;
using Calrara.App.Services;

namespace Calrara.App.Presenters
{
    public class StoryUploadListLoadingArgs : EventArgs
    {
        public bool Loading { get; }
        public StoryUploadListLoadingArgs(bool loading)
        {
            this.Loading = loading;
        }
    }

    public class StoryUploadListChangedArgs : EventArgs
    {
        public StoryUploadModel[] StoryList { get; }
        public StoryUploadListChangedArgs(StoryUploadModel[] storyList)
        {
            this.StoryList = storyList;
        }
    }

    /// <summary>
    /// Presenters share one instance so that a single list load reaches every detail presenter
    /// subscribed to it.
    /// </summary>
    public class StoryUploadDetailPresenterCache
    {
        public event EventHandler<StoryUploadListLoadingArgs> StoryListLoading;
        public event EventHandler<StoryUploadListChangedArgs> StoryListChanged;
        /// <summary>
        /// Holds the most recent list passed to OnDataChanged.
        /// </summary>
        private Sdk.Models.V1.StoryModel[] _storyList;

        public void OnLoading(bool loading)
        {
            this.StoryListLoading?.Invoke(this, new StoryUploadListLoadingArgs(loading));
        }

        public void OnDataChanged(StoryUploadModel[] values)
        {
            this._storyList = values;
            // Subscribers are notified right after the list is stored; with no subscribers,
            // nothing is raised.
            this.StoryListChanged?.Invoke(this, new StoryUploadListChangedArgs(values));
        }
    }

    public class StoryUploadDetailPresenter: Presenter<IStoryUploadDetailView>, IStoryUploadDetailPresenter
    {
        private const string TAG = "CALRARA StoryUploadDetailPresenter";

        /// <summary>
        /// The presenter's own disposed flag, checked by Dispose and DetachView.
        /// </summary>
        private bool _disposed;
        private bool _loading;

        private StoryUploadDetailPresenterCache _cache;
        private readonly string _storyId;
        private ILog _log;
        private readonly IStringResolver _stringResolver;

        public StoryUploadDetailPresenter(StoryUploadDetailPresenterCache cache, string storyId)
        {
            this._cache = cache;
            this._cache.StoryListLoading += this.OnStoryListLoading;
            this._cache.StoryListChanged += this.OnStoryListChanged;
            this._storyId = storyId;
            this._log = App.Container.GetService<ILog>();
            this._stringResolver = App.Container.GetService<IStringResolver>();
        }

        /// <summary>
        /// Repeated calls return early. Unsubscribing here is what releases the presenter from the
        /// cache's events, so the cache stops calling into a disposed presenter.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this._disposed)
                return;

            if (disposing)
            {
                this._cache.StoryListLoading -= this.OnStoryListLoading;
                this._cache.StoryListChanged -= this.OnStoryListChanged;
            }

            this._disposed = true;

            base.Dispose(disposing);
        }

        private void OnStoryListLoading(object sender, StoryUploadListLoadingArgs args)
        {
        }

        /// <summary>
        /// The match compares Guid.ToString(), which is lowercase with hyphens, against _storyId
        /// using ordinal Equals, so _storyId must be in that form. The first match goes to the view
        /// as received, without SetStatusOnStory.
        /// </summary>
        private void OnStoryListChanged(object sender, StoryUploadListChangedArgs args)
        {
            foreach (var story in args.StoryList)
            {
                if(story.id.ToString().Equals(_storyId))
                {
                    View?.OnDataLoaded(story);
                    break;
                }
            }
        }


        public override async Task AttachViewAsync(IStoryUploadDetailView view)
        {
            try
            {
                await base.AttachViewAsync(view);

                var storyService = App.Container.GetService<StoryService>();

                View.OnLoading(_loading = true);
                StoryUploadModel model = await storyService.ReadStoryUploadAsync(_storyId);
                
                // The status text is filled in before the model reaches the view.
                StoryUploadModel storyUploadModel = SetStatusOnStory(model);
                View?.OnLoading(_loading = false);
                View?.OnDataLoaded(storyUploadModel);
            }
            catch (OperationCanceledException)
            {
                _log.Info(TAG, "Read story request cancelled");
            }
            catch (Exception ex) // HttpRequestException for HTTP connection or other repsonse issues
            {
                _log.Error(TAG, "Error loading story: " + ex.Message);
                View?.OnError(ErrorCode.UnableToLoadStoryUpload);
            }
            finally
            {
                if (_loading)
                    View?.OnLoading(_loading = false);
            }
        }


        public override void DetachView()
        {
            // This uses the presenter's own _disposed flag, which Dispose sets.
            if (_disposed)
                throw new ObjectDisposedException(nameof(StoryUploadDetailPresenter));

            if (View != null && _loading)
                View.OnLoading(false);

            _loading = false;

            base.DetachView();
        }

        /// <summary>
        /// Changes the given story in place and returns it. New becomes "not uploaded", Error
        /// becomes "error", and every other status, Pending included, becomes "uploaded".
        /// </summary>
        public StoryUploadModel SetStatusOnStory(StoryUploadModel story)
        {
            if (story.client_status == Sdk.ClientStatus.New)
            {
                story.upload_status = _stringResolver.GetString(StringResource.upload_status_not_uploaded);
            }
            else if (story.client_status == Sdk.ClientStatus.Error)
            {
                story.upload_status = _stringResolver.GetString(StringResource.upload_status_error);
            }
            else
            {
                story.upload_status = _stringResolver.GetString(StringResource.upload_status_uploaded);
            }
            return story;
        }
    }
}
