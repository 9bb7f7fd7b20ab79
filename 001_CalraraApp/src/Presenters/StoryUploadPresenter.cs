/*
 * Loads the current account's uploaded stories, gives each one localized status text, and pushes
 * the array to both the view and a detail-presenter cache, then updates a badge with the count of
 * stories ready to upload. User actions such as new story, delete, mark for upload and upload go
 * through this presenter. Most of them return at once while _refreshing is set, so the flag works
 * as a shared busy guard. The account id and bearer token are read again from the "CalraraPrefs"
 * key-value group on each call. Uploading runs guest accounts (in guest mode), then contacts, then
 * stories, and a failed stage stops the later ones.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Calrara.App.Models.View;
using Calrara.App.Services;
using Calrara.Sdk;

namespace Calrara.App.Presenters
{
    public class StoryUploadPresenter : Presenter<IStoryUploadView>, IStoryUploadPresenter
    {
        private const string TAG = "CALRARA StoryUploadPresenter";
        /// <summary>
        /// Set from the start of AttachViewAsync until its finally block, the 401 path or
        /// DetachView clears it. The finally block tests it so that the view gets only one
        /// OnLoading(false).
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Busy flag set by RefreshAsync, DeleteStoryAsync and MarkStoryForUploadAsync. While it is
        /// true, the action entry points return without doing anything. RefreshAsync and
        /// SignalDataChange both clear it.
        /// </summary>
        private bool _refreshing;

        private readonly ILog _log;
        private readonly IStringResolver _stringResolver;
        private readonly ICameraHelper _cameraHelper;
        /// <summary>
        /// Gets the same loading states and story arrays as the view, so detail presenters show the
        /// same data as the list.
        /// </summary>
        private readonly StoryUploadDetailPresenterCache _storyUploadDetailPresenterCache;

        /// <summary>
        /// Only the cache is injected. The log, string and camera services are resolved once here,
        /// while the story, image, video, account and contact services are resolved from
        /// App.Container in each method that uses them.
        /// </summary>
        public StoryUploadPresenter(
            StoryUploadDetailPresenterCache storyUploadDetailCache
        )
        {
            _storyUploadDetailPresenterCache = storyUploadDetailCache;
            _log = App.Container.GetService<ILog>();
            _stringResolver = App.Container.GetService<IStringResolver>();
            _cameraHelper = App.Container.GetService<ICameraHelper>();
        }

        /// <summary>
        /// Attaches the view through the base class and then does the first load: loading on,
        /// uploaded stories with status, ready-to-upload badge, and loading off in finally. Errors
        /// are logged and reported to the view and never propagate to the caller.
        /// </summary>
        public override async Task AttachViewAsync(IStoryUploadView view)
        {
            try
            {
                await base.AttachViewAsync(view);

                var storyService = App.Container.GetService<StoryService>();

                // The assignment inside the argument sets the flag and passes true in one step.
                View?.OnLoading(_loading = true);
                _storyUploadDetailPresenterCache.OnLoading(true);

                var calraraPrefs = KeyValueStoreFactory.EditGroup("CalraraPrefs");
                await calraraPrefs.GetAsync("BearerToken");
                var accountId = await calraraPrefs.GetAsync("AccountId");

                var uploadedStories = await storyService.ReadUploadedStoriesAsync(accountId);
                // SetStatusOnStories changes the elements in place and returns the same array, so
                // the view and the cache receive the same instance.
                var uploadedStoriesWithStatus = SetStatusOnStories(uploadedStories);

                View?.OnDataChanged(uploadedStoriesWithStatus);
                _storyUploadDetailPresenterCache.OnDataChanged(uploadedStoriesWithStatus);

                // The badge shows the length of a second query, ready to upload, which is separate
                // from the uploaded list shown above.
                var readyToUpload = await storyService.ReadReadyToUploadedStoriesAsync(accountId);
                View?.UpdateBadge(readyToUpload.Length);
            }
            catch (HttpRequestException ex)
            {
                // A 401 is recognized only by this text in the message. Clearing _loading makes
                // the finally block skip the view's OnLoading(false), but the cache is still told
                // that loading ended.
                if (ex.Message.Contains("401 (Unauthorized)"))
                {
                    View?.OnUnauthorized();
                    _loading = false;
                    return;
                }
                
                // The outer and inner messages are joined with a space, so "A" with inner "B"
                // becomes "A B". Deeper inner exceptions are not included.
                var error = ex.Message;
                if (ex.InnerException != null)
                {
                    error += " " + ex.InnerException.Message;
                }
                
                _log.Error(TAG, "HTTP error loading stories: " + error);
                View?.OnError(ErrorCode.UnableToLoadStories, error);    
            }
            catch (Exception ex)
            {
                var error = ex.Message;
                if (ex.InnerException != null)
                {
                    error += " " + ex.InnerException.Message;
                }
                
                _log.Error(TAG, "Error loading stories: " + error);
                View?.OnError(ErrorCode.UnableToLoadStories, error);
            }
            finally
            {
                // The loading indicator is switched off only while _loading is still set. This
                // keeps the view from getting a second OnLoading(false) after the 401 path or
                // after DetachView. The cache is told that loading ended in every case.
                if (_loading)
                {
                    View?.OnLoading(_loading = false);
                }
                _storyUploadDetailPresenterCache.OnLoading(false);
            }
        }

        /// <summary>
        /// Sets upload_status on every element and returns the same array. An empty array comes
        /// back unchanged, and a null array throws when Length is read.
        /// </summary>
        public StoryUploadModel[] SetStatusOnStories(StoryUploadModel[] stories)
        {
            for (int i = 0; i < stories.Length; i++)
            {
                // A story not flagged ready_to_upload gets no status text (null). Among ready
                // stories, one saved and not yet sent (CreatedOffline) shows as Pending, Uploading
                // as Uploading, and every other client status shows as Failed.
                stories[i].upload_status = !stories[i].ready_to_upload
                    ? null
                    : stories[i].client_status == ClientStatus.CreatedOffline
                        ? _stringResolver.GetString(StringResId.Pending)
                        : stories[i].client_status == ClientStatus.Uploading
                            ? _stringResolver.GetString(StringResId.Uploading)
                            : _stringResolver.GetString(StringResId.Failed);
            }

            return stories;
        }

        /// <summary>
        /// Signals child presenters that detachment of the view has occurred
        /// </summary>
        public override void DetachView()
        {
            if(IsDisposed)
            {
                throw new ObjectDisposedException("StoryUploadPresenter");
            }

            if (View != null)
            {
                if (_refreshing)
                {
                    View.OnRefreshing(false);
                }

                if (_loading)
                {
                    View.OnLoading(false);
                }
            }

            _storyUploadDetailPresenterCache.OnLoading(false);
            _refreshing = false;
            _loading = false;

            base.DetachView();
        }

        /// <summary>
        /// Reloads the same data as AttachViewAsync but drives the refreshing indicator instead of
        /// the loading one, and it does not notify the cache of loading. Failures are logged at
        /// debug level and rethrown, so callers such as DeleteStoryAsync, MarkStoryForUploadAsync
        /// and the story-upload completion callback must handle them.
        /// </summary>
        public async Task RefreshAsync()
        {
            _log.Debug(TAG, "RefreshAsync");

            try
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("StoryUploadPresenter");
                }

                // _refreshing is not checked first, so this runs even when a caller has already
                // set the flag. Its finally block then clears the flag, and the caller's own
                // finally finds it false.
                View?.OnRefreshing(_refreshing = true);

                var storyService = App.Container.GetService<StoryService>();
                var calraraPrefs = KeyValueStoreFactory.EditGroup("CalraraPrefs");
                string accountId = await calraraPrefs.GetAsync("AccountId");

                var uploadedStories = await storyService.ReadUploadedStoriesAsync(accountId);
                var uploadedStoriesWithStatus = SetStatusOnStories(uploadedStories);

                View?.OnDataChanged(uploadedStoriesWithStatus);
                _storyUploadDetailPresenterCache.OnDataChanged(uploadedStoriesWithStatus);

                var readyToUpload = await storyService.ReadReadyToUploadedStoriesAsync(accountId);
                View?.UpdateBadge(readyToUpload.Length);
            }
            catch (Exception ex)
            {
                _log.Debug(TAG, "RefreshAsync failed: " + ex.Message);
                throw ex;
            }
            finally
            {
                if (_refreshing)
                {
                    View?.OnRefreshing(_refreshing = false);
                }
            }
        }

        /// <summary>
        /// A null storyId is passed as is to UploadStories. The three stages run in order, and each
        /// stage's success callback writes a captured flag that decides whether the next stage
        /// runs.
        /// </summary>
        public async Task UploadNowAsync(string storyId = null)
        {
            try
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("StoryUploadPresenter");
                }

                // This is paired with OnUploading(false) in finally, which also runs on the early
                // returns after a failed stage.
                View?.OnUploading(true);

                var synchronizerService = App.Container.GetService<SynchronizerService>();

                await Task.Delay(500);

                var calraraPrefs = KeyValueStoreFactory.EditGroup("CalraraPrefs");
                string authToken = await calraraPrefs.GetAsync("BearerToken");
                string currentAccountId = await calraraPrefs.GetAsync("AccountId");

                // Starts as true so that outside guest mode the account stage is skipped and
                // contacts come next.
                bool accountUploadSucceeded = true;
                
                if (App.isGuestMode)
                {
                    // In guest mode this starts false, so only a callback reporting success lets
                    // the contact stage run.
                    accountUploadSucceeded = false;
                    
                    await synchronizerService.UploadGuestAccounts(
                        currentAccountId,
                        authToken,
                        success =>
                        {
                            accountUploadSucceeded = success;
                            
                            if(!success)
                            {
                                View?.OnError((int)StringEnum.account_upload_error, string.Empty);
                            }

                            // The callback always returns true. The actual outcome travels through
                            // the captured accountUploadSucceeded variable.
                            return true;

                        }, (id, status) =>
                        {
                            View?.OnProgressChanged(id, status);
                            return true;
                        });
                }

                if (!accountUploadSucceeded)
                {
                    return;
                }
    
                // Contacts are uploaded in every mode. A false result, or a callback that never
                // runs, stops before stories are uploaded.
                bool contactUploadSucceeded = false;

                await synchronizerService.UploadContacts(
                    currentAccountId,
                    authToken,
                    success => 
                    {
                        contactUploadSucceeded = success;
                        if(!success)
                        {
                            View?.OnError((int)StringEnum.contact_upload_error, string.Empty);
                        }
                        return true;

                    }, (id, status) =>
                    {
                        View?.OnProgressChanged(id, status);
                        return true;
                    });

                if (!contactUploadSucceeded)
                {
                    return;
                }

                // The completion callback refreshes the list before it reports a failure, so the
                // view shows current statuses. The last callback runs for a story id once that
                // story is uploaded: it removes large camera files, deletes the local story and
                // its media, and signals the view.
                await synchronizerService.UploadStories(
                    currentAccountId,
                    storyId,
                    authToken,
                    async (success) => 
                    {
                        await RefreshAsync();
                        if (!success)
                        {
                            View?.OnError((int)StringEnum.story_upload_error, string.Empty);
                        }
                        return true;
                    },
                    (id, status) =>
                    {
                        View?.OnProgressChanged(id, status);
                        return true;
                    },
                    async (id) => 
                    {
                        _cameraHelper.RemoveLargeFiles(id);
                        var storyService = App.Container.GetService<StoryService>();
                        var imageService = App.Container.GetService<ImageService>();
                        var videoService = App.Container.GetService<VideoService>();
                        await DeleteStory(id, storyService, imageService, videoService);
                        // This also clears _refreshing, so the next user action is not blocked.
                        SignalDataChange();
                        return true;
                    });
            }
            catch (Exception ex)
            {
                // Every exception is caught here, not only HttpRequestException, and each one is
                // checked for the 401 text first.
                if (ex.Message.Contains("401 (Unauthorized)"))
                {
                    View?.OnUnauthorized();
                    _loading = false;
                    return;
                }
                
                var error = ex.Message;
                if (ex.InnerException != null)
                {
                    error += " " + ex.InnerException.Message;
                }
                
                _log.Error(TAG, "HTTP error uploading stories: " + error);
                View?.OnError((int)StringEnum.story_upload_error, error);
            }
            finally
            {
                View?.OnUploading(false);
            }
        }

        /// <summary>
        /// Returns true only when the story exists and its client_status is None. A missing story
        /// or a read error returns false, and the error is logged.
        /// </summary>
        public async Task<bool> IsUploaded(string storyId)
        {
            bool bRetVal = false;

            try
            {
                var storyService = App.Container.GetService<StoryService>();
                var story = await storyService.ReadStoryUploadAsync(storyId);

                if (story != null)
                {
                    bRetVal = story.client_status == ClientStatus.None;
                }
            }
            catch (Exception ex)
            {
                _log.Error(TAG, "Error reading story: " + ex.Message);
            }

            return bRetVal;
        }

        /// <summary>
        /// Picks one of four transitions from the story type and guest mode. Every type other than
        /// Physical takes the electronic path. It does nothing while a refresh is running.
        /// </summary>
        public void NewStoryInitiated(StoryType type)
        {
            try
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("StoryListPresenter");
                }

                if (_refreshing)
                {
                    return;
                }

                if (type == StoryType.Physical)
                {
                    if (!App.isGuestMode)
                    {
                        View?.TransitionToNewStory();
                        return;
                    }
                    View?.TransitionToNewStoryGuestMode();
                }
                else
                {
                    if (!App.isGuestMode)
                    {
                        View?.TransitionToNewElectronicStory();
                        return;
                    }
                    View?.TransitionToNewElectronicStoryGuestMode();
                }
            }
            catch (Exception ex)
            {
                _log.Error(TAG, ex.Message);
            }
        }

        /// <summary>
        /// Sets the busy flag, deletes the story and its related local data, then reloads the list.
        /// Any error, including one rethrown by RefreshAsync, is reported as a delete failure.
        /// </summary>
        public async Task DeleteStoryAsync(string storyId)
        {
            try
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("StoryListPresenter");
                }

                if (_refreshing)
                {
                    return;
                }

                View.OnRefreshing(_refreshing = true);

                var storyService = App.Container.GetService<StoryService>();
                var imageService = App.Container.GetService<ImageService>();
                var videoService = App.Container.GetService<VideoService>();

                await DeleteStory(storyId, storyService, imageService, videoService);
                // RefreshAsync clears _refreshing in its own finally block, so the finally block
                // below sends no second OnRefreshing(false).
                await RefreshAsync();
            }
            catch (Exception ex)
            {
                var error = ex.Message;
                if (ex.InnerException != null)
                {
                    error += " " + ex.InnerException.Message;
                }

                _log.Error(TAG, "Error deleting story: " + error);
                View?.OnError(ErrorCode.UnableToDeleteStory, error);
            }
            finally
            {
                if (_refreshing)
                {
                    View?.OnRefreshing(_refreshing = false);
                }
            }
        }

        /// <summary>
        /// Does nothing if the story cannot be read. Otherwise it deletes the story record first,
        /// then its book image and video, each only when its id is set and its model exists, and
        /// finally the guest account data.
        /// </summary>
        private async Task DeleteStory(string storyId, StoryService storyService, ImageService imageService, VideoService videoService)
        {
            var storyDetailsModel = await storyService.ReadStoryAsync(storyId);

            if (storyDetailsModel != null)
            {
                await storyService.DeleteStoryAsync(storyDetailsModel);

                if (storyDetailsModel.book_image_id.HasValue)
                {
                    var imageClientModel = await imageService.ReadImageModelAsync(storyDetailsModel.book_image_id.ToString());
                    if (imageClientModel != null)
                    {
                        await imageService.DeleteImageModelAsync(imageClientModel);
                    }
                }

                if (storyDetailsModel.video_image_id.HasValue)
                {
                    var videoClientModel = await videoService.ReadVideoAsync(storyDetailsModel.video_image_id.ToString());
                    if (videoClientModel != null)
                    {
                        await videoService.DeleteVideoAsync(videoClientModel);
                    }
                }

                // The story's own account_id is used, not the one stored in preferences.
                await RemoveGuestAccountAndContactAsync(storyDetailsModel.account_id.ToString());
            }
        }

        /// <summary>
        /// Only in guest mode, this deletes the account and then all contacts stored for that
        /// account id.
        /// </summary>
        private async Task RemoveGuestAccountAndContactAsync(string accountId)
        {
            if (App.isGuestMode)
            {
                var accountService = App.Container.GetService<AccountService>();
                await accountService.DeleteAccountAsync(accountId);

                var contactService = App.Container.GetService<ContactService>();
                await contactService.DeleteContactsForAccountAsync(accountId);
            }
        }

        /// <summary>
        /// Clears the busy flag without calling OnRefreshing(false) and lets the view reload its
        /// data on its own.
        /// </summary>
        private void SignalDataChange()
        {
            _refreshing = false;
            View?.SignalDataChanged();
        }

        /// <summary>
        /// Only opens the upload confirmation dialog. Errors are logged and reported together with
        /// the exception message.
        /// </summary>
        public void UploadInitiated(string storyId)
        {
            try
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("StoryListPresenter");
                }

                if (_refreshing)
                {
                    return;
                }

                View?.ShowUploadConfirmDialog(storyId);
            }
            catch (Exception ex)
            {
                _log.Error(TAG, ex.Message);
                View?.OnError((int)StringEnum.story_mark_for_upload_error, ex.Message);
            }
        }

        /// <summary>
        /// Reads the story to get its account id for the add-contact dialog, and passes position
        /// through unchanged. If the story is null, reading account_id throws, and the catch
        /// reports a mark-for-upload error.
        /// </summary>
        public async Task UploadInitiatedAsync(string storyId, int position)
        {
            try
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("StoryListPresenter");
                }

                if (_refreshing)
                {
                    return;
                }

                var storyService = App.Container.GetService<StoryService>();

                var storyDetailsModel = await storyService.ReadStoryAsync(storyId);

                View?.ShowAddContactDialog(
                    storyId,
                    storyDetailsModel.account_id.ToString(),
                    position);
            }
            catch (Exception ex)
            {
                _log.Error(TAG, ex.Message);
                View?.OnError((int)StringEnum.story_mark_for_upload_error);
            }
        }

        /// <summary>
        /// Loads the story's account contacts, adds them to the story and marks it for upload
        /// through StoryService, then reloads the list. Errors are logged and reported without the
        /// message.
        /// </summary>
        public async Task MarkStoryForUploadAsync(string id)
        {
            try
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("StoryListPresenter");
                }

                if (_refreshing)
                {
                    return;
                }

                View.OnRefreshing(_refreshing = true);

                var storyService = App.Container.GetService<StoryService>();
                var imageService = App.Container.GetService<ImageService>();
                var videoService = App.Container.GetService<VideoService>();
                var contactService = App.Container.GetService<ContactService>();

                var storyDetailsModel = await storyService.ReadStoryAsync(id);
                var contacts = await contactService.ReadContactsAsync(storyDetailsModel.account_id.ToString());
                await storyService.AddContactsAndMarkStoryForUploadAsync(id, imageService, videoService, contacts);

                await RefreshAsync();
            }
            catch (Exception ex)
            {
                _log.Error(TAG, "Error loading stories: " + ex.Message);
                View?.OnError((int)StringEnum.story_mark_for_upload_error);
            }
            finally
            {
                if (_refreshing)
                {
                    View?.OnRefreshing(_refreshing = false);
                }
            }
        }

        /// <summary>
        /// Only opens the delete confirmation dialog. The actual deletion is done by
        /// DeleteStoryAsync.
        /// </summary>
        public void DeleteInitiatied(string storyId)
        {
            try
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException("StoryListPresenter");
                }

                if (_refreshing)
                {
                    return;
                }

                View?.ShowDeleteConfirmDialog(storyId);
            }
            catch (Exception ex)
            {
                _log.Error(TAG, ex.Message);
                View?.OnError((int)StringEnum.story_mark_for_upload_error, ex.Message);
            }
        }
    }
}
