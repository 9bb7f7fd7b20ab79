/*
 * Holds a token response as plain strings. expires_in and refresh_expires_in are strings as well,
 * so any numeric use of them needs parsing.
 */
namespace Calrara.Sdk.Models.IdMe
{
    public class IdMeAccessTokenResponseModel
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public string expires_in { get; set; }
        public string refresh_token { get; set; }
        public string refresh_expires_in { get; set; }
        public string scope { get; set; }
    }
}
