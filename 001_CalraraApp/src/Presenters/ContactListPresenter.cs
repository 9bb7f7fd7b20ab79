/*
 * Loads the account's contacts for a contact picker and saves the chosen ones as shares of a
 * story. On attach it reads the stored account id, fetches every contact, and gathers the ids
 * already shared: from the stored story when a story id was given, otherwise from the shares of
 * App.EditStoryDetailModel. In editable mode all contacts stay and are flagged as selected or not;
 * in read-only mode only the shared ones remain. SaveAsync writes the picked contacts back through
 * StoryService for a stored story, or replaces the in-memory model's shares otherwise.
 * GetSelectedContacts also caches the story in _story, and SaveAsync reuses it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Models;
using Calrara.App.Services;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public class ContactListPresenter : Presenter<IContactListView>, IContactListPresenter
    {
        private const string TAG = "CALRARA " + nameof(ContactPresenter);
        /// <summary>
        /// Null or empty means the story is the one held in App.EditStoryDetailModel rather than
        /// one read from StoryService.
        /// </summary>
        private readonly string _storyId;
        private StoryDetailsModel _story;
        private bool _loading;
        private readonly ILog _log;
        /// <summary>
        /// Chooses between marking each contact's selection and filtering the list down to shared
        /// contacts.
        /// </summary>
        private bool _isEditable;
        private StoryService _storyService;

        public ContactListPresenter(string storyId, bool isEditable)
        {
            _storyId = storyId;
            _isEditable = isEditable;
            _log = App.Container.GetService<ILog>();
            _storyService = App.Container.GetService<StoryService>();
        }

        #region Events

        public override async Task AttachViewAsync(IContactListView view)
        {
            try
            {
                await base.AttachViewAsync(view);

                View.OnLoading(_loading = true);

                var contactService = App.Container.GetService<ContactService>();

                var accountId = KeyValueStoreFactory.EditGroup("CalraraPrefs").Get("AccountId");
                
                var contacts = await contactService.ReadContactsAsync(accountId);

                // When a story id is set, this call also fills _story as a side effect.
                var selectedContacts = await GetSelectedContacts();

                if (_isEditable)
                {
                    // Example: contacts A, B and C with B shared; editable mode keeps all three
                    // with only B marked isSelected, read-only mode reduces the list to B.
                    foreach (Contact c in contacts)
                    {
                        c.isSelected = selectedContacts.Contains(c.id);
                    }
                }
                else
                {
                    // RemoveAll changes the list returned by ReadContactsAsync in place before it
                    // is handed to the view.
                    contacts.RemoveAll(c => !selectedContacts.Contains(c.id));
                }

                View?.OnDataLoaded(contacts);
                // The spinner is cleared here on success and in the catch on an error.
                View?.OnLoading(_loading = false);
            }
            catch (Exception e)
            {
                // The inner exception's message is appended, so a wrapped failure shows both texts
                // separated by a space.
                var message = e.Message;
                if (e.InnerException != null)
                {
                    message += " " + e.InnerException.Message;
                }

                _log.Error(TAG, "Could not select contact: " + message);
                View?.OnLoading(_loading = false);
                View?.OnError((int)StringEnum.error_contact_attach, message);
            }
        }

        #endregion

        #region Action methods

        public async Task SaveAsync(List<Contact> contacts)
        {
            try
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(nameof(ContactListPresenter));
                }

                // Three cases: a story id with no story loaded yet is read first and then updated,
                // an already loaded story is updated directly, and with no story id the in-memory
                // edit model is changed.
                if (null == _story && !String.IsNullOrEmpty(_storyId))
                {
                    _story = await _storyService.ReadStoryAsync(_storyId);

                    await _storyService.UpdateStorySharesLocallyAsync(_story, contacts);
                }
                else if (null != _story)
                {
                    await _storyService.UpdateStorySharesLocallyAsync(_story, contacts);
                }
                else
                {
                    // The whole shares collection is replaced, with a fresh share id for every
                    // contact, so shares that were not picked this time are dropped.
                    App.EditStoryDetailModel.shares = NewSharesFromContacts(contacts, App.EditStoryDetailModel.id);
                }
            }
            catch (Exception e)
            {
                var message = e.Message;
                if (e.InnerException != null)
                {
                    message += " " + e.InnerException.Message;
                }

                _log.Error(TAG, "Could not select contact: " + message);
                View?.OnError((int)StringEnum.error_contact_attach, message);
            }
        }

        #endregion

        private async Task<List<Guid>> GetSelectedContacts()
        {
            try
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(nameof(ContactListPresenter));
                }

                var selectedContactGuids = new List<Guid>();
                if (!String.IsNullOrEmpty(_storyId))
                {
                    _story = await _storyService.ReadStoryAsync(_storyId);
                    // Shares that have a deleted value are skipped, so only live shares count as
                    // selected.
                    foreach (var share in _story.shares)
                    {
                        if (!share.deleted.HasValue)
                        {
                            selectedContactGuids.Add(share.contact_id);
                        }
                    }
                }
                else if (null != App.EditStoryDetailModel && App.EditStoryDetailModel.shares != null)
                {
                    // In-memory shares have no deleted check; every entry counts as selected.
                    foreach (ShareModel contact in App.EditStoryDetailModel.shares)
                    {
                        selectedContactGuids.Add(contact.contact_id);
                    }
                }
                else
                {
                    // With no story source the result is empty, so nothing is marked, or in
                    // read-only mode every contact is removed.
                    return new List<Guid>();
                }

                return selectedContactGuids;
            }
            catch (Exception e)
            {
                var message = e.Message;
                if (e.InnerException != null)
                {
                    message += " " + e.InnerException.Message;
                }

                _log.Error(TAG, "Could not select contact: " + message);
                View?.OnError((int)StringEnum.error_contact_attach, message);

                // After reporting the error to the view, null goes back to the caller instead of a
                // list.
                return null;
            }
        }

        /// <summary>
        /// Each contact becomes one new share with its own id, linked to the given story id; an
        /// empty contact list gives empty shares.
        /// </summary>
        private ICollection<ShareModel> NewSharesFromContacts(List<Contact> contacts, Guid storyId)
        {
            var shares = new List<ShareModel>();

            foreach (var contact in contacts)
            {
                shares.Add(new ShareModel() { id = Guid.NewGuid(), contact_id = contact.id, story_id = storyId });
            }

            return shares;
        }
    }
}
