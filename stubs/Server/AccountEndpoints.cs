// A stand-in replacement of the maker's API: accounts (created with an ID.me access token), the guest
// accounts a facilitator sets up, and contacts.
using Calrara.Sdk.Models.IdMe;
using Calrara.Sdk.Models.V1;

namespace Calrara.Server
{
    public static class AccountEndpoints
    {
        public static void Map(IEndpointRouteBuilder open, IEndpointRouteBuilder api)
        {
            open.MapPost("/account", CreateAccount);
            api.MapGet("/account/{uuid}", (string uuid, HttpContext http) =>
                string.Equals(http.Caller().idme_uuid, uuid, StringComparison.OrdinalIgnoreCase)
                    ? Api.Json(http.Caller())
                    : Api.Error(StatusCodes.Status404NotFound, "Account not found."));
            api.MapPost("/guestaccount", SaveGuest);
            api.MapPost("/contact", SaveContact);
        }

        private static async Task<IResult> CreateAccount(HttpRequest request, IdMeStandIn idme, Store store)
        {
            var model = await Api.ReadAsync<AccountCreateModel>(request);
            if (model == null)
            {
                return Api.BadBody();
            }
            var profile = idme.Attributes(model.access_token)?.ToAttributesModel();
            if (profile == null)
            {
                return Api.Error(StatusCodes.Status401Unauthorized, "The ID.me sign-in is missing or has expired. Please sign in again.");
            }
            var required = new[] { ("First name", model.first_name), ("Last name", model.last_name), ("Email", model.email), ("Zip code", model.zip) };
            var missing = required.FirstOrDefault(field => string.IsNullOrWhiteSpace(field.Item2));
            if (missing.Item1 != null)
            {
                return Api.Error(StatusCodes.Status400BadRequest, $"{missing.Item1} is required.");
            }
            lock (store)
            {
                if (store.AccountByIdMeUuid(profile.uuid) != null)
                {
                    return Api.Error(StatusCodes.Status409Conflict, "An account already exists for this ID.me user.");
                }
                if (store.AccountByEmail(model.email) != null)
                {
                    return Api.Error(StatusCodes.Status409Conflict, "This email is already used by another account.");
                }
                var now = DateTime.UtcNow;
                var account = new AccountModel
                {
                    id = Guid.NewGuid(),
                    first_name = model.first_name.Trim(),
                    last_name = model.last_name.Trim(),
                    email = model.email.Trim(),
                    phone = model.phone?.Trim() ?? "",
                    zip = model.zip.Trim(),
                    idme_uuid = profile.uuid.ToLowerInvariant(),
                    idme_group = profile.group,
                    idme_subgroups = profile.subgroups,
                    military_branch = (profile as IdMeServiceMemberAttributesModel)?.military_branch,
                    roles = AuthEndpoints.RolesOf(profile),
                    created = now,
                    updated = now
                };
                store.Data.accounts[account.id] = account;
                foreach (var contact in store.Data.contacts.Values.Where(c => string.Equals(c.email, account.email, StringComparison.OrdinalIgnoreCase)))
                {
                    contact.contact_account_id = account.id;
                }
                store.Save();
                return Api.Json(account);
            }
        }

        /// <summary>
        /// A facilitator's or administrator's guests: their parent is the caller, and they have no
        /// ID.me identity or roles.
        /// </summary>
        private static async Task<IResult> SaveGuest(HttpContext http, Store store)
        {
            var model = await Api.ReadAsync<AccountModel>(http.Request);
            if (model == null)
            {
                return Api.BadBody();
            }
            var caller = http.Caller();
            if (caller.roles?.Any(r => r == StandardRoles.Facilitator || r == StandardRoles.Administrator) != true)
            {
                return Api.Error(StatusCodes.Status403Forbidden, "Only a facilitator can set up guests.");
            }
            lock (store)
            {
                if (store.Data.accounts.TryGetValue(model.id, out var guest) && !(guest.is_guest && guest.parent_account_id == caller.id))
                {
                    return Api.Error(StatusCodes.Status403Forbidden, "This account is not a guest of yours.");
                }
                if (guest == null)
                {
                    guest = new AccountModel { id = model.id, created = DateTime.UtcNow, roles = new StandardRoles[0] };
                    store.Data.accounts[guest.id] = guest;
                }
                guest.first_name = model.first_name;
                guest.last_name = model.last_name;
                guest.email = model.email;
                guest.phone = model.phone;
                guest.zip = model.zip;
                guest.is_guest = true;
                guest.parent_account_id = caller.id;
                guest.deleted = model.deleted;
                guest.updated = DateTime.UtcNow;
                store.Save();
                return Api.Json(guest);
            }
        }

        private static async Task<IResult> SaveContact(HttpContext http, Store store)
        {
            var model = await Api.ReadAsync<ContactModel>(http.Request);
            if (model == null)
            {
                return Api.BadBody();
            }
            lock (store)
            {
                var caller = http.Caller();
                if (!store.CanWrite(caller, model.account_id)
                    || store.Data.contacts.TryGetValue(model.id, out var existing) && !store.CanWrite(caller, existing.account_id))
                {
                    return Api.Error(StatusCodes.Status403Forbidden, "This contact belongs to another account.");
                }
                var contact = store.UpsertContact(model);
                store.Save();
                return Api.Json(contact);
            }
        }
    }
}
