/*
 * Wraps the video endpoint from App.Settings.Api in read, create, update and delete calls. It uses
 * HttpClient extension helpers and passes the auth token on every request. Each method returns the
 * helper's task directly, so errors surface where the caller awaits it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Services
{
    public class VideoClient
    {
        private HttpClient _client { get; set; }
        public VideoClient(HttpClient client)
        {
            _client = client;
        }

        public Task<ReadResult<VideoModel[]>> ReadVideoAsync(string authToken, DateTime? since = null)
        {
            string endpoint = App.Settings.Api.VideoEndpoint;
            if (since != null)
            {
                // The "o" round-trip format keeps the full precision and offset. Escaping the
                // value keeps the colons and any plus sign intact in the query string.
                endpoint = endpoint + "?since=" + Uri.EscapeDataString(since.Value.ToString("o"));
            }
            return _client.GetJsonAsync<ReadResult<VideoModel[]>>(endpoint, authToken);
        }

        public Task<VideoModel> ReadVideoAsync(string storyId, CancellationToken cancellationToken, string authToken)
        {
            return _client.GetJsonAsync<VideoModel>(App.Settings.Api.VideoEndpoint + "/" + storyId, cancellationToken, authToken);
        }

        public Task<VideoModel> CreateVideoAsync(VideoModel model, string authToken)
        {
            return _client.PostJsonAsync<VideoModel, VideoModel>(App.Settings.Api.VideoEndpoint, model, authToken);
        }

        public Task<VideoModel> UpdateVideoAsync(VideoModel model, string authToken)
        {
            // The resource path comes from model.id, so the model must carry its id.
            return _client.PutJsonAsync<VideoModel, VideoModel>(App.Settings.Api.VideoEndpoint + "/" + model.id.ToString(), model, authToken);
        }

        public Task DeleteVideoAsync(Guid id, string authToken)
        {
            // Converts the Guid to its default string form and delegates to the string overload.
            return this.DeleteVideoAsync(id.ToString(), authToken);
        }

        public Task DeleteVideoAsync(string id, string authToken)
        {
            return _client.DeleteAsync(App.Settings.Api.VideoEndpoint + "/" + id, authToken);
        }
    }
}
