using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Helpers;
using Calrara.App.Services;

namespace Calrara.App.Presenters
{
    /// <summary>
    /// The presenter of the video trim screen. It trims the video the screen plays: the draft's
    /// temporary video, else the story's.
    /// </summary>
    public class VideoEditPresenter : Presenter<IVideoEditView>, IVideoEditPresenter
    {
        private const string TAG = "CALRARA VideoEditPresenter";
        private const string TMP_ID = "tmp";

        private readonly ILog _log;
        private readonly ICameraHelper _cameraHelper;
        private readonly string _storyId;
        private bool _loading;
        private bool _saving;

        public VideoEditPresenter(string storyId)
        {
            _storyId = storyId;
            _log = App.Container.GetService<ILog>();
            _cameraHelper = App.Container.GetService<ICameraHelper>();
        }

        public override async Task AttachViewAsync(IVideoEditView view)
        {
            await base.AttachViewAsync(view);

            // Loading lasts until the player reports the video prepared.
            View.OnLoading(_loading = true);
        }

        /// <summary>
        /// No trim range is kept, so the whole clip (-1, -1) is handed to the view.
        /// </summary>
        public void VideoPrepared(long videoLegthMillis)
        {
            if (_loading)
                View?.OnLoading(_loading = false);

            if (videoLegthMillis <= 0)
            {
                _log.Error(TAG, "The video has no length");
                View?.OnError((int)StringEnum.video_edit_load_error);
                return;
            }

            View?.OnDataLoaded(-1, -1);
        }

        /// <summary>
        /// Trims the video to the range and puts the trimmed file in its place, with a new
        /// thumbnail.
        /// </summary>
        public async Task TrimAndSaveTrimPositionsAsync(int startMillis, int endMillis)
        {
            try
            {
                View?.OnSaving(_saving = true);

                var id = File.Exists(_cameraHelper.GetTmpOutputImageFilePath(MediaType.TypeVideo)) ? TMP_ID : _storyId;
                var videoPath = _cameraHelper.GetTmpOutputImageFilePath(id, MediaType.TypeVideo);
                if (_cameraHelper.GetVideoLength(id) <= 0)
                {
                    _log.Error(TAG, "No video to trim at " + videoPath);
                    View?.OnError((int)StringEnum.video_edit_load_error);
                    return;
                }

                var trimmedPath = await _cameraHelper.TrimVideoAsync(startMillis, endMillis, videoPath);
                // A failed trim returns no path, or a path with no file or an empty one there.
                if (!File.Exists(trimmedPath) || new FileInfo(trimmedPath).Length == 0)
                    throw new InvalidDataException("The trim wrote no video");

                File.Move(trimmedPath, videoPath, true);
                _cameraHelper.CreateVideoThumbNail(id);
            }
            catch (Exception ex)
            {
                _log.Error(TAG, "Trim error: " + ex.Message);
                View?.OnError((int)StringEnum.error_cant_create_video);
            }
            finally
            {
                if (_saving)
                    View?.OnSaving(_saving = false);
            }
        }
    }
}
