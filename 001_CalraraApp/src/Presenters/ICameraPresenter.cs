/*
 * Defines the camera-facing and photo/video mode choices, and a presenter that records and swaps
 * cameras asynchronously. The presenter also runs an ePub reader, created from a file path, read
 * by current, next or previous page, and destroyed.
 */
using System.Threading.Tasks;

namespace Calrara.App.Presenters
{
    public enum CameraFacingSelection
    {
        Default,
        Front,
        Back
    }

    public enum CameraMode
    {
        Photo,
        Video
    }

    public interface ICameraPresenter : IPresenter<ICameraView>
    {
        Task RecordAsync();
        Task SwapCameras();
        void CreateEPubReader(string filePath);
        void DestroyEPubReader();
        void ReadCurrentEPubPage();
        void ReadNextEPubPage();
        void ReadPreviousEPubPage();
    }
}
