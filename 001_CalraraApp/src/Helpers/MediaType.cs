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
        /// The other file a download writes beside the story's video: its e-book
        /// (StoryService.DownloadStoryVideo).
        /// </summary>
        public const int EBook = MediaTypes.MEDIA_TYPE_E_BOOK;
    }
}
