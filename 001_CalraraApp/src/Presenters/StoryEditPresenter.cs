/*
 * Loads a story for editing and saves it, keeping the working copy in the shared
 * App.EditStoryDetailModel so it outlives any one presenter. On attach, the presenter fetches the
 * video frames once and puts a "None" entry first. It then reads the account id from the
 * "CalraraPrefs" store and picks the story to show: the in-memory copy, a freshly built model for
 * a new story, or the stored story. A save either pushes the story to the server with the bearer
 * token, or moves temp camera files into place and then creates or updates the video, the image
 * and the story, in that order. CleanUp drops the temp files and the working copy, and for a new
 * guest-mode story it deletes the guest account and its contacts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Calrara.App.Models.View;
using Calrara.App.Services;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public class StoryEditPresenter : Presenter<IStoryEditView>, IStoryEditPresenter
    {
        private const string TAG = "CALRARA StoryEditPresenter";

        /// <summary>
        /// These flags record whether the view has been told it is loading or saving, so that
        /// finally blocks and DetachView send the matching false only once; _saving also makes an
        /// overlapping SaveAsync call return at once.
        /// </summary>
        private bool _loading;
        private bool _saving;

        private ILog _log;
        private ICameraHelper _cameraHelper;

        /// <summary>
        /// A null, empty or whitespace id marks a new story (see _isNewStory).
        /// </summary>
        public string _storyId;
        private string _accountId;
        /// <summary>
        /// When set, this id is used instead of the stored account id as the owner of new story,
        /// video and image models and for reading contacts.
        /// </summary>
        private string _guestAccountId;
        /// <summary>
        /// Chooses create or update in CreateOrUpdateStory and is cleared after the first create,
        /// so a second save of the same story updates it.
        /// </summary>
        public bool _isNewStory;
        /// <summary>
        /// Set by GetVideoModel and GetImageModel when the story has no linked record yet, and
        /// cleared once that record is created.
        /// </summary>
        public bool _isNewVideo;
        public bool _isNewImage;

        private VideoFrameService _videoFrameService;

        /// <summary>
        /// Cached for the presenter's lifetime and refilled only while empty, so attaching again
        /// does not fetch again; index 0 is always the "None" entry added on load.
        /// </summary>
        private List<VideoFrame> _videoFrames;

        public StoryEditPresenter(string storyId)
        {
            _storyId = storyId;
            // For example, null or "  " gives true, and any other text gives false.
            _isNewStory = string.IsNullOrWhiteSpace(storyId);
            _log = App.Container.GetService<ILog>();
            _cameraHelper = App.Container.GetService<ICameraHelper>();
            _videoFrameService = App.Container.GetService<VideoFrameService>();
            _videoFrames = new List<VideoFrame>();
        }

        /// <summary>
        /// Used for guest mode: the guest account id then owns the new models instead of the
        /// signed-in account.
        /// </summary>
        public StoryEditPresenter(string storyId, string guestAccountId)
        {
            _storyId = storyId;
            _isNewStory = string.IsNullOrWhiteSpace(storyId);
            _guestAccountId = guestAccountId;
            _log = App.Container.GetService<ILog>();
            _cameraHelper = App.Container.GetService<ICameraHelper>();
            _videoFrameService = App.Container.GetService<VideoFrameService>();
            _videoFrames = new List<VideoFrame>();
        }

        public override async Task AttachViewAsync(IStoryEditView view)
        {
            try
            {
                await base.AttachViewAsync(view);

                var storyService = App.Container.GetService<StoryService>();

                View.OnLoading(_loading = true);

                _accountId = await KeyValueStoreFactory.EditGroup("CalraraPrefs").GetAsync("AccountId");

                // Only the first attach fetches, because after a load the list holds at least the
                // "None" entry.
                if (_videoFrames.Count < 1)
                {
                    // The cast needs the service to return a List<VideoFrame> or null; any other
                    // sequence type throws InvalidCastException, which is caught below and
                    // reported as a load error.
                    _videoFrames = (List<VideoFrame>)await FetchAllVideoFrames();
                    var noFrame = new VideoFrame()
                                    {
                                        name = "None",
                                        frame_watermark = ""
                                    };
                    // A null fetch still leaves a list holding only the "None" entry.
                    if (_videoFrames == null)
                    {
                        _videoFrames = new List<VideoFrame>() { noFrame };
                    } else
                    {
                        _videoFrames.Insert(0, noFrame);
                    }
                }
                
                // The guest id wins when it is set; for example, a blank _guestAccountId falls
                // back to the stored account id.
                StoryDetailsModel storyDetailsModel = await GetTmpStoryDetailOrCreateAsync(_isNewStory, string.IsNullOrWhiteSpace(_guestAccountId)? _accountId: _guestAccountId);

                // A null model means an existing story with no working copy, so the stored story
                // is read, but only while a view is still attached.
                if (storyDetailsModel == null && View != null)
                {
                    storyDetailsModel = await storyService.ReadStoryAsync(_storyId);
                }

                View?.OnLoading(_loading = false);
                View?.OnDataLoaded(storyDetailsModel, _videoFrames);
            }
            catch (OperationCanceledException)
            {
                _log.Info(TAG, "Read story request cancelled");
            }
            catch (Exception ex) // HttpRequestException for HTTP connection or other repsonse issues
            {
                var message = ex.Message;
                if (ex.InnerException != null)
                    message += " " + ex.InnerException.Message;
                _log.Error(TAG, "Error loading story: " + message);
                View?.OnError(ErrorCode.UnableToLoadStory, message);
            }
            finally
            {
                // This still runs when an exception skipped the normal reset, so the view's
                // loading indicator is turned off.
                if (_loading)
                    View?.OnLoading(_loading = false);
            }
        }

        /// <summary>
        /// Returns the existing working copy whatever isNewStory says. For a new story it creates
        /// one with a fresh id and an owner from Guid.Parse, which throws on a null or malformed
        /// id, caught by AttachViewAsync. In guest mode it also pre-shares the story with every
        /// contact of that account. It returns null for an existing story with no working copy.
        /// </summary>
        private async Task<StoryDetailsModel> GetTmpStoryDetailOrCreateAsync(bool isNewStory, string accountId)
        {
            if (App.EditStoryDetailModel != null)
            {
                return App.EditStoryDetailModel;
            }
            if (isNewStory) // check if new story and not in App yet
            {
                App.EditStoryDetailModel = new StoryDetailsModel()
                {
                    id = Guid.NewGuid(),
                    account_id = Guid.Parse(accountId)
                };
                if (App.isGuestMode)
                {
                    var contacts = await App.Container.GetService<ContactService>().ReadContactsAsync(accountId);
                    App.EditStoryDetailModel.shares = NewSharesFromContacts(contacts, App.EditStoryDetailModel.id);
                }
                return App.EditStoryDetailModel;
            }
            return null;
        }

        /// <summary>
        /// Throws once disposed; otherwise it tells the view to stop any indicator still on and
        /// resets both flags before detaching.
        /// </summary>
        public override void DetachView()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(StoryEditPresenter));

            if (View != null)
            {
                if (_saving)
                    View.OnSaving(false);
                if (_loading)
                    View.OnLoading(false);
            }

            _saving = false;
            _loading = false;

            base.DetachView();
        }

        /// <summary>
        /// With shouldUpdateServer true, only the story model is sent to the server. Otherwise the
        /// media and story are saved locally, and a non-blank sourcePath becomes the video's
        /// book_path.
        /// </summary>
        public async Task SaveAsync(StoryDetailsModel storyModel, string sourcePath = null, bool shouldUpdateServer = false)
        {
            try
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(nameof(StoryEditPresenter));
                if (_saving)
                    return;

                // This is captured before CreateOrUpdateStory clears _isNewStory, so
                // OnSaveComplete reports whether this save created the story.
                var isNewStory = _isNewStory;
                var storyService = App.Container.GetService<StoryService>();
                var imageService = App.Container.GetService<ImageService>();
                var videoService = App.Container.GetService<VideoService>();

                View.OnSaving(_saving = true);

                IKeyValueStore calraraPrefsStore = KeyValueStoreFactory.EditGroup("CalraraPrefs");
                _accountId = await calraraPrefsStore.GetAsync("AccountId");



                if (View != null)
                {
                    if (shouldUpdateServer)
                    {
                        var bearerToken = await calraraPrefsStore.GetAsync("BearerToken");
                        await storyService.UpdateStoryRemoteAsync(storyModel, bearerToken);
                    }
                    else
                    {
                        // Temp media are moved under the story id before the output paths are
                        // looked up; each path is then checked with File.Exists, so client_path is
                        // set only where a file is present.
                        _cameraHelper.MoveTmpImageVideoAndThumbnails(storyModel.id.ToString());

                        string imageFilePath = _cameraHelper.GetTmpOutputImageFilePath(storyModel.id.ToString(), MediaType.TypeImage);
                        string videoFilePath = _cameraHelper.GetTmpOutputImageFilePath(storyModel.id.ToString(), MediaType.TypeVideo);


                        // GetVideoModel and GetImageModel may write new ids into
                        // storyModel.video_image_id and book_image_id, so they must run before the
                        // story itself is saved.
                        var video = await GetVideoModel(storyModel, videoService, string.IsNullOrWhiteSpace(_guestAccountId) ? _accountId : _guestAccountId);
                        if (videoFilePath != null && File.Exists(videoFilePath))
                        {
                            video.client_path = videoFilePath;
                        }
                        if (!string.IsNullOrWhiteSpace(sourcePath))
                        {
                            video.book_path = sourcePath;
                        }

                        var image = await GetImageModel(storyModel, imageService, string.IsNullOrWhiteSpace(_guestAccountId)? _accountId: _guestAccountId);
                        if (imageFilePath != null && File.Exists(imageFilePath))
                        {
                            image.client_path = imageFilePath;
                        }

                        // The video and image are written first and the story last, so the stored
                        // story carries the ids of the records just created.
                        await CreateOrUpdateVideo(videoService, video);
                        await CreateOrUpdateImage(imageService, image);
                        await CreateOrUpdateStory(storyService, storyModel);
                    }
                }

                // This is reached after either branch, and also when the view went away mid-save.
                View?.OnSaveComplete(isNewStory);
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                if (ex.InnerException != null)
                    message += " " + ex.InnerException.Message;
                _log.Error(TAG, "Save error: " + message);
                View?.OnError(ErrorCode.UnableToSaveStory, message);
            }
            finally
            {
                if (_saving)
                    View?.OnSaving(_saving = false);
            }
        }

        /// <summary>
        /// Deletes the story on the server only, using the stored bearer token. Failures reach the
        /// view through OnError, and no local state is changed.
        /// </summary>
        public async Task DeleteStoryAsync(string storyId)
        {
            try
            {
                var storyService = App.Container.GetService<StoryService>();

                var bearerToken = await KeyValueStoreFactory.EditGroup("CalraraPrefs").GetAsync("BearerToken");
                await storyService.DeleteStoryRemoteAsync(storyId, bearerToken);
            }
            catch (OperationCanceledException)
            {
                _log.Info(TAG, "Read story request cancelled");
            }
            catch (Exception ex) // HttpRequestException for HTTP connection or other repsonse issues
            {
                var message = ex.Message;
                if (ex.InnerException != null)
                    message += " " + ex.InnerException.Message;
                _log.Error(TAG, "Error deleting story: " + message);
                View?.OnError(ErrorCode.UnableToDeleteStory, message);
            }
            finally
            {
                if (_loading)
                    View?.OnLoading(_loading = false);
            }
        }


        /// <summary>
        /// Updating reads model.shares.Count, so shares must be non-null for an existing story; the
        /// second argument is true only when at least one share exists.
        /// </summary>
        private async Task CreateOrUpdateStory(StoryService storyService, StoryDetailsModel model)
        {
            if (_isNewStory)
            {
                await storyService.CreateStoryAsync(model);
                _isNewStory = false;
            }
            else
                await storyService.UpdateStoryAsync(model, model.shares.Count > 0);
        }

        /// <summary>
        /// Creates the image record once, then clears the flag so later saves update that record
        /// instead.
        /// </summary>
        private async Task CreateOrUpdateImage(ImageService imageService, ImageClientModel image)
        {
            if (_isNewImage)
            {
                await imageService.CreateImageModelAsync(image);
                _isNewImage = false;
            }
            else
                await imageService.UpdateImageModelAsync(image, false);
        }

        /// <summary>
        /// The same create-once-then-update pattern as for images, driven by _isNewVideo.
        /// </summary>
        private async Task CreateOrUpdateVideo(VideoService videoService, VideoClientModel video)
        {
            if (_isNewVideo)
            {
                await videoService.CreateVideoAsync(video);
                _isNewVideo = false;
            }
            else
                await videoService.UpdateVideoAsync(video, false);
        }

        /// <summary>
        /// If book_image_id is set, the linked image is read. If not, a new image gets a fresh id
        /// owned by accountId, its id is written back into the story model, and _isNewImage is set
        /// so the next step creates it.
        /// </summary>
        private async Task<ImageClientModel> GetImageModel(StoryModel model, ImageService imageService, string accountId)
        {
            ImageClientModel imageClientModel;
            if (model.book_image_id.HasValue)
            {
                imageClientModel = await imageService.ReadImageModelAsync(model.book_image_id.ToString());
            }
            else
            {
                _isNewImage = true;

                imageClientModel = new ImageClientModel()
                {
                    id = Guid.NewGuid(),
                    account_id = Guid.Parse(accountId)
                };
                model.book_image_id = imageClientModel.id;
            }
            return imageClientModel;
        }

        /// <summary>
        /// This mirrors GetImageModel for video_image_id: it reads the linked video, or builds a
        /// new one, links it into the model and sets _isNewVideo.
        /// </summary>
        private async Task<VideoClientModel> GetVideoModel(StoryModel model, VideoService videoService, string accountId)
        {
            VideoClientModel videoDataModel;
            if (model.video_image_id.HasValue)
            {
                videoDataModel = await videoService.ReadVideoAsync(model.video_image_id.ToString());
            }
            else
            {
                _isNewVideo = true;

                videoDataModel = new VideoClientModel()
                {
                    id = Guid.NewGuid(),
                    account_id = Guid.Parse(accountId)
                };
                model.video_image_id = videoDataModel.id;
            }
            return videoDataModel;
        }

        /// <summary>
        /// The frame list is requested with the bearer token from the "CalraraPrefs" store.
        /// </summary>
        private async Task<IEnumerable<VideoFrame>> FetchAllVideoFrames()
        {
            string bearerToken = await KeyValueStoreFactory.EditGroup("CalraraPrefs").GetAsync("BearerToken");
            return await _videoFrameService.GetVideoFramesAsync(bearerToken);
        }

        /// <summary>
        /// Clears the temp files and the shared working copy with its changed flag, so the next
        /// edit starts fresh; the returned task covers the guest cleanup.
        /// </summary>
        public Task CleanUp(StoryDetailsModel model)
        {
            _cameraHelper.RemoveTmpFiles();
            App.EditStoryDetailModel = null;
            App.EditStoryDetailModleIsChanged = false;
            return RemoveGuestAccountAndContactAsync(_guestAccountId);
        }

        /// <summary>
        /// Runs only for a new story in guest mode: it deletes the guest account first, then that
        /// account's contacts.
        /// </summary>
        private async Task RemoveGuestAccountAndContactAsync(string accountId)
        {
            if (App.isGuestMode && _isNewStory)
            {
                await App.Container.GetService<AccountService>().DeleteAccountAsync(accountId);
                await App.Container.GetService<ContactService>().DeleteContactsForAccountAsync(accountId);
            }
        }

        /// <summary>
        /// Builds one share per contact, each with a fresh id, linked to the story; an empty
        /// contact list gives no shares.
        /// </summary>
        private ICollection<ShareModel> NewSharesFromContacts(List<Contact> contacts, Guid storyId)
        {
            var shareModels = new List<ShareModel>();
            foreach (var contact in contacts)
            {
                shareModels.Add(new ShareModel()
                {
                    id = Guid.NewGuid(),
                    contact_id = contact.id,
                    story_id = storyId
                });
            }
            return shareModels;
        }
    }
}
