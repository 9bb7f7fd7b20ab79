/*
 * Declares DummyEnum with the single member none, and a camera helper contract: video thumbnails,
 * temporary image paths chosen by an int type with or without an id, video length, moving and
 * removing files, and an asynchronous trim between two millisecond offsets.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Calrara.App.Models;

namespace Calrara.App.Helpers
{
    public enum DummyEnum
    {
        none
    }

    public interface ICameraHelper
    {
        string CreateVideoThumbNail(string id);
        string GetTmpOutputImageFilePath(int type);
        string GetTmpOutputImageFilePath(string id, int type);
        long GetVideoLength(string storyId);
        void MoveTmpImageVideoAndThumbnails(string id);
        void RemoveLargeFiles(string storyId);
        void RemoveTmpFiles();
        Task<string> TrimVideoAsync(int startMillis, int endMillis, string originalPath);
    }
}
