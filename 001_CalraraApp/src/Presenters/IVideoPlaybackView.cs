/*
 * Playback screen callbacks; OnEPubPageRead passes page content together with a base URL string.
 */
namespace Calrara.App.Presenters
{
    public interface IVideoPlaybackView : IView
    {
        void OnError(int messageId);
        void OnLoading(bool loading);
        void OnDataLoaded();
        void OnEPubPageRead(string data, string baseUrl);
    }
}
