/*
 * Exercises the contact screens and services on a simulated phone against an in-process server.
 * The UI tests open a new draft's recipients and the contact form, then check the local database
 * through a fresh scope and the app-wide draft model. The service tests sign in first, create
 * contacts and a story through the app's services, and read back shares and contacts. The last
 * test writes a contact and a share straight into the server store for the seed story before
 * signing in, so the app only learns of them from the server.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Calrara.App.Data;
using Calrara.App.Droid.Activities.Stories;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Calrara.App.Presenters;
using Calrara.App.Services;
using Calrara.Sdk;
using Calrara.Sdk.Models.V1;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Calrara.Tests
{
    /// <summary>
    /// My contacts, reached as the app reaches them: the recipients of a new draft (upload tab,
    /// action button, a printed book, edit recipients), and the recipients of my uploaded story.
    /// </summary>
    public class MyContactsTests : PhoneWithServer
    {
        /// <summary>
        /// Counts every stored contact through a new scope, so saves made by the app are visible.
        /// </summary>
        private int StoredContacts()
        {
            using var scope = App.App.Container.CreateScope();
            return scope.ServiceProvider.GetRequiredService<CalraraContext>().Contacts.Count();
        }

        private void OpenTheContactFormOfANewDraft()
        {
            OpenNewDraft();
            TapAndWait("edit_contacts_button");
            TapAndWait("fab");
        }

        [Fact]
        public void AContactAddedFromTheRecipientsIsStoredHashedAndTickedForTheDraft()
        {
            OpenTheContactFormOfANewDraft();
            // The email has capitals; FillAndSave confirms it in lower case.
            FillAndSave("Gran", "Gran@Example.com");

            Assert.IsType<ContactListActivity>(Phone.CurrentActivity);
            // The new contact comes back ticked, and the draft model gets a share for it.
            Assert.Contains("[x]", Shown("contact_checkbox"));
            using (var scope = App.App.Container.CreateScope())
            {
                var contact = Assert.Single(scope.ServiceProvider.GetRequiredService<CalraraContext>().Contacts.ToList());
                // Stored lower-cased, with the hash taken of the lower-cased email.
                Assert.Equal(("Gran", "gran@example.com"), (contact.nick_name, contact.email));
                Assert.Equal(App.App.Container.GetService<IHashHelper>().GetHashString("gran@example.com"), contact.email_hash);
                // Marked for upload and created offline, since it has not reached the server.
                Assert.True(contact.ready_to_upload);
                Assert.Equal(ClientStatus.CreatedOffline, contact.client_status);
                Assert.Equal(contact.id, Assert.Single(App.App.EditStoryDetailModel.shares).contact_id);
            }

            // Unticked, then Done: the draft keeps no recipients and counts as changed.
            Phone.Tap("recycler_view", 0);
            TapAndWait("DoneButton");
            Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);
            Assert.Empty(App.App.EditStoryDetailModel.shares);
            Assert.True(App.App.EditStoryDetailModleIsChanged);
        }

        [Fact]
        public void TheContactFormRefusesEachCheckInTurnAndCancelStoresNothing()
        {
            OpenTheContactFormOfANewDraft();
            FillAndSave("Gran", "gran@example.com");
            // A second contact form, with Gran already stored, so the duplicate checks have
            // something to match.
            TapAndWait("fab");

            // Typed values stay in the form across rows, so each row fixes the previous error and
            // the next check fails. The duplicate email is found despite a leading space and
            // capitals, and the confirmation matches case-insensitively, leaving only the age
            // check.
            var refusals = new (string Field, string Text, string Layout, string Error)[]
            {
                (null, null, "nickname_layout", "Please enter a nickname"),
                ("nickname", "Gran", "nickname_layout", "This contact already exists"),
                ("nickname", "Nan", "email_address_layout", "Please enter an email address"),
                ("email_address", "nan@example", "email_address_layout", "Please enter a valid email address"),
                ("email_address", " GRAN@example.com", "email_address_layout", "This contact already exists"),
                ("email_address", "nan@example.com", "confirm_email_address_layout", "Please confirm the email address"),
                ("confirm_email", "nan@example.org", "confirm_email_address_layout", "The email addresses do not match"),
                ("confirm_email", "NAN@example.com", "confirm_age_layout", "Please confirm that the recipient is 18 or older"),
            };
            foreach (var (field, text, layout, error) in refusals)
            {
                // A null field saves the form as it is.
                if (field != null)
                {
                    Phone.Type(field, text);
                }
                TapAndWait("button_save_button");
                Assert.IsType<ContactActivity>(Phone.CurrentActivity);
                Assert.Contains($"error \"{error}\"", Shown(layout));
                // No refusal stores anything; only Gran remains.
                Assert.Equal(1, StoredContacts());
            }

            // Everything is valid now, but Cancel still stores nothing.
            Phone.Check("confirm_age");
            TapAndWait("button_cancel_button");
            Assert.IsType<ContactListActivity>(Phone.CurrentActivity);
            Assert.Equal(1, StoredContacts());
        }

        [Fact]
        public async Task DoneOnAStoredStoryAddsRemovesAndRestoresItsShares()
        {
            SignIn();
            var accountId = MyAccountId;
            var contacts = App.App.Container.GetService<ContactService>();
            // Contacts and the story are created through the services, without the UI.
            var gran = await contacts.CreateContactAsync(new Contact { id = Guid.NewGuid(), account_id = accountId, nick_name = "Gran" });
            var pop = await contacts.CreateContactAsync(new Contact { id = Guid.NewGuid(), account_id = accountId, nick_name = "Pop" });
            var story = await App.App.Container.GetService<StoryService>().CreateStoryAsync(new StoryModel { id = Guid.NewGuid(), account_id = accountId, title = "My book" });

            // Done with these contacts ticked, as the recipients screen of the stored story saves them.
            async Task<string> SharesAfterDone(params Contact[] ticked)
            {
                await new ContactListPresenter(story.id.ToString(), true).SaveAsync(ticked.ToList());
                using var scope = App.App.Container.CreateScope();
                // Lists each share's contact by nickname, adding "(removed)" when the share has a
                // deleted value.
                return string.Join(", ", scope.ServiceProvider.GetRequiredService<CalraraContext>().Shares.Include(s => s.contact)
                    .Where(s => s.story_id == story.id).OrderBy(s => s.contact.nick_name).AsEnumerable()
                    .Select(s => s.contact.nick_name + (s.deleted == null ? "" : " (removed)")));
            }

            Assert.Equal("Gran", await SharesAfterDone(gran));
            // Leaving Gran out marks her share removed instead of deleting it, and adds Pop.
            Assert.Equal("Gran (removed), Pop", await SharesAfterDone(pop));
            // Ticking Gran again clears the removal on her existing share.
            Assert.Equal("Gran, Pop", await SharesAfterDone(gran, pop));
            // Pop stays in the list but unselected, and his share is marked removed: the selection
            // flag, not list membership alone, decides.
            pop.isSelected = false;
            Assert.Equal("Gran, Pop (removed)", await SharesAfterDone(gran, pop));
        }

        [Fact]
        public async Task UpdatingAContactStoresItsChangedFields()
        {
            SignIn();
            var accountId = MyAccountId;
            var contacts = App.App.Container.GetService<ContactService>();
            var gran = await contacts.CreateContactAsync(new Contact { id = Guid.NewGuid(), account_id = accountId, nick_name = "Gran" });

            // A new instance with Gran's id replaces her nickname and email; the status stays
            // created offline.
            await contacts.UpdateContactAsync(new Contact { id = gran.id, account_id = accountId, nick_name = "Nan", email = "nan@example.com" });

            using var scope = App.App.Container.CreateScope();
            var contact = scope.ServiceProvider.GetRequiredService<CalraraContext>().Contacts.Single();
            Assert.Equal(("Nan", "nan@example.com", ClientStatus.CreatedOffline), (contact.nick_name, contact.email, contact.client_status));
        }

        [Fact]
        public void TheRecipientsOfMyUploadedStoryAreListedReadOnly()
        {
            // The owner of the server's seed story, with one recipient on it.
            StartServer("--IdMe:Uuid", "7f3e2d1c0b9a48e7a6b5c4d3e2f1a0b9", "--IdMe:Email", "team@calrara.example",
                "--IdMe:FirstName", "Calrara", "--IdMe:LastName", "Team");
            var store = ServerStore;
            // The server's seed holds one story, owned by this identity.
            var story = store.Data.stories.Values.Single();
            var contact = store.UpsertContact(new ContactModel { id = Guid.NewGuid(), account_id = story.account_id, nick_name = "Gran", email = "gran@example.com" });
            story.shares.Add(new ShareModel { id = Guid.NewGuid(), story_id = story.id, contact_id = contact.id });

            SignIn();
            TapAndWait("tabs", 1);
            // Opens the seed story from tab 1, then its shared contacts.
            TapAndWait("simple_story_list", 0);
            TapAndWait("storyDetailViewSharedContactsButton");

            Assert.IsType<ContactListActivity>(Phone.CurrentActivity);
            // Shown without a dialog, with the contact's name but no checkboxes and no add button.
            Assert.Null(Phone.Dialog);
            Assert.Contains("Gran", Shown("contact_name"));
            Assert.Null(Phone.Find("contact_checkbox"));
            Assert.Null(Phone.Find("fab"));
        }
    }
}
