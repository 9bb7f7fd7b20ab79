/*
 * Provides read, create, update and delete operations on the local Video table, each wrapped in a
 * DbService helper (ReadAsync, CreateAsync, UpdateAsync, DeleteAsync) that the methods here feed
 * with delegates. The helpers decide when the delegates run and supply the ClientStatus to store,
 * while the delegates do the EF Core and AutoMapper work against the shared context. Deleting also
 * removes the video file and its thumbnail from disk before the row is removed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Calrara.App.Models;
using Calrara.App.Data;
using Calrara.App.Models.View;
using AutoMapper;
using System.Net.Http;
using Microsoft.EntityFrameworkCore;
using Calrara.Sdk.Models.V1;
using Calrara.Sdk;
using System.IO;
using Calrara.App.Helpers;

namespace Calrara.App.Services
{
    /// <summary>
    /// Service to access the Video table
    /// </summary>
    public class VideoService : DbService
    {
        // The app DB context
        private readonly CalraraContext _db;

        private readonly VideoClient _client;

        // IO service
        private readonly IFileHelper _fileHelper;

        /// <summary>
        /// The network helper is passed only to the base class; this class keeps the context, the
        /// video client and the file helper.
        /// </summary>
        public VideoService(CalraraContext db, VideoClient client, IFileHelper fileHelper, INetworkHelper networkHelper) : base(networkHelper)
        {
            _db = db;
            _client = client;
            _fileHelper = fileHelper;
        }

        /// <summary>
        /// Reads a Video from the database
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<VideoClientModel> ReadVideoAsync(string id)
        {
            // IDs arrive as strings; anything that is not a GUID, including null, fails here
            // before the database is touched.
            if (!Guid.TryParse(id, out Guid parsedId))
                throw new Exception("Video ID must be a GUID");

            return await ReadAsync(parsedId, async delegate (Guid videoId)
            {
                // A missing row yields null rather than an exception, so callers must check the
                // result.
                Video video = await _db.Videos.ReadDetailsAsync(videoId);
                if (video == null)
                    return null;

                // Return the client version of this model
                return Mapper.Map<VideoClientModel>(video);
            });
        }

        // Get video without converting to client video
        public async Task<Video> ReadVidAsync(string id)
        {
            if (!Guid.TryParse(id, out Guid parsedId))
                throw new Exception("Video ID must be a GUID");

            return await ReadAsync(parsedId, async delegate (Guid videoId)
            {
                Video video = await _db.Videos.ReadDetailsAsync(videoId);
                if (video == null)
                    return null;

                return video;
            });
        }

        /// <summary>
        /// Creates a Video record in the database
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<VideoClientModel> CreateVideoAsync(VideoClientModel model)
        {
            // CreateAsync supplies the client status; the delegate maps the model to an entity,
            // stamps that status, and returns the save task for the helper to await.
            return await CreateAsync(model, delegate (VideoClientModel mod, ClientStatus clientStatus)
            {
                // Convert View model to database model
                Video video = Mapper.Map<Video>(mod);
                video.client_status = clientStatus;

                _db.Videos.Add(video);
                return _db.SaveChangesAsync();
            });
        }

        /// <summary>
        /// Updates a Video record in the database
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<VideoClientModel> UpdateVideoAsync(VideoClientModel model, bool readyToUpload = false)
        {
            return await UpdateAsync(model, async delegate (VideoClientModel mod)
            {
                // The lookup uses the id of the outer model argument, and a missing row throws so
                // the update delegate never receives null.
                Video video = await _db.Videos
                    .Where(s => s.id == model.id)
                    .SingleOrDefaultAsync();
                if (video == null)
                    throw new Exception("Expected video not found");

                return video;
            }, async delegate (VideoClientModel mod, Video video, ClientStatus clientStatus)
            {
                // Convert View model to database model
                // Allow AutoMapper to handle the details
                Mapper.Map(mod, video);

                // Save the new client status
                video.client_status = clientStatus;

                // readyToUpload defaults to false, so any update that does not pass true clears
                // the flag on the stored row.
                video.ready_to_upload = readyToUpload;

                _db.Videos.Update(video);
                await _db.SaveChangesAsync();
                return;
            });
        }

        /// <summary>
        /// Updates a Video record in the database
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<Video> UpdateVideoAsync(Video model, bool readyToUpload = false)
        {
            return await UpdateAsync(model, async delegate (Video mod)
            {
                Video video = await _db.Videos
                    .Where(s => s.id == model.id)
                    .SingleOrDefaultAsync();
                if (video == null)
                    throw new Exception("Expected video not found");

                return video;
            }, async delegate (Video mod, Video video, ClientStatus clientStatus)
            {
                // SetValues copies the scalar property values of mod onto the tracked entity, so
                // navigation properties of mod are not applied.
                _db.Entry(video).CurrentValues.SetValues(mod);
                video.client_status = clientStatus;
                video.ready_to_upload = readyToUpload;
                _db.Videos.Update(video);
                await _db.SaveChangesAsync();
                return;
            });
        }

        /// <summary>
        /// Deletes a Video record
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task DeleteVideoAsync(VideoModel model)
        {
            // DeleteAsync receives a loader and two removal delegates that do the same work, files
            // first and then the row, so a change to deletion should be made in both.
            await DeleteAsync(model, async delegate (VideoModel mod)
            {
                Video video = await _db.Videos
                    .Where(s => s.id == model.id)
                    .SingleOrDefaultAsync();
                if (video == null)
                    throw new Exception("Expected video not found");

                return video;
            }, async delegate (Video video)
            {
                // Delete from disk
                DeleteVideoFileFromDisk(video);

                // The file is deleted before the row, so if saving fails the row remains while its
                // file is already gone.
                _db.Videos.Remove(video);
                await _db.SaveChangesAsync();
                return;
            }, async delegate (VideoModel mod, Video video, ClientStatus clientStatus)
            {
                // Delete from disk
                DeleteVideoFileFromDisk(video);

                _db.Videos.Remove(video);
                await _db.SaveChangesAsync();
                return;
            });
        }

        /// <summary>
        /// Deletes the video file from disk
        /// </summary>
        /// <param name="video"></param>
        void DeleteVideoFileFromDisk(Video video)
        {
            // A video with no client path has nothing on disk to remove.
            if (video.client_path != null)
            {
                // The stored path is mapped through the file helper before use; this call sits
                // outside the try block, so its exceptions reach the caller.
                var videoFilePath = _fileHelper.GetNewFilePathAfterInstall(video.client_path);

                // Delete the local file if it exists
                try
                {
                    if (System.IO.File.Exists(videoFilePath))
                        System.IO.File.Delete(videoFilePath);

                    // The thumbnail path is derived from the video path, e.g. "VID_42.mp4" becomes
                    // "VIDTHB_42.png"; Replace acts on every match in the full path, directories
                    // included.
                    string thumbFilePath = videoFilePath.Replace("VID_", "VIDTHB_");
                    thumbFilePath = thumbFilePath.Replace(".mp4", ".png");
                    thumbFilePath = thumbFilePath.Replace(".mov", ".png");
                    if (System.IO.File.Exists(thumbFilePath))
                        System.IO.File.Delete(thumbFilePath);
                }
                catch (Exception ex)
                {
                    // Errors are only written to the console, so the database row is still removed
                    // when a file cannot be deleted.
                    System.Console.WriteLine("Calrara VideoService: DeleteVideoFileFromDisk: " + ex.Message);
                }
            }
        }
    }
}
