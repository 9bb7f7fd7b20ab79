// A plain stand-in of ID.me's sign-in: its one user is the identity in the settings (section IdMe). The
// browser's authorize page records the PKCE challenge and redirects with a code; the API redeems the code
// for an access token and reads the user's attributes with it.
using System.Security.Cryptography;
using System.Text;
using Calrara.Sdk.Helpers;
using Calrara.Sdk.Models.IdMe;
using Microsoft.AspNetCore.WebUtilities;

namespace Calrara.Server
{
    public class IdMeStandIn
    {
        private const int CodeLifetimeSeconds = 600;
        private const int AccessTokenLifetimeSeconds = 3600;

        private class Grant
        {
            public string ClientId { get; set; }
            public string RedirectUri { get; set; }
            public string Challenge { get; set; }
            public string Scope { get; set; }
            public DateTime Expires { get; set; }
        }

        private readonly IConfiguration _settings;
        private readonly Dictionary<string, Grant> _codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, DateTime> _accessTokens = new Dictionary<string, DateTime>();

        public IdMeStandIn(IConfiguration settings)
        {
            _settings = settings;
        }

        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/idme/oauth/authorize", (HttpRequest request, IdMeStandIn idme) => idme.Authorize(request));
        }

        /// <summary>
        /// The user is taken as signed in: a registered client and redirect get 302 back with a
        /// one-time code and the state.
        /// </summary>
        private IResult Authorize(HttpRequest request)
        {
            var query = request.Query;
            string clientId = query["client_id"], redirectUri = query["redirect_uri"], state = query["state"];
            if (clientId != _settings["ClientId"] || redirectUri != _settings["RedirectUri"])
            {
                return Results.BadRequest("Unknown client_id or redirect_uri.");
            }
            var parameters = new Dictionary<string, string>();
            if (query["response_type"] != "code" || string.IsNullOrEmpty(query["code_challenge"]) || query["code_challenge_method"] != "S256")
            {
                parameters["error"] = "invalid_request";
            }
            else
            {
                var code = NewToken();
                lock (_codes)
                {
                    _codes[code] = new Grant
                    {
                        ClientId = clientId,
                        RedirectUri = redirectUri,
                        Challenge = query["code_challenge"],
                        Scope = query["scope"],
                        Expires = DateTime.UtcNow.AddSeconds(CodeLifetimeSeconds)
                    };
                }
                parameters["code"] = code;
            }
            if (!string.IsNullOrEmpty(state))
            {
                parameters["state"] = state;
            }
            return Results.Redirect(QueryHelpers.AddQueryString(redirectUri, parameters));
        }

        /// <summary>
        /// Redeems a code once. Null when it is unknown, expired, issued to another client or redirect,
        /// or when S256(verifier) is not the recorded challenge.
        /// </summary>
        public IdMeAccessTokenResponseModel ExchangeCode(string code, string clientId, string redirectUri, string verifier)
        {
            Grant grant;
            lock (_codes)
            {
                if (code == null || !_codes.Remove(code, out grant))
                {
                    return null;
                }
            }
            var challenge = verifier == null ? null : Base64Url.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
            if (grant.Expires < DateTime.UtcNow || grant.ClientId != clientId || grant.RedirectUri != redirectUri || grant.Challenge != challenge)
            {
                return null;
            }
            var accessToken = NewToken();
            lock (_accessTokens)
            {
                _accessTokens[accessToken] = DateTime.UtcNow.AddSeconds(AccessTokenLifetimeSeconds);
            }
            // The refresh token is random and not recorded, so nothing here can redeem it, while
            // ID.me exchanges a refresh token for a new access token.
            return new IdMeAccessTokenResponseModel
            {
                access_token = accessToken,
                token_type = "bearer",
                expires_in = AccessTokenLifetimeSeconds.ToString(),
                refresh_token = NewToken(),
                refresh_expires_in = AccessTokenLifetimeSeconds.ToString(),
                scope = grant.Scope
            };
        }

        /// <summary>
        /// The user's attributes for a live access token, else null.
        /// </summary>
        public IdMeAttributesResponseModel Attributes(string accessToken)
        {
            lock (_accessTokens)
            {
                if (accessToken == null || !_accessTokens.TryGetValue(accessToken, out var expires) || expires < DateTime.UtcNow)
                {
                    return null;
                }
            }
            var subgroups = _settings["Subgroups"];
            return new IdMeAttributesResponseModel
            {
                attributes = new[]
                {
                    new IdMeAttribute { handle = "fname", name = "First Name", value = _settings["FirstName"] },
                    new IdMeAttribute { handle = "lname", name = "Last Name", value = _settings["LastName"] },
                    new IdMeAttribute { handle = "email", name = "Email", value = _settings["Email"] },
                    new IdMeAttribute { handle = "uuid", name = "Unique Identifier", value = _settings["Uuid"]?.ToLowerInvariant() },
                    new IdMeAttribute { handle = "zip", name = "Zip Code", value = _settings["Zip"] }
                },
                status = new[]
                {
                    new IdMeStatus
                    {
                        // The group and subgroups come from the settings, and verified is fixed at
                        // true for every live token, where ID.me reports the user's own
                        // verification status.
                        group = _settings["Group"],
                        subgroups = string.IsNullOrEmpty(subgroups) ? null : subgroups.Split(','),
                        verified = true
                    }
                }
            };
        }

        private static string NewToken() => Base64Url.Encode(RandomNumberGenerator.GetBytes(32));
    }
}
