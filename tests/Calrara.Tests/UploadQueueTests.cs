/*
 * Takes a story through the upload queue: QueueDraft fills a new draft on the edit screen with a
 * title, one new recipient, an image and a video, saves it, and returns the local Story that
 * ReadStory finds. Tests then upload, fail, cancel or delete it from the upload tab and check the
 * local store, the local files and the server's store. One test calls S3UploadService directly to
 * check a multi-part upload of a large file.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Calrara.App.Data;
using Calrara.App.Droid.Activities;
using Calrara.App.Droid.Activities.Stories;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Calrara.App.Services;
using Calrara.Sdk;
using Calrara.Server;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Calrara.Tests
{
    /// <summary>
    /// My stories waiting to upload: a draft saved through the edit screen with a recipient, a
    /// cover and a video, then uploaded, refused, failed or deleted from the upload tab.
    /// </summary>
    public class UploadQueueTests : PhoneWithServer
    {
        /// <summary>
        /// Signs in and saves a new printed-book draft for a new recipient, Gran; the upload tab
        /// shows it. Returns the stored story with its image and video.
        /// </summary>
        private Story QueueDraft()
        {
            OpenNewDraft();
            Phone.Type("title_edit_text", "My book");
            TapAndWait("edit_contacts_button");
            AddARecipient();
            TapAndWait("pick_image_button");
            TapAndWait("pick_video_button");
            TapAndWait("save_button");

            Assert.IsType<MainActivity>(Phone.CurrentActivity);
            Assert.Contains("My book", Phone.Describe(Phone.Find("upload_item_title")));
            // Read back from the store so callers get the ids and client paths of its media.
            return ReadStory();
        }

        /// <summary>
        /// The queued story, not a copy downloaded from the shared list.
        /// </summary>
        private static Story ReadStory()
        {
            using var scope = App.App.Container.CreateScope();
            // Rows with client status Unchanged are left out so a downloaded copy of the same
            // title doesn't match; null means no queued story is left, and two queued matches make
            // SingleOrDefault throw.
            return scope.ServiceProvider.GetRequiredService<CalraraContext>().Stories
                .Include(s => s.book_image).Include(s => s.video_image).SingleOrDefault(s => s.title == "My book" && s.client_status != ClientStatus.Unchanged);
        }

        [Fact]
        public void AQueuedDraftUploadsWithItsMediaAndRecipientAndTheRecipientSeesIt()
        {
            var draft = QueueDraft();
            // The video path and bytes are kept first, since a successful upload removes the local
            // file.
            var videoFile = draft.video_image.client_path;
            var videoBytes = File.ReadAllBytes(videoFile);

            TapAndWait("story_upload_list", 0, "upload_item_button_top");
            Assert.Equal("Upload", Phone.Dialog.Title);
            // After the confirm no dialog is left, the queue is empty, and the local story and its
            // video file are gone.
            ConfirmUpload();

            Assert.Null(Phone.Dialog);
            Assert.Contains("No stories waiting", Phone.Describe(Phone.Find("story_upload_empty_text")));
            Assert.Null(ReadStory());
            Assert.False(File.Exists(videoFile));
            var story = ServerStore.Data.stories[draft.id];
            Assert.Equal("My book", story.title);
            var share = Assert.Single(story.shares);
            Assert.Equal("gran@example.com", ServerStore.Data.contacts[share.contact_id].email);
            // The cover only has to exist on the server; the video must equal the local bytes.
            Assert.True(File.Exists(ServerStore.ObjectPath(ServerStore.Data.images[story.book_image_id.Value].original_path)));
            Assert.Equal(videoBytes, File.ReadAllBytes(ServerStore.ObjectPath(ServerStore.Data.videos[story.video_image_id.Value].original_path)));

            // Gran signs in on her own phone: the story is shared with her.
            StartServer("--IdMe:Uuid", "5b8e1d2c3a4f4e6d9c8b7a6f5e4d3c2b", "--IdMe:Email", "gran@example.com", "--IdMe:FirstName", "Gran");
            // A clean phone signed in under the recipient's identity lists the story on its first
            // tab.
            StartPhone(clean: true);
            SignIn();
            TapAndWait("tabs", 0);
            Assert.Contains("My book", Phone.Describe(Phone.Find("txtTitle")));
        }

        [Fact]
        public void AnUploadThatEndsAfterTheListIsLeftReportsNoError()
        {
            var draft = QueueDraft();
            TapAndWait("story_upload_list", 0, "upload_item_button_top");
            var log = new StringWriter();
            var stderr = Console.Error;
            // The app's error log is caught in a StringWriter; finally puts Console.Error back
            // even if a tap throws.
            Console.SetError(log);
            try
            {
                // Back closes the progress dialog, and the row's detail screen stops the list
                // before the upload ends.
                Phone.QuietPeriod = TimeSpan.FromSeconds(1);
                Phone.Press("Upload");
                Phone.Back();
                Phone.Tap("story_upload_list", 0);
                Phone.RunUntilIdle();
            }
            finally
            {
                Console.SetError(stderr);
            }

            Assert.IsType<StoryUploadDetailActivity>(Phone.CurrentActivity);
            Assert.True(ServerStore.Data.stories.ContainsKey(draft.id));
            // No error line from StoryUploadPresenter after its list was left during the upload.
            Assert.DoesNotContain("E/CALRARA StoryUploadPresenter", log.ToString());
        }

        [Fact]
        public async Task AFileOverOnePartIsSentInPartsThatTheServerJoinsByteForByte()
        {
            SignIn();
            var token = KeyValueStoreFactory.EditGroup("CalraraPrefs").Get("BearerToken");
            // Two full parts plus 12345 bytes, so the file goes in three parts with a short last
            // one.
            var bytes = new byte[2 * S3StandIn.PartSize + 12345];
            // A fixed seed gives the same bytes on every run.
            new Random(11).NextBytes(bytes);
            var path = Path.Combine(PhoneDir, "big.mp4");
            File.WriteAllBytes(path, bytes);
            var progress = 0;

            // The progress callback counts its calls and always returns true.
            var (success, key) = await new S3UploadService(null, (id, text) => ++progress > 0)
                .UploadFileAsync(Guid.NewGuid(), "big.mp4", path, token);

            Assert.True(success);
            // The joined object's MD5 must equal the source's, so a missing, short or misordered
            // part fails.
            Assert.Equal(MD5.HashData(bytes), MD5.HashData(File.ReadAllBytes(ServerStore.ObjectPath(key))));
            Assert.True(progress > 0);
        }

        [Fact]
        public void AFailedUploadAbortsAndLeavesTheStoryQueuedMarkedFailed()
        {
            var draft = QueueDraft();
            // The part addresses the server hands out lead nowhere, so no part gets an ETag.
            StartServer("--PublicBaseUrl", "http://127.0.0.1:5080/nowhere");

            // Upload all while the server's part addresses are broken, so the upload must fail.
            TapAndWait("upload_all_button");
            ConfirmUpload();

            Assert.Equal("Unable to upload the story", Phone.Dialog.Title);
            PressAndWait("OK");
            // The story stays queued and marked Failed, and the server saved no story.
            Assert.Equal(ClientStatus.Failed, ReadStory().client_status);
            Assert.False(ServerStore.Data.stories.ContainsKey(draft.id));
            // An empty uploads dir and no stories objects show that the failed multi-part upload
            // was aborted.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(ServerDir, "uploads")));
            Assert.False(Directory.Exists(Path.Combine(ServerStore.ObjectsDir, "stories")));

            TapAndWait("story_upload_list", 0);
            Assert.IsType<StoryUploadDetailActivity>(Phone.CurrentActivity);
            Assert.Contains("Upload failed", Phone.Describe(Phone.Find("status")));
        }

        [Fact]
        public void WithoutWifiOrOnCancelNothingIsSent()
        {
            var draft = QueueDraft();
            // Offline the row's upload stops at the No Wi-Fi dialog; back online, Cancel in the
            // confirm dialog sends nothing either.
            Phone.Wifi = false;

            TapAndWait("story_upload_list", 0, "upload_item_button_top");
            Assert.Equal("No Wi-Fi", Phone.Dialog.Title);
            PressAndWait("OK");
            Phone.Wifi = true;
            TapAndWait("upload_all_button");
            PressAndWait("Cancel");

            Assert.Null(Phone.Dialog);
            Assert.False(ServerStore.Data.stories.ContainsKey(draft.id));
            Assert.DoesNotContain(ServerStore.Data.contacts.Values, c => c.email == "gran@example.com");
            // The draft is still queued locally.
            Assert.NotNull(ReadStory());
        }

        [Fact]
        public void DeletingAQueuedStoryRemovesItsRowsAndFiles()
        {
            var draft = QueueDraft();
            // Client paths of both media, kept to check the files go along with their rows.
            var files = new[] { draft.book_image.client_path, draft.video_image.client_path };
            Assert.All(files, f => Assert.True(File.Exists(f)));

            TapAndWait("story_upload_list", 0, "upload_item_button_lower");
            // The lower row button asks first, since the story was never uploaded.
            Assert.Equal("This story has not been uploaded yet. Delete it anyway?", Phone.Dialog.Message);
            PressAndWait("Delete");

            Assert.Contains("No stories waiting", Phone.Describe(Phone.Find("story_upload_empty_text")));
            Assert.Null(ReadStory());
            using (var scope = App.App.Container.CreateScope())
            {
                var db = scope.ServiceProvider.GetRequiredService<CalraraContext>();
                Assert.False(db.Images.Any(i => i.id == draft.book_image_id));
                Assert.False(db.Videos.Any(v => v.id == draft.video_image_id));
            }
            Assert.All(files, f => Assert.False(File.Exists(f)));
        }
    }
}
