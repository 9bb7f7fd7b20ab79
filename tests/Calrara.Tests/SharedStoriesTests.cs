/*
 * Drives the app on the phone of PhoneWithServer against its server to check the shared-story list
 * and spotlight tabs, story pages, downloads, and the edit and delete of a story the signed-in
 * account posted. Stories are seeded through the server's API by PostStory, using the bearer token
 * and account id the app stored at sign-in, so most tests call SignIn first. Results are checked
 * three ways: texts on screen, the app's local CalraraContext resolved from the DI container, and
 * the server's data through ServerStore.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Widget;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Data;
using Calrara.App.Droid.Activities;
using Calrara.App.Droid.Activities.Stories;
using Calrara.App.Services;
using Calrara.Sdk.Models.V1;
using Xunit;

namespace Calrara.Tests
{
    /// <summary>
    /// The stories shared with me: the list and spotlight tabs, a story's page, its video, and
    /// the edit and delete of my own uploaded story.
    /// </summary>
    public class SharedStoriesTests : PhoneWithServer
    {
        private const string MyEmail = "alex.rivera@example.com";
        private const string SpotlightTitle = "The Lighthouse Cat, read aloud";
        /// <summary>
        /// Id of the server seed's spotlight story, which the spotlight tab shows and the local
        /// store keeps beside the stories shared with me.
        /// </summary>
        private static readonly Guid SpotlightId = Guid.Parse("c1d2e3f4-a5b6-4c7d-8e9f-0a1b2c3d4e41");
        /// <summary>
        /// One client serves every direct API call in these tests; each call passes its own bearer
        /// token.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        [Fact]
        public void TheListTabShowsTheStoriesSharedWithMeAndTheSpotlightTabTheSpotlightOnes()
        {
            // Leaves this phone signed in as me, with the story another account shared already
            // listed as the only row of the first tab.
            var sharedId = ShareAStoryWithMeAsSam();

            Assert.Equal(new[] { "Sam reads Paper Boat" }, Texts("txtTitle"));
            // The cover was saved as IMG_{id}.jpg under the phone's external files dir, as
            // MediaFile builds it.
            Assert.True(File.Exists(MediaFile("IMG", sharedId, "jpg")));
            TapAndWait("tabs", 1);
            Assert.Equal(new[] { SpotlightTitle }, Texts("txtTitle"));

            // A new scope gets its own CalraraContext for the reads below.
            using var scope = App.App.Container.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<CalraraContext>();
            // Include loads the creator account and the shares so the checks can follow them;
            // Single fails if the story was saved with more than one share.
            var story = db.Stories.Include(s => s.account).Include(s => s.shares).Single(s => s.id == sharedId);
            Assert.Equal("Sam", story.account.first_name);
            Assert.Equal(MyEmail, db.Contacts.Single(c => c.id == story.shares.Single().contact_id).email);
            // Both the cover's image row and the video's row of the story were stored locally.
            Assert.True(db.Images.Any(i => i.id == story.book_image_id) && db.Videos.Any(v => v.id == story.video_image_id));
            Assert.True(db.Stories.Any(s => s.id == SpotlightId));
        }

        [Fact]
        public void ARefreshClearsTheDownloadedStoriesAndSavesTheServersOnce()
        {
            SignIn();
            var first = PostStory("First reading", "sam.lee@example.com");
            // This refresh stores the first story locally.
            TapAndWait("storyListSwipeRefresh");
            // Deleted straight on the server, past the app, so only the next refresh can find out
            // it is gone.
            Http.DeleteAsync(App.App.Settings.Api.StoryEndpoint + "/" + first, Prefs("BearerToken")).GetAwaiter().GetResult();
            var second = PostStory("Second reading", "sam.lee@example.com");

            // Two refreshes in a row: the local list must end up matching the server, without the
            // removed story and without the new one saved twice.
            TapAndWait("storyListSwipeRefresh");
            TapAndWait("storyListSwipeRefresh");

            Assert.Equal(new[] { "Second reading" }, Texts("txtTitle"));
            using var scope = App.App.Container.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<CalraraContext>();
            // Both sides are sorted because the query has no order; the local store must hold
            // exactly the spotlight story and the second one.
            Assert.Equal(new[] { SpotlightId, second }.OrderBy(id => id), db.Stories.Select(s => s.id).ToList().OrderBy(id => id));
            // Assert.Single catches a share that the second refresh saved again.
            Assert.Single(db.Shares.Where(s => s.story_id == second));
        }

        [Fact]
        public void WithoutWifiTheTabsShowTheStoriesKeptLocally()
        {
            SignIn();
            PostStory("My reading", "sam.lee@example.com");
            TapAndWait("storyListSwipeRefresh");

            // With Wi-Fi off the refresh can't reach the server, so both tabs must show what the
            // earlier refresh stored.
            Phone.Wifi = false;
            TapAndWait("storyListSwipeRefresh");

            Assert.Equal(new[] { "My reading" }, Texts("txtTitle"));
            TapAndWait("tabs", 1);
            Assert.Equal(new[] { SpotlightTitle }, Texts("txtTitle"));
        }

        [Fact]
        public void TappingARowOpensThatStorysPageWithItsCreatorAndUploadDate()
        {
            var sharedId = ShareAStoryWithMeAsSam();
            PostStory("My reading", "sam.lee@example.com");
            TapAndWait("storyListSwipeRefresh");
            // My own post is listed first, so row 1 is the story shared with me.
            Assert.Equal(new[] { "My reading", "Sam reads Paper Boat" }, Texts("txtTitle"));

            TapAndWait("simple_story_list", 1);

            Assert.IsType<StoryDetailActivity>(Phone.CurrentActivity);
            Assert.Equal("Sam reads Paper Boat", Text("storyDetailTitleTextView"));
            Assert.Equal("Uploaded By:\nSam Lee", Text("storyDetailCreatorTextView"));
            // The upload date shown is the server's created time as month name, two-digit day and
            // four-digit year in the current culture.
            var created = ServerStore.Data.stories[sharedId].created;
            Assert.Equal("Uploaded:\n" + created.ToString("MMMM dd yyyy", CultureInfo.CurrentCulture), Text("storyDetailUploadDateTextView"));
            // The page of a story shared by another account shows no fab.
            Assert.Null(Phone.Find("fab"));
        }

        [Fact]
        public async Task AStoryRemovedHereEarlierIsReadFromTheServerAndKeptAgain()
        {
            SignIn();
            // Marks the spotlight story deleted in the local store, through a context taken from
            // the root container.
            var db = App.App.Container.GetService<CalraraContext>();
            db.Stories.Find(SpotlightId).deleted = DateTime.Now;
            db.SaveChanges();

            // Reading through StoryService must fetch the story from the server even though the
            // local row is marked deleted.
            var story = await App.App.Container.GetService<StoryService>().ReadSharedStoryAsync(Prefs("BearerToken"), SpotlightId.ToString());

            Assert.Equal(SpotlightTitle, story?.title);
            using var scope = App.App.Container.CreateScope();
            // A new scope's context reads the row as saved, and its deleted mark must be cleared
            // again.
            Assert.Null(scope.ServiceProvider.GetRequiredService<CalraraContext>().Stories.Find(SpotlightId).deleted);
        }

        [Fact]
        public void TheRowsDownloadButtonWritesTheVideoAndBookAndWithoutWifiShowsTheError()
        {
            SignIn();
            TapAndWait("tabs", 1);

            Phone.Wifi = false;
            // Offline, the row's download button shows the snackbar and writes no video file.
            TapAndWait("simple_story_list", 0, "btnDownload");
            Assert.Equal("Unable to download the story's video", Phone.Snackbar);
            Assert.False(File.Exists(MediaFile("VID", SpotlightId, "mp4")));

            Phone.Wifi = true;
            TapAndWait("simple_story_list", 0, "btnDownload");
            var store = ServerStore;
            // The video and the book must be byte-for-byte copies of the server objects the
            // spotlight story points at.
            Assert.Equal(File.ReadAllBytes(store.ObjectPath("spotlight/reading.mp4")), File.ReadAllBytes(MediaFile("VID", SpotlightId, "mp4")));
            Assert.Equal(File.ReadAllBytes(store.ObjectPath("books/lighthouse-cat.epub")), File.ReadAllBytes(MediaFile("EBOOK", SpotlightId, "epub")));
        }

        [Fact]
        public void RemovingTheDownloadedVideoOnItsPageOffersTheDownloadAgain()
        {
            SignIn();
            TapAndWait("tabs", 1);
            TapAndWait("simple_story_list", 0);
            // Downloading on the page brings up the playback button; deleting the file must swap
            // it back for the download button.
            TapAndWait("storyMetaViewDownloadVideoImageButton");
            Assert.True(File.Exists(MediaFile("VID", SpotlightId, "mp4")));
            Assert.NotNull(Phone.Find("storyDetailViewVideoPlaybackImageButton"));

            TapAndWait("storyMetaViewDeleteVideoButton");

            Assert.False(File.Exists(MediaFile("VID", SpotlightId, "mp4")));
            Assert.NotNull(Phone.Find("storyMetaViewDownloadVideoImageButton"));
            Assert.Null(Phone.Find("storyDetailViewVideoPlaybackImageButton"));
        }

        [Fact]
        public void EditingMyUploadedStorySendsItsTextAndRecipientsToTheServer()
        {
            SignIn();
            // Posted with two recipients so that the edit can drop one of them.
            var id = PostStory("My reading", "sam.lee@example.com", "jo@example.com");
            TapAndWait("storyListSwipeRefresh");
            TapAndWait("simple_story_list", 0, "btnEdit");
            Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);

            TapAndWait("edit_contacts_button");
            // The recipient's row is found by its email text, and tapping it takes that recipient
            // off the story.
            Phone.Tap("recycler_view", Texts("contact_email").IndexOf("jo@example.com"));
            TapAndWait("DoneButton");
            Phone.Type("title_edit_text", "My new reading");
            Phone.Type("description_edit_text", "New words");
            TapAndWait("save_button");

            Assert.IsType<MainActivity>(Phone.CurrentActivity);
            Assert.Equal(new[] { "My new reading" }, Texts("txtTitle"));
            var store = ServerStore;
            var story = store.Data.stories[id];
            Assert.Equal(("My new reading", "New words"), (story.title, story.description));
            // Only shares whose deleted is null count, so a dropped recipient's share may stay on
            // the server with deleted set.
            Assert.Equal(new[] { "sam.lee@example.com" }, story.shares.Where(s => s.deleted == null).Select(s => store.Data.contacts[s.contact_id].email));
        }

        [Fact]
        public void AStoryPageStaysOnTheStorySwipedToAfterItsRecipients()
        {
            SignIn();
            PostStory("First reading", "sam.lee@example.com");
            PostStory("Second reading", "sam.lee@example.com");
            TapAndWait("storyListSwipeRefresh");
            TapAndWait("simple_story_list", 0);
            // Swipes the pager to the second story before opening its recipients; coming back must
            // keep that page, not the first.
            TapAndWait("pager", 1);
            TapAndWait("storyDetailViewSharedContactsButton");
            Phone.Back();
            Phone.RunUntilIdle();

            Assert.Contains("page 2 of 2", Shown("pager"));
        }

        [Fact]
        public void DeletingMyUploadedStoryAfterTheConfirmDeletesItOnTheServer()
        {
            SignIn();
            var id = PostStory("My reading", "sam.lee@example.com");
            TapAndWait("storyListSwipeRefresh");
            TapAndWait("simple_story_list", 0, "btnEdit");

            // The delete button only asks; the story goes only after the dialog's Delete.
            TapAndWait("delete_story_button");
            Assert.Equal("This story will be deleted from the server. This cannot be undone.", Phone.Dialog.Message);
            PressAndWait("Delete");

            Assert.IsType<MainActivity>(Phone.CurrentActivity);
            Assert.DoesNotContain(id, ServerStore.Data.stories.Keys);
            // With the only story gone the list shows its empty text.
            Assert.NotNull(Phone.Find("emptyTextView"));
        }

        /// <summary>
        /// Sam signs in on the phone and shares a story with my email through the server's API;
        /// then I sign in on a clean phone.
        /// </summary>
        private Guid ShareAStoryWithMeAsSam()
        {
            // Restarting the server with these IdMe options makes SignIn sign in as that second
            // identity.
            StartServer("--IdMe:Uuid", "5b1d0c9e7a6f4e3d8c2b1a0f9e8d7c6b", "--IdMe:Email", "sam.lee@example.com",
                "--IdMe:FirstName", "Sam", "--IdMe:LastName", "Lee");
            SignIn();
            // Posted by the second identity and shared with my email.
            var id = PostStory("Sam reads Paper Boat", MyEmail);
            // A restart without options brings back the default identity, and a clean phone starts
            // without the second account's session or local data.
            StartServer();
            StartPhone(clean: true);
            SignIn();
            return id;
        }

        /// <summary>
        /// Posts a story of the signed-in account through the server's API, as its upload does:
        /// cover and video (the seed's media), a contact for each recipient, then the story.
        /// </summary>
        private Guid PostStory(string title, params string[] recipients)
        {
            var api = App.App.Settings.Api;
            var token = Prefs("BearerToken");
            var account = MyAccountId;
            // Fresh Guids for the story and its media; the story's book_image_id and
            // video_image_id point at the image and video posted next.
            var story = new StoryModel
            {
                id = Guid.NewGuid(), account_id = account, title = title, description = "Read for you",
                book_image_id = Guid.NewGuid(), video_image_id = Guid.NewGuid(), shares = new List<ShareModel>()
            };
            // The image and video rows reuse the object paths of the seed's spotlight media, so no
            // file has to be uploaded.
            Post(api.ImageEndpoint, new ImageModel { id = story.book_image_id.Value, account_id = account, original_path = "spotlight/cover.jpg" }, token);
            Post(api.VideoEndpoint, new VideoModel { id = story.video_image_id.Value, account_id = account, original_path = "spotlight/reading.mp4" }, token);
            foreach (var email in recipients)
            {
                // The nick name is the part of the email before the @.
                var contact = new ContactModel { id = Guid.NewGuid(), account_id = account, nick_name = email.Split('@')[0], email = email };
                Post(api.ContactEndpoint, contact, token);
                // Each share links the story to its new contact and is sent inside the story.
                story.shares.Add(new ShareModel { id = Guid.NewGuid(), story_id = story.id, contact_id = contact.id });
            }
            // The story goes last, once its image, video and contacts exist on the server.
            Post(api.StoryEndpoint, story, token);
            return story.id;
        }

        private static void Post<T>(string url, T model, string token) =>
            Http.PostJsonAsync<T, T>(url, model, token).GetAwaiter().GetResult();

        /// <summary>
        /// Reads the app's CalraraPrefs key-value group, where sign-in keeps BearerToken.
        /// </summary>
        private static string Prefs(string key) => KeyValueStoreFactory.EditGroup("CalraraPrefs").Get(key);

        private string MediaFile(string prefix, Guid id, string extension) =>
            Path.Combine(PhoneDir, "external", "files", $"{prefix}_{id}.{extension}");

        private string Text(string id) => ((TextView)Phone.Find(id)).Text;

        /// <summary>
        /// The texts of the visible views with this id, e.g. the titles of the rows of the tab
        /// that shows.
        /// </summary>
        private List<string> Texts(string id) =>
            Phone.Screen().Where(v => Phone.IdName(v.View) == id).Select(v => ((TextView)v.View).Text).ToList();
    }
}
