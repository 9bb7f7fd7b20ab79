/*
 * Declares contact-view callbacks for errors, loading and saving flags, a loaded account id
 * string, and save completion.
 */
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public interface IContactView : IView
    {
        void OnError(int messageId, string messageDetail);
        void OnLoading(bool loading);
        void OnSaving(bool saving);
        void OnDataLoaded(string accountId);
        void OnSaveComplete();
    }
}
