/*
 * Holds the fields of a token request as plain string properties. It has no behaviour, and any
 * field may be left null.
 */
namespace Calrara.Sdk.Models.IdMe
{
    public class IdMeAccessTokenRequestModel
    {
        public string client_id { get; set; }
        public string client_secret { get; set; }
        public string code { get; set; }
        public string code_verifier { get; set; }
        public string refresh_token { get; set; }
        public string redirect_uri { get; set; }
        public string grant_type { get; set; }
    }
}
