/*
 * Creates a contact for the signed-in account and adds it as a share of a story. Attaching only
 * reads the stored account id and passes it to the view. SaveAsync stamps the contact with that
 * account id and creates it through ContactService. It then adds a share to
 * App.EditStoryDetailModel when one exists, and to the stored story named by _storyId when that is
 * set. The _loading and _saving flags track the view's indicators so the finally blocks and
 * DetachView hide only what is shown.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Services;
using Calrara.App.Models;
using Calrara.Sdk.Models.V1;
using System.Collections.Generic;

namespace Calrara.App.Presenters
{
    public class ContactPresenter : Presenter<IContactView>, IContactPresenter
    {
        private const string TAG = "CALRARA " + nameof(ContactPresenter);
        /// <summary>
        /// When null, no stored story is updated; only the in-memory edit model can get the new
        /// share.
        /// </summary>
        private string _storyId;
        private bool _loading;
        private bool _saving;
        private readonly ILog _log;

        public ContactPresenter(string storyId)
        {
            _storyId = storyId;
            _log = App.Container.GetService<ILog>();
        }

        #region Events

        public override async Task AttachViewAsync(IContactView view)
        {
            try
            {
                await base.AttachViewAsync(view);

                View.OnLoading(_loading = true);

                var accountId = await KeyValueStoreFactory.EditGroup("CalraraPrefs").GetAsync("AccountId");

                View?.OnDataLoaded(accountId);
                // Clearing the flag here makes the finally block do nothing after success; after
                // an error the finally block hides the indicator instead.
                View?.OnLoading(_loading = false);
            }
            catch (Exception e)
            {
                // Attach errors reach the view with the exception message but are not logged.
                View?.OnError((int)StringEnum.error_contact_attach, e.Message);
            }
            finally
            {
                if (_loading)
                {
                    View?.OnLoading(_loading = false);
                }
            }
        }

        public override void DetachView()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(nameof(ContactPresenter));
            }

            if (View != null)
            {
                if (_saving)
                {
                    View.OnSaving(false);
                }

                if (_loading)
                {
                    View.OnLoading(false);
                }
            }

            _saving = false;
            _loading = false;

            base.DetachView();
        }

        #endregion

        #region Action methods

        public async Task SaveAsync(Contact contact)
        {
            try
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(nameof(ContactPresenter));
                }

                // While a save is running, further calls return at once with no callback to the
                // view.
                if (_saving)
                {
                    return;
                }

                var contactService = App.Container.GetService<ContactService>();
                var storyService = App.Container.GetService<StoryService>();

                // The flag is set before the first await, so a second call arriving during this
                // save sees it and returns.
                View.OnSaving(_saving = true);

                var accountId = await KeyValueStoreFactory.EditGroup("CalraraPrefs").GetAsync("AccountId");

                // If the view was detached during the account-id read, the contact is neither
                // created nor shared.
                if (View != null)
                {
                    // Guid.Parse throws on a stored value that is not a GUID; the catch below
                    // reports that as the create-contact error.
                    contact.account_id = Guid.Parse(accountId);

                    await contactService.CreateContactAsync(contact);

                    // The in-memory share is added before the stored story is updated, so a
                    // failure in the stored update leaves the in-memory share in place.
                    AddContactToTempShares(contact);

                    await AddContactToStorySharesAsync(storyService, contact);
                }

                View?.OnSaveComplete();
            }
            catch (Exception e)
            {
                var message = e.Message;
                if (e.InnerException != null)
                {
                    message += " " + e.InnerException.Message;
                }

                _log.Error(TAG, "Save error: " + message);
                View?.OnError((int)StringEnum.error_cant_create_contact, message);
            }
            finally
            {
                // The saving indicator is hidden whenever _saving is still set when the finally
                // block runs.
                if (_saving)
                {
                    View?.OnSaving(_saving = false);
                }
            }
        }

        #endregion

        /// <summary>
        /// Does nothing without an edit model; otherwise it creates the shares collection if needed
        /// and appends a share linked to the model's id.
        /// </summary>
        private void AddContactToTempShares(Contact contact)
        {
            if (null != App.EditStoryDetailModel)
            {
                if (App.EditStoryDetailModel.shares == null)
                {
                    App.EditStoryDetailModel.shares = new List<ShareModel>();
                }
                App.EditStoryDetailModel.shares.Add(new ShareModel() { id = Guid.NewGuid(), contact_id = contact.id, story_id = App.EditStoryDetailModel.id });
            }
        }
        /// <summary>
        /// Reads the stored story, creates its shares collection if needed, appends a share whose
        /// story_id is parsed from _storyId, and saves the story through UpdateStoryAsync.
        /// </summary>
        private async Task AddContactToStorySharesAsync(StoryService storyService, Contact contact)
        {
            if (null != _storyId)
            {
                var story = await storyService.ReadStoryAsync(_storyId);

                if (story.shares == null)
                {
                    story.shares = new List<ShareModel>();
                }
                
                story.shares.Add(new ShareModel() { id = Guid.NewGuid(), contact_id = contact.id, story_id = Guid.Parse(_storyId) });
                await storyService.UpdateStoryAsync(story, true);
            }
        }
    }
}
