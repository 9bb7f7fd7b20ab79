using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace System.Net.Http
{
    /// <summary>
    /// Json specific extensions for <see cref="HttpClient"/>
    /// </summary>
    public static class HttpJsonClientExtensions
    {
        #region GETs

        /// <summary>
        /// Helper for GET requests that accept JSON
        /// </summary>
        /// <param name="client"></param>
        /// <param name="uri">The URI EXCLUDING the host portion. Not available for POSTs</param>
        /// <returns></returns>
        public static Task<HttpResponseMessage> GetJsonAsync(this HttpClient client, string url, string authToken = null)
        {
            // A null or empty url becomes a null Uri, and then only HttpClient.BaseAddress decides
            // the target.
            return client.GetJsonAsync(CreateUri(url), CancellationToken.None, authToken);
        }

        /// <summary>
        /// Helper for GET requests that accept JSON
        /// </summary>
        /// <param name="client"></param>
        /// <param name="uri">The URI EXCLUDING the host portion. Not available for POSTs</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task<HttpResponseMessage> GetJsonAsync(this HttpClient client, string url, CancellationToken cancellationToken, string authToken = null)
        {
            return client.GetJsonAsync(CreateUri(url), cancellationToken, authToken);
        }

        /// <summary>
        /// Helper for GET requests that accept JSON. For absolute URIs. Also allows a relative URI is a <see cref="HttpClient.BaseAddress"/> is set.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="uri">The URI INCLUDING the host portion. Not meant for POSTs</param>
        /// <returns></returns>
        public static Task<HttpResponseMessage> GetJsonAsync(this HttpClient client, Uri uri, string authToken = null)
        {
            return client.GetJsonAsync(uri, CancellationToken.None, authToken);
        }

        #endregion

        #region POSTs

        public static Task<HttpResponseMessage> PostJsonAsync<U>(this HttpClient client, string url, U data, string authToken = null)
        {
            // A null or empty url becomes a null Uri, and then only HttpClient.BaseAddress decides
            // the target.
            return client.PostJsonAsync(CreateUri(url), data, CancellationToken.None, authToken);
        }

        public static Task<HttpResponseMessage> PostJsonAsync<U>(this HttpClient client, string url, U data, CancellationToken cancellationToken, string authToken = null)
        {
            return client.PostJsonAsync(CreateUri(url), data, cancellationToken, authToken);
        }

        public static Task<HttpResponseMessage> PostJsonAsync<U>(this HttpClient client, Uri uri, U data, string authToken = null)
        {
            return client.PostJsonAsync(uri, data, CancellationToken.None, authToken);
        }

        #endregion

        #region PUTs

        public static Task<HttpResponseMessage> PutJsonAsync<U>(this HttpClient client, string url, U data, string authToken = null)
        {
            // A null or empty url becomes a null Uri, and then only HttpClient.BaseAddress decides
            // the target.
            return client.PutJsonAsync(CreateUri(url), data, CancellationToken.None, authToken);
        }

        public static Task<HttpResponseMessage> PutJsonAsync<U>(this HttpClient client, string url, U data, CancellationToken cancellationToken, string authToken = null)
        {
            return client.PutJsonAsync(CreateUri(url), data, cancellationToken, authToken);
        }

        public static Task<HttpResponseMessage> PutJsonAsync<U>(this HttpClient client, Uri uri, U data, string authToken = null)
        {
            return client.PutJsonAsync(uri, data, CancellationToken.None, authToken);
        }

        #endregion

        #region DELETEs

        public static Task<HttpResponseMessage> DeleteJsonAsync(this HttpClient client, string url, string authToken = null)
        {
            // A null or empty url becomes a null Uri, and then only HttpClient.BaseAddress decides
            // the target.
            return client.DeleteJsonAsync(CreateUri(url), CancellationToken.None, authToken);
        }

        public static Task<HttpResponseMessage> DeleteJsonAsync(this HttpClient client, string url, CancellationToken cancellationToken, string authToken = null)
        {
            return client.DeleteJsonAsync(CreateUri(url), cancellationToken, authToken);
        }

        public static Task<HttpResponseMessage> DeleteJsonAsync(this HttpClient client, Uri uri, string authToken = null)
        {
            return client.DeleteJsonAsync(uri, CancellationToken.None, authToken);
        }

        #endregion

        /// <summary>
        /// Utility method to create a <see cref="Uri"/>.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        private static Uri CreateUri(string uri)
        {
            // Returning null instead of throwing hands the empty case to HttpClient.
            if (String.IsNullOrEmpty(uri))
            {
                return null;
            }

            // RelativeOrAbsolute lets relative paths resolve against BaseAddress, while absolute
            // URLs pass through unchanged. A malformed string throws UriFormatException.
            return new Uri(uri, UriKind.RelativeOrAbsolute);
        }
    }
}
