/*
 * Checks the ID.me sign-in flow end to end against the server started by PhoneWithServer, whose
 * identity here belongs to the facilitator group. Outcomes are read from the screen, from the
 * CalraraPrefs key-value group, from the uuids of locally stored accounts through a fresh DI
 * scope, and from the server's account looked up by the identity's uuid.
 */
using System.Linq;
using Android.Widget;
using Google.Android.Material.TextField;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Data;
using Calrara.App.Droid.Activities;
using Calrara.App.Services;
using Xunit;

namespace Calrara.Tests
{
    /// <summary>
    /// Signing in with ID.me (first time with the new-account form, or again), signing out, guest
    /// mode, and the ways back to the sign-in screen: an expired session and no Wi-Fi.
    /// </summary>
    public class SignInTests : PhoneWithServer
    {
        private const string Uuid = "3f2a9c4e8b7d4e1fa6c5b0d9e8f7a6b5";

        /// <summary>
        /// Puts the server's identity in the facilitator group, which the guest mode test relies
        /// on.
        /// </summary>
        public SignInTests() : base("--IdMe:Group", "facilitator")
        {
        }

        private static IKeyValueStore Prefs => KeyValueStoreFactory.EditGroup("CalraraPrefs");

        /// <summary>
        /// Uuid of each locally stored account; empty before any account is saved and after
        /// sign-out.
        /// </summary>
        private static string[] LocalIdMeUuids()
        {
            using var scope = App.App.Container.CreateScope();
            return scope.ServiceProvider.GetRequiredService<CalraraContext>().Accounts.Select(a => a.idme_uuid).ToArray();
        }

        private void OpenAccountForm()
        {
            // A first sign-in of this identity lands on the new-account form of SignInActivity
            // instead of main.
            TapAndWait("signin_button");
            Assert.IsType<SignInActivity>(Phone.CurrentActivity);
        }

        [Fact]
        public void FirstSignInFillsTheFormCreatesTheAccountAndOpensMain()
        {
            OpenAccountForm();
            // The form comes prefilled from the identity: the first name and the zip, with the
            // last name not editable.
            Assert.Equal("Alex", ((EditText)Phone.Find("firstNameEditText")).Text);
            Assert.False(((EditText)Phone.Find("lastNameEditText")).FocusableInTouchMode);
            Assert.Equal("22201", ((EditText)Phone.Find("zipEditText")).Text);

            Phone.Type("phoneEditText", "555-0100");
            // Saving creates the account on the server and locally, and stores the token and
            // account id.
            TapAndWait("fabSave");

            Assert.IsType<MainActivity>(Phone.CurrentActivity);
            Assert.Contains(Uuid, LocalIdMeUuids());
            var account = ServerStore.AccountByIdMeUuid(Uuid);
            Assert.Equal("555-0100", account.phone);
            Assert.False(string.IsNullOrEmpty(Prefs.Get("BearerToken")));
            Assert.Equal(account.id.ToString(), Prefs.Get("AccountId"));
            // The refresh token itself, not its lifetime in seconds.
            Assert.Matches("^[A-Za-z0-9_-]{43}$", Prefs.Get("RefreshToken"));
        }

        [Fact]
        public void ASecondSignInOfTheSameIdentityOpensMainWithoutTheForm()
        {
            SignIn();
            // A clean phone drops local data but the server keeps the account, so the next sign-in
            // finds it and skips the form.
            StartPhone(clean: true);

            TapAndWait("signin_button");

            Assert.IsType<MainActivity>(Phone.CurrentActivity);
            Assert.Contains(Uuid, LocalIdMeUuids());
        }

        [Fact]
        public void ABlankZipShowsItsErrorAndSavesNothing()
        {
            OpenAccountForm();
            // A single space counts as blank: the form shows the zip error, stays open and creates
            // no account on either side.
            Phone.Type("zipEditText", " ");
            TapAndWait("fabSave");

            Assert.IsType<SignInActivity>(Phone.CurrentActivity);
            Assert.Equal("Please enter your zip code", ((TextInputLayout)Phone.Find("zipInputLayout")).Error);
            Assert.Null(ServerStore.AccountByIdMeUuid(Uuid));
            Assert.Empty(LocalIdMeUuids());
        }

        [Fact]
        public void AServerRefusalShowsItsMessageAndReturnsToSignIn()
        {
            OpenAccountForm();
            // An email another account already holds, so the server refuses and its message shows
            // in a dialog.
            Phone.Type("emailEditText", "team@calrara.example");
            TapAndWait("fabSave");

            Assert.Equal("This email is already used by another account.", Phone.Dialog.Message);
            PressAndWait("OK");
            Assert.IsType<AuthActivity>(Phone.CurrentActivity);
            Assert.Null(ServerStore.AccountByIdMeUuid(Uuid));
        }

        [Fact]
        public void SignOutClearsTheSessionAndTheNextSignInWorks()
        {
            SignIn();
            Phone.Tap("signout_button");
            // Sign out asks first; only the dialog's button clears the token and the local
            // account.
            PressAndWait("Sign out");

            Assert.IsType<AuthActivity>(Phone.CurrentActivity);
            Assert.Null(Prefs.Get("BearerToken"));
            Assert.Empty(LocalIdMeUuids());

            SignIn();
            Assert.Contains(Uuid, LocalIdMeUuids());
        }

        [Fact]
        public void GuestModeIsSwitchedOnForAFacilitatorAndSurvivesARestart()
        {
            SignIn();
            // Turning the switch on sets the flag on App.App and gives the toolbar the guest
            // color.
            Phone.Check("guest_mode_switch");
            Assert.True(App.App.isGuestMode);
            Assert.Contains("@color/colorGuestMode", Phone.Describe(Phone.Find("toolbar")));

            // A restart without clean keeps the app's data, so guest mode is read back on.
            StartPhone();
            Assert.IsType<MainActivity>(Phone.CurrentActivity);
            Assert.True(App.App.isGuestMode);

            Phone.Check("guest_mode_switch", false);
            Assert.False(App.App.isGuestMode);
        }

        [Fact]
        public void AnExpiredSessionReturnsToSignIn()
        {
            SignIn();
            // Restarting the server with another signing key leaves the stored token unverifiable,
            // so the app's next start returns to AuthActivity.
            StartServer("--Jwt:SigningKey", "another-signing-key-of-the-stand-in-0002");
            StartPhone();

            Assert.IsType<AuthActivity>(Phone.CurrentActivity);
            Assert.NotNull(Phone.Find("signin_button"));
        }

        [Fact]
        public void WithoutWifiSignInShowsTheNoWifiDialogAndOpensNothing()
        {
            Phone.Wifi = false;
            TapAndWait("signin_button");

            Assert.Equal("No Wi-Fi", Phone.Dialog.Title);
            // No code verifier was saved, so the OAuth flow never began.
            Assert.Null(Prefs.Get("CodeVerifier"));
            Assert.IsType<AuthActivity>(Phone.CurrentActivity);
        }
    }
}
