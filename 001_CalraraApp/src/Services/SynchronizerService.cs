/*
 * Pushes locally created contacts, guest accounts and stories to the remote API, then marks each
 * local row Synchronized and saves it at once. A story's book image and video files go first
 * through S3UploadService, then their metadata is posted, and only after that is the story itself
 * created. A failed file upload marks the story Failed and stops the batch. The public entry
 * points store the progress and story-complete callbacks in fields, and the private helpers read
 * those fields later, so a helper only sees the callbacks from the latest public call.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using System.Collections.Generic;
using Calrara.App.Services;
using Calrara.App.Extensions;
using Calrara.App.Helpers;
using System.IO;
using Calrara.Sdk.Models.V1;
using Calrara.Sdk;
using Calrara.App.Data;
using Calrara.App.Models.View;

namespace Calrara.App.Services
{
    /// <summary>
    /// One instance shares a single CalraraContext and HttpClient across all uploads. It builds a
    /// fresh API client for every batch or item.
    /// </summary>
    public class SynchronizerService
    {
        /// <summary>
        /// Each status change is saved straight away through this context, one row at a time, so a
        /// batch that fails partway still keeps the rows that were already saved.
        /// </summary>
        private CalraraContext _db;
        private IFileHelper _fileHelper;
        /// <summary>
        /// Handed to every ContactClient, AccountClient, StoryClient, ImageClient, VideoClient and
        /// S3UploadService created here.
        /// </summary>
        private HttpClient _client { get; set; }
        private AccountService _accountService { get; set; }
        private ContactService _contactService { get; set; }
        private ImageService _imageService { get; set; }
        private StoryService _storyService { get; set; }
        private VideoService _videoService { get; set; }
        private BookService _bookService { get; set; }
        /// <summary>
        /// Every public upload method overwrites this field, and each S3UploadService built for an
        /// image or video receives it.
        /// </summary>
        private Func<string, string, bool> _progressCallback { get; set; }
        /// <summary>
        /// Only UploadStories sets this field. It is awaited with the story id after each story is
        /// synchronized, and it has no null check.
        /// </summary>
        private Func<string, Task<bool>> _uploadStoryCompleteCallback { get; set; }

        public SynchronizerService(CalraraContext db, HttpClient client, IFileHelper fileHelper, AccountService accountService,
            ContactService contactService,
            ImageService imageService,
            StoryService storyService,
            VideoService videoService,
            BookService bookService
            )
        {
            _db = db;
            _client = client;
            _accountService = accountService;
            _contactService = contactService;
            _imageService = imageService;
            _storyService = storyService;
            _videoService = videoService;
            _bookService = bookService;
            _fileHelper = fileHelper;
        }

        /// <summary>
        /// When id is null, this picks every story the story service reports as ready to upload for
        /// the account. Otherwise it picks the single story with that id. Guid.Parse throws if id
        /// is not a GUID. The method always returns true, and the real outcome reaches the caller
        /// only through synchComplete.
        /// </summary>
        public async Task<bool> UploadStories(string accountId, string id, string authToken, Func<bool, Task<bool>> synchComplete, Func<string, string, bool> progressCallBack,
            Func<string, Task<bool>> uploadStoryCompleteCallBack)
        {
            _progressCallback = progressCallBack;
            _uploadStoryCompleteCallback = uploadStoryCompleteCallBack;

            bool success = true;
            List<Models.Story> stories;
            if (id == null)
            {
                stories = await _storyService.ReadReadyToUploadedStoriesListAsync(accountId);
            }
            else
            {
                stories = new List<Models.Story>();
                Models.Story story = await _db.Stories.ReadDetailsAsync(Guid.Parse(id), false, false);
                // A story that is missing, not flagged ready_to_upload or already Synchronized
                // leaves the list empty, so nothing is uploaded and success stays true.
                if (story != null && story.ready_to_upload  && story.client_status != ClientStatus.Synchronized)
                {
                    stories.Add(story);
                }
            }

            //upload stories
            if (stories.Count > 0)
            {
                // A false result means one story had a failed image or video upload. Stories
                // before it are already Synchronized, and stories after it were not attempted.
                bool result = await UploadStoriesImageAndVideosAsync(stories, authToken);
                if (!result)
                {
                    success = false;
                }
            }

            if (synchComplete != null)
            {
                await synchComplete(success);
            }
            // Exceptions from loading or uploading are not caught here, so they propagate instead
            // of reaching synchComplete.
            return true;
        }

        /// <summary>
        /// synch all contacts
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UploadContacts(string accountId, string authToken, Func<bool, bool> synchComplete,
            Func<string, string, bool> progressCallBack)
        {
            // Apart from the unauthorized case, failures are logged and reported to synchComplete
            // as false. The method itself still returns true. If synchComplete throws inside the
            // try block, the catch calls it a second time with false.
            _progressCallback = progressCallBack;

            bool success = true;
            try
            {
                List<Models.Contact> contacts = await _contactService.ReadCreatedAsync(accountId);
                if (contacts.Count > 0)
                {
                    bool result = await UploadContactsAsync(contacts, authToken);
                    if (!result)
                    {
                        success = false;
                    }

                }

                if (synchComplete != null) synchComplete(success);
            }
            catch (System.Exception ex)
            {
                //unauthorized must be handled by the first caller and retried
                if (ex.Message.Contains("401 (Unauthorized)"))
                {
                    throw ex;
                }
                else
                {
                    System.Console.WriteLine("UploadContacts failed: " + ex.Message);
                }

                if (synchComplete != null) synchComplete(false);
            }

            return true;
        }


        /// <summary>
        /// synch all guest accounts
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UploadGuestAccounts(string accountId, string authToken, Func<bool, bool> synchComplete,
            Func<string, string, bool> progressCallBack)
        {
            _progressCallback = progressCallBack;

            bool success = true;
            try
            {
                // A non-GUID accountId throws here. The catch below logs that and reports false.
                List<Models.Account> accounts = await _accountService.ReadGuestCreatedAsync(Guid.Parse(accountId));
                if (accounts.Count > 0)
                {
                    bool result = await UploadAccountsAsync(accounts, authToken);
                    if (!result)
                    {
                        success = false;
                    }

                }

                if (synchComplete != null) synchComplete(success);
            }
            catch (System.Exception ex)
            {
                //unauthorized must be handled by the first caller and retried
                if (ex.Message.Contains("401 (Unauthorized)"))
                {
                    throw ex;
                }
                else
                {
                    System.Console.WriteLine("UploadAccounts failed: " + ex.Message);
                }

                if (synchComplete != null) synchComplete(false);
            }

            return true;
        }

        /// <summary>
        /// Posts the contacts one by one, then stores the server's updated timestamp and the
        /// Synchronized status for each. Any exception from the API stops the loop and propagates.
        /// Contacts saved before the exception stay synchronized. The method always returns true
        /// when it completes.
        /// </summary>
        private async Task<bool> UploadContactsAsync(List<Models.Contact> contacts, string authToken)
        {
            ContactClient contactClient = new ContactClient(_client);
            foreach (Models.Contact contact in contacts)
            {
                ContactModel model = Mapper.Map<ContactModel>(contact);
                ContactModel uploaded = await contactClient.CreateContactAsync(model, authToken);

                contact.client_status = ClientStatus.Synchronized;
                contact.updated = uploaded.updated;

                _db.Contacts.Update(contact);
                await _db.SaveChangesAsync();
            }
            return true;
        }

        /// <summary>
        /// Works the same way as UploadContactsAsync, but creates guest accounts instead.
        /// </summary>
        private async Task<bool> UploadAccountsAsync(List<Models.Account> accounts, string authToken)
        {
            AccountClient accountClient = new AccountClient(_client);
            foreach (Models.Account account in accounts)
            {
                AccountModel model = Mapper.Map<AccountModel>(account);
                AccountModel uploaded = await accountClient.CreateGuestAccountAsync(model, authToken);

                account.client_status = ClientStatus.Synchronized;
                account.updated = uploaded.updated;
                // Once a guest account is uploaded, its local email is cleared before saving.
                account.email = "";

                _db.Accounts.Update(account);
                await _db.SaveChangesAsync();
            }
            return true;
        }

        /// <summary>
        /// upload stories with their image and video
        /// </summary>
        /// <returns></returns>
        private async Task<bool> UploadStoriesImageAndVideosAsync(List<Models.Story> stories, string authToken)
        {
            // For each story: book image, then video, then the story record. If an image or video
            // reports false, the story is saved as Failed and the method returns false at once.
            // Exceptions such as a missing image row or a failing CreateStoryAsync propagate and
            // leave the story's status unchanged.
            StoryClient storyClient = new StoryClient(_client);

            //foreach story
            foreach (Models.Story story in stories)
            {
                StoryModel storyModel = Mapper.Map<StoryModel>(story);

                // The media ids are read from the mapped model, not from the entity, so they
                // depend on the mapping configuration.
                if (storyModel?.book_image_id != null)
                {
                    //upload image if needed
                    bool success = await this.UploadImageIfNeededAsync((Guid)storyModel.book_image_id, story.id, authToken);
                    if (!success)
                    {
                        story.client_status = ClientStatus.Failed;
                        _db.Stories.Update(story);
                        await _db.SaveChangesAsync();
                        return false;
                    }
                }

                if (storyModel?.video_image_id != null)
                {
                    //upload video if needed
                    bool success = await this.UploadVideoIfNeededAsync((Guid)storyModel.video_image_id, story.id, authToken);
                    if (!success)
                    {
                        story.client_status = ClientStatus.Failed;
                        _db.Stories.Update(story);
                        await _db.SaveChangesAsync();
                        return false;
                    }
                }

                // Reached only after both media uploads succeeded or were skipped.
                await storyClient.CreateStoryAsync(storyModel, authToken);
                story.client_status = ClientStatus.Synchronized;
                _db.Stories.Update(story);
                await _db.SaveChangesAsync();

                // Deletes the local book at the path held on the story's video_image. It passes
                // null when video_image is not loaded.
                _bookService.DeleteBook(story.video_image?.book_path);
                // Lets the caller react per story before the next one starts.
                await _uploadStoryCompleteCallback(story.id.ToString());

                storyModel = null;
            }
            return true;
        }

        /// <summary>
        /// upload image if needed
        /// </summary>
        /// <returns></returns>
        private async Task<bool> UploadImageIfNeededAsync(Guid imageId, Guid storyId, string authToken)
        {
            // A missing image row throws rather than returning false. The Synchronized check comes
            // after the database read and mapping, so an image that is already uploaded still
            // costs one read. When client_path is null, no file is sent, but the metadata is still
            // posted.
            ImageClient imageClient = new ImageClient(_client);
            S3UploadService uploadService = new S3UploadService(_client, _progressCallback);

            Models.Image image = await _db.Images.ReadDetailsAsync(imageId, false);
            if (image == null)
            {
                throw new System.Exception("image is null");
            }

            ImageModel imageModel = Mapper.Map<ImageModel>(image);

            uploadService.ProgressId = storyId.ToString();
            uploadService.ProgressMessage = "Uploading book image ";

            if (image.client_status == ClientStatus.Synchronized)
            {
                //already uploaded
                return true;
            }
            if (image.client_path != null)
            {
                //upload the original
                string newImagePath = _fileHelper.GetNewFilePathAfterInstall(image.client_path);
                if (System.IO.File.Exists(newImagePath))
                {
                    // The remote name is the id after ToLowerStripped, plus ".jpg".
                    string originalFileName = imageModel.id.ToLowerStripped() + ".jpg";
                    (bool success, string centr_path) =
                        await uploadService.UploadFileAsync(storyId, originalFileName, newImagePath, authToken);
                    if (!success)
                    {
                        return false;
                    }

                    // The path returned by the uploader replaces the model's original_path before
                    // the metadata is posted.
                    imageModel.original_path = centr_path;
                }

                uploadService.ProgressMessage = "Uploading book image thumbnail ";

                //also upload the thumbnail
                string thumbnailPath = GetImageThumbnailName(newImagePath);
                if (System.IO.File.Exists(thumbnailPath))
                {
                    string originalFileName = imageModel.id.ToLowerStripped() + GetImageThumbnailExtension();
                    (bool success, string centr_path) =
                        await uploadService.UploadFileAsync(storyId, originalFileName, thumbnailPath, authToken);
                    if (!success)
                    {
                        return false;
                    }

                    imageModel.original_thumbnail_path = centr_path;
                }

            }

            //*** IMPORTANT if this fails for whatever no worries, it will be retried later
            await imageClient.CreateImageAsync(imageModel, authToken);

            // Reached only if CreateImageAsync returned without throwing. If it throws, the image
            // stays unsynchronized, and a later run repeats both the file uploads and the metadata
            // call.
            image.client_status = ClientStatus.Synchronized;
            _db.Images.Update(image);
            await _db.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Suffix for the remote thumbnail name. With a stripped id "ab12", the name is
        /// "ab12_thumb.png".
        /// </summary>
        private string GetImageThumbnailExtension()
        {
            return "_thumb.png";
        }

        private string GetImageThumbnailName(string client_path)
        {
            // Every "IMG_" and ".jpg" in the whole path is replaced, including any in directory
            // names. For example, "IMG_3.jpg" becomes "THB_3.png".
            return client_path.Replace("IMG_", "THB_").Replace(".jpg", ".png");
        }

        /// <summary>
        /// upload video if needed
        /// </summary>
        /// <returns></returns>
        private async Task<bool> UploadVideoIfNeededAsync(Guid videoId, Guid storyId, string authToken)
        {
            // Follows the same steps as UploadImageIfNeededAsync. In addition, it copies the
            // story's frame watermark onto the video metadata before posting it. storyId serves
            // both as the progress id and as the key for the watermark lookup.
            VideoClient videoClient = new VideoClient(_client);
            S3UploadService uploadService = new S3UploadService(_client, _progressCallback);

            Models.Video video = await _db.Videos.ReadDetailsAsync(videoId, false);
            if (video == null)
            {
                throw new Exception("video is null");
            }
            VideoClientModel videoModel = Mapper.Map<VideoClientModel>(video);

            uploadService.ProgressId = storyId.ToString();
            uploadService.ProgressMessage = "Uploading video ";

            if (video.client_status == ClientStatus.Synchronized)
            {
                //already uploaded
                return true;
            }
            // The existence check uses the model's client_path, while the remote extension is
            // taken from the entity's client_path.
            if (videoModel.client_path != null)
            {
                //upload the original
                string newVideoPath = _fileHelper.GetNewFilePathAfterInstall(videoModel.client_path);
                if (System.IO.File.Exists(newVideoPath))
                {
                    // The remote name keeps the local file's extension. For example, "VID_2.mov"
                    // gives ".mov".
                    string originalFileName = videoModel.id.ToLowerStripped() + GetExtension(video.client_path);

                    (bool success, string centr_path) =
                        await uploadService.UploadFileAsync(storyId, originalFileName, newVideoPath, authToken);
                    if (!success)
                    {
                        return false;
                    }

                    videoModel.original_path = centr_path;
                }

                uploadService.ProgressMessage = "Uploading video thumbnail ";

                //also upload the thumbnail
                string thumbnailPath = GetVideoThumbnailName(newVideoPath);
                if (System.IO.File.Exists(thumbnailPath))
                {
                    string originalFileName = videoModel.id.ToLowerStripped() + GetVideoThumbnailExtension();
                    (bool success, string centr_path) =
                        await uploadService.UploadFileAsync(storyId, originalFileName, thumbnailPath, authToken);
                    if (!success)
                    {
                        return false;
                    }

                    videoModel.original_thumbnail_path = centr_path;
                }

            }

            //***set the frame watermark
            Models.Story story = await _db.Stories.ReadDetailsAsync(storyId, false, null);
            // If the story is missing or has a null watermark, an empty string is sent instead of
            // null.
            videoModel.frame_watermark = story?.frame_watermark == null ? "" : story?.frame_watermark;
            //***

            //*** IMPORTANT if this fails for whatever no worries, it will be retried later
            await videoClient.CreateVideoAsync(videoModel, authToken);

            // Set only after CreateVideoAsync returns without throwing, so a failed metadata call
            // leaves the video to be retried on a later run.
            video.client_status = ClientStatus.Synchronized;
            _db.Videos.Update(video);
            await _db.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Path.GetExtension keeps the dot and returns an empty string for a path with no
        /// extension. Only a null, empty or whitespace path falls back to ".mp4".
        /// </summary>
        private string GetExtension(string client_path)
        {
            if (!string.IsNullOrWhiteSpace(client_path))
            {
                return Path.GetExtension(client_path);
            }
            else
            {
                return ".mp4";
            }
        }

        private string GetVideoThumbnailExtension()
        {
            return "_thumb.png";
        }

        private string GetVideoThumbnailName(string client_path)
        {
            // Only the ".mp4" and ".mov" extensions are mapped to ".png". For example, "VID_9.mp4"
            // becomes "VIDTHB_9.png".
            return client_path.Replace("VID_", "VIDTHB_").Replace(".mp4", ".png").Replace(".mov", ".png");
        }

    }
}
