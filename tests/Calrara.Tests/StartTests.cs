/*
 * Starts the app as the phone does, from MainApplication's assembly, in a new temporary data
 * directory per test, and checks the launcher screen, the settings, the applied migrations and an
 * empty account table; one test also runs the items view model. Each test gets its own data
 * directory and a reset static mapper, and Dispose undoes both.
 */
using System;
using System.IO;
using System.Linq;
using Android.Host;
using Android.Widget;
using AutoMapper;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App;
using Calrara.App.Data;
using Calrara.App.Droid;
using Calrara.App.Droid.Activities;
using Calrara.App.ViewModels;
using Xunit;

namespace Calrara.Tests
{
    /// <summary>
    /// The app started as the phone starts it: its application class, then its launcher, on a
    /// phone with no data yet.
    /// </summary>
    public class StartTests : IDisposable
    {
        private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "calrara-test-" + Guid.NewGuid().ToString("N"));
        private readonly Phone _phone;

        public StartTests()
        {
            // Each start is a new process of the app, whose static mapper takes one Initialize.
            Mapper.Reset();
            // Points CALRARA_ANDROID_DATA at this test's directory before the phone starts.
            Environment.SetEnvironmentVariable("CALRARA_ANDROID_DATA", _dataDir);
            _phone = Phone.Start(typeof(MainApplication).Assembly);
        }

        public void Dispose()
        {
            _phone.Dispose();
            Mapper.Reset();
            // Pooled SQLite connections could keep the database file open and stop the directory
            // delete.
            SqliteConnection.ClearAllPools();
            Directory.Delete(_dataDir, true);
        }

        [Fact]
        public void TheAppOpensOnTheSignInButtonWithTheCoreInitialized()
        {
            Assert.IsType<AuthActivity>(_phone.CurrentActivity);
            Assert.Equal("Sign in with ID.me", Assert.IsType<Button>(_phone.Find("signin_button")).Text);

            Assert.Equal("http://127.0.0.1:5080/idme/oauth/authorize", App.App.Settings.IdMe.AuthorizeEndpoint);
            using var scope = App.App.Container.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<CalraraContext>();
            Assert.Empty(db.Database.GetPendingMigrations());
            Assert.Empty(db.Accounts.ToList());
        }

        [Fact]
        public void LoadItemsCommandFillsItemsFromTheMockDataStore()
        {
            var viewModel = new ItemsViewModel();

            viewModel.LoadItemsCommand.Execute(null);

            // The six items come in order from the mock data store, and IsBusy is cleared once the
            // command ends.
            Assert.Equal(new[] { "First item", "Second item", "Third item", "Fourth item", "Fifth item", "Sixth item" },
                viewModel.Items.Select(item => item.Text));
            Assert.False(viewModel.IsBusy);
        }
    }
}
