using System;
using System.Threading.Tasks;

namespace Calrara.App.Presenters
{
    /// <summary>
    /// The presenter of the playback screen, for its story. Playback and the book reader belong
    /// to the playback job and are not written here.
    /// </summary>
    public class VideoPlaybackPresenter : Presenter<IVideoPlaybackView>, IVideoPlaybackPresenter
    {
        private readonly string _storyId;

        public VideoPlaybackPresenter(string storyId)
        {
            _storyId = storyId;
        }

        public Task VideoPreparedAsync() => throw new NotImplementedException();

        public void CreateEPubReader(string filePath) => throw new NotImplementedException();

        public void DestroyEPubReader() => throw new NotImplementedException();

        public void ReadCurrentEPubPage() => throw new NotImplementedException();

        public void ReadNextEPubPage() => throw new NotImplementedException();

        public void ReadPreviousEPubPage() => throw new NotImplementedException();
    }
}
