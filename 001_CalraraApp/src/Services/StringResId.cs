namespace Calrara.App.Services
{
    /// <summary>
    /// Upload status texts of the upload list, as StringEnum ids.
    /// </summary>
    public static class StringResId
    {
        public const int Pending = (int)StringEnum.upload_pending_message;
        public const int Uploading = (int)StringEnum.upload_uploading_message;
        public const int Failed = (int)StringEnum.upload_failed_message;
    }
}
