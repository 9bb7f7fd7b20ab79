/*
 * Keeps a local database copy of shared stories in step with a remote story API, and handles local
 * story edits. When Wi-Fi is up, stories are fetched through the client and saved one at a time by
 * SaveStoryDetails, together with a cached cover image file, account, video, image and contacts;
 * otherwise reads come from the database. Local create, update and delete calls pass callbacks to
 * base-class helpers, which supply the client status; the ready_to_upload flag set here marks
 * stories that the upload queries later pick up. Helper services are resolved from App.Container
 * when needed rather than injected.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Calrara.App.Data;
using Calrara.App.Extensions;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Calrara.App.Models.View;
using Calrara.Sdk;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Services
{
    /// <summary>
    /// Derives from DbService, which supplies _networkHelper and the ReadAllAsync, ReadAsync,
    /// CreateAsync, UpdateAsync and DeleteAsync wrappers that the callbacks below run inside.
    /// </summary>
    public class StoryService : DbService
    {
        /// <summary>
        /// The one context every method here reads and writes; it is also handed to
        /// CreateOrUpdateAsync in SaveStoryDetails.
        /// </summary>
        private CalraraContext _db;
        private readonly StoryClient _client;
        private readonly ICameraHelper _cameraHelper;

        public StoryService(
            CalraraContext db, 
            StoryClient client, 
            INetworkHelper networkHelper,
            ICameraHelper cameraHelper)
            : base(networkHelper)
        {
            _db = db;
            _client = client;
            _cameraHelper = cameraHelper;
        }

        /// <summary>
        /// Splits the result on is_spotlight: a null flag counts as not spotlight. For example,
        /// stories flagged true, false and null give one story when spotlightOnly is true and two
        /// when it is false.
        /// </summary>
        public async Task<StoryDetailsModel[]> ReadSharedStoriesAsync(string authToken, bool spotlightOnly)
        {
            StoryDetailsModel[] detailsModels;
            // if user is on an approved connection
            if (HasApprovedInternetConnection())
            {
                // A failure here is not caught, unlike ReadSharedStoryAsync, so it reaches the
                // caller before any local data is cleared.
                var storiesResult = await _client.ReadStoriesAsync(authToken);
                detailsModels = Mapper.Map<StoryDetailsModel[]>(storiesResult.data);

                // clear downloaded stories
                _db.Stories.ClearDownloadedStories();

                // save stories and assigned data
                foreach (var model in detailsModels)
                {
                    // Saved one after another, because all saves share one context and an EF Core
                    // context does not allow concurrent operations.
                    await SaveStoryDetails(model);
                }
            }
            // user is offline
            else
            {
                // The offline path returns only stories not marked deleted, then filters them by
                // spotlight the same way.
                var storiesList = await _db.Stories.ReadAllDetailsAsync(includeDeleted: false);
                detailsModels = Mapper.Map<StoryDetailsModel[]>(storiesList);
            }

            return spotlightOnly
                ? detailsModels
                    .Where(model => model.is_spotlight == true)
                    .ToArray()
                : detailsModels
                    .Where(model => model.is_spotlight != true)
                    .ToArray();
        }

        /// <summary>
        /// On Wi-Fi, any exception from the fetch or the save falls back to the stored copy.
        /// Guid.Parse is reached only on the fallback paths, so a non-GUID id throws
        /// FormatException there.
        /// </summary>
        public async Task<StoryDetailsModel> ReadSharedStoryAsync(string authToken, string storyId)
        {
            // if user is on an approved connection
            if (HasApprovedInternetConnection())
            {
                try
                {
                    // The caller gets the server model as fetched, not the row that was saved from
                    // it.
                    var story = await _client.ReadStoryAsync(storyId, authToken);
                    await SaveStoryDetails(story);
                    return story;
                }
                catch( Exception e)
                {
                    return
                        Mapper.Map<StoryDetailsModel>(
                            await _db.Stories.ReadDetailsAsync(Guid.Parse(storyId), includeDeleted: false));
                }
            }
            // user is offline
            else
            {
                return
                    Mapper.Map<StoryDetailsModel>(
                        await _db.Stories.ReadDetailsAsync(Guid.Parse(storyId), includeDeleted: false));
            }
        }

        /// <summary>
        /// Writes one server story locally in a fixed order: clear and commit its shares, cache the
        /// cover image file, create any missing account, video, image and contacts, then create or
        /// update the story row last.
        /// </summary>
        private async Task SaveStoryDetails(StoryDetailsModel model)
        {
            // The share clear is committed before any dependent record is created.
            await _db.Shares.ClearSharesForStory(model.id);
            await _db.SaveChangesAsync();
            
            // The cover file path is keyed on the story id, so a cover is downloaded only while no
            // file exists at that path and is not refreshed later.
            var imageFilePath = _cameraHelper.GetTmpOutputImageFilePath(model.id.ToString(), MediaTypes.MEDIA_TYPE_IMAGE);
            // Only absolute http or https URLs qualify. A null or relative value such as
            // "img/a.png" fails TryCreate, and an ftp URL fails the scheme test, so nothing is
            // downloaded.
            var isUrlValid = Uri.TryCreate(model.book_image_url, UriKind.Absolute, out var uriResult)
                             && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
            
            // download image if not exist
            if (!File.Exists(imageFilePath) && isUrlValid)
            {
                
                var imageBytes = await _client.DownloadStoryImage(uriResult);
                File.WriteAllBytes(imageFilePath, imageBytes);
            }
            
            var accountService = App.Container.GetService<AccountService>();

            // save accounts
            if (!_db.Accounts.Any(a => a.id == model.account_id))
            {
                await accountService.CreateLocalAccountAsync(model.account);
            }

            // save video
            VideoService videoService = App.Container.GetService<VideoService>();
            if (!_db.Videos.Any(v => v.id == model.video_image_id))
            {
                await videoService.CreateVideoAsync(Mapper.Map<VideoClientModel>(model.video_image));
            }

            // save image
            ImageService imageService = App.Container.GetService<ImageService>();
            if (!_db.Images.Any(i => i.id == model.book_image_id))
            {
                await imageService.CreateImageModelAsync(Mapper.Map<ImageClientModel>(model.book_image));
            }

            // save contacts
            ContactService contactService = App.Container.GetService<ContactService>();
            // Creates a contact only for shares whose contact_id matches no stored contact.
            foreach (var share in model.shares.Where(share => _db.Contacts.All(c => c.id != share.contact_id)))
            {
                await contactService.CreateContactAsync(Mapper.Map<Contact>(share.contact));
            }

            //finally save story
            var story = Mapper.Map<Story>(model);
            // Set to Unchanged because the row mirrors the server copy rather than a local edit.
            story.client_status = ClientStatus.Unchanged;
            await _db.Stories.CreateOrUpdateAsync(story, _db);
            await _db.SaveChangesAsync();
        }

        /// <summary>
        /// Resolves ICameraHelper from the container instead of using the injected field. new Uri
        /// throws if video_download_url is null or not absolute.
        /// </summary>
        public async Task DownloadStoryVideo(StoryDetailsModel story)
        {
            var cameraHelper = App.Container.GetService<ICameraHelper>();
            var filePath = cameraHelper.GetTmpOutputImageFilePath(story.id.ToString(), MediaTypes.MEDIA_TYPE_VIDEO);
            
            var storyData = await _client.DownloadStoryVideo(new Uri(story.video_download_url));
            // An empty payload throws before anything is written, so no empty video file is left
            // behind; the e-book payload below is written whatever its length.
            if (storyData.Length == 0)
            {
                throw new Exception("Video not found");
            }
            File.WriteAllBytes(filePath, storyData);

            // The e-book is fetched only when a book URL is present, and it is stored under the
            // same story id with the e-book media type.
            if (!string.IsNullOrEmpty(story.video_book_url))
            {
                var bookFilePath = cameraHelper.GetTmpOutputImageFilePath(story.id.ToString(), MediaTypes.MEDIA_TYPE_E_BOOK);
                var storyBookData = await _client.DownloadStoryVideo(new Uri(story.video_book_url));
                File.WriteAllBytes(bookFilePath, storyBookData);
            }
        }

        /// <summary>
        /// App.isGuestMode picks the guest or the signed-in query. A non-GUID accountId throws
        /// inside the wrapped callback.
        /// </summary>
        public Task<StoryModel[]> ReadNotUploadedStoriesAsync(string accountId)
        {
            return ReadAllAsync(async () =>
            {
                var guestMode = App.isGuestMode;
                return Mapper.Map<StoryModel[]>(guestMode? await _db.Stories.ReadGuestNotUploadAsync(Guid.Parse(accountId), includeDeleted: false) 
                    : await _db.Stories.ReadNotUploadAsync(Guid.Parse(accountId), includeDeleted: false));
            });
        }

        /// <summary>
        /// Same query choice as ReadReadyToUploadedStoriesListAsync, but the result is mapped to
        /// upload models.
        /// </summary>
        public Task<StoryUploadModel[]> ReadReadyToUploadedStoriesAsync(string accountId)
        {
            return ReadAllAsync(async () =>
            {
                var guestMode = App.isGuestMode;
                return Mapper.Map<StoryUploadModel[]>(guestMode? await _db.Stories.ReadGuestChangesAsync(Guid.Parse(accountId))
                    : await _db.Stories.ReadChangesAsync(Guid.Parse(accountId)));
            });
        }
        
        /// <summary>
        /// Returns the stored entities unmapped, so callers can pass them to the Story overload of
        /// UpdateStoryAsync.
        /// </summary>
        public Task<List<Story>> ReadReadyToUploadedStoriesListAsync(string accountId)
        {
            return ReadAllAsync(async () =>
            {
                var guestMode = App.isGuestMode;
                return guestMode? await _db.Stories.ReadGuestChangesAsync(Guid.Parse(accountId))
                    : await _db.Stories.ReadChangesAsync(Guid.Parse(accountId));

            });
        }

        public Task<StoryUploadModel[]> ReadUploadedStoriesAsync(string accountId)
        {
            return ReadAllAsync(async () =>
            {
                var guestMode = App.isGuestMode;
                return Mapper.Map<StoryUploadModel[]>(guestMode? await _db.Stories.ReadGuestUploadAsync(Guid.Parse(accountId), includeDeleted: false) 
                    : await _db.Stories.ReadUploadAsync(Guid.Parse(accountId), includeDeleted: false));
            });
        }

        /// <summary>
        /// The id is checked before the read starts, so a bad id throws at once rather than inside
        /// ReadAsync.
        /// </summary>
        public Task<StoryDetailsModel> ReadStoryAsync(string id)
        {
            if (!Guid.TryParse(id, out var parsedId))
                throw new Exception("Story ID must be a GUID");

            return ReadAsync(parsedId, async (storyId) =>
            {
                // Downloaded stories too, as ReadSharedStoryAsync reads them: their details,
                // recipients and playback open them by id.
                var story = await _db.Stories.ReadDetailsAsync(storyId, false);
                if (story == null)
                    throw new Exception("Expected story not found");
                return Mapper.Map<StoryDetailsModel>(story);
            });
        }
        
        public Task<StoryUploadModel> ReadStoryUploadAsync(string id)
        {
            if (!Guid.TryParse(id, out var parsedId))
                throw new Exception("Story ID must be a GUID");

            return ReadAsync(parsedId, async (storyId) =>
            {
                // Reads through the three-argument overload, unlike ReadStoryAsync, then maps the
                // result to an upload model.
                var story = await _db.Stories.ReadDetailsAsync(storyId, false, false);
                if (story == null)
                    throw new Exception("Expected story not found");
                return Mapper.Map<StoryUploadModel>(story);
            });
        }

        /// <summary>
        /// New stories start flagged ready_to_upload, and the base helper supplies their client
        /// status.
        /// </summary>
        public Task<StoryModel> CreateStoryAsync(StoryModel model)
        {
            return CreateAsync(model, (mod, clientStatus) =>
            {
                var story = Mapper.Map<Story>(mod);
                story.client_status = clientStatus;
                story.ready_to_upload = true;
                _db.Stories.Add(story);
                return _db.SaveChangesAsync();
            });
        }

        /// <summary>
        /// readyToUpload defaults to false, so an ordinary edit clears a flag that creation set.
        /// </summary>
        public Task<StoryDetailsModel> UpdateStoryAsync(StoryDetailsModel model, bool readyToUpload = false)
        {
            return UpdateAsync(model, async mod =>
                {
                    // SingleOrDefaultAsync throws if more than one row matches, and returns null,
                    // reported here as not found, if none does.
                    var story = await _db.Stories.Where(s => s.id == model.id).SingleOrDefaultAsync();
                    if (story == null)
                        throw new Exception("Expected story not found");
                    return story;
                },
                async (mod, story, clientStatus) =>
                {
                    Mapper.Map(mod, story);
                    story.client_status = clientStatus;
                    story.ready_to_upload = readyToUpload;
                    _db.Stories.Update(story);
                    await _db.SaveChangesAsync();
                });
        }

        /// <summary>
        /// Merges shares for the contacts passed in into the stored story, then saves.
        /// </summary>
        public async Task UpdateStorySharesLocallyAsync(StoryDetailsModel story, List<Contact> contacts)
        {
            var oldStory = await _db.Stories.Where(s => s.id == story.id).SingleOrDefaultAsync();
            AddContactsToStory(story, contacts);

            foreach (var storyShare in story.shares)
            {
                // Only shares whose id is not already stored are added. Existing shares keep their
                // row and are handled by the loop below.
                if (oldStory.shares.All(s => s.id != storyShare.id))
                {
                    oldStory.shares.Add(Mapper.Map<Share>(storyShare));
                }
            }

            // Any stored share whose contact is not in the passed list is soft-deleted by stamping
            // deleted with local time, not removed; this covers contacts passed but left
            // unselected, as AddContactsToStory also reads only the selected ones.
            foreach (var dbStoryShare in oldStory.shares)
            {
                if (contacts.All(c => !c.isSelected || c.id != dbStoryShare.contact_id))
                {
                    dbStoryShare.deleted = DateTime.Now;
                }
                // A contact ticked again gets its removed share back, as AddContactsToStory
                // adds none for a contact that already has one.
                else
                {
                    dbStoryShare.deleted = null;
                }
            }

            // The stored entity is mapped into a new Story instance before Update, rather than
            // updated in place.
            _db.Stories.Update(Mapper.Map<Story>(oldStory));
            await _db.SaveChangesAsync();
        }

        public async Task UpdateStoryRemoteAsync(StoryDetailsModel story, string authToken)
        {
            await _client.UpdateStoryAsync(story, authToken);
        }

        /// <summary>
        /// Only Wi-Fi counts as approved, so on any other network the read methods use the local
        /// database.
        /// </summary>
        public bool HasApprovedInternetConnection()
        {
            return _networkHelper.IsWifiConnected;
        }

        /// <summary>
        /// Overload for stored Story entities, such as those returned by
        /// ReadReadyToUploadedStoriesListAsync.
        /// </summary>
        public Task<Story> UpdateStoryAsync(Story model, bool readyToUpload = false)
        {
            return UpdateAsync(model, async mod =>
                {
                    var story = await _db.Stories.Where(s => s.id == model.id).SingleOrDefaultAsync();
                    if (story == null)
                        throw new Exception("Expected story not found");
                    return story;
                },
                async (mod, story, clientStatus) =>
                {
                    // The model's scalar fields are copied as in the StoryDetailsModel overload,
                    // then the status and upload flag are set on the stored row.
                    _db.Entry(story).CurrentValues.SetValues(mod);
                    story.client_status = clientStatus;
                    story.ready_to_upload = readyToUpload;
                    _db.Stories.Update(story);
                    await _db.SaveChangesAsync();
                });
        }

        public async Task DeleteStoryRemoteAsync(string storyId, string authToken)
        {
            await _client.DeleteStoryAsync(storyId, authToken);
        }

        /// <summary>
        /// Both deletion callbacks remove the row and save; the base DeleteAsync decides which one
        /// runs.
        /// </summary>
        public Task DeleteStoryAsync(StoryModel model)
        {
            return DeleteAsync(model,
                async mod =>
                {
                    var story = await _db.Stories.Where(s => s.id == model.id).SingleOrDefaultAsync();
                    if (story == null)
                        throw new Exception("Expected story not found");
                    return story;
                },
                async story =>
                {
                    _db.Stories.Remove(story);
                    await _db.SaveChangesAsync();
                },
                async (mod, story, clientStatus) =>
                {
                    _db.Stories.Remove(story);
                    await _db.SaveChangesAsync();
                });
        }

        /// <summary>
        /// ReadStoryAsync throws if the story is missing. The linked image and video are updated
        /// with true before the story, then the shares are added and the story is saved with
        /// readyToUpload true.
        /// </summary>
        public async Task AddContactsAndMarkStoryForUploadAsync(string storyId, ImageService imageService, VideoService videoService, List<Contact> contacts)
        {
            var story = await ReadStoryAsync(storyId);
            if (story != null)
            {
                if (story.book_image_id != null)
                {
                    var imageModel = await imageService.ReadImageModelAsync(story.book_image_id.ToString());
                    await imageService.UpdateImageModelAsync(imageModel, true);
                }
                
                if (story.video_image_id != null)
                {
                    var videoModel = await videoService.ReadVideoAsync(story.video_image_id.ToString());
                    await videoService.UpdateVideoAsync(videoModel, true);
                }

                AddContactsToStory(story, contacts);
                await UpdateStoryAsync(story, true);
            }
        }

        /// <summary>
        /// Adds a share only for a selected contact that has none yet. For example, with no shares
        /// and contacts A (selected) and B (unselected), one share for A is created with a new id.
        /// </summary>
        public void AddContactsToStory(StoryDetailsModel story, List<Contact> contacts)
        {
            // When the story already has shares, new ones are appended to that same list;
            // otherwise a fresh list replaces it.
            var shares = story.shares.Count > 0 ? story.shares : new List<ShareModel>();
            foreach (var contact in contacts)
            {
                // add new shares
                if (contact.isSelected && story.shares.All(s => s.contact_id != contact.id))
                {
                    var share = new ShareModel
                    {
                        id = Guid.NewGuid(),
                        story_id = story.id,
                        contact_id = contact.id,
                        contact = Mapper.Map<ContactModel>(contact)
                    };
                    
                    shares.Add(share);
                }
            }

            story.shares = shares;
        }
    }
}
