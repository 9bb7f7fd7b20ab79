/*
 * Builds REST calls for images against App.Settings.Api.ImageEndpoint and hands them to HttpClient
 * helper methods together with the caller's auth token. Reads, creates, updates and deletes go to
 * the endpoint or to endpoint/{id}, and file uploads go to endpoint/file/{id}. No state is kept
 * beyond the injected HttpClient.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Services
{
    public class ImageClient
    {
        private HttpClient _client { get; set; }

        public ImageClient(HttpClient client)
        {
            _client = client;
        }

        public Task<ReadResult<ImageModel[]>> ReadImageAsync(String authToken, DateTime? since = null)
        {
            var url = App.Settings.Api.ImageEndpoint;

            if (since != null)
            {
                // "o" is the round-trip format, which keeps fractional seconds and the offset or
                // kind. The value is escaped, so an offset's "+" reaches the server as is.
                url += "?since=" + Uri.EscapeDataString(since.Value.ToString("o"));
            }

            return _client.GetJsonAsync<ReadResult<ImageModel[]>>(url, authToken);
        }

        public Task<ImageModel> ReadImageAsync(string storyId, CancellationToken cancellationToken, string authToken)
        {
            // storyId becomes the id path segment, and cancellationToken is passed through to the
            // request.
            return _client.GetJsonAsync<ImageModel>($"{App.Settings.Api.ImageEndpoint}/{storyId}", cancellationToken, authToken);
        }

        public Task<ImageModel> CreateImageAsync(ImageModel model, string authToken)
        {
            return _client.PostJsonAsync<ImageModel, ImageModel>(App.Settings.Api.ImageEndpoint, model, authToken);
        }

        public Task<ImageModel> UpdateImageAsync(ImageModel model, string authToken)
        {
            // The URL id comes from model.id, so the model must carry the id of the image being
            // replaced.
            return _client.PutJsonAsync<ImageModel, ImageModel>(App.Settings.Api.ImageEndpoint + "/" + model.id.ToString(), model, authToken);
        }

        public Task DeleteImageAsync(Guid id, String authToken)
        {
            // Guid.ToString() gives the hyphenated 36-character form, which the string overload
            // appends as endpoint/{id}.
            return DeleteImageAsync(id.ToString(), authToken);
        }

        public Task DeleteImageAsync(string id, String authToken)
        {
            return _client.DeleteAsync(App.Settings.Api.ImageEndpoint + "/" + id, authToken);
        }

        public Task PostFileAsync(string id, string imagePath, String authToken)
        {
            return _client.PostFileAsync(CreateUri($"{App.Settings.Api.ImageEndpoint}/file/{id}"), id, imagePath, System.Threading.CancellationToken.None, authToken);
        }

        private static Uri CreateUri(string uri)
        {
            // An empty endpoint gives a null Uri; RelativeOrAbsolute lets a relative endpoint
            // setting through without throwing.
            if (string.IsNullOrEmpty(uri)) return null;
            return new Uri(uri, UriKind.RelativeOrAbsolute);
        }
    }
}
