using System;
using System.Threading.Tasks;
using System.Net.Http;
using Calrara.App.Models;
using Calrara.App.Data;
using System.Collections.Generic;
using System.Linq;
using Calrara.App.Helpers;

namespace Calrara.App.Services
{
    /// <summary>
    /// Service to access the VideoFrame API or DB
    /// </summary>
    public class VideoFrameService
    {
        // The S3 download service
        private S3DownloadService _s3DownloadService;

        // The app DB context
        private CalraraContext _db;

        // Manage network state
        private INetworkHelper _networkHelper;

        // The shared HTTP client
        private static HttpClient _client = new HttpClient() { Timeout = CommunicationSettings.LongTimeout };

        /// <summary>
        /// Instanciate the service, setting our HTTP client
        /// </summary>
        public VideoFrameService(CalraraContext db, INetworkHelper networkHelper)
        {
            _db = db;
            _networkHelper = networkHelper;
            _s3DownloadService = new S3DownloadService(_client);
        }

        /// <summary>
        /// Gets the list of video frames
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<VideoFrame>> GetVideoFramesAsync(string authToken)
        {
            // Build a lookup table of existing videoframes
            var videoFrames = _db.VideoFrames.Select(
                x => new VideoFrame
                {
                    name = x.name,
                    frame_watermark = x.frame_watermark
                }).ToDictionary(x => x.name, StringComparer.CurrentCultureIgnoreCase);

            // Stays empty while offline, so no frames are added and the deletion step below is
            // skipped.
            var results = new List<VideoFrame>();
            if (_networkHelper.IsInternetConnected)
                results = (await _client.GetJsonAsync<List<VideoFrame>>(App.Settings.Api.VideoFramesEndpoint, authToken)) ?? new List<VideoFrame>();

            // If we got anything add it to the DB and update our model
            results.ForEach(x =>
            {
                // The lookup uses a case-insensitive comparer, so a server name differing only in
                // case counts as an existing frame and only receives the server id.
                if (videoFrames.ContainsKey(x.name))
                    videoFrames[x.name].id = x.id;
                else
                {
                    videoFrames.Add(x.name, new VideoFrame
                    {
                        name = x.name,
                        frame_watermark = x.frame_watermark
                    });
                    // New frames get a locally generated id before insertion, and each one is
                    // saved right away rather than in one batch.
                    x.id = Guid.NewGuid();
                    _db.VideoFrames.Add(x);
                    _db.SaveChanges();
                }
            });

            // Pruning runs only when online and the server returned at least one frame, so an
            // empty or failed response never wipes the local catalogue.
            if (_networkHelper.IsInternetConnected && results.Count > 0)
            {
                // Delete any local listings that are no longer on the server
                var toBeDeleted = videoFrames.Keys.Where(x => !results.Any(y => y.name.Equals(x, StringComparison.CurrentCultureIgnoreCase))).ToList();
                toBeDeleted.ForEach(x => {
                    DeleteVideoFrame(videoFrames[x].frame_watermark);
                    videoFrames.Remove(x);
                });
            }

            // Returns null rather than an empty list when no frames are known locally or remotely.
            return (videoFrames?.Count > 0) ? videoFrames.Values.ToList() : null;
        }

        /// <summary>
        /// Deletes a VideoFrame from the database
        /// </summary>
        /// <param name="frameWatermark"></param>
        /// <returns></returns>
        public bool DeleteVideoFrame(string frameWatermark)
        {
            // A null or empty value returns false without querying the database.
            if (string.IsNullOrEmpty(frameWatermark))
                return false;

            // Matching ignores case; SingleOrDefault throws if more than one stored frame matches.
            var dbFrame = _db.VideoFrames.SingleOrDefault(x => !string.IsNullOrEmpty(x.frame_watermark) && x.frame_watermark.ToLower() == frameWatermark.ToLower());
            if (dbFrame == null)
                return false;

            _db.VideoFrames.Remove(dbFrame);
            _db.SaveChanges();
            return true;
        }
    }
}
