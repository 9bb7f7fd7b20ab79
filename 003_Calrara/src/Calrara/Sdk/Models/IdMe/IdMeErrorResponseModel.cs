namespace Calrara.Sdk.Models.IdMe
{
    /// <summary>
    /// Response model with error and error description
    /// </summary>
    public class IdMeErrorResponseModel
    {
        /// <summary>
        /// Error code and description, named to match the JSON fields.
        /// </summary>
        public string error { get; set; }
        public string error_description { get; set; }
    }
}
