/*
 * Keeps a device-local copy of accounts in step with the remote account API. Remote calls go
 * through the HttpClient and return either an AccountModel or an error text. The create and ensure
 * flows then look up the local row by idme_uuid and add one only when none exists, so repeated
 * calls reuse the same local account. AutoMapper converts between entity and model in both
 * directions. Reset wipes the stored credentials and rebuilds the database through the same shared
 * context.
 */
namespace Calrara.App.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Data;
    using Microsoft.EntityFrameworkCore;
    using Models;
    using Newtonsoft.Json;
    using Sdk.Models.V1;

    public class AccountService
    {
        const string TAG = "CALRARA Account Service";

        private readonly ILog _log;
        private readonly HttpClient _client;
        /// <summary>
        /// The context is shared by every method here, including Reset, which deletes and recreates
        /// the database behind it.
        /// </summary>
        private readonly CalraraContext _db;

        public AccountService(ILog log, HttpClient client, CalraraContext db)
        {
            _log = log;
            _client = client;
            _db = db;
        }

        public async Task<AccountModel> FindByIdMeUuidAsync(string uuid)
        {
            await _db.Accounts.ToArrayAsync();
            var account = await _db.Accounts.FindByIdMeUuidAsync(uuid);

            if (account == null)
            {
                return null;
            }
            return AutoMapper.Mapper.Map<AccountModel>(account);
        }

        public async Task<List<Account>> ReadGuestCreatedAsync(Guid parentAccountId)
        {
            return await _db.Accounts.ReadGuestChangesAsync(parentAccountId);
        }


        /// <summary>
        /// Anonymous users request a guest account, which is required in
        /// order to request an idme AccessCode
        /// </summary>
        public async Task<(AccountModel, string)> CreateAccountAsync(AccountCreateModel model)
        {
            // A failed remote create stops here with no local change. On success, the server's
            // account decides which local row is used or created.
            var result = await CreateRemoteAccountAsync(model);
            if (result.account != null)
            {
                // Matching on the server's idme_uuid rather than on input fields lets an account
                // that already exists locally be returned as is instead of being added a second
                // time.
                var local = await FindByIdMeUuidAsync(result.account.idme_uuid);
                if (local == null)
                {
                    _log.Debug(TAG, "Existing account activated on a new device");
                    var created = await CreateLocalAccountAsync(result.account);
                    return (created, string.Empty);
                }
                _log.Info(TAG, "Local account exists but is new for server");
                return (local, string.Empty);
            }
            else
            {
                // The raw error body is reduced to a readable message for the caller, with a null
                // account signalling failure.
                return (null, GetMessageFromJsonError(result.error));
            }
        }

        private class JsonErrorModel
        {
            public string Error { get; set; }
        }

        /// <summary>
        /// Parses a JSON body such as {"Error":"Email taken"} and returns "Email taken". Plain text
        /// that is not JSON, such as "Bad Request", fails to parse and is returned unchanged. Valid
        /// JSON without an Error field yields null.
        /// </summary>
        private string GetMessageFromJsonError(string error)
        {
            try
            {
                return JsonConvert.DeserializeObject<JsonErrorModel>(error).Error;
            }
            catch (Exception)
            {
                return error;
            }
        }

        public async Task<AccountModel> EnsureLocalAccountAsync(string uuid, string bearerToken)
        {
            // Null from the remote read, meaning a non-success status, makes this method return
            // null without touching the local store.
            var accountModel = await ReadRemoteAccountAsync(uuid, bearerToken);
            if (accountModel != null)
            {
                var local = await FindByIdMeUuidAsync(accountModel.idme_uuid);
                if (local == null)
                {
                    _log.Debug(TAG, "Existing account activated on a new device");
                    return await CreateLocalAccountAsync(accountModel);
                }
                else
                {
                    return local;
                }
            }
            return null;
        }

        public async Task<(AccountModel account, string error)> CreateRemoteAccountAsync(AccountCreateModel model)
        {
            // The tuple carries the parsed body, the error body and the status. Only the status
            // decides which of the two is handed back.
            var (account, error, status) = await _client.PostJsonStatusOrDefaultAsync<AccountModel, string, AccountCreateModel>(App.Settings.Api.AccountEndpoint, model);
            if (_client.IsSuccessStatusCode(status))
            {
                return (account, string.Empty);
            }
            else
            {
                return (null, error);
            }
        }

        public async Task<AccountModel> ReadRemoteAccountAsync(string uuid, string bearerToken)
        {
            // The account id is appended as a path segment, so a uuid "abc" is requested at
            // AccountEndpoint + "/abc".
            var uuidSeg = "/" + uuid;
            var (account, error, status) = await _client.GetJsonStatusOrDefaultAsync<AccountModel, string>(App.Settings.Api.AccountEndpoint + uuidSeg, bearerToken);
            if (_client.IsSuccessStatusCode(status))
            {
                return account;
            }
            // Any non-success status gives null here; the error body is dropped.
            return null;
        }

        public async Task<AccountModel> CreateLocalAccountAsync(AccountModel model)
        {
            // The entity is mapped back only after the save, so the returned model reflects the
            // row as saved rather than the input model.
            var account = AutoMapper.Mapper.Map<Account>(model);
            _db.Accounts.Add(account);
            await _db.SaveChangesAsync();
            return AutoMapper.Mapper.Map<AccountModel>(account);
        }

        public async Task<Account> CreateLocalAccountAsync(Account account)
        {
            // This overload returns the same instance it was given, now tracked by the context and
            // saved.
            _db.Accounts.Add(account);
            await _db.SaveChangesAsync();
            return account;
        }

        public async Task DeleteAccountAsync(string accountId)
        {
            var existingAccount = await _db.Accounts.FindByIdAsync(accountId);

            if (existingAccount == null)
            {
                // A missing account is treated as an error rather than a silent no-op, so callers
                // must handle the exception.
                throw new Exception("Expected story not found");
            }

            _db.Accounts.Remove(existingAccount);
            await _db.SaveChangesAsync();
        }

        public void Reset()
        {
            // The stored access code and tokens are removed first, leaving no credentials that
            // point at the database about to be dropped.
            var store = KeyValueStoreFactory.EditGroup("CalraraPrefs");
            store.Delete("AccessCode");
            store.Delete("AccessToken");
            store.Delete("BearerToken");
            // Drops the database file itself, not just its rows, and what the shared context still
            // tracks of it, then migrates an empty one as the start does; nothing local remains.
            _db.Database.EnsureDeleted();
            _db.ChangeTracker.Clear();
            _db.Database.Migrate();
        }
    }
}
