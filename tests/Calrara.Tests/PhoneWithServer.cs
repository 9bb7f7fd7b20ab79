using System;
using System.IO;
using Android.Host;
using AutoMapper;
using Calrara.App.Droid;
using Calrara.App.Droid.Activities;
using Calrara.App.Droid.Activities.Stories;
using Calrara.App.Services;
using Calrara.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Calrara.Tests
{
    /// <summary>
    /// The app on a phone with no data yet, and the replacement server in this process with its
    /// seed data only; both are thrown away after the test. Server arguments such as
    /// "--IdMe:Group", "facilitator" change its one ID.me identity.
    /// </summary>
    public abstract class PhoneWithServer : IDisposable
    {
        protected readonly string PhoneDir = NewFolder("calrara-phone-");
        protected readonly string ServerDir = NewFolder("calrara-server-");
        protected Phone Phone { get; private set; }
        protected WebApplication Server { get; private set; }

        protected PhoneWithServer(params string[] serverArgs)
        {
            StartServer(serverArgs);
            StartPhone();
        }

        private static string NewFolder(string prefix) => Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// (Re)starts the server on the same data, e.g. as another identity.
        /// </summary>
        protected void StartServer(params string[] serverArgs)
        {
            StopServer();
            var args = new[] { "--urls", "http://127.0.0.1:5080", "--DataDir", ServerDir };
            Server = ServerApp.Build([.. args, .. serverArgs]);
            Server.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// (Re)starts the app as a new process on the phone's data, which a clean start removes.
        /// </summary>
        protected void StartPhone(bool clean = false)
        {
            StopPhone();
            if (clean && Directory.Exists(PhoneDir))
            {
                Directory.Delete(PhoneDir, true);
            }
            // Each process of the app initializes the static mapper once, and has no draft yet.
            Mapper.Reset();
            App.App.EditStoryDetailModel = null;
            App.App.EditStoryDetailModleIsChanged = false;
            Environment.SetEnvironmentVariable("CALRARA_ANDROID_DATA", PhoneDir);
            Phone = Phone.Start(typeof(MainApplication).Assembly);
        }

        /// <summary>
        /// Signs in from the sign-in screen as the server's identity, filling the new-account form
        /// when the server has no account for it yet.
        /// </summary>
        protected void SignIn()
        {
            TapAndWait("signin_button");
            if (Phone.CurrentActivity is SignInActivity)
            {
                TapAndWait("fabSave");
            }
            Assert.IsType<MainActivity>(Phone.CurrentActivity);
        }

        /// <summary>
        /// Taps a view, a list's row or a view in a row, and waits until the phone is idle.
        /// </summary>
        protected void TapAndWait(string id, int row = -1, string child = null)
        {
            if (row < 0)
            {
                Phone.Tap(id);
            }
            else if (child == null)
            {
                Phone.Tap(id, row);
            }
            else
            {
                Phone.Tap(id, row, child);
            }
            Phone.RunUntilIdle();
        }

        protected void PressAndWait(string button)
        {
            Phone.Press(button);
            Phone.RunUntilIdle();
        }

        protected string Shown(string id) => Phone.Describe(Phone.Find(id));

        protected Store ServerStore => Server.Services.GetRequiredService<Store>();

        /// <summary>
        /// The signed-in account's id, as the app stores it.
        /// </summary>
        protected static Guid MyAccountId => Guid.Parse(KeyValueStoreFactory.EditGroup("CalraraPrefs").Get("AccountId"));

        protected static string TmpFile(int type) => CameraHelperStatic.GetTmpOutputImageFilePath("tmp", type);

        protected void FillAndSave(string nickName, string email)
        {
            Phone.Type("nickname", nickName);
            Phone.Type("email_address", email);
            Phone.Type("confirm_email", email.ToLowerInvariant());
            Phone.Check("confirm_age");
            TapAndWait("button_save_button");
        }

        /// <summary>
        /// From the recipients screen: a new contact, Gran, ticked, then Done.
        /// </summary>
        protected void AddARecipient()
        {
            TapAndWait("fab");
            FillAndSave("Gran", "gran@example.com");
            TapAndWait("DoneButton");
            Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);
        }

        /// <summary>
        /// Signed in, upload tab, action button, a printed book: the new draft's edit screen.
        /// </summary>
        protected void OpenNewDraft()
        {
            SignIn();
            TapAndWait("tabs", 2);
            Phone.Tap("fab");
            Phone.Pick(1);
            Phone.RunUntilIdle();
            Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);
        }

        /// <summary>
        /// Confirms the upload and waits for it. UploadNowAsync first pauses half a second, which
        /// the phone could take for idleness among the server's own timers.
        /// </summary>
        protected void ConfirmUpload()
        {
            var quietPeriod = Phone.QuietPeriod;
            Phone.QuietPeriod = TimeSpan.FromSeconds(1);
            Phone.Press("Upload");
            Phone.RunUntilIdle();
            Phone.QuietPeriod = quietPeriod;
        }

        private void StopPhone()
        {
            Phone?.Dispose();
            Phone = null;
            SqliteConnection.ClearAllPools();
        }

        private void StopServer()
        {
            Server?.StopAsync().GetAwaiter().GetResult();
            (Server as IDisposable)?.Dispose();
            Server = null;
        }

        public void Dispose()
        {
            StopPhone();
            StopServer();
            Mapper.Reset();
            foreach (var dir in new[] { PhoneDir, ServerDir })
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
