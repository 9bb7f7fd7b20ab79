/*
 * Sends guest account models to the guest account endpoint with an auth token. Create posts the
 * model to the endpoint itself. Update puts it to the endpoint plus "/" and the model's id. Both
 * return the reply read back as an AccountModel.
 */
namespace Calrara.App.Services
{
    using Sdk.Models.V1;
    using System.Net.Http;
    using System.Threading.Tasks;

    public class AccountClient
    {
        private HttpClient _client { get; set; }

        public AccountClient(HttpClient client)
        {
            _client = client;
        }

        public Task<AccountModel> CreateGuestAccountAsync(AccountModel model, string authToken)
        {
            return _client.PostJsonAsync<AccountModel, AccountModel>(App.Settings.Api.GuestAccountEndpoint, model, authToken);
        }

        public Task<AccountModel> UpdateGuestAsync(AccountModel model, string authToken)
        {
            return _client.PutJsonAsync<AccountModel, AccountModel>($"{App.Settings.Api.GuestAccountEndpoint}/{model.id}", model, authToken);
        }
    }
}
