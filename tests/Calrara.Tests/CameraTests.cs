using System;
using System.IO;
using Android.Widget;
using Calrara.App.Droid.Activities.Cam;
using Calrara.App.Droid.Activities.Stories;
using Calrara.App.Helpers;
using Calrara.App.Services;
using Xunit;

namespace Calrara.Tests
{
    /// <summary>
    /// The camera from a new draft: the cover photo, the video through the help screens, and
    /// trimming it.
    /// </summary>
    public class CameraTests : PhoneWithServer
    {
        [Fact]
        public void TheShutterTakesTheCoverPhotoAndTheDraftShowsIt()
        {
            OpenNewDraft();

            TapAndWait("camera_button");
            Assert.IsType<CameraActivity>(Phone.CurrentActivity);
            // For the cover photo a single shutter tap takes the picture and returns to the draft.
            TapAndWait("camera_video_shutter_release");

            Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);
            Assert.True(File.Exists(TmpFile(MediaTypes.MEDIA_TYPE_IMAGE)));
            Assert.True(File.Exists(TmpFile(MediaTypes.MEDIA_TYPE_IMAGE_THUMBNAIL)));
            Assert.Contains("bitmap", Phone.Describe(Phone.Find("cover_image")));
            Assert.Null(Phone.Find("capture_book_text"));
        }

        [Fact]
        public void AfterAVisitToAnotherAppTheCameraSwitchesAndTakesThePhoto()
        {
            OpenNewDraft();
            TapAndWait("camera_button");
            // Going away and letting the phone run until idle finishes the lifecycle callbacks
            // before the camera is switched.
            Phone.Away();
            Phone.RunUntilIdle();

            TapAndWait("camera_front_back_button");
            TapAndWait("camera_video_shutter_release");

            Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);
            Assert.Contains("bitmap", Phone.Describe(Phone.Find("cover_image")));
        }

        [Fact]
        public void AVideoRecordedThroughTheHelpScreensBecomesTheDraftsVideo()
        {
            OpenNewDraft();

            TapAndWait("video_button");
            Assert.IsType<CameraHelpActivity>(Phone.CurrentActivity);
            TapAndWait("tripod_help_continue_button");
            TapAndWait("camera_rotation_help_continue_button");
            Assert.IsType<CameraActivity>(Phone.CurrentActivity);
            // Two taps are needed on the video path: the first starts recording and the second
            // stops it and returns to the draft.
            TapAndWait("camera_video_shutter_release");
            TapAndWait("camera_video_shutter_release");

            Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);
            Assert.True(new FileInfo(TmpFile(MediaTypes.MEDIA_TYPE_VIDEO)).Length > 0);
            Assert.True(File.Exists(TmpFile(MediaTypes.MEDIA_TYPE_VIDEO_THUMBNAIL)));
            Assert.Contains("bitmap", Phone.Describe(Phone.Find("video_image")));
            Assert.NotNull(Phone.Find("video_edit_button"));
            Assert.Null(Phone.Find("record_video_text"));
        }

        [Fact]
        public void TheHelpIsSkippedOnlyOnceDontShowAgainWasTicked()
        {
            OpenNewDraft();

            // Passing through unticked first shows that the help comes back; only the ticked pass
            // stores DontShowHelp.
            foreach (var tick in new[] { false, true })
            {
                TapAndWait("video_button");
                Assert.IsType<CameraHelpActivity>(Phone.CurrentActivity);
                Phone.Check("dont_show_again_checkbox", tick);
                TapAndWait("tripod_help_continue_button");
                TapAndWait("camera_rotation_help_continue_button");
                Assert.IsType<CameraActivity>(Phone.CurrentActivity);
                Phone.Back();
                Phone.RunUntilIdle();
                Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);
            }

            // The stored value is the string "true", read by blocking on the store's task.
            Assert.Equal("true", KeyValueStoreFactory.EditGroup("CalraraPrefs").GetAsync("DontShowHelp").Result);
            TapAndWait("video_button");
            Assert.IsType<CameraActivity>(Phone.CurrentActivity);
        }

        [Fact]
        public void ClippingPutsTheTrimmedVideoInTheDraftVideosPlaceAndCancelKeepsIt()
        {
            OpenNewDraft();
            TapAndWait("pick_video_button");
            var video = TmpFile(MediaTypes.MEDIA_TYPE_VIDEO);
            // A fixed past write time, so any rewrite of the file shows up as a later time.
            var before = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(video, before);

            TapAndWait("video_edit_button");
            Assert.IsType<VideoEditActivity>(Phone.CurrentActivity);
            // The picked clip runs 5000 ms.
            Assert.Equal(5000, Assert.IsType<VideoView>(Phone.Find("videoView")).Duration);
            // The start marker to 3 s, the end one to 4 s of the 5 s clip.
            Phone.Drag("slider_main", 0, 600);
            Phone.Drag("slider_main", 1000, 800);
            Phone.RunUntilIdle();

            TapAndWait("clip_button");
            Assert.Equal("Clip video", Phone.Dialog.Title);
            PressAndWait("Cancel");
            Assert.IsType<VideoEditActivity>(Phone.CurrentActivity);
            // Cancel leaves the file untouched: its write time is still the fixed one.
            Assert.Equal(before, File.GetLastWriteTimeUtc(video));

            TapAndWait("clip_button");
            PressAndWait("Clip");

            Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);
            // Clipping rewrites the draft's video in place, so the same path gets a later write
            // time.
            Assert.True(File.GetLastWriteTimeUtc(video) > before);
            // The trimmed copy, for example video.mp4 beside video_trimmed.mp4, is not left behind
            // once it has replaced the video.
            Assert.False(File.Exists(Path.ChangeExtension(video, null) + "_trimmed.mp4"));
            TapAndWait("video_edit_button");
            // From 3 s to 4 s leaves 4000 - 3000 = 1000 ms.
            Assert.Equal(1000, Assert.IsType<VideoView>(Phone.Find("videoView")).Duration);
        }

        [Fact]
        public void AVideoThatCannotBeDecodedShowsAsNoVideoAndLeavesNoThumbnail()
        {
            OpenNewDraft();
            TapAndWait("pick_video_button");
            // An empty file cannot be decoded, and the thumbnail is removed so the test can see
            // whether it comes back.
            File.WriteAllBytes(TmpFile(MediaTypes.MEDIA_TYPE_VIDEO), Array.Empty<byte>());
            File.Delete(TmpFile(MediaTypes.MEDIA_TYPE_VIDEO_THUMBNAIL));

            // After the visit away, the draft shows again with the empty file in place of its
            // video.
            Phone.Away();
            Phone.RunUntilIdle();

            Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);
            Assert.NotNull(Phone.Find("record_video_text"));
            Assert.False(File.Exists(TmpFile(MediaTypes.MEDIA_TYPE_VIDEO_THUMBNAIL)));
        }

        [Fact]
        public void AVideoWithNoLengthShowsTheLoadErrorInsteadOfTheRange()
        {
            OpenNewDraft();
            TapAndWait("pick_video_button");
            // Three bytes give no duration, so the edit screen shows the load error and no range
            // slider.
            File.WriteAllBytes(TmpFile(MediaTypes.MEDIA_TYPE_VIDEO), new byte[] { 1, 2, 3 });

            TapAndWait("video_edit_button");

            Assert.IsType<VideoEditActivity>(Phone.CurrentActivity);
            Assert.Equal("Unable to load the video", Phone.Snackbar);
            Assert.Null(Phone.Find("slider_main"));
        }
    }
}
