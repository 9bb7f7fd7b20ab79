/*
 * Declares help-view callbacks: errors, showing a page, StartVideoIntent, and finishing.
 */
namespace Calrara.App.Presenters
{
    public interface ICameraHelpView : IView
    {
        void OnError(int messageId);
        void ShowHelp(int page);
        void StartVideoIntent();
        void HelpDone();
    }
}
