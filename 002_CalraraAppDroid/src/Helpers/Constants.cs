using Calrara.App.Helpers;

namespace Calrara.App.Droid.Helpers
{
    /// <summary>
    /// The core's media type codes under the names the camera helper uses.
    /// </summary>
    public class Constants : MediaTypes
    {
        public const int MEDIA_TYPE_THUMBNAIL = MEDIA_TYPE_IMAGE_THUMBNAIL;
        public const int MEDIA_TYPE_EBOOK = MEDIA_TYPE_E_BOOK;
    }
}
