namespace Calrara.App.Helpers
{
    /// <summary>
    /// Names for the MediaTypes codes that the presenters pass to ICameraHelper.
    /// </summary>
    public static class MediaType
    {
        public const int TypeImage = MediaTypes.MEDIA_TYPE_IMAGE;
        public const int TypeVideo = MediaTypes.MEDIA_TYPE_VIDEO;
        public const int Video = MediaTypes.MEDIA_TYPE_VIDEO;
        /// <summary>
        /// The second video a download keeps beside the story's video (StoryService.DownloadStoryVideo
        /// writes it under the e-book code).
        /// </summary>
        public const int VideoTmp = MediaTypes.MEDIA_TYPE_E_BOOK;
    }
}
