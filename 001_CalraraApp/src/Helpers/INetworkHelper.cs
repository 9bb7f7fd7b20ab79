/*
 * Exposes read-only flags for internet, mobile and Wi-Fi connectivity.
 */
namespace Calrara.App.Helpers
{
    public interface INetworkHelper
    {
        bool IsInternetConnected { get; }
        bool IsMobileConnection { get; }
        bool IsWifiConnected { get; }
    }
}
