namespace Calrara.App.Services
{
    /// <summary>
    /// Upload status texts of the upload detail screen, as StringEnum ids.
    /// </summary>
    public static class StringResource
    {
        public const int upload_status_not_uploaded = (int)StringEnum.upload_pending_message;
        public const int upload_status_error = (int)StringEnum.upload_failed_message;
        public const int upload_status_uploaded = (int)StringEnum.upload_complete_message;
    }
}
