/*
 * Query helpers on the Account set. Each builds a filter that EF Core translates to SQL and runs
 * asynchronously, returning null or an empty list when no row matches.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calrara.App.Models;

namespace Calrara.App
{
    public static class AccountExtensions
    {
        public static Task<Account> FindByIdMeUuidAsync(this DbSet<Account> accounts, string uuid)
        {
            // Only the input is lowercased, so this matches only idme_uuid values stored in lower
            // case; a null uuid throws here.
            var idmeUuid = uuid.ToLower();

            return accounts
                .Where(a => a.idme_uuid == idmeUuid && a.deleted == null)
                .SingleOrDefaultAsync();
        }

        public static Task<Account> FindByIdAsync(this DbSet<Account> accounts, string accountId)
        {
            // Guid.Parse throws on a null or malformed id. Unlike the uuid lookup, this query also
            // returns soft-deleted accounts.
            Guid accountIdGuid = Guid.Parse(accountId);

            return accounts
                .Where(a => a.id == accountIdGuid)
                .SingleOrDefaultAsync();
        }

        public static Task<List<Account>> ReadGuestChangesAsync(this DbSet<Account> accounts, Guid parentAccountId)
        {
            return accounts.Where(a => a.parent_account_id == parentAccountId && a.client_status != ClientStatusEnum.OK && a.is_guest == true)
                .ToListAsync();
        }
    }
}
