using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Helpers;
using Calrara.App.Services;

namespace Calrara.App.Presenters
{
    /// <summary>
    /// Presenter of the playback screen of a downloaded story. When the download brought the
    /// story's e-book as well, the book is opened on attach and its pages are read beside the video.
    /// </summary>
    public class VideoPlaybackPresenter : Presenter<IVideoPlaybackView>, IVideoPlaybackPresenter
    {
        private const string TAG = "CALRARA " + nameof(VideoPlaybackPresenter);
        private readonly ILog _log;
        private readonly ICameraHelper _cameraHelper;
        private readonly string _storyId;
        private EPubService _ePubService;
        private bool _loading;

        public VideoPlaybackPresenter(string storyId)
        {
            _storyId = storyId;
            _log = App.Container.GetService<ILog>();
            _cameraHelper = App.Container.GetService<ICameraHelper>();
        }

        /// <summary>
        /// Loading lasts until the video is prepared. A rotation attaches again with the book still
        /// open, and the open book is kept.
        /// </summary>
        public override async Task AttachViewAsync(IVideoPlaybackView view)
        {
            try
            {
                await base.AttachViewAsync(view);

                View.OnLoading(_loading = true);

                var bookPath = _cameraHelper.GetTmpOutputImageFilePath(_storyId, MediaTypes.MEDIA_TYPE_E_BOOK);
                if (File.Exists(bookPath))
                {
                    CreateEPubReader(bookPath);
                }
            }
            catch (Exception ex)
            {
                _log.Error(TAG, "Playback attach error: " + ex.Message);
                View?.OnError((int)StringEnum.story_video_load_error);
            }
        }

        public Task VideoPreparedAsync()
        {
            if (_loading)
            {
                View?.OnLoading(_loading = false);
            }
            View?.OnDataLoaded();
            return Task.CompletedTask;
        }

        public void CreateEPubReader(string filePath)
        {
            if (_ePubService != null)
                return;

            _ePubService = new EPubService(filePath);
            ShowPage(_ePubService.LoadBook());
        }

        public void DestroyEPubReader()
        {
            _ePubService?.CloseBook();
            _ePubService = null;
        }

        public void ReadCurrentEPubPage() => ShowPage(_ePubService?.ReadCurrentPage());

        public void ReadNextEPubPage() => ShowPage(_ePubService?.ReadNextPage());

        public void ReadPreviousEPubPage() => ShowPage(_ePubService?.ReadPreviousPage());

        /// <summary>
        /// No page (no book open, or past either end of the book) leaves the shown page as it is.
        /// </summary>
        private void ShowPage(string page)
        {
            if (!String.IsNullOrWhiteSpace(page))
            {
                View?.OnEPubPageRead(page, _ePubService.GetAssetPath());
            }
        }
    }
}
