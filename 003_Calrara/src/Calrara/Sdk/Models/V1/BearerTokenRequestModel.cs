/*
 * Request shape holding a single access token string.
 */
namespace Calrara.Sdk.Models.V1
{
    public class BearerTokenRequestModel
    {
        public string access_token { get; set; }
    }
}
