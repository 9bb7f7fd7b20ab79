/*
 * Declares a help presenter with a per-page callback and an asynchronous finish taking a
 * dontShowAgain flag.
 */
using System.Threading.Tasks;

namespace Calrara.App.Presenters
{
    public interface ICameraHelpPresenter : IPresenter<ICameraHelpView>
    {
        Task HelpDone(bool dontShowAgain);
        void PageDone(int page);
    }
}
