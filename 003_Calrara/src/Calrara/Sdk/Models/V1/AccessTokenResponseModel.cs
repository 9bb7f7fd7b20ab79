/*
 * Extends the ID.me token response with the bearer token, its expiry and the caller's account and
 * profile fields; the expiry is kept as text.
 */
namespace Calrara.Sdk.Models.V1
{
	public class AccessTokenResponseModel : Models.IdMe.IdMeAccessTokenResponseModel
	{
		public string bearer_token { get; set; }
		public string bearer_expires_in { get; set; }
		public string account_id { get; set; }
		public string idme_uuid { get; set; }
		public string first_name { get; set; }
		public string last_name { get; set; }
		public string email { get; set; }
		public string zip { get; set; }

	}
}
