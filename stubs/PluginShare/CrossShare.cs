// Stand-in for the Plugin.Share package, which no registry here serves. It holds only the member
// the app calls and, as the plug-in does on Android, opens the URL with an ActionView intent,
// here on the stand-in phone's browser (stubs/Android).
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static Share Current { get; } = new Share();
    }

    public class Share
    {
        public Task<bool> OpenBrowser(string url)
        {
            Application.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
            return Task.FromResult(true);
        }
    }
}
