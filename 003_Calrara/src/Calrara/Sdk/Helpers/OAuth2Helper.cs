/*
 * Builds an OAuth 2.0 authorization request URL and, for PKCE, a random code verifier and its S256
 * challenge. Creating a challenge stores the fresh verifier in CodeVerifier, so the caller reads
 * that property after building the URL and keeps it for the later token request. Each PKCE URL
 * replaces the previous verifier.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;

namespace Calrara.Sdk.Helpers
{
    public class OAuth2Helper
    {
        public string CodeVerifier { get; set; }

        /// <summary>
        /// Constructs the installed application authorization request URL, optionally with PKCE.
        /// </summary>
        public string CreateAuthorizatonRequestUrl(
            string url, string clientId, string redirectUri, string responseType, string scope, string state = null, bool usePKCE = false)
        {
            // Parameter values go into the query exactly as passed; state is appended only when it
            // has non-blank text.
            var authorizationRequestUrl =
                $"{url}?client_id={clientId}&redirect_uri={redirectUri}&response_type={responseType}&scope={scope}";

            if (usePKCE)
                authorizationRequestUrl = $"{authorizationRequestUrl}&code_challenge={CreateCodeChallenge()}&code_challenge_method=S256";

            if (!string.IsNullOrWhiteSpace(state))
                 authorizationRequestUrl = $"{authorizationRequestUrl}&state={state}";


            return authorizationRequestUrl;
        }

        /// <summary>
        /// Creates a challenge.
        /// </summary>
        public string CreateCodeChallenge()
        {
            CodeVerifier = CreateCodeVerifier();
            return EncodeCodeVerifier(CodeVerifier);
        }

        /// <summary>
        /// Creates a code_verifier.
        /// </summary>
        public string CreateCodeVerifier(int length = 64)
        {
            // A byte count of 32 to 96 gives 43 to 128 base64url characters, the range
            // EncodeCodeVerifier accepts; the default of 64 bytes gives 86.
            if (length < 32 || length > 96)
                throw new ArgumentOutOfRangeException("code_verifier raw length is invalid");

            using var randomNumberGenerator = new RNGCryptoServiceProvider();
            var bytes = new Byte[length];
            randomNumberGenerator.GetBytes(bytes);

            return Base64Url.Encode(bytes);
        }

        /// <summary>
        /// Creates the S256 code challenge for a code_verifier.
        /// </summary>
        public string EncodeCodeVerifier(string codeVerifier)
        {
            // turn the string into byte array
            var codeVerifierBytes = Encoding.ASCII.GetBytes(codeVerifier);

            if (codeVerifier.Length < 43 || codeVerifier.Length > 128)
                throw new ArgumentOutOfRangeException("code_verifier length is invalid");

            using (var sha256 = SHA256.Create())
            {
                // The 32-byte SHA-256 of the verifier's ASCII bytes always encodes to 43
                // characters.
                var challengeBytes = sha256.ComputeHash(codeVerifierBytes);
                return Base64Url.Encode(challengeBytes);
            }
        }

        /// <summary>
        /// Lowercase hex with two digits per byte, e.g. {0x0A, 0xFF} gives "0aff".
        /// </summary>
        private string ByteArrayToString(byte[] array)
        {
            var hex = new StringBuilder(array.Length * 2);
            foreach (byte b in array)
            {
                hex.AppendFormat("{0:x2}", b);

            }
            return hex.ToString();
        }
    }
}
