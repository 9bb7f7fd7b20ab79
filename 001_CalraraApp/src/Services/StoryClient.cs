/*
 * Wraps the story REST endpoint, sending the caller's auth token through JSON helper extensions on
 * HttpClient to list, read, create, update and delete stories. The image and video downloads fetch
 * whole bodies as byte arrays from the given URLs without a token.
 */
using Calrara.App.Models;
using System;
using System.Threading.Tasks;
using System.Net.Http;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Services
{
    public class StoryClient
    {
        private HttpClient _client { get; set; }

        public StoryClient(HttpClient client)
        {
            _client = client;
        }
        /// <summary>
        /// When since is set, it is added as an escaped round-trip ("o") timestamp. Passing null
        /// requests the list without that filter.
        /// </summary>
        public async Task<ReadResult<StoryDetailsModel[]>> ReadStoriesAsync(string authToken, DateTime? since = null)
        {

            var url = App.Settings.Api.StoryEndpoint;
            if (since != null)
            {
                url += "?since=" + Uri.EscapeDataString(((DateTime)since).ToString("o"));
            }

            return await _client.GetJsonAsync<ReadResult<StoryDetailsModel[]>>(url, authToken);
        }

        public async Task<byte[]> DownloadStoryImage(Uri imageUrl)
        {
            // The whole response is buffered in memory.
            return await _client.GetByteArrayAsync(imageUrl);
        }

        public async Task<byte[]> DownloadStoryVideo(Uri videoUrl)
        {
            return await _client.GetByteArrayAsync(videoUrl);            
        }


        public async Task<StoryDetailsModel> ReadStoryAsync(string storyId, string authToken)
        {
            return await _client.GetJsonAsync<StoryDetailsModel>(App.Settings.Api.StoryEndpoint + "/" + storyId, authToken);
        }

        public async Task<StoryModel> CreateStoryAsync(StoryModel model, string authToken)
        {
            return await _client.PostJsonAsync<StoryModel, StoryModel>(App.Settings.Api.StoryEndpoint, model, authToken);
        }

        public async Task<StoryModel> UpdateStoryAsync(StoryModel model, string authToken)
        {
            // The target URL uses model.id, so the model must carry the id of the story to
            // replace.
            return await _client.PutJsonAsync<StoryModel, StoryModel>(App.Settings.Api.StoryEndpoint + "/" + model.id, model, authToken);
        }

        /// <summary>
        /// Formats the Guid and delegates to the string overload.
        /// </summary>
        public Task DeleteStoryAsync(Guid id, string authToken) => DeleteStoryAsync(id.ToString(), authToken);

        public async Task DeleteStoryAsync(string id, string authToken)
        {
            await _client.DeleteAsync(App.Settings.Api.StoryEndpoint + "/" + id, authToken);
        }
    }
}
