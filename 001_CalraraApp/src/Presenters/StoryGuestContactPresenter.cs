/*
 * Collects contacts for a guest and saves them under a new guest account. ContactAdded keeps the
 * contacts in memory and pushes the whole list to the view. SaveAsync then creates a local guest
 * account whose parent is the signed-in account from the "CalraraPrefs" store. It stores each
 * collected contact under that guest account and returns the new account id to the view through
 * OnSaveComplete.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Calrara.App.Services;

namespace Calrara.App.Presenters
{
    // This is a glorified list presenter which will help make the account parent_id
    public class StoryGuestContactPresenter : Presenter<IStoryGuestContactView>, IStoryGuestContactPresenter
    {
        private const string TAG = "CALRARA StoryGuestContactPresenter";

        /// <summary>
        /// Set while a save is in progress, so that repeated SaveAsync calls return early and the
        /// view's saving indicator is turned off exactly once.
        /// </summary>
        private bool _saving;

        private readonly ILog _log;
        /// <summary>
        /// Contacts gathered through ContactAdded; they are stored only when SaveAsync runs.
        /// </summary>
        private List<Contact> _contacts;

        public StoryGuestContactPresenter()
        {
            _log = App.Container.GetService<ILog>();
            _contacts = new List<Contact>();
        }

        public override async Task AttachViewAsync(IStoryGuestContactView view)
        {
            try
            {
                await base.AttachViewAsync(view);
            }
            catch (Exception ex) // HttpRequestException for HTTP connection or other repsonse issues
            {
                View?.OnError(ErrorCode.UnableToLoadStoryGuest, ex.Message);
            }
        }

        public override void DetachView()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("ContactPresenter");

            if (View != null && _saving)
                View.OnSaving(false);

            _saving = false;
           
            base.DetachView();
        }

        /// <summary>
        /// The stored account id is parsed with Guid.Parse, so a missing or malformed id throws and
        /// is reported as UnableToSaveStoryGuest.
        /// </summary>
        public async Task SaveAsync(Guest guest)
        {
            try
            {
                if (IsDisposed)
                    throw new ObjectDisposedException("ContactPresenter");
                if (_saving)
                    return;

                var contactService = App.Container.GetService<ContactService>();
                var accountService = App.Container.GetService<AccountService>();

                View.OnSaving(_saving = true);

                var accountId = await KeyValueStoreFactory.EditGroup("CalraraPrefs").GetAsync("AccountId");

                // The guest account is marked pending and ready to upload, with the signed-in
                // account as its parent.
                var account = new Account()
                {
                    id = Guid.NewGuid(),
                    parent_account_id = Guid.Parse(accountId),
                    first_name = guest.first_name,
                    last_name = guest.last_name,
                    email = guest.email,
                    is_guest = true,
                    ready_to_upload = true,
                    client_status = Sdk.ClientStatus.Pending
                };

                await accountService.CreateLocalAccountAsync(account);

                var hashHelper = App.Container.GetService<IHashHelper>();

                // Each collected contact is changed in place before it is stored: it gets a new
                // id, a nick name copied from its email, a hash of that email and the guest
                // account as owner.
                foreach (var c in _contacts)
                {
                    c.id = Guid.NewGuid();
                    c.nick_name = c.email;
                    c.email_hash = hashHelper.GetHashString(c.email);
                    c.account_id = account.id;
                    await contactService.CreateContactAsync(c);
                }

                // Return the account 
                View?.OnSaveComplete(account.id.ToString());
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                if (ex.InnerException != null)
                    message += " " + ex.InnerException.Message;
                _log.Error(TAG, "Save error: " + message);
                View?.OnError(ErrorCode.UnableToSaveStoryGuest, message);
            }
            finally
            {
                if (_saving)
                    View?.OnSaving(_saving = false);
            }
        }

        /// <summary>
        /// The view always receives the full list, not just the added contact.
        /// </summary>
        public void ContactAdded(Contact contact)
        {
            _contacts.Add(contact);
            View?.OnContactsUpdated(_contacts);
        } 
    }
}
