using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Calrara.App.Data;
using Calrara.App.Droid;
using Calrara.App.Droid.Activities;
using Calrara.App.Droid.Activities.Stories;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Calrara.App.Presenters;
using Calrara.App.Models.View;
using Calrara.App.Services;
using Calrara.Sdk;
using Calrara.Sdk.Models.V1;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Calrara.Tests
{
    /// <summary>
    /// A story draft made from the upload tab's action button and edited again from its detail
    /// screen: the stored rows, the pending row of the upload list and the checks of the edit screen.
    /// </summary>
    public class StoryDraftTests : PhoneWithServer
    {
        /// <summary>
        /// The drafts of my account, with their image, video and shares.
        /// </summary>
        private (Story Story, Image Image, Video Video)[] MyDrafts()
        {
            var accountId = MyAccountId;
            using var scope = App.App.Container.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<CalraraContext>();
            // ToList comes first, so the Find calls run per story in memory rather than inside the
            // query.
            return db.Stories.Include(s => s.shares).Where(s => s.account_id == accountId).ToList()
                .Select(s => (s, db.Images.Find(s.book_image_id), db.Videos.Find(s.video_image_id))).ToArray();
        }

        /// <summary>
        /// A new draft with a title, a description, the "Hearts" frame, a cover photo, a video and
        /// a recipient, saved.
        /// </summary>
        private void SaveANewDraft()
        {
            OpenNewDraft();
            Phone.Type("title_edit_text", "The Gruffalo");
            Phone.Type("description_edit_text", "Read at bedtime");
            Phone.Tap("frame_watermark_edit_spinner");
            // Index 0 is "None" and index 2 is "Hearts", stored as "frame_hearts".
            Phone.Pick(2);
            TapAndWait("camera_button");
            TapAndWait("camera_video_shutter_release");
            TapAndWait("pick_video_button");
            TapAndWait("edit_contacts_button");
            AddARecipient();
            TapAndWait("save_button");
        }

        [Fact]
        public void ADraftSavedFromTheActionButtonIsStoredAndListedAsWaitingToUpload()
        {
            SaveANewDraft();

            Assert.IsType<MainActivity>(Phone.CurrentActivity);
            Assert.Contains("The Gruffalo", Shown("upload_item_title"));
            Assert.Contains("Waiting to upload", Shown("upload_item_status"));

            var (story, image, video) = Assert.Single(MyDrafts());
            Assert.Equal(("The Gruffalo", "Read at bedtime", "frame_hearts"), (story.title, story.description, story.frame_watermark));
            Assert.Equal(ClientStatus.CreatedOffline, story.client_status);
            Assert.True(story.ready_to_upload);
            Assert.Single(story.shares);
            // The media file names use the story id in lower case.
            Assert.EndsWith($"IMG_{story.id.ToString().ToLowerInvariant()}.jpg", image.client_path);
            Assert.EndsWith($"VID_{story.id.ToString().ToLowerInvariant()}.mp4", video.client_path);
            Assert.True(File.Exists(image.client_path) && File.Exists(video.client_path));
            // Saving leaves no temporary camera image or video behind.
            Assert.False(File.Exists(TmpFile(MediaTypes.MEDIA_TYPE_IMAGE)) || File.Exists(TmpFile(MediaTypes.MEDIA_TYPE_VIDEO)));
            // The frames the spinner offered after "None" are kept in the local table.
            using var scope = App.App.Container.CreateScope();
            // Three frames follow "None" in the spinner.
            Assert.Equal(3, scope.ServiceProvider.GetRequiredService<CalraraContext>().VideoFrames.Count());
        }

        [Fact]
        public void SaveAsksForRecipientsFirstAndRefusesABlankTitle()
        {
            OpenNewDraft();

            TapAndWait("save_button");
            // Saving with no recipients opens the contact list before any other check.
            Assert.IsType<ContactListActivity>(Phone.CurrentActivity);
            AddARecipient();
            TapAndWait("save_button");

            Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);
            Assert.Contains("error \"Please enter a title\"", Shown("title_edit_text_layout"));
            // A refused save stores no rows.
            Assert.Empty(MyDrafts());
        }

        [Fact]
        public void EditingADraftFromItsDetailScreenUpdatesTheSameRows()
        {
            SaveANewDraft();
            var before = Assert.Single(MyDrafts());

            TapAndWait("story_upload_list", 0);
            Assert.IsType<StoryUploadDetailActivity>(Phone.CurrentActivity);
            Assert.Contains("Waiting to upload", Shown("status"));
            TapAndWait("fab");
            Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);
            Assert.Contains("The Gruffalo", Shown("title_edit_text"));
            Assert.Contains("Read at bedtime", Shown("description_edit_text"));
            Assert.Contains("\"Hearts\"", Shown("frame_watermark_edit_spinner"));
            Assert.Contains("bitmap", Shown("cover_image"));
            Assert.Contains("bitmap", Shown("video_image"));

            Phone.Type("title_edit_text", "The Gruffalo's Child");
            Phone.Tap("frame_watermark_edit_spinner");
            // "None" is stored as an empty frame.
            Phone.Pick(0);
            TapAndWait("save_button");

            Assert.IsType<StoryUploadDetailActivity>(Phone.CurrentActivity);
            var (story, image, video) = Assert.Single(MyDrafts());
            // The same ids show the edit updated the stored rows rather than adding new ones.
            Assert.Equal((before.Story.id, before.Image.id, before.Video.id), (story.id, image.id, video.id));
            Assert.Equal(("The Gruffalo's Child", ""), (story.title, story.frame_watermark));
            Assert.Equal(ClientStatus.CreatedOffline, story.client_status);
            Assert.True(story.ready_to_upload);
        }

        /// <summary>
        /// This view only records the loaded story and the last error detail.
        /// </summary>
        private class EditView : IStoryEditView
        {
            public StoryDetailsModel Story;
            public string Error;
            public void OnError(int messageId, string messageDetail) => Error = messageDetail;
            public void OnLoading(bool loading) { }
            public void OnSaving(bool saving) { }
            public void OnDataLoaded(StoryDetailsModel story, List<VideoFrame> videoFrames) => Story = story;
            public void OnSaveComplete(bool isNewStory) { }
        }

        [Fact]
        public async Task ANewStorySavedTwiceByOnePresenterUpdatesItsRows()
        {
            SignIn();
            var view = new EditView();
            using var presenter = new StoryEditPresenter(null);
            await presenter.AttachViewAsync(view);
            view.Story.title = "The Gruffalo";
            view.Story.shares = new List<ShareModel>();
            await presenter.SaveAsync(view.Story);
            view.Story.title = "The Gruffalo's Child";
            // The second save by the same presenter must update the row made by the first, so one
            // draft remains.
            await presenter.SaveAsync(view.Story);

            Assert.Null(view.Error);
            Assert.Equal("The Gruffalo's Child", Assert.Single(MyDrafts()).Story.title);
        }

        [Fact]
        public void TheDetailScreenStaysOnTheDraftSwipedToAfterItsEditScreen()
        {
            SaveANewDraft();
            Phone.Tap("fab");
            // A second draft is saved here, so the detail pager has two pages.
            Phone.Pick(1);
            Phone.RunUntilIdle();
            Phone.Type("title_edit_text", "Room on the Broom");
            TapAndWait("edit_contacts_button");
            TapAndWait("recycler_view", 0);
            TapAndWait("DoneButton");
            TapAndWait("save_button");

            TapAndWait("story_upload_list", 0);
            TapAndWait("viewpager", 1);
            TapAndWait("fab");
            TapAndWait("save_button");

            // After the edit screen saves, the pager must stay on the swiped-to page.
            Assert.Contains("page 2 of 2", Shown("viewpager"));
            Assert.Contains("Room on the Broom", Shown("title"));
        }

        [Fact]
        public void ADraftWhoseVideoCannotBeDecodedShowsItsDetailWithoutAVideoThumbnail()
        {
            SaveANewDraft();
            var (story, _, video) = Assert.Single(MyDrafts());
            var thumbnail = CameraHelperStatic.GetTmpOutputImageFilePath(story.id.ToString(), MediaTypes.MEDIA_TYPE_VIDEO_THUMBNAIL);
            // An empty file cannot be decoded as a video.
            File.WriteAllBytes(video.client_path, Array.Empty<byte>());
            // With its thumbnail gone, the detail screen has to try to make one from the video,
            // and it must make none.
            File.Delete(thumbnail);

            TapAndWait("story_upload_list", 0);

            Assert.IsType<StoryUploadDetailActivity>(Phone.CurrentActivity);
            Assert.False(File.Exists(thumbnail));
        }

        [Fact]
        public void BackWithUnsavedChangesAsksAndOkDiscardsTheDraftsFiles()
        {
            OpenNewDraft();
            TapAndWait("camera_button");
            TapAndWait("camera_video_shutter_release");

            Phone.Back();
            Assert.Equal("Unsaved changes", Phone.Dialog.Title);
            PressAndWait("Cancel");
            Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);
            // Cancel keeps the captured photo.
            Assert.True(File.Exists(TmpFile(MediaTypes.MEDIA_TYPE_IMAGE)));

            Phone.Back();
            PressAndWait("OK");
            Assert.IsType<MainActivity>(Phone.CurrentActivity);
            // OK removes both the photo and its thumbnail and clears the shared edit model.
            Assert.False(File.Exists(TmpFile(MediaTypes.MEDIA_TYPE_IMAGE)) || File.Exists(TmpFile(MediaTypes.MEDIA_TYPE_IMAGE_THUMBNAIL)));
            Assert.Null(App.App.EditStoryDetailModel);
            Assert.Empty(MyDrafts());
        }

        [Fact]
        public void TheFrameListKeepsAStoredFrameTheServerListsInOtherCaseAndDropsOneItNoLongerLists()
        {
            using (var scope = App.App.Container.CreateScope())
            {
                var db = scope.ServiceProvider.GetRequiredService<CalraraContext>();
                // The server lists this frame in other case, so it is kept.
                db.VideoFrames.Add(new VideoFrame { id = Guid.NewGuid(), name = "hearts", frame_watermark = "frame_hearts" });
                // The server no longer lists this frame, so it is dropped.
                db.VideoFrames.Add(new VideoFrame { id = Guid.NewGuid(), name = "Moons", frame_watermark = "frame_moons" });
                db.SaveChanges();
            }

            OpenNewDraft();

            // The four entries are "None" plus the three frames.
            Assert.Contains("of 4 entries", Shown("frame_watermark_edit_spinner"));
            using (var scope = App.App.Container.CreateScope())
            {
                Assert.Equal(new[] { "frame_flag", "frame_hearts", "frame_stars" },
                    scope.ServiceProvider.GetRequiredService<CalraraContext>().VideoFrames.Select(f => f.frame_watermark).OrderBy(w => w));
            }
        }

        [Fact]
        public async Task UpdatingAStoryImageOrVideoRowStoresItsFieldsAndUploadFlag()
        {
            SignIn();
            var accountId = MyAccountId;
            var (images, videos) = (App.App.Container.GetService<ImageService>(), App.App.Container.GetService<VideoService>());
            var image = await images.CreateImageModelAsync(new ImageClientModel { id = Guid.NewGuid(), account_id = accountId });
            var video = await videos.CreateVideoAsync(new VideoClientModel { id = Guid.NewGuid(), account_id = accountId });
            var stories = App.App.Container.GetService<StoryService>();
            var story = await stories.CreateStoryAsync(new StoryModel { id = Guid.NewGuid(), account_id = accountId, title = "The Gruffalo" });

            // The true flag is what sets ready_to_upload on the row.
            await images.UpdateImageAsync(new Image { id = image.id, account_id = accountId, client_path = "IMG_1.jpg" }, true);
            await videos.UpdateVideoAsync(new Video { id = video.id, account_id = accountId, client_path = "VID_1.mp4" }, true);
            await stories.UpdateStoryAsync(new Story { id = story.id, account_id = accountId, title = "The Gruffalo's Child" }, true);

            using var scope = App.App.Container.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<CalraraContext>();
            Assert.Equal(("IMG_1.jpg", true), (db.Images.Find(image.id).client_path, db.Images.Find(image.id).ready_to_upload));
            Assert.Equal(("VID_1.mp4", true), (db.Videos.Find(video.id).client_path, db.Videos.Find(video.id).ready_to_upload));
            Assert.Equal("The Gruffalo's Child", db.Stories.Find(story.id).title);
        }

        [Fact]
        public void ALoadErrorShowsTheErrorDialogWhoseOkClosesTheScreen()
        {
            SignIn();
            TapAndWait("tabs", 2);
            // The server stops after the tab shows, so only the edit screen's load fails.
            Server.StopAsync().GetAwaiter().GetResult();

            Phone.Tap("fab");
            Phone.Pick(1);
            Phone.RunUntilIdle();
            Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);
            Assert.Equal("Unable to load the story", Phone.Dialog.Title);
            PressAndWait("OK");

            Assert.IsType<MainActivity>(Phone.CurrentActivity);
        }
    }
}
