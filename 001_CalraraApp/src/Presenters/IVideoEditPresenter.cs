/*
 * Video trim presenter contract: VideoPrepared receives the clip length in milliseconds as a long,
 * while trim bounds are int milliseconds.
 */
using System;
using System.Threading.Tasks;

namespace Calrara.App.Presenters
{
    public interface IVideoEditPresenter : IPresenter<IVideoEditView>, IDisposable
    {
        Task TrimAndSaveTrimPositionsAsync(int startMillis, int endMillis);
        void VideoPrepared(long videoLegthMillis);
    }
}
