/*
 * Loads the stories shared with the user for a list view and forwards each result to a
 * StoryDetailPresenterCache, so other presenters watching the cache see the same list. Attaching
 * and RefreshAsync both read the list with the stored bearer token and the view's spotlight flag;
 * attaching drives the loading indicator and refreshing drives the refresh indicator. The
 * presenter can also resolve a story's video to a local book file and download a story's video
 * when an approved connection exists.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using AutoMapper;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Calrara.App.Models.View;
using Calrara.App.Services;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public class StoryListPresenter : Presenter<IStoryListView>, IStoryListPresenter
    {
        private const string TAG = "CALRARA StoryListPresenter";

        private ILog _log;
        /// <summary>
        /// These flags mirror the indicators shown on the view, so each is switched off exactly
        /// once in finally blocks or DetachView.
        /// </summary>
        private bool _loading;
        private bool _refreshing;

        /// <summary>
        /// This cache receives the same loading changes and story lists as the view, independently
        /// of whether a view is attached.
        /// </summary>
        private StoryDetailPresenterCache _storyDetailCache;



        public StoryListPresenter(StoryDetailPresenterCache storyDetailCache)
        {
            _storyDetailCache = storyDetailCache;
            _log = App.Container.GetService<ILog>();
        }

        public override async Task AttachViewAsync(IStoryListView view)
        {
            try
            {
                await base.AttachViewAsync(view);

                StoryService storyService = App.Container.GetService<StoryService>();
                View.OnLoading(_loading = true);
                // The cache is told about loading separately from the view, and is reset when the
                // load ends and in DetachView.
                _storyDetailCache.OnLoading(true);
                IKeyValueStore keyValueStore = KeyValueStoreFactory.EditGroup("CalraraPrefs");
                string accessToken = await keyValueStore.GetAsync("BearerToken");
                StoryDetailsModel[] storyList = await storyService.ReadSharedStoriesAsync(accessToken, view.IsSpotlightListView());

                View?.OnDataChanged(storyList);
                _storyDetailCache.OnDataChanged(storyList);
                

            }
            catch (HttpRequestException hre)
            {
                // A 401 is detected from the exception text. The view gets OnUnauthorized instead
                // of an error, and _loading is cleared first, so the finally block does not also
                // send OnLoading(false).
                if (hre.Message.Contains("401 (Unauthorized)"))
                {
                    View?.OnUnauthorized();
                    _loading = false;
                } else
                {
                    _log.Error(TAG, "HTTP error loading stories: " + hre.Message);
                    View?.OnError(ErrorCode.UnableToLoadStories);
                }

            }
            catch (Exception ex) // HttpRequestException for HTTP connection or other repsonse issues
            {
                _log.Error(TAG, "Error loading stories: " + ex.Message);
                View?.OnError(ErrorCode.UnableToLoadStories);
            }
            finally
            {
                // The view is told loading ended only if its flag is still set, but the cache is
                // always told, whatever the outcome.
                if (_loading)
                    View?.OnLoading(_loading = false);
                _storyDetailCache.OnLoading(false);
            }
        }

        public override void DetachView()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(StoryListPresenter));

            if (View != null)
            {
                if (_refreshing)
                    View.OnRefreshing(false);
                if (_loading)
                    View.OnLoading(false);
            }
            // The cache is reset even when no view is attached.
            _storyDetailCache.OnLoading(false);
            _refreshing = false;
            _loading = false;

            base.DetachView();
        }

        public async Task RefreshAsync()
        {
            try
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(nameof(StoryListPresenter));
                // A refresh already in progress makes this call return without doing anything.
                if (_refreshing)
                    return;

                View.OnRefreshing(_refreshing = true);

                StoryService storyService = App.Container.GetService<StoryService>();
                IKeyValueStore keyValueStore = KeyValueStoreFactory.EditGroup("CalraraPrefs");
                string accessToken = await keyValueStore.GetAsync("BearerToken");
                StoryDetailsModel[] storyList = await storyService.ReadSharedStoriesAsync(accessToken, View.IsSpotlightListView());

                View?.OnDataChanged(storyList);
                _storyDetailCache.OnDataChanged(storyList);

            }
            catch (Exception ex) // HttpRequestException for HTTP connection or other repsonse issues
            {
                _log.Error(TAG, "RefreshAsync: " + ex.Message);
                View?.OnError(ErrorCode.UnableToLoadStories);
            }
            finally
            {
                if (_refreshing)
                    View?.OnRefreshing(_refreshing = false);
            }
        }

        /// <summary>
        /// Follows the chain story, linked video, mapped book model, with content_file resolved
        /// from book_path. It returns null if the story, its video link or the video record is
        /// missing, or if any step throws.
        /// </summary>
        public async Task<VideoBookClientModel> GetVideoForStoryAsync(string id)
        {
            try
            {
                StoryService storyService = App.Container.GetService<StoryService>();
                VideoService videoService = App.Container.GetService<VideoService>();
                BookService bookService = App.Container.GetService<BookService>();

                var storyModel = await storyService.ReadStoryAsync(id);
                if (storyModel != null)
                {
                    if (storyModel.video_image_id.HasValue)
                    {
                        VideoClientModel clientModel = await videoService.ReadVideoAsync(storyModel.video_image_id.ToString());
                        if (clientModel != null)
                        {
                            var bookModel = Mapper.Map<VideoBookClientModel>(clientModel);
                            bookModel.content_file = bookService.GetLocalPathFromResourcePath(bookModel.book_path);
                            return bookModel;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(TAG, ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Without an approved connection the view gets the error at once and nothing is
        /// downloaded. Otherwise the loading indicator wraps the download, and _loading is left
        /// untouched.
        /// </summary>
        public async Task DownloadStoryAsync(StoryDetailsModel story)
        {
            StoryService storyService = App.Container.GetService<StoryService>();

            if (storyService.HasApprovedInternetConnection())
            {
                View.OnLoading(true);
                try
                {
                    await storyService.DownloadStoryVideo(story);
                }
                catch (Exception e)
                {
                    _log.Error(TAG, e.Message);
                    View?.OnError(ErrorCode.UnableToDownloadStory);

                }
                finally
                {
                    View?.OnLoading(false);
                }
            }
            else
            {
                View.OnError(ErrorCode.UnableToDownloadStory);
            }
        }
    }
}
