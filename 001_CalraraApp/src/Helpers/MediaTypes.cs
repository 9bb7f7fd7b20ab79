/*
 * Integer codes for five media kinds: images, videos, their thumbnails and e-books.
 */
namespace Calrara.App.Helpers
{
   public class MediaTypes
    {
        public const int MEDIA_TYPE_IMAGE = 1;
        public const int MEDIA_TYPE_VIDEO = 2;
        public const int MEDIA_TYPE_IMAGE_THUMBNAIL = 3;
        public const int MEDIA_TYPE_VIDEO_THUMBNAIL = 4;
        public const int MEDIA_TYPE_E_BOOK = 5;
    }
}
