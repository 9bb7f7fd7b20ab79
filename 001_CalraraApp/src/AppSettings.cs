/*
 * Holds the values the app reads from configuration: AppSettings groups ApiSettings, the server
 * endpoint URLs, and IdMeSettings, the values an OAuth authorize request takes.
 */
namespace Calrara.App
{
    /// <summary>
    /// Bound from the embedded appsettings files. Every endpoint is an absolute URL.
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// Configuration binding leaves this null when its section is absent, so a missing Api
        /// section only shows up when an endpoint is first read.
        /// </summary>
        public ApiSettings Api { get; set; }
        public IdMeSettings IdMe { get; set; }
    }

    public class ApiSettings
    {
        public string AccountEndpoint { get; set; }
        public string GuestAccountEndpoint { get; set; }
        public string ContactEndpoint { get; set; }
        public string StoryEndpoint { get; set; }
        public string ImageEndpoint { get; set; }
        public string VideoEndpoint { get; set; }
        public string VideoFramesEndpoint { get; set; }
        public string BooksEndpoint { get; set; }
        public string UploadEndpoint { get; set; }
        public string TokenAuthEndpoint { get; set; }
        public string BearerAuthEndpoint { get; set; }
    }

    public class IdMeSettings
    {
        public string ClientId { get; set; }
        /// <summary>
        /// Under OAuth this redirect URI has to match one registered for ClientId.
        /// </summary>
        public string RedirectUri { get; set; }
        public string AuthorizeEndpoint { get; set; }
        public string Scope { get; set; }
    }
}
