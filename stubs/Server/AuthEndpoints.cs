// A stand-in replacement of the maker's API: the sign-in calls. The token exchange redeems an ID.me code
// (with the ID.me stand-in) and answers with the user's profile, plus a bearer token once an account exists.
using Calrara.Sdk.Models.IdMe;
using Calrara.Sdk.Models.V1;

namespace Calrara.Server
{
    public static class AuthEndpoints
    {
        public static void Map(IEndpointRouteBuilder open)
        {
            open.MapPost("/auth/token", ExchangeCode);
            open.MapPost("/auth/bearer", Bearer);
        }

        private static IResult ExchangeCode(HttpRequest request, IdMeStandIn idme, Store store, BearerTokens tokens)
        {
            var query = request.Query;
            if (query["grant_type"] != "authorization_code")
            {
                return Api.Json(new IdMeErrorResponseModel { error = "unsupported_grant_type" }, StatusCodes.Status400BadRequest);
            }
            var token = idme.ExchangeCode(query["code"], query["client_id"], query["redirect_uri"], query["code_verifier"]);
            if (token == null)
            {
                return Api.Json(new IdMeErrorResponseModel
                {
                    error = "invalid_grant",
                    error_description = "The code is unknown, used or expired, or the code_verifier does not match its challenge."
                }, StatusCodes.Status400BadRequest);
            }
            return Api.Json(Respond(token, idme.Attributes(token.access_token).ToAttributesModel(), store, tokens));
        }

        private static async Task<IResult> Bearer(HttpRequest request, IdMeStandIn idme, Store store, BearerTokens tokens)
        {
            var body = await Api.ReadAsync<BearerTokenRequestModel>(request);
            var attributes = idme.Attributes(body?.access_token);
            if (attributes == null)
            {
                return Results.StatusCode(StatusCodes.Status401Unauthorized);
            }
            // With no account yet, the answer carries no bearer token, as the token exchange's does.
            return Api.Json(Respond(new IdMeAccessTokenResponseModel { access_token = body.access_token }, attributes.ToAttributesModel(), store, tokens));
        }

        /// <summary>
        /// The ID.me token with the user's profile; when the user has an account, its group and roles
        /// are brought up to date and a bearer token for it is added.
        /// </summary>
        private static AccessTokenResponseModel Respond(IdMeAccessTokenResponseModel token, IdMeCommonAttributesModel profile, Store store, BearerTokens tokens)
        {
            var response = new AccessTokenResponseModel
            {
                access_token = token.access_token,
                token_type = token.token_type,
                expires_in = token.expires_in,
                refresh_token = token.refresh_token,
                refresh_expires_in = token.refresh_expires_in,
                scope = token.scope,
                idme_uuid = profile.uuid,
                first_name = profile.fname,
                last_name = profile.lname,
                email = profile.email,
                zip = profile.zip
            };
            lock (store)
            {
                var account = store.AccountByIdMeUuid(profile.uuid);
                if (account != null)
                {
                    account.idme_group = profile.group;
                    account.idme_subgroups = profile.subgroups;
                    account.roles = RolesOf(profile);
                    store.Save();
                    response.bearer_token = tokens.Issue(account);
                    response.bearer_expires_in = tokens.ExpiresIn.ToString();
                    response.account_id = account.id.ToString();
                }
            }
            return response;
        }

        /// <summary>
        /// The ID.me group decides the roles: facilitator, admin or administrator, military by its
        /// subgroup, anyone else a civilian.
        /// </summary>
        public static StandardRoles[] RolesOf(IdMeCommonAttributesModel profile)
        {
            var group = profile.group?.ToLowerInvariant();
            var subgroups = profile.subgroups ?? "";
            StandardRoles role;
            if (group == "facilitator")
                role = StandardRoles.Facilitator;
            else if (group == "admin" || group == "administrator")
                role = StandardRoles.Administrator;
            else if (group != "military")
                role = StandardRoles.civilian;
            else if (subgroups.Contains(IdMeSubgroup.Military.MilitarySpouse, StringComparison.OrdinalIgnoreCase))
                role = StandardRoles.military_spouse;
            else if (subgroups.Contains(IdMeSubgroup.Military.MilitaryFamily, StringComparison.OrdinalIgnoreCase))
                role = StandardRoles.family_member;
            else
                role = StandardRoles.service_member;
            return new[] { role };
        }
    }
}
