/*
 * Drives the app on a simulated phone through guest mode, against an in-process server whose
 * identity is a facilitator. Helpers sign in with guest mode checked, open the guest form, add a
 * recipient and type the guest's details. Each test then checks what the app's database holds
 * through a fresh scope, and what the server store holds after upload. LocalGuests and
 * AssertTheGuestIsGone read only local data, so they can be called at any step. The upload test
 * ends by restarting the server as the recipient's identity and the phone with no data, to see the
 * story from her side.
 */
using System;
using System.Linq;
using Calrara.App.Data;
using Calrara.App.Droid.Activities.Stories;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Calrara.Tests
{
    /// <summary>
    /// A facilitator in guest mode records a story for a guest: the guest form with its recipients,
    /// the guest's draft, its upload under the guest's account, and discarding the guest again.
    /// </summary>
    public class GuestStoryTests : PhoneWithServer
    {
        /// <summary>
        /// Server arguments that put the one ID.me identity in the facilitator group.
        /// </summary>
        public GuestStoryTests() : base("--IdMe:Group", "facilitator")
        {
        }

        /// <summary>
        /// The local guest accounts with their contacts, and the stories they own.
        /// </summary>
        private static (Account Guest, Contact[] Contacts, Story[] Stories)[] LocalGuests()
        {
            // A new scope per call gives a new context, so the read reflects what the app has
            // saved so far.
            using var scope = App.App.Container.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<CalraraContext>();
            // The accounts are listed first so that each guest's contact and story queries run as
            // separate queries.
            return db.Accounts.Where(a => a.is_guest).ToList()
                .Select(a => (a, db.Contacts.Where(c => c.account_id == a.id).ToArray(), db.Stories.Where(s => s.account_id == a.id).ToArray())).ToArray();
        }

        /// <summary>
        /// No guest, nor a contact of Nana's, is left on the phone, and my own account stays.
        /// </summary>
        private static void AssertTheGuestIsGone()
        {
            Assert.Empty(LocalGuests());
            using var scope = App.App.Container.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<CalraraContext>();
            Assert.False(db.Contacts.Any(c => c.email == "nana@example.com"));
            Assert.True(db.Accounts.Any(a => a.id == MyAccountId));
        }

        private void SignInInGuestMode()
        {
            SignIn();
            // Guest mode is switched on before opening the upload tab, so the action button leads
            // to the guest form.
            Phone.Check("guest_mode_switch");
            TapAndWait("tabs", 2);
        }

        /// <summary>
        /// From the upload tab, action button, a printed book: the guest form.
        /// </summary>
        private void OpenGuestForm()
        {
            Phone.Tap("fab");
            Phone.Pick(1);
            Phone.RunUntilIdle();
            Assert.IsType<StoryGuestContactActivity>(Phone.CurrentActivity);
        }

        private void AddRecipient(string email, string confirm)
        {
            TapAndWait("add_recipient_button");
            Phone.Type("email_contact_input", email);
            Phone.Type("email_contact_confirm_input", confirm);
            TapAndWait("contact_save_button");
        }

        private void TypeGuest(string firstName, string lastName, string email, string confirm)
        {
            Phone.Type("first_name_input", firstName);
            Phone.Type("last_name_input", lastName);
            Phone.Type("email_input", email);
            Phone.Type("email_confirm_input", confirm);
            TapAndWait("save_button");
        }

        /// <summary>
        /// Sam, for his recipient Nana: the guest's new draft.
        /// </summary>
        private void SaveGuest()
        {
            OpenGuestForm();
            AddRecipient("nana@example.com", "nana@example.com");
            // The guest email has capitals and a trailing space while the confirmation is lower
            // case. The form accepts them as a match, and the test expects the email stored
            // trimmed and lower-cased.
            TypeGuest("Sam", "Lee", "Sam@Example.com ", "sam@example.com");
            Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);
        }

        [Fact]
        public void AGuestsStoryIsUploadedUnderTheGuestAndItsRecipientSeesIt()
        {
            SignInInGuestMode();
            SaveGuest();
            var (guest, contacts, _) = Assert.Single(LocalGuests());
            // The edit screen is opened for the guest's account id, so the draft belongs to the
            // guest, not to me.
            Assert.Equal(guest.id.ToString(), Phone.CurrentActivity.Intent.GetStringExtra(StoryEditActivity.ARG_ACCOUNT_ID));
            Assert.Equal(("Sam", "Lee", "sam@example.com", MyAccountId), (guest.first_name, guest.last_name, guest.email, guest.parent_account_id));
            var contact = Assert.Single(contacts);
            // The recipient's contact keeps the hash of its email.
            Assert.Equal(App.App.Container.GetService<IHashHelper>().GetHashString("nana@example.com"), contact.email_hash);

            Phone.Type("title_edit_text", "Sam's book");
            TapAndWait("pick_image_button");
            TapAndWait("pick_video_button");
            TapAndWait("save_button");
            Assert.Contains("Sam's book", Shown("upload_item_title"));
            var story = Assert.Single(Assert.Single(LocalGuests()).Stories);
            using (var scope = App.App.Container.CreateScope())
            {
                var db = scope.ServiceProvider.GetRequiredService<CalraraContext>();
                // The picked image and video are owned by the guest as well.
                Assert.Equal(guest.id, db.Images.Find(story.book_image_id).account_id);
                Assert.Equal(guest.id, db.Videos.Find(story.video_image_id).account_id);
            }

            // Row 0's top button on the upload list starts the upload of the queued story.
            TapAndWait("story_upload_list", 0, "upload_item_button_top");
            ConfirmUpload();

            Assert.Null(Phone.Dialog);
            Assert.Contains("No stories waiting", Shown("story_upload_empty_text"));
            // After upload the server holds the guest as a guest account under my account, along
            // with its contact and the story with its one share.
            var serverGuest = ServerStore.Data.accounts[guest.id];
            Assert.True(serverGuest.is_guest);
            Assert.Equal(MyAccountId, serverGuest.parent_account_id);
            Assert.Equal(guest.id, ServerStore.Data.contacts[contact.id].account_id);
            var serverStory = ServerStore.Data.stories[story.id];
            Assert.Equal(guest.id, serverStory.account_id);
            Assert.Equal(contact.id, Assert.Single(serverStory.shares).contact_id);

            // The same server data is served as Nana's identity, and the phone restarts with no
            // local data, so the story can only come from the server.
            StartServer("--IdMe:Uuid", "7c1d2e3f4a5b4c6d8e9f0a1b2c3d4e5f", "--IdMe:Email", "nana@example.com", "--IdMe:FirstName", "Nana");
            StartPhone(clean: true);
            SignIn();
            TapAndWait("tabs", 0);
            Assert.Contains("Sam's book", Shown("txtTitle"));
        }

        [Fact]
        public void TheGuestFormShowsEachFieldsErrorAndStoresNothing()
        {
            SignInInGuestMode();
            OpenGuestForm();
            // Saving is disabled until a recipient is added.
            Assert.False(Phone.Find("save_button").Enabled);

            AddRecipient("nana@example", "nana@example");
            Assert.Contains("error \"Please enter a valid email address\"", Shown("email_contact_layout"));
            // Only the email was corrected, so the confirmation still holds the old text and the
            // mismatch error shows next.
            Phone.Type("email_contact_input", "nana@example.com");
            TapAndWait("contact_save_button");
            Assert.Contains("error \"The email addresses do not match\"", Shown("email_contact_confirm_layout"));
            Phone.Type("email_contact_confirm_input", "nana@example.com");
            TapAndWait("contact_save_button");
            Assert.Contains("nana@example.com", Phone.Describe(Phone.Row("contact_list", 0)));
            Assert.True(Phone.Find("save_button").Enabled);

            // A first name of only a space counts as missing.
            TypeGuest(" ", "Lee", "sam@example.com", "sam@example.com");
            Assert.Contains("error \"Please enter a first name\"", Shown("first_name_layout"));
            TypeGuest("Sam", "", "sam@example.com", "sam@example.com");
            Assert.Contains("error \"Please enter a last name\"", Shown("last_name_layout"));
            TypeGuest("Sam", "Lee", "sam@example", "sam@example");
            Assert.Contains("error \"Please enter a valid email address\"", Shown("email_layout"));
            TypeGuest("Sam", "Lee", "sam@example.com", "sam@example.org");
            Assert.Contains("error \"The email addresses do not match\"", Shown("email_confirm_layout"));

            Assert.IsType<StoryGuestContactActivity>(Phone.CurrentActivity);
            Assert.Empty(LocalGuests());
        }

        [Fact]
        public void BackWithUnsavedChangesOrDeletingTheQueuedStoryRemovesTheGuestAndItsContacts()
        {
            SignInInGuestMode();
            SaveGuest();
            Phone.Type("title_edit_text", "Sam's book");
            // Back with an unsaved title asks for confirmation; OK discards the draft together
            // with the guest.
            Phone.Back();
            PressAndWait("OK");
            AssertTheGuestIsGone();

            SaveGuest();
            Phone.Type("title_edit_text", "Sam's book");
            TapAndWait("save_button");
            Assert.Single(Assert.Single(LocalGuests()).Stories);
            // The lower button on the queued row deletes the story, which also removes the guest
            // and its contacts.
            Phone.Tap("story_upload_list", 0, "upload_item_button_lower");
            PressAndWait("Delete");

            Assert.Contains("No stories waiting", Shown("story_upload_empty_text"));
            AssertTheGuestIsGone();
        }
    }
}
