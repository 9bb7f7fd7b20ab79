/*
 * Playback presenter contract that covers video preparation and an EPUB reader lifecycle: create
 * it from a file path, read pages, and destroy it.
 */
using System;
using System.Threading.Tasks;

namespace Calrara.App.Presenters
{
    public interface IVideoPlaybackPresenter : IPresenter<IVideoPlaybackView>, IDisposable
    {
        Task VideoPreparedAsync();
        void CreateEPubReader(string filePath);
        void DestroyEPubReader();
        void ReadCurrentEPubPage();
        void ReadNextEPubPage();
        void ReadPreviousEPubPage();
    }
}
