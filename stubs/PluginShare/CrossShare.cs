// Stand-in for the Plugin.Share package, which no registry here serves. It holds only the member
// the app calls, and for now records the URL instead of opening a browser.
using System.Threading.Tasks;

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static Share Current { get; } = new Share();
    }

    public class Share
    {
        /// <summary>
        /// The URL of the last OpenBrowser call.
        /// </summary>
        public string LastUrl { get; private set; }

        public Task<bool> OpenBrowser(string url)
        {
            LastUrl = url;
            return Task.FromResult(true);
        }
    }
}
