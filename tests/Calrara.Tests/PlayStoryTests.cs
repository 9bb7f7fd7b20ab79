using Calrara.App.Droid.Activities.Cam;
using Xunit;

namespace Calrara.Tests
{
    /// <summary>
    /// The spotlight story of the server's seed, downloaded with its book and played.
    /// </summary>
    public class PlayStoryTests : PhoneWithServer
    {
        private const string StoryId = "c1d2e3f4-a5b6-4c7d-8e9f-0a1b2c3d4e41";

        [Fact]
        public void ADownloadedStoryPlaysWithItsBookBeside()
        {
            SignIn();
            TapAndWait("tabs", 1);
            TapAndWait("simple_story_list", 0, "btnDownload");
            TapAndWait("simple_story_list", 0, "btnDownload");

            Assert.IsType<VideoPlaybackActivity>(Phone.CurrentActivity);
            Assert.Contains("The Old Tower", Shown("reader_view"));
            TapAndWait("video_start_button");
            Assert.Contains($"VID_{StoryId}.mp4 1000/1000 ms", Shown("surface_view"));

            TapAndWait("nextpageButton");
            Assert.Contains("The Storm", Shown("reader_view"));

            // Back from another app the book opens again; a tap turns one page, and the fullscreen
            // button hides the book.
            Phone.Away();
            Phone.RunUntilIdle();
            Assert.Contains("The Old Tower", Shown("reader_view"));
            TapAndWait("nextpageButton");
            Assert.Contains("The Storm", Shown("reader_view"));
            TapAndWait("video_fullscreen_button");
            Assert.Null(Phone.Find("reader_view"));
        }
    }
}
