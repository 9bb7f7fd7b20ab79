/*
 * Declares contact-list callbacks: errors with an id and detail text, a loading flag, and the
 * loaded app-model contacts.
 */
using System.Collections.Generic;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public interface IContactListView : IView
    {
        void OnError(int messageId, string messageDetail);
        void OnLoading(bool loading);
        void OnDataLoaded(List<Models.Contact> contacts);
    }
}
