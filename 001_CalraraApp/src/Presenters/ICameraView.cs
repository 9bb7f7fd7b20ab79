/*
 * Declares camera-view operations: preview and recording start asynchronously and report a bool,
 * while stopping is synchronous. It also covers loading, errors, camera toggling, and ePub page
 * data with a base URL.
 */
using System.Threading.Tasks;

namespace Calrara.App.Presenters
{
    public interface ICameraView : IView
    {
        void OnError(int messageId);
        void OnLoading(bool loading);
        Task<bool> StartPreviewAsync();
        void StopPreview();
        Task<bool> StartRecordingAsync();
        void StopRecording();
        void FinishActivity();
        void ShowRecording(bool on);
        Task ToggleCamerasAsync();
        void OnEPubPageRead(string data, string baseUrl);
    }
}
