/*
 * Query helpers on the Contact set, filtering by account, sync status and the soft-delete marker.
 * Results are loaded asynchronously by EF Core. Lists come back empty when nothing matches, and
 * the single-record lookup returns null.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calrara.App.Models;

namespace Calrara.App
{
    public static class ContactExtensions
    {
        public static Task<List<Contact>> ReadAllAsync(this DbSet<Contact> contacts, Guid accountId, bool includeDeleted = false)
        {
            // When includeDeleted is false, only rows with a null deleted value are returned; when
            // it is true, soft-deleted contacts are included.
            return contacts.Where(s => s.account_id == accountId && (includeDeleted || s.deleted == null)).ToListAsync();
        }

        public static Task<List<Contact>> ReadChangesAsync(this DbSet<Contact> contacts)
        {
            // This is not scoped to an account. It returns every contact in the database that is
            // marked ready to upload and whose status is not OK.
            return contacts.Where(s => s.client_status != ClientStatusEnum.OK && s.ready_to_upload == true).ToListAsync();
        }

        public static Task<List<Contact>> ReadCreatedAsync(this DbSet<Contact> contacts, Guid accountId)
        {
            // Only contacts in Created status that are also ready to upload are returned.
            return contacts.Where(s => s.account_id == accountId && s.client_status == ClientStatusEnum.Created && s.ready_to_upload == true).ToListAsync();
        }
        
        public static Task<List<Contact>> ReadGuestCreatedAsync(this DbSet<Contact> contacts, Guid parentAccountId)
        {
            return contacts
                .Include(s => s.account) //We need to read the account parent_account_id
                .Where(s => s.account.parent_account_id == parentAccountId && s.client_status == ClientStatusEnum.Created && s.ready_to_upload == true)
                .ToListAsync();
        }

        public static Task<Contact> ReadDetailsAsync(this DbSet<Contact> contacts, Guid id, bool includeDeleted = false)
        {
            // The owning account is loaded with the contact. SingleOrDefaultAsync throws if more
            // than one row shares the id.
            return contacts
                .Include(s => s.account)
                .Where(s => s.id == id && (includeDeleted || s.deleted == null)).SingleOrDefaultAsync();
        }
    }
}
