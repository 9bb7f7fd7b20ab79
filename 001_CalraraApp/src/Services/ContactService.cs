/*
 * Reads and writes contacts in the local Contacts table through the DbService helpers. Each write
 * stamps the row with a ClientStatus, so changes made on the device can be told apart from rows
 * received from the server. Creates are always CreatedOffline. Updates look up the tracked row
 * first, so DbService can keep CreatedOffline for a contact never uploaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Calrara.App.Data;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Calrara.Sdk;

namespace Calrara.App.Services
{
    public class ContactService : DbService
    {
        private readonly AccountClient _client;
        private readonly CalraraContext _db;

        public ContactService(CalraraContext db, AccountClient client, INetworkHelper networkHelper) : base(networkHelper)
        {
            _db = db;
            _client = client;
        }

        public Task<List<Contact>> ReadContactsAsync(string accountId)
        {
            // Guid.Parse throws FormatException when accountId is not a GUID.
            return ReadAllAsync((async () =>  await _db.Contacts.ReadAllAsync(Guid.Parse(accountId), false)));
        }

        public Task<List<Contact>> ReadCreatedAsync(string accountId)
        {
            return ReadAllAsync(async () =>  {
                // In guest mode the guest-created query is used instead of the account's created
                // contacts.
                return (!App.isGuestMode) ? await _db.Contacts.ReadCreatedAsync(Guid.Parse(accountId)) : await _db.Contacts.ReadGuestCreatedAsync(Guid.Parse(accountId));
            });
        }

        public Task<Contact> CreateContactAsync(Contact contact)
        {

            // A new contact is marked for upload and selected, and its contact_account_id is
            // cleared. The same instance is returned after the save.
            return CreateAsync(contact, (cnct,clientStatus) =>{
                cnct.client_status = clientStatus;
                cnct.ready_to_upload = true;
                cnct.isSelected = true;
                cnct.contact_account_id = null;
                _db.Contacts.Add(cnct);
                return _db.SaveChangesAsync();
            });
        }

        public Task<Contact> UpdateContactAsync(Contact inContact)
        {
            return UpdateAsync(
                inContact, 
                async (mod) => { 
                    // Loads the tracked row with the same id, which UpdateAsync needs in order to
                    // read its current client_status. It throws when no row matches.
                    var existing = await _db.Contacts.Where(s=>s.id== inContact.id).SingleOrDefaultAsync(); 
                    if(existing==null)
                    {
                        throw new Exception("Expected contact not found");
                    }
                    return existing;
                }, 
                async (mod, contact, clientStatus) => { 
                    // SetValues copies every incoming value onto the tracked row. client_status is
                    // then overwritten, so a contact created offline stays CreatedOffline instead
                    // of taking the incoming value.
                    _db.Entry(contact).CurrentValues.SetValues(mod);
                    contact.client_status = clientStatus; 
                    _db.Contacts.Update(contact); 
                    await _db.SaveChangesAsync();
                });
        }

        public async Task UpdateContactsAsync(List<Contact> contacts)
        {
            // Updates run one after another, each with its own save. A failure stops the loop and
            // leaves the earlier saves committed.
            foreach(var contact in contacts)
            {
                await UpdateContactAsync(contact);
            }
        }

        public async Task DeleteContactsForAccountAsync(string accountId)
        {
            // Removes every row ReadContactsAsync returns and commits them all in one save.
            var contactList = await ReadContactsAsync(accountId);
            foreach(var contact in contactList)
            {
                _db.Contacts.Remove(contact);
            }

            await _db.SaveChangesAsync();
        }
    }
}
