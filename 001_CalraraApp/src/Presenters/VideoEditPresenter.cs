using System;
using System.Threading.Tasks;

namespace Calrara.App.Presenters
{
    /// <summary>
    /// The presenter of the video trim screen, for its story. The trim itself belongs to the
    /// camera job and is not written here.
    /// </summary>
    public class VideoEditPresenter : Presenter<IVideoEditView>, IVideoEditPresenter
    {
        private readonly string _storyId;

        public VideoEditPresenter(string storyId)
        {
            _storyId = storyId;
        }

        public void VideoPrepared(long videoLegthMillis) => throw new NotImplementedException();

        public Task TrimAndSaveTrimPositionsAsync(int startMillis, int endMillis) => throw new NotImplementedException();
    }
}
