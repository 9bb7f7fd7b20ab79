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

        private string Shown(string id) => Phone.Describe(Phone.Find(id));

        [Fact]
        public void ADownloadedStoryPlaysWithItsBookBeside()
        {
            SignIn();
            Phone.Tap("tabs", 1);
            Phone.RunUntilIdle();
            Phone.Tap("simple_story_list", 0, "btnDownload");
            Phone.RunUntilIdle();
            Phone.Tap("simple_story_list", 0, "btnDownload");
            Phone.RunUntilIdle();

            Assert.IsType<VideoPlaybackActivity>(Phone.CurrentActivity);
            Assert.Contains("The Old Tower", Shown("reader_view"));
            Phone.Tap("video_start_button");
            Phone.RunUntilIdle();
            Assert.Contains($"VID_{StoryId}.mp4 1000/1000 ms", Shown("surface_view"));

            Phone.Tap("nextpageButton");
            Phone.RunUntilIdle();
            Assert.Contains("The Storm", Shown("reader_view"));
        }
    }
}
