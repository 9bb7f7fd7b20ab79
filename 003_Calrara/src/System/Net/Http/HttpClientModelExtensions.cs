using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace System.Net.Http
{
    /// <summary>
    /// Extensions to pass and return typed data
    /// </summary>
    public static class HttpClientModelExtensions
    {
        #region GETs

        /// <summary>
        /// GET a typed response JSON model.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="client"></param>
        /// <param name="uri">The URI EXCLUDING the host portion. Not available for POSTs</param>
        public static Task<T> GetJsonAsync<T>(this HttpClient client, string url, string authToken = null)
        {
            // Passes CancellationToken.None, so the request can only end by completing or by the
            // client's timeout.
            return client.GetJsonAsync<T>(CreateUri(url), CancellationToken.None, authToken);
        }

        /// <summary>
        /// GET a typed response JSON model. For absolute URIs. 
        /// Also allows a relative URI is a <see cref="HttpClient.BaseAddress"/> is set.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="client"></param>
        /// <param name="uri">The URI INCLUDING the host portion. Not meant for POSTs</param>
        /// <returns></returns>
        public static Task<T> GetJsonAsync<T>(this HttpClient client, Uri uri, string authToken = null)
        {
            return client.GetJsonAsync<T>(uri, CancellationToken.None, authToken);
        }

        /// <summary>
        /// GET a typed response JSON model.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="client"></param>
        /// <param name="uri">The URI EXCLUDING the host portion. Not available for POSTs</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task<T> GetJsonAsync<T>(this HttpClient client, string url, CancellationToken cancellationToken, string authToken = null)
        {
            return client.GetJsonAsync<T>(CreateUri(url), cancellationToken, authToken);
        }

        /// <summary>
        /// GET a typed response JSON model. For absolute URIs. 
        /// Also allows a relative URI is a <see cref="HttpClient.BaseAddress"/> is set.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="client"></param>
        /// <param name="uri">The URI INCLUDING the host portion. Not meant for POSTs</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<T> GetJsonAsync<T>(this HttpClient client, Uri uri, CancellationToken cancellationToken, string authToken = null)
        {
            // The using block disposes of the response once the body has been read.
            using (var response = await client.GetJsonAsync(uri, cancellationToken, authToken))
            {
                // Throws HttpRequestException on any non-2xx status before the body is read.
                response.EnsureSuccessStatusCode();

                // Deserialisation errors propagate to the caller, unlike the OrDefault variants.
                return await ReadAsAsync<T>(response.Content);
            }
        }

        /// <summary>
        /// Gets a transformed response JSON model, but returns the <see cref="default(T)"/> if the response was not successful.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="client"></param>
        /// <param name="uri">The URI INCLUDING the host portion. Not meant for POSTs</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task<T> GetJsonOrDefaultAsync<T>(this HttpClient client, string url, string authToken = null)
        {
            // Passes CancellationToken.None, so the request can only end by completing or by the
            // client's timeout.
            return client.GetJsonOrDefaultAsync<T>(CreateUri(url), CancellationToken.None, authToken);
        }

        /// <summary>
        /// Gets a transformed response JSON model, but returns the <see cref="default(T)"/> if the response was not successful.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="client"></param>
        /// <param name="uri">The URI INCLUDING the host portion. Not meant for POSTs</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task<T> GetJsonOrDefaultAsync<T>(this HttpClient client, Uri uri, string authToken = null)
        {
            return client.GetJsonOrDefaultAsync<T>(uri, CancellationToken.None, authToken);
        }

        /// <summary>
        /// Gets a transformed response JSON model, but returns the <see cref="default(T)"/> if the response was not successful.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="client"></param>
        /// <param name="uri">The URI INCLUDING the host portion. Not meant for POSTs</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task<T> GetJsonOrDefaultAsync<T>(this HttpClient client, string url, CancellationToken cancellationToken, string authToken = null)
        {
            return client.GetJsonOrDefaultAsync<T>(CreateUri(url), cancellationToken, authToken);
        }

        /// <summary>
        /// Gets a transformed response JSON model, but returns the <see cref="default(T)"/> if the response was not successful.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="client"></param>
        /// <param name="uri">The URI INCLUDING the host portion. Not meant for POSTs</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<T> GetJsonOrDefaultAsync<T>(this HttpClient client, Uri uri, CancellationToken cancellationToken, string authToken = null)
        {
            // Failures in sending the request, such as network errors or cancellation, still
            // throw. Only status and parse failures yield a default value.
            using (var response = await client.GetJsonAsync(uri, cancellationToken, authToken))
            {
                if (response.IsSuccessStatusCode)
                {
                    // An unparsable body also yields default(T) instead of throwing.
                    return await response.Content.ReadAsOrDefaultAsync<T>();
                }
            }
            // Reached for any non-2xx status, so for example a 404 returns null for reference
            // types.
            return default(T);
        }

        #endregion

        #region POSTs

        public static Task<T> PostJsonAsync<T, U>(this HttpClient client, string url, U data, string authToken = null)
        {
            // Passes CancellationToken.None, so the request can only end by completing or by the
            // client's timeout.
            return client.PostJsonAsync<T, U>(CreateUri(url), data, CancellationToken.None, authToken);
        }

        public static Task<T> PostJsonAsync<T, U>(this HttpClient client, Uri uri, U data, string authToken = null)
        {
            return client.PostJsonAsync<T, U>(uri, data, CancellationToken.None, authToken);
        }

        public static Task<T> PostJsonAsync<T, U>(this HttpClient client, string url, U data, CancellationToken cancellationToken, string authToken = null)
        {
            return client.PostJsonAsync<T, U>(CreateUri(url), data, cancellationToken, authToken);
        }

        public static async Task<T> PostJsonAsync<T, U>(this HttpClient client, Uri uri, U data, CancellationToken cancellationToken, string authToken = null)
        {
            using (var response = await client.PostJsonAsync(uri, data, cancellationToken, authToken))
            {
                // Throws HttpRequestException on any non-2xx status before the body is read.
                response.EnsureSuccessStatusCode();

                return await ReadAsAsync<T>(response.Content);
            }
        }

        public static Task<T> PostJsonOrDefaultAsync<T, U>(this HttpClient client, string url, U data, string authToken = null)
        {
            return client.PostJsonOrDefaultAsync<T, U>(CreateUri(url), data, CancellationToken.None, authToken);
        }

        public static Task<T> PostJsonOrDefaultAsync<T, U>(this HttpClient client, Uri uri, U data, string authToken = null)
        {
            return client.PostJsonOrDefaultAsync<T, U>(uri, data, CancellationToken.None, authToken);
        }

        public static Task<T> PostJsonOrDefaultAsync<T, U>(this HttpClient client, string url, U data, CancellationToken cancellationToken, string authToken = null)
        {
            return client.PostJsonOrDefaultAsync<T, U>(CreateUri(url), data, cancellationToken, authToken);
        }

        public static async Task<T> PostJsonOrDefaultAsync<T, U>(this HttpClient client, Uri uri, U data, CancellationToken cancellationToken, string authToken = null)
        {
            // Failures in sending the request still throw. Only status and parse failures yield a
            // default value.
            using (var response = await client.PostJsonAsync(uri, data, cancellationToken, authToken))
            {
                if (response.IsSuccessStatusCode)
                {
                    // An unparsable body also yields default(T) instead of throwing.
                    return await response.Content.ReadAsOrDefaultAsync<T>();
                }
            }
            // Reached for any non-2xx status.
            return default(T);
        }

        #endregion

        #region PUTs

        public static Task<T> PutJsonAsync<T, U>(this HttpClient client, string url, U data, string authToken = null)
        {
            return client.PutJsonAsync<T, U>(CreateUri(url), data, CancellationToken.None, authToken);
        }

        public static Task<T> PutJsonAsync<T, U>(this HttpClient client, Uri uri, U data, string authToken = null)
        {
            return client.PutJsonAsync<T, U>(uri, data, CancellationToken.None, authToken);
        }

        public static Task<T> PutJsonAsync<T, U>(this HttpClient client, string url, U data, CancellationToken cancellationToken, string authToken = null)
        {
            return client.PutJsonAsync<T, U>(CreateUri(url), data, cancellationToken, authToken);
        }

        public static async Task<T> PutJsonAsync<T, U>(this HttpClient client, Uri uri, U data, CancellationToken cancellationToken, string authToken = null)
        {
            using (var response = await client.PutJsonAsync(uri, data, cancellationToken, authToken))
            {
                // Throws HttpRequestException on any non-2xx status before the body is read.
                response.EnsureSuccessStatusCode();

                return await ReadAsAsync<T>(response.Content);
            }
        }

        public static Task<T> PutJsonOrDefaultAsync<T, U>(this HttpClient client, string url, U data, string authToken = null)
        {
            return client.PutJsonOrDefaultAsync<T, U>(CreateUri(url), data, CancellationToken.None, authToken);
        }

        public static Task<T> PutJsonOrDefaultAsync<T, U>(this HttpClient client, Uri uri, U data, string authToken = null)
        {
            return client.PutJsonOrDefaultAsync<T, U>(uri, data, CancellationToken.None, authToken);
        }

        public static Task<T> PutJsonOrDefaultAsync<T, U>(this HttpClient client, string url, U data, CancellationToken cancellationToken, string authToken = null)
        {
            return client.PutJsonOrDefaultAsync<T, U>(CreateUri(url), data, cancellationToken, authToken);
        }

        public static async Task<T> PutJsonOrDefaultAsync<T, U>(this HttpClient client, Uri uri, U data, CancellationToken cancellationToken, string authToken = null)
        {
            // Failures in sending the request still throw. Only status and parse failures yield a
            // default value.
            using (var response = await client.PutJsonAsync(uri, data, cancellationToken, authToken))
            {
                if (response.IsSuccessStatusCode)
                {
                    // An unparsable body also yields default(T) instead of throwing.
                    return await response.Content.ReadAsOrDefaultAsync<T>();
                }
            }
            // Reached for any non-2xx status.
            return default(T);
        }

        #endregion

        #region DELETEs

        public static Task<T> DeleteJsonAsync<T>(this HttpClient client, string url, string authToken = null)
        {
            return client.DeleteJsonAsync<T>(CreateUri(url), CancellationToken.None, authToken);
        }

        public static Task<T> DeleteJsonAsync<T>(this HttpClient client, Uri uri, string authToken = null)
        {
            return client.DeleteJsonAsync<T>(uri, CancellationToken.None, authToken);
        }

        public static Task<T> DeleteJsonAsync<T>(this HttpClient client, string url, CancellationToken cancellationToken, string authToken = null)
        {
            return client.DeleteJsonAsync<T>(CreateUri(url), cancellationToken, authToken);
        }

        public static async Task<T> DeleteJsonAsync<T>(this HttpClient client, Uri uri, CancellationToken cancellationToken, string authToken = null)
        {
            using (var response = await client.DeleteJsonAsync(uri, cancellationToken, authToken))
            {
                // Throws HttpRequestException on any non-2xx status before the body is read.
                response.EnsureSuccessStatusCode();

                // Resolves to the ReadAsAsync extension in this class, so string and JSON handling
                // match the other verbs.
                return await response.Content.ReadAsAsync<T>();
            }
        }

        public static Task<T> DeleteJsonOrDefaultAsync<T>(this HttpClient client, string url, string authToken = null)
        {
            return client.DeleteJsonOrDefaultAsync<T>(CreateUri(url), CancellationToken.None, authToken);
        }

        public static Task<T> DeleteJsonOrDefaultAsync<T>(this HttpClient client, Uri uri, string authToken = null)
        {
            return client.DeleteJsonOrDefaultAsync<T>(uri, CancellationToken.None, authToken);
        }

        public static Task<T> DeleteJsonOrDefaultAsync<T>(this HttpClient client, string url, CancellationToken cancellationToken, string authToken = null)
        {
            return client.DeleteJsonOrDefaultAsync<T>(CreateUri(url), cancellationToken, authToken);
        }

        public static async Task<T> DeleteJsonOrDefaultAsync<T>(this HttpClient client, Uri uri, CancellationToken cancellationToken, string authToken = null)
        {
            // Failures in sending the request still throw. Only status and parse failures yield a
            // default value.
            using (var response = await client.DeleteJsonAsync(uri, cancellationToken, authToken))
            {
                if (response.IsSuccessStatusCode)
                {
                    // An unparsable body also yields default(T) instead of throwing.
                    return await response.Content.ReadAsOrDefaultAsync<T>();
                }
            }
            // Reached for any non-2xx status.
            return default(T);
        }

        /// <summary>
        /// Empty DELETE operations
        /// </summary>
        public static Task DeleteAsync(this HttpClient client, string url, string authToken = null)
        {
            return client.DeleteAsync(CreateUri(url), CancellationToken.None, authToken);
        }

        /// <summary>
        /// Empty DELETE operations
        /// </summary>
        public static Task DeleteAsync(this HttpClient client, Uri uri, string authToken = null)
        {
            return client.DeleteAsync(uri, CancellationToken.None, authToken);
        }

        /// <summary>
        /// Empty DELETE operations
        /// </summary>
        public static Task DeleteAsync(this HttpClient client, string url, CancellationToken cancellationToken, string authToken = null)
        {
            return client.DeleteAsync(CreateUri(url), cancellationToken, authToken);
        }

        /// <summary>
        /// Empty DELETE operations
        /// </summary>
        public static async Task DeleteAsync(this HttpClient client, Uri uri, CancellationToken cancellationToken, string authToken = null)
        {
            // Sends no Accept header, and the response body is ignored.
            using (var response = await client.DeleteEmptyAsync(uri, cancellationToken, authToken))
            {
                // Throws HttpRequestException on a non-2xx status. Otherwise the task simply
                // completes.
                response.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Empty DELETE operations
        /// </summary>
        public static Task<bool> TryDeleteAsync(this HttpClient client, string url, string authToken = null)
        {
            return client.TryDeleteAsync(CreateUri(url), CancellationToken.None, authToken);
        }

        /// <summary>
        /// Empty DELETE operations
        /// </summary>
        public static Task<bool> TryDeleteAsync(this HttpClient client, Uri uri, string authToken = null)
        {
            return client.TryDeleteAsync(uri, CancellationToken.None, authToken);
        }

        /// <summary>
        /// Empty DELETE operations
        /// </summary>
        public static Task<bool> TryDeleteAsync(this HttpClient client, string url, CancellationToken cancellationToken, string authToken = null)
        {
            return client.TryDeleteAsync(CreateUri(url), cancellationToken, authToken);
        }

        /// <summary>
        /// Empty DELETE operations
        /// </summary>
        public static async Task<bool> TryDeleteAsync(this HttpClient client, Uri uri, CancellationToken cancellationToken, string authToken = null)
        {
            // A non-2xx status returns false, but a failure in sending the request still throws.
            using (var response = await client.DeleteEmptyAsync(uri, cancellationToken, authToken))
            {
                // The response body is never read.
                return response.IsSuccessStatusCode;
            }
        }
        #endregion

        public static async Task<T> ReadAsAsync<T>(this HttpContent content)
        {
            // The whole body is buffered as a string before any conversion.
            var stringResult = await content.ReadAsStringAsync();

            // Returns the raw text for string targets, so non-JSON bodies can still be read.
            if (typeof(T) == typeof(string))
            {
                // The double cast through object is needed because T is generic and cannot be cast
                // to string directly.
                return (T)(object)stringResult;
            }

            // An empty body deserialises to default(T) rather than throwing.
            return JsonConvert.DeserializeObject<T>(stringResult);
        }

        public static async Task<T> ReadAsOrDefaultAsync<T>(this HttpContent content)
        {
            // Any exception, including read errors, is turned into default(T), so callers cannot
            // tell a failure apart from an empty result.
            try
            {
                return await content.ReadAsAsync<T>();
            }
            catch (Exception)
            {
                return default(T);
            }
        }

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

            // RelativeOrAbsolute lets relative paths resolve against BaseAddress. A malformed
            // string throws UriFormatException.
            return new Uri(uri, UriKind.RelativeOrAbsolute);
        }
    }
}
