/*
 * Trim screen callbacks; OnDataLoaded delivers the start and end positions in milliseconds.
 */
namespace Calrara.App.Presenters
{
    public interface IVideoEditView : IView
    {
        void OnError(int messageId);
        void OnSaving(bool saving);
        void OnLoading(bool loading);
        void OnDataLoaded(int startMillis, int endMillis);
    }
}
