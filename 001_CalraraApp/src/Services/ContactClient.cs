/*
 * Maps contact operations to HTTP calls on the contact endpoint, passing the auth token to the
 * HttpClient JSON helpers. It holds no state besides the injected client.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Services
{
    public class ContactClient
    {
        HttpClient _client { get; set; }
        public ContactClient(HttpClient client)
        {
            _client = client;
        }
        /// <summary>
        /// With since, the request asks only for changes after that time. The value is sent in
        /// round-trip "o" format, which keeps fractional seconds and the offset, and it is
        /// URL-escaped.
        /// </summary>
        public Task<ReadResult<ContactModel[]>> ReadContactAsync(string authToken, DateTime? since = null)
        {
            var endpoint = App.Settings.Api.ContactEndpoint;
            if (since != null)
            {
                endpoint = $"{endpoint}?since={Uri.EscapeDataString(since.Value.ToString("o"))}";
            }
            return _client.GetJsonAsync<ReadResult<ContactModel[]>>(endpoint, authToken);
        }

        /// <summary>
        /// The contactId is appended to the path without escaping.
        /// </summary>
        public Task<ContactModel> ReadContactAsync(string contactId, CancellationToken cancellationToken, string authToken)
        {
            return _client.GetJsonAsync<ContactModel>(App.Settings.Api.ContactEndpoint + "/" + contactId, cancellationToken, authToken);
        }

        public Task<ContactModel> CreateContactAsync(ContactModel model, string authToken)
        {
            return _client.PostJsonAsync<ContactModel, ContactModel>(App.Settings.Api.ContactEndpoint, model, authToken);
        }

        public Task<ContactModel> UpdateContactAsync(ContactModel model, string authToken)
        {
            // The URL is built from model.id, so the model must already carry its server id.
            return _client.PutJsonAsync<ContactModel, ContactModel>(App.Settings.Api.ContactEndpoint + "/" + model.id.ToString(), model, authToken);
        }

        /// <summary>
        /// Formats the Guid with the default hyphenated format and delegates to the string
        /// overload.
        /// </summary>
        public Task DeleteContactAsync(Guid id, string authToken)
        {
            return DeleteContactAsync(id.ToString(), authToken);
        }

        public Task DeleteContactAsync(string id, string authToken)
        {
            return _client.DeleteAsync(App.Settings.Api.ContactEndpoint + "/" + id, authToken);
        }
    }
}
