/*
 * Answers the core's connectivity questions from the NetworkInfo of the active network.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Calrara.App.Helpers;

namespace Calrara.App.Droid.Helpers
{
    /// <summary>
    /// Reads the active network from the ConnectivityManager on every call.
    /// </summary>
    public class NetworkHelper : INetworkHelper
    {
        private static NetworkInfo ActiveNetwork =>
            ((ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo;

        /// <summary>
        /// No active network gives null, and null == true is false.
        /// </summary>
        public bool IsInternetConnected => ActiveNetwork?.IsConnected == true;

        /// <summary>
        /// The property pattern fails on null as well, so no network, a network not yet connected
        /// or one of another type all give false.
        /// </summary>
        public bool IsMobileConnection => ActiveNetwork is { IsConnected: true } network && network.Type == ConnectivityType.Mobile;

        public bool IsWifiConnected => ActiveNetwork is { IsConnected: true } network && network.Type == ConnectivityType.Wifi;
    }
}
