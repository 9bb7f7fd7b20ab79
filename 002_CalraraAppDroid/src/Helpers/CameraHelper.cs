using System.Threading.Tasks;
using Android.Media;
using Calrara.App.Helpers;

namespace Calrara.App.Droid.Helpers
{
    /// <summary>
    /// The core's view of CameraHelperStatic.
    /// </summary>
    public class CameraHelper : ICameraHelper
    {
        /// <summary>
        /// Returns the thumbnail's path, or null when the story has no video.
        /// </summary>
        public string CreateVideoThumbNail(string id)
        {
            return CameraHelperStatic.CreateVideoThumbNail(id) == null
                ? null
                : CameraHelperStatic.GetTmpOutputImageFilePath(id, Constants.MEDIA_TYPE_VIDEO_THUMBNAIL);
        }

        public string GetTmpOutputImageFilePath(int type) => CameraHelperStatic.GetTmpOutputImageFilePath(type);

        public string GetTmpOutputImageFilePath(string id, int type) => CameraHelperStatic.GetTmpOutputImageFilePath(id, type);

        /// <summary>
        /// The duration of the story's video in milliseconds.
        /// </summary>
        public long GetVideoLength(string storyId)
        {
            var retriever = new MediaMetadataRetriever();
            retriever.SetDataSource(GetTmpOutputImageFilePath(storyId, Constants.MEDIA_TYPE_VIDEO));
            var duration = retriever.ExtractMetadata(MetadataKey.Duration);
            retriever.Release();
            return long.Parse(duration);
        }

        public void MoveTmpImageVideoAndThumbnails(string id) => CameraHelperStatic.MoveTmpImageVideoAndThumbnails(id);

        public void RemoveLargeFiles(string storyId) => CameraHelperStatic.RemoveLargeFiles(storyId);

        public void RemoveTmpFiles() => CameraHelperStatic.RemoveTmpFiles();

        /// <summary>
        /// The trim runs off the calling thread.
        /// </summary>
        public Task<string> TrimVideoAsync(int startMillis, int endMillis, string originalPath) =>
            Task.Run(() => CameraHelperStatic.TrimVideo(startMillis, endMillis, originalPath));
    }
}
