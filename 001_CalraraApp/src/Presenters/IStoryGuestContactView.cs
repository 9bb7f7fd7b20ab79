/*
 * View callbacks that pair with the guest contact presenter: errors, a saving flag, completion
 * carrying an account id, and a refreshed contact list.
 */
using System.Collections.Generic;

using Calrara.App.Models;

namespace Calrara.App.Presenters
{
    public interface IStoryGuestContactView : IView
    {
        void OnError(int messageId, string messageDetail);
        void OnSaving(bool saving);
        void OnSaveComplete(string accountId);
        void OnContactsUpdated(List<Contact> contacts);
    }
}
