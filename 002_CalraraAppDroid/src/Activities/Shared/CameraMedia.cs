using Calrara.App.Helpers;

namespace Calrara.App.Droid.Activities.Shared
{
    /// <summary>
    /// The media a story screen captures, with the core's media type codes.
    /// </summary>
    public enum CameraMedia
    {
        Image = MediaTypes.MEDIA_TYPE_IMAGE,
        Video = MediaTypes.MEDIA_TYPE_VIDEO,
        Thumbnail = MediaTypes.MEDIA_TYPE_IMAGE_THUMBNAIL,
    }
}
