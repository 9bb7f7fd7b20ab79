/*
 * Holds the app's global static state and builds it at startup. Initialize stores the file helper,
 * binds layered JSON settings, loads AutoMapper, registers platform helpers, HTTP clients,
 * services and an EF Core SQLite context in a DI container, then initializes SQLite and the
 * database. Other code reads Container and the static flags, so Initialize must run first.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SQLitePCL;
using System;
using System.Net.Http;
using Calrara.App.Data;
using Calrara.App.Models;
using Calrara.App.Helpers;
using Calrara.App.Services;
using Calrara.Sdk.Models.V1;

namespace Calrara.App
{
    public class App
    {
        public static IConfigurationRoot Configuration { get; private set; }
        public static AppSettings Settings { get; private set; }
        public static IServiceProvider Container { get; set; }
        public static StoryDetailsModel EditStoryDetailModel { get; set; }
        public static int CameraHelpPage { get; set; }
        public static bool EditStoryDetailModleIsChanged { get; set; }
        public static bool CriticalInitializationError { get; set; }
        public static string CriticalInitializationErrorMessage { get; set; }
        public static IFileHelper FileHelper { get; set; }
        public static bool isTwoPane { get; set; }
        public static bool isGuestMode { get; set; }

        /// <summary>
        /// Order matters. Batteries_V2.Init sets up the SQLitePCL native provider, so it must run
        /// before InitializeDatabase opens a connection. Settings are built before the container.
        /// </summary>
        public static void Initialize(IFileHelper fileHelper, INetworkHelper networkHelper, ILog log, IStringResolver stringResolver, ICameraHelper cameraHelper, IHashHelper hashHelper)
        {
            FileHelper = fileHelper;
            Settings = BuildSettings();

            AutoMapperLoader.Initialize<App>();
            Container = BuildContainer(fileHelper, networkHelper, log, stringResolver, cameraHelper, hashHelper);

            Batteries_V2.Init();
            Container.InitializeDatabase();
        }

        private static AppSettings BuildSettings()
        {
            // Files are layered, so a key in a later file overrides the same key in an earlier
            // one. Each file is marked required, so a missing file makes Build throw, and none
            // reloads on change.
            var builder = new ConfigurationBuilder()
                .AddJsonFile(new ResourceFileProvider(), "appsettings.json", false, false)
                .AddJsonFile(new ResourceFileProvider(), "appsettings.Configuration.json", false, false)
                .AddJsonFile(new ResourceFileProvider(), "appsettings.Platform.json", false, false)
                .AddJsonFile(new ResourceFileProvider(), "appsettings.Platform.Configuration.json", false, false);

            return builder.Build().Get<AppSettings>();
        }

        static IServiceProvider BuildContainer(IFileHelper fileHelper, INetworkHelper networkHelper, ILog log, IStringResolver stringResolver, ICameraHelper cameraHelper, IHashHelper hashHelper)
        {
            var container = new ServiceCollection();

            // EnsureDatabaseCreated builds the same path. For example, a path of /data/calrara.db3
            // gives "Data Source=/data/calrara.db3".
            string databasePath = fileHelper.GetDatabasePath("calrara.db3");
            string connectionString = $"Data Source={databasePath}";

            // Scoped context and options: each scope gets its own CalraraContext, while resolving
            // from the root provider yields a single shared one.
            container.AddDbContext<CalraraContext>(options =>
            {
                options.UseSqlite(connectionString);
            }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

            // The platform helpers passed in are registered as single instances, so every resolve
            // returns the caller's object.
            container.AddSingleton(fileHelper);
            container.AddSingleton(networkHelper);
            container.AddSingleton(log);
            container.AddSingleton(stringResolver);
            container.AddSingleton(cameraHelper);
            container.AddSingleton(hashHelper);

            // One HttpClient is shared by all resolves, with its timeout taken from
            // CommunicationSettings.
            container.AddSingleton(new HttpClient
            {
                Timeout = CommunicationSettings.Timeout
            });

            // Clients and services are transient: each resolve creates a new instance, which
            // receives whatever singletons and context it asks for.
            container.AddTransient<AccountClient>();
            container.AddTransient<ContactClient>();
            container.AddTransient<StoryClient>();
            container.AddTransient<ImageClient>();
            container.AddTransient<VideoClient>();

            container.AddTransient<AccountService>();
            container.AddTransient<SignInService>();
            container.AddTransient<StoryService>();
            container.AddTransient<ImageService>();
            container.AddTransient<VideoService>();
            container.AddTransient<ContactService>();
            container.AddTransient<SynchronizerService>();
            container.AddTransient<BookService>();
            container.AddTransient<VideoFrameService>();

            // Any request for IDataStore<Item> gets a new MockDataStore.
            container.AddTransient<IDataStore<Item>, MockDataStore>();

            return container.BuildServiceProvider();
        }

        /// <summary>
        /// Returns the same SQLite connection string that BuildContainer uses, derived from the
        /// path of calrara.db3.
        /// </summary>
        public static string EnsureDatabaseCreated(IFileHelper fileHelper)
        {
            string databasePath = fileHelper.GetDatabasePath("calrara.db3");
            string connectionString = $"Data Source={databasePath}";
            
            var optionsBuilder = new DbContextOptionsBuilder<CalraraContext>();
            optionsBuilder.UseSqlite(connectionString);

            return connectionString;
        }
    }
}
