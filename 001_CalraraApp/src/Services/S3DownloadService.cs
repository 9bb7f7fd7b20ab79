/*
 * Requests a file from the books API's download route with a bearer token, and returns the open
 * response body along with its declared size. Failures come back as a null stream rather than as
 * an exception.
 */
namespace Calrara.App.Services
{
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    public class S3DownloadService
    {
        private HttpClient _client;

        public S3DownloadService(HttpClient httpClient)
        {
            _client = httpClient;
        }

        public async Task<(System.IO.Stream contentStream, long contentLength)> DownloadFileAsync(string authToken, string resourcePath)
        {
            var httpRequest = new HttpRequestMessage(HttpMethod.Get, $"{App.Settings.Api.BooksEndpoint}/download?resourcePath={Uri.EscapeDataString(resourcePath)}");
            httpRequest.Headers.Add("Accept", "*/*");
            httpRequest.Headers.Authorization = new AuthenticationHeaderValue($"Bearer", authToken);

            // ResponseHeadersRead returns once the headers arrive, so the caller streams the body
            // instead of having it buffered. On success the response is left undisposed so the
            // returned stream can still be read.
            var httpResponse = await _client.SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead);
            if (!httpResponse.IsSuccessStatusCode)
            {
                httpResponse.Dispose();
                // A failed status gives (null, 0). A successful response without Content-Length
                // gives a length of -1 instead.
                return (null, 0);
            }
            try
            {
                var contentStream = await httpResponse.Content.ReadAsStreamAsync();
                var contentLength = httpResponse.Content.Headers.ContentLength;
                return (contentStream, contentLength ?? -1);
            }
            catch (Exception ex)
            {
                Console.Write($"DownloadFileAsync failed: {ex.Message}");
                return (null, 0);
            }
        }
    }
}
