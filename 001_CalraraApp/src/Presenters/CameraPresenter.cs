/*
 * Drives a camera screen that can also show e-book pages. Attaching shows the loading indicator
 * while the view starts its preview, and detaching stops the preview and resets the loading and
 * recording flags. RecordAsync starts or stops recording depending on _isRecording; stopping also
 * builds a video thumbnail on a worker thread and then finishes the screen. The e-book side keeps
 * at most one EPubService, and every page it returns goes through DisplayPage to the view along
 * with the service's asset path.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Helpers;
using Calrara.App.Services;

namespace Calrara.App.Presenters
{
    public class CameraPresenter : Presenter<ICameraView>, ICameraPresenter
    {
        private const string TAG = "CALRARA " + nameof(CameraPresenter);
        private readonly ILog _log;
        private readonly ICameraHelper _cameraHelper;
        private EPubService _ePubService;
        /// <summary>
        /// True only while the view has been told to show its loading indicator, so the finally
        /// block and DetachView hide an indicator only when one is on.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Decides whether the next RecordAsync call starts or stops recording; it turns true only
        /// after the view reports a successful start.
        /// </summary>
        private bool _isRecording;

        public CameraPresenter()
        {
            _log = App.Container.GetService<ILog>();
            _cameraHelper = App.Container.GetService<ICameraHelper>();
        }

        #region Events

        public override async Task AttachViewAsync(ICameraView view)
        {
            try
            {
                await base.AttachViewAsync(view);

                // The assignment sets the flag and passes the same true value to the view in one
                // step.
                View.OnLoading(_loading = true);

                await View.StartPreviewAsync();
            }
            catch (Exception ex)
            {
                _log.Error(TAG, "Camera attach error: " + ex.Message);
                View?.OnError((int)StringEnum.error_camera_attach);
            }
            finally
            {
                // The finally block runs after success and after an error, so the indicator is
                // hidden exactly once; View may already be null if the screen was detached
                // meanwhile.
                if (_loading)
                {
                    View?.OnLoading(_loading = false);
                }
            }
        }

        public override void DetachView()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(CameraPresenter));

            if (View != null)
            {
                View.StopPreview();

                if (_loading)
                {
                    View.OnLoading(false);
                }
            }

            // The flags are reset even when no view was attached, so a later attach starts with no
            // indicator or recording state.
            _loading = false;
            _isRecording = false;

            base.DetachView();
        }

        #endregion

        public async Task RecordAsync()
        {
            try
            {
                if (_isRecording)
                {
                    View?.ShowRecording(false);

                    // The flag is cleared before the stop work is awaited.
                    _isRecording = false;

                    // Stopping the recorder and writing the thumbnail run on a thread-pool thread,
                    // and FinishActivity runs only after both are done.
                    await Task.Run(() =>
                    {
                        View?.StopRecording();
                        _cameraHelper.CreateVideoThumbNail("tmp");
                    });

                    View?.FinishActivity();
                }
                else
                {
                    // The boolean from StartRecordingAsync picks the branch; false reports the
                    // start error and leaves _isRecording false.
                    if (await View?.StartRecordingAsync())
                    {
                        View?.ShowRecording(true);
                        _isRecording = true;
                    }
                    else
                    {
                        View?.OnError((int)StringEnum.error_camera_start_recording);
                    }
                }
           
            }
            catch (Exception ex)
            {
                // Exceptions from either branch are only logged; the view gets no error code here.
                _log.Error(TAG, "Failed to start recording: " + ex.Message);
            }
        }

        public Task SwapCameras()
        {
            return ToggleCameras();
        }

        private async Task ToggleCameras()
        {
            try
            {
                await View?.ToggleCamerasAsync();
            }
            catch (Exception ex)
            {
                _log.Error(TAG, "Failed to toggle cameras: " + ex.Message);
            }
        }

        public void CreateEPubReader(String filePath)
        {
            // A reader that already exists wins, even if filePath differs; DestroyEPubReader must
            // run first to open another book.
            if (_ePubService != null)
                return;

            _ePubService = new EPubService(filePath);

            DisplayPage(_ePubService?.LoadBook());
        }

        public void DestroyEPubReader()
        {
            if (_ePubService == null)
                return;

            _ePubService.CloseBook();
            // With the field cleared, the page-read methods pass null to DisplayPage and show
            // nothing until a new reader is created.
            _ePubService = null;
        }

        public void ReadNextEPubPage()
        {
            DisplayPage(_ePubService?.ReadNextPage());
        }

        public void ReadPreviousEPubPage()
        {
            DisplayPage(_ePubService?.ReadPreviousPage());
        }

        public void ReadCurrentEPubPage()
        {
            DisplayPage(_ePubService?.ReadCurrentPage());
        }

        private void DisplayPage(string page)
        {
            // Null, empty or whitespace-only pages are dropped, so the view never receives a blank
            // page, and a missing reader never reaches GetAssetPath.
            if (String.IsNullOrWhiteSpace(page))
                return;

            var currentPath = _ePubService.GetAssetPath();
            View?.OnEPubPageRead(page, currentPath);
        }
    }
}
