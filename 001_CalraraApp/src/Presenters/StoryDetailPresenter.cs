/*
 * Shows one shared story and manages its downloaded video. The two EventArgs types and
 * StoryDetailPresenterCache form a small event hub: the cache keeps the last story list it was
 * given and raises loading and change events to subscribers. StoryDetailPresenter subscribes to
 * both events when constructed and unsubscribes in Dispose. On attach it reads the bearer token
 * and loads the shared story with it. DownloadVideo and DeleteLocalVideoFile change the local copy
 * and then send the same story model back to the view.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Helpers;
using Calrara.App.Services;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public class StoryListLoadingArgs : EventArgs
    {
        public bool Loading { get; }

        public StoryListLoadingArgs(bool loading)
        {
            Loading = loading;
        }
    }
    public class StoryListChangedArgs : EventArgs
    {
        public StoryDetailsModel[] StoryList { get; }

        public StoryListChangedArgs(StoryDetailsModel[] storyList)
        {
            StoryList = storyList;
        }
    }
    /// <summary>
    /// Stores the list passed to OnDataChanged and forwards both notifications; with no
    /// subscribers, the ?.Invoke calls do nothing.
    /// </summary>
    public class StoryDetailPresenterCache
    {
        public event EventHandler<StoryListLoadingArgs> StoryListLoading;
        public event EventHandler<StoryListChangedArgs> StoryListChanged;

        private StoryDetailsModel[] _storyList;

        public void OnLoading(bool loading)
        {
            StoryListLoading?.Invoke(this, new StoryListLoadingArgs(loading));
        }

        public void OnDataChanged(StoryDetailsModel[] values)
        {
            _storyList = values;
            StoryListChanged?.Invoke(this, new StoryListChangedArgs(values));
        }
    }
    public class StoryDetailPresenter : Presenter<IStoryDetailView>, IStoryDetailPresenter
    {
        private const string TAG = "CALRARA " + nameof(StoryDetailPresenter);
        private ILog _log;
        /// <summary>
        /// Separate from the base IsDisposed; it makes Dispose run its work once and lets
        /// DetachView detect use after disposal.
        /// </summary>
        private bool _disposed = false;
        private bool _loading;
        private StoryDetailPresenterCache _cache;
        private StoryDetailsModel _story;
        private string _storyId;
        private StoryService _storyService;

        /// <summary>
        /// The cache keeps a reference to this presenter through its handlers until Dispose(true)
        /// removes them, so an undisposed presenter stays reachable from the cache.
        /// </summary>
        public StoryDetailPresenter(StoryDetailPresenterCache cache, string storyId)
        {
            _cache = cache;
            _cache.StoryListLoading += OnStoryListLoading;
            _cache.StoryListChanged += OnStoryListChanged;
            _storyId = storyId;
            _log = App.Container.GetService<ILog>();
            _storyService = App.Container.GetService<StoryService>();
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls return early, so the handlers are removed and the base
            // Dispose is called only once.
            if (_disposed)
                return;

            // Handlers are removed only when disposing is true, not on a finalizer path.
            if (disposing)
            {
                _cache.StoryListLoading -= OnStoryListLoading;
                _cache.StoryListChanged -= OnStoryListChanged;
            }

            _disposed = true;

            base.Dispose(disposing);
        }

        private void OnStoryListLoading(object sender, StoryListLoadingArgs args)
        {
        }

        private void OnStoryListChanged(object sender, StoryListChangedArgs args)
        {
        }
        #region Events

        public override async Task AttachViewAsync(IStoryDetailView view)
        {
            try
            {
                await base.AttachViewAsync(view);

                View.OnLoading(_loading = true);

                var bearerToken = await KeyValueStoreFactory.EditGroup("CalraraPrefs").GetAsync("BearerToken");

                _story = await _storyService.ReadSharedStoryAsync(bearerToken, _storyId);
                // The indicator is hidden before the story is handed over, and the cleared flag
                // makes the finally block skip its hide.
                View?.OnLoading(_loading = false);
                View?.OnDataLoaded(_story);
            }
            catch (OperationCanceledException)
            {
                // A cancelled read is logged as info and shows no error to the view; the finally
                // block still hides the indicator.
                _log.Info(TAG, "Read story request cancelled");
            }
            catch (Exception e)
            {
                _log.Error(TAG, "Error loading story: " + e.Message);
                View?.OnError((int)StringEnum.story_detail_load_error);
            }
            finally
            {
                if (_loading)
                {
                    View?.OnLoading(_loading = false);
                }
            }
        }

        public override void DetachView()
        {
            // DetachView throws once this presenter has been disposed.
            if (_disposed)
                throw new ObjectDisposedException(nameof(StoryDetailPresenter));

            if (null != View)
            {
                if (_loading)
                {
                    View.OnLoading(false);
                }
            }

            _loading = false;

            base.DetachView();
        }

        #endregion

        #region Action methods

        public async Task DownloadVideo()
        {
            // Without an approved connection, the view gets the download error at once and no
            // loading indicator.
            if(_storyService.HasApprovedInternetConnection())
            {
                // This method must start while a view is attached; the view may leave while the
                // download runs.
                View.OnLoading(true);
                try
                {
                    await _storyService.DownloadStoryVideo(_story);
                }
                catch (Exception e)
                {
                    _log.Error(TAG, e.Message);
                    View?.OnError(ErrorCode.UnableToDownloadStory);
                }
                finally
                {
                    // After success or failure, the indicator is hidden and the same _story is
                    // sent again so the view can refresh.
                    View?.OnLoading(false);
                    View?.OnDataLoaded(_story);
                }
            }
            else
            {
                View.OnError(ErrorCode.UnableToDownloadStory);
            }
        }

        /// <summary>
        /// Both paths come from ICameraHelper, keyed by the story id and the media type.
        /// </summary>
        public void DeleteLocalVideoFile()
        {
            var cameraHelper = App.Container.GetService<ICameraHelper>();
            
            // Both the downloaded video and its e-book are deleted; File.Delete does nothing
            // for a file that does not exist.
            var videoFile = cameraHelper.GetTmpOutputImageFilePath(_storyId, MediaType.Video);
            var bookFile = cameraHelper.GetTmpOutputImageFilePath(_storyId, MediaType.EBook);
            
            File.Delete(videoFile);
            File.Delete(bookFile);

            // The unchanged story model is sent again after the delete; a view must be attached
            // here because View is used without a null check.
            View.OnDataLoaded(_story);
        }

        #endregion
    }
}
