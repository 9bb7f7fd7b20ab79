/*
 * Exchanges an authorization code and PKCE code verifier for tokens, then writes the access and
 * refresh tokens to a shared key-value group. The bearer token and account id are written when the
 * response carries a bearer token. Both store methods either write the bearer pair or delete it,
 * so a response without a bearer token clears any bearer token left from an earlier sign-in.
 * IsFacilitatorOrAdmin reads only the stored bearer token. SignOut deletes the code, access,
 * bearer and account entries.
 */
namespace Calrara.App.Services
{
    using System;
    using System.IdentityModel.Tokens.Jwt;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.IdentityModel.Tokens;
    using Calrara.Sdk.Models.V1;

    /// <summary>
    /// Exchanges sign-in codes for tokens, keeps them in the "CalraraPrefs" group, and reads roles
    /// from the stored bearer token.
    /// </summary>
    public class SignInService
    {
        private readonly HttpClient _client;

        public SignInService(HttpClient client)
        {
            _client = client;
        }

        public Task<AccessTokenResponseModel> GetAccessTokenAsync(string tokenEndpoint, string clientId, string accessCode, string codeVerifier, string redirectUri)
        {
            // Values are concatenated into the query string as given, and the POST carries no
            // body. For example, clientId "a" and accessCode "b" produce
            // "?client_id=a&code=b&...&grant_type=authorization_code".
            var queryParams =
                $"?client_id={clientId}" +
                $"&code={accessCode}" +
                $"&code_verifier={codeVerifier}" +
                $"&redirect_uri={redirectUri}" +
                $"&grant_type=authorization_code";

            var url = tokenEndpoint + queryParams;

            return _client.PostJsonOrDefaultAsync<AccessTokenResponseModel, string>(url, null, null);
        }

        public async Task<AccessTokenResponseModel> GetAndStoreAccessTokenAsync(string accessCode, string codeVerifier)
        {
            var keyValueStore = KeyValueStoreFactory.EditGroup("CalraraPrefs");

            var tokenResponse = await GetAccessTokenAsync(
                tokenEndpoint: App.Settings.Api.TokenAuthEndpoint,
                clientId: App.Settings.IdMe.ClientId,
                accessCode: accessCode,
                codeVerifier: codeVerifier,
                redirectUri: App.Settings.IdMe.RedirectUri);
            // A null token result is turned into an exception, so callers never receive a null
            // model from this method.
            if(tokenResponse == null)
            {
                throw new Exception("Failed to retrieve ID.me access token");
            }

            await keyValueStore.PutAsync("AccessToken", tokenResponse.access_token);
            await keyValueStore.PutAsync("RefreshToken", tokenResponse.refresh_token);

            // The bearer token and account id are kept or cleared together, so AccountId is
            // present only alongside a bearer token.
            if (!string.IsNullOrWhiteSpace(tokenResponse.bearer_token))
            {
                await keyValueStore.PutAsync("BearerToken", tokenResponse.bearer_token);
                await keyValueStore.PutAsync("AccountId", tokenResponse.account_id);
            }
            else
            {
                await keyValueStore.DeleteAsync("BearerToken");
                await keyValueStore.DeleteAsync("AccountId");
            }

            return tokenResponse;
        }

        public async Task<AccessTokenResponseModel> GetAndStoreBearerTokenAsync(string accessToken)
        {
            var keyValueStore = KeyValueStoreFactory.EditGroup("CalraraPrefs");

            var bearerTokenRequest = new BearerTokenRequestModel()
            {
                access_token = accessToken
            };

            var (response, message, statusCode) = await _client.PostJsonStatusOrDefaultAsync<AccessTokenResponseModel, string, BearerTokenRequestModel>(
                App.Settings.Api.BearerAuthEndpoint, 
                bearerTokenRequest,
                null);

            // Success is judged by the returned status code alone, not by whether a model was
            // parsed.
            if(!_client.IsSuccessStatusCode(statusCode))
            {
                throw new Exception("Failed to retrieve ID.me access token");
            }

            if (!string.IsNullOrWhiteSpace(response.bearer_token))
            {
                await keyValueStore.PutAsync("BearerToken", response.bearer_token);
                await keyValueStore.PutAsync("AccountId", response.account_id);
            }
            else
            {
                await keyValueStore.DeleteAsync("BearerToken");
                await keyValueStore.DeleteAsync("AccountId");
            }

            return response;
        }

        public bool IsFacilitatorOrAdmin()
        {
            var keyValueStore = KeyValueStoreFactory.EditGroup("CalraraPrefs");
            var bearerToken = keyValueStore.Get("BearerToken");


            if (!string.IsNullOrWhiteSpace(bearerToken))
            {
                var handler = new JwtSecurityTokenHandler();
                // The stored token is decoded, not validated, and its claims are then scanned for
                // the standard role claim type.
                var jwtSecurityToken = handler.ReadToken(bearerToken) as JwtSecurityToken;

                foreach (var claim in jwtSecurityToken.Claims)
                {
                    if (claim.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role")
                    {
                        // Both sides are lowercased, so "facilitator" or "ADMINISTRATOR" match the
                        // enum names. The first matching role claim returns true.
                        if (claim.Value.ToLower().Equals(StandardRoles.Facilitator.ToString().ToLower()) ||
                            claim.Value.ToLower().Equals(StandardRoles.Administrator.ToString().ToLower()))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Removes the code, access token, bearer token and account id. The RefreshToken entry is
        /// not touched here.
        /// </summary>
        public void SignOut()
        {
            var keyValueStore = KeyValueStoreFactory.EditGroup("CalraraPrefs");

            keyValueStore.Delete("AccessCode");
            keyValueStore.Delete("AccessToken");
            keyValueStore.Delete("BearerToken");
            keyValueStore.Delete("AccountId");
        }
    }
}
