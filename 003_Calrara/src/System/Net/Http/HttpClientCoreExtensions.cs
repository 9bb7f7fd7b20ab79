/*
 * Builds and sends HttpRequestMessages for GET, POST, PUT, DELETE and multipart file upload. Each
 * method returns the SendAsync task unchanged, so checking the status is left to the caller. Every
 * builder except DeleteEmptyAsync asks for application/json, and every one adds a Bearer
 * Authorization header when the token is not blank. POST and PUT serialize a non-default body with
 * Json.NET. The string-URI and typed overloads in the other System.Net.Http extension classes end
 * in these methods, which are the only ones that call SendAsync.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.IO;

namespace System.Net.Http
{
    /// <summary>
    /// Various core extensions for <see cref="HttpClient"/>
    /// </summary>
    public static class HttpClientCoreExtensions
    {
        /// <summary>
        /// Checks that the <see cref="HttpStatusCode"/> is in the 200s.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="status"></param>
        /// <returns>True if <paramref name="status"/> is in the 200s.</returns>
        public static bool IsSuccessStatusCode(this HttpClient client, HttpStatusCode status)
        {
            // Casts the enum to its integer code. For example, 204 NoContent gives true, while 302
            // Found gives false because 302 is not below 300.
            return status >= HttpStatusCode.OK && (int)status < 300;
        }

        /// <summary>
        /// Helper for GET requests that accept JSON
        /// </summary>
        /// <param name="client"></param>
        /// <param name="uri">The URI INCLUDING the host portion. Not meant for POSTs</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task<HttpResponseMessage> GetJsonAsync(this HttpClient client, Uri uri, CancellationToken cancellationToken, string authToken = null)
        {
            // A relative uri resolves against client.BaseAddress, and SendAsync throws if neither
            // gives an absolute address. The string overloads pass null for an empty url, which
            // targets BaseAddress itself.
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            request.Headers.Add("Accept", "application/json");

            // IsNullOrWhiteSpace means a null, empty or spaces-only token sends no Authorization
            // header at all, rather than an empty Bearer value.
            if (!string.IsNullOrWhiteSpace(authToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
            }

            // A 404 or 500 response does not throw here. The typed overloads decide whether to
            // call EnsureSuccessStatusCode or return a default value.
            return client.SendAsync(request, cancellationToken);
        }

        public static Task<HttpResponseMessage> PostJsonAsync<U>(this HttpClient httpClient, Uri uri, U data, CancellationToken cancellationToken, string authToken = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            request.Headers.Add("Accept", "application/json");

            if (!string.IsNullOrWhiteSpace(authToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
            }

            // The body is compared with default(U), so a null body sends no content. For value
            // types the default also counts: with U as int, posting 0 sends an empty body.
            if (!EqualityComparer<U>.Default.Equals(data, default(U)))
            {
                var serializedData = JsonConvert.SerializeObject(data);

                request.Content = new StringContent(serializedData);
                // StringContent starts as text/plain with a UTF-8 charset. Replacing ContentType
                // makes it plain application/json, with no charset parameter.
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }

            return httpClient.SendAsync(request, cancellationToken);
        }

        public static Task<HttpResponseMessage> PutJsonAsync<U>(this HttpClient httpClient, Uri uri, U data, CancellationToken cancellationToken, string authToken = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Put, uri);
            request.Headers.Add("Accept", "application/json");

            if (!string.IsNullOrWhiteSpace(authToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
            }

            if (!EqualityComparer<U>.Default.Equals(data, default(U)))
            {
                var serializedData = JsonConvert.SerializeObject(data);

                request.Content = new StringContent(serializedData);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }

            return httpClient.SendAsync(request, cancellationToken);
        }

        public static Task<HttpResponseMessage> DeleteJsonAsync(this HttpClient httpClient, Uri uri, CancellationToken cancellationToken, string authToken = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Delete, uri);
            request.Headers.Add("Accept", "application/json");

            if (!string.IsNullOrWhiteSpace(authToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
            }

            return httpClient.SendAsync(request, cancellationToken);
        }

        public static Task<HttpResponseMessage> DeleteEmptyAsync(this HttpClient httpClient, Uri uri, CancellationToken cancellationToken, string authToken = null)
        {
            // Same as DeleteJsonAsync but without the Accept header. The untyped DeleteAsync and
            // TryDeleteAsync overloads use it and never read the response body.
            var request = new HttpRequestMessage(HttpMethod.Delete, uri);

            if (!string.IsNullOrWhiteSpace(authToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
            }

            return httpClient.SendAsync(request, cancellationToken);
        }

        public static Task<HttpResponseMessage> PostFileAsync(this HttpClient httpClient, Uri uri, string id, string path, CancellationToken cancellationToken, string authToken = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            request.Headers.Add("Accept", "application/json");

            if (!string.IsNullOrWhiteSpace(authToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
            }

            // The whole file is read into memory synchronously before anything is sent. Because
            // the method is not async, a missing path throws to the caller here instead of
            // faulting the returned task.
            var fileBytes = File.ReadAllBytes(path);

            var form = new MultipartFormDataContent();
            var fileContent = new ByteArrayContent(fileBytes);
            // Adds the bytes as a form part named File, using id as the part's file name in place
            // of the name taken from path.
            form.Add(fileContent, "File", id);

            request.Content = form;
            return httpClient.SendAsync(request, cancellationToken);
        }
    }
}
