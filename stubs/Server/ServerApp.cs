// A stand-in replacement of the maker's API, with plain stand-ins of ID.me and S3: the public entry that
// Program.cs and in-process tests use to build the server.
using System.Reflection;
using Calrara.Sdk.Models.V1;
using Newtonsoft.Json;

namespace Calrara.Server
{
    public static class ServerApp
    {
        /// <summary>
        /// Builds the server from the embedded appsettings.json, overridden by args such as
        /// "--urls http://127.0.0.1:5080 --DataDir /tmp/x --IdMe:Group facilitator".
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args });
            builder.Configuration.Sources.Clear();
            builder.Configuration.AddJsonStream(SeedFiles.Open("appsettings.json"));
            builder.Configuration.AddCommandLine(args);
            var config = builder.Configuration;

            var dataDir = config["DataDir"];
            if (string.IsNullOrWhiteSpace(dataDir))
            {
                dataDir = Path.Combine(Path.GetTempPath(), "calrara-server-" + Guid.NewGuid().ToString("N"));
            }
            var store = Store.Open(dataDir);
            builder.Services.AddSingleton(store);
            builder.Services.AddSingleton(new BookLibrary(store));
            builder.Services.AddSingleton(new S3StandIn(store));
            builder.Services.AddSingleton(new IdMeStandIn(config.GetSection("IdMe")));
            builder.Services.AddSingleton(new BearerTokens(config.GetSection("Jwt")));
            builder.Services.AddSingleton(new PublicUrls(config["PublicBaseUrl"]));

            var app = builder.Build();
            var open = app.MapGroup("/api/v1");
            var api = app.MapGroup("/api/v1").AddEndpointFilter(async (context, next) =>
            {
                var http = context.HttpContext;
                var accountId = http.RequestServices.GetRequiredService<BearerTokens>().Validate(http.Request.Headers.Authorization);
                AccountModel caller = null;
                lock (store)
                {
                    if (accountId != null && store.Data.accounts.TryGetValue(accountId.Value, out var account) && account.deleted == null)
                    {
                        caller = account;
                    }
                }
                if (caller == null)
                {
                    return Results.StatusCode(StatusCodes.Status401Unauthorized);
                }
                http.Items[nameof(AccountModel)] = caller;
                return await next(context);
            });

            IdMeStandIn.Map(app);
            AuthEndpoints.Map(open);
            AccountEndpoints.Map(open, api);
            StoryEndpoints.Map(api);
            S3StandIn.Map(app, api);
            BookLibrary.Map(api);
            return app;
        }
    }

    /// <summary>
    /// Request and response bodies go through Newtonsoft with default settings, as the app's client
    /// writes and reads them: exact property names, enums as numbers.
    /// </summary>
    internal static class Api
    {
        public static async Task<T> ReadAsync<T>(HttpRequest request) where T : class
        {
            using (var reader = new StreamReader(request.Body))
            {
                try
                {
                    return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
                }
                catch (JsonException)
                {
                    return null;
                }
            }
        }

        public static IResult Json(object value, int status = StatusCodes.Status200OK)
        {
            return Results.Text(JsonConvert.SerializeObject(value), "application/json", statusCode: status);
        }

        public static IResult Error(int status, string message)
        {
            return Json(new ErrorResponseModel { error = message }, status);
        }

        public static IResult BadBody() => Error(StatusCodes.Status400BadRequest, "The request body is not valid JSON.");

        /// <summary>
        /// The account whose bearer token the request carried, set by the /api/v1 filter.
        /// </summary>
        public static AccountModel Caller(this HttpContext http) => (AccountModel)http.Items[nameof(AccountModel)];
    }

    /// <summary>
    /// Absolute URLs of stored objects: PublicBaseUrl when set, else the address the request came to.
    /// </summary>
    public class PublicUrls
    {
        private readonly string _baseUrl;

        public PublicUrls(string baseUrl)
        {
            _baseUrl = baseUrl?.TrimEnd('/');
        }

        public string Base(HttpRequest request) =>
            string.IsNullOrEmpty(_baseUrl) ? $"{request.Scheme}://{request.Host}" : _baseUrl;

        public string Media(HttpRequest request, string key) =>
            string.IsNullOrEmpty(key) ? null : $"{Base(request)}/media/{key}";
    }

    /// <summary>
    /// The settings and seed data shipped inside the assembly, named by their path under stubs/Server.
    /// </summary>
    internal static class SeedFiles
    {
        private static readonly Assembly Assembly = typeof(SeedFiles).Assembly;

        public static Stream Open(string name) => Assembly.GetManifestResourceStream(name);

        public static string ReadText(string name)
        {
            using (var reader = new StreamReader(Open(name)))
            {
                return reader.ReadToEnd();
            }
        }

        public static IEnumerable<string> Under(string prefix) =>
            Assembly.GetManifestResourceNames().Where(n => n.StartsWith(prefix, StringComparison.Ordinal)).OrderBy(n => n, StringComparer.Ordinal);
    }
}
