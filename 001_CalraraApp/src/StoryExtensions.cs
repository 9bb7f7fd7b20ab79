/*
 * Builds EF Core queries over the Story table that filter by account or parent account, upload
 * flags, client_status and soft deletion, and runs each one asynchronously. Most read methods come
 * in pairs: one matches the story's own account_id, and a guest variant matches the linked
 * account's parent_account_id. CreateOrUpdateAsync uses ReadDetailsAsync to find an existing row
 * before adding or overwriting it. CreateOrUpdateAsync and ClearDownloadedStories only change the
 * context's tracking, so the caller's context must save changes before anything is written.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calrara.App.Models;
using Calrara.Sdk.Models.V1;

namespace Calrara.App
{
    public static class StoryExtensions
    {
        /// <summary>
        /// Returns the account's stories that are not flagged ready_to_upload and whose
        /// client_status is not Complete; soft-deleted rows (non-null deleted) are skipped unless
        /// includeDeleted is true.
        /// </summary>
        public static Task<List<Story>> ReadNotUploadAsync (this DbSet<Story> stories, Guid accountId, bool includeDeleted = false)
        {
            return stories.Where(s => 
                s.account_id == accountId &&
                s.ready_to_upload == false &&
                (ClientUploadStatus)s.client_status != ClientUploadStatus.Complete &&
                (includeDeleted || s.deleted == null)
                ).ToListAsync();
        }

        /// <summary>
        /// Uses the same filter as ReadNotUploadAsync but matches through the related account's
        /// parent_account_id, so it returns stories of every account under that parent, with each
        /// story's account loaded.
        /// </summary>
        public static Task<List<Story>> ReadGuestNotUploadAsync (this DbSet<Story> stories, Guid parentAccountId, bool includeDeleted = false)
        {
            return stories
                .Include(s => s.account)
                .Where(s => 
                    s.account.parent_account_id == parentAccountId &&
                    s.ready_to_upload == false &&
                    (ClientUploadStatus)s.client_status != ClientUploadStatus.Complete &&
                    (includeDeleted || s.deleted == null)
                ).ToListAsync();
        }

        /// <summary>
        /// Unlike ReadNotUploadAsync, ready_to_upload is not checked, so stories already flagged
        /// ready are returned too, as long as client_status is not Complete.
        /// </summary>
        public static Task<List<Story>> ReadUploadAsync (this DbSet<Story> stories, Guid accountId, bool includeDeleted = false)
        {
            return stories.Where(s =>
                s.account_id == accountId &&
                (ClientUploadStatus)s.client_status != ClientUploadStatus.Complete &&
                (includeDeleted || s.deleted == null)
            ).ToListAsync();
        }

        /// <summary>
        /// Guest counterpart of ReadUploadAsync, matched by parent account and loading each story's
        /// account.
        /// </summary>
        public static Task<List<Story>> ReadGuestUploadAsync (this DbSet<Story> stories, Guid parentAccountId, bool includeDeleted = false)
        {
            return stories
                .Include(s => s.account)
                .Where(s =>
                    s.account.parent_account_id == parentAccountId &&
                    (ClientUploadStatus)s.client_status != ClientUploadStatus.Complete &&
                    (includeDeleted || s.deleted == null)
                ).ToListAsync();
        }

        /// <summary>
        /// Spans every account and keeps only Complete stories, loading account, shares and the
        /// video image together with its sources.
        /// </summary>
        public static Task<List<Story>> ReadAllDetailsAsync (this DbSet<Story> stories, bool includeDeleted = false)
        {
            return stories
                .Include(s => s.account)
                .Include(s => s.shares)
                .Include(s => s.video_image.sources)
                .Where(s => 
                    (ClientUploadStatus)s.client_status == ClientUploadStatus.Complete &&
                    (includeDeleted || s.deleted == null)
                ).ToListAsync();
        }

        /// <summary>
        /// A null downloadedOnly adds no status filter, true keeps only Complete stories and false
        /// keeps only the others; video_image is loaded here without its sources.
        /// </summary>
        public static Task<Story> ReadDetailsAsync (this DbSet<Story> stories, Guid id, bool includeDeleted = false, bool? downloadedOnly = null)
        {
            var query = stories
                .Include(s => s.account)
                .Include(s => s.shares)
                .Include(s => s.video_image)
                .Where(s => s.id == id &&
                    (includeDeleted || s.deleted == null)
                );

            if (downloadedOnly == true)
                query = query.Where(s => ((ClientUploadStatus)s.client_status == ClientUploadStatus.Complete));
            else if (downloadedOnly == false)
                query = query.Where(s => ((ClientUploadStatus)s.client_status != ClientUploadStatus.Complete));

            // SingleOrDefaultAsync yields null when no row matches and throws if more than one row
            // does.
            return query.SingleOrDefaultAsync();
        }

        /// <summary>
        /// Finds the story that owns the given book image; if more than one story matches,
        /// SingleOrDefaultAsync throws.
        /// </summary>
        public static Task<Story> ReadDetailsForBookImageAsync (this DbSet<Story> stories, Guid imageId, bool includeDeleted = false)
        {
            return stories
                .Include(s => s.account)
                .Where(s =>
                    s.book_image_id == imageId &&
                    (includeDeleted || s.deleted == null)
                ).SingleOrDefaultAsync();
        }

        /// <summary>
        /// Counts any client_status other than None as a change once ready_to_upload is set; there
        /// is no deleted filter, so soft-deleted stories are returned as well.
        /// </summary>
        public static Task<List<Story>> ReadChangesAsync (this DbSet<Story> stories, Guid accountId)
        {
            return stories
                .Include(s => s.account)
                .Include(s => s.shares)
                .Where(s =>
                    s.account_id == accountId &&
                    (ClientUploadStatus)s.client_status != ClientUploadStatus.None &&
                    s.ready_to_upload == true
                ).ToListAsync();
        }

        /// <summary>
        /// Guest counterpart of ReadChangesAsync, matched through the account's parent_account_id.
        /// </summary>
        public static Task<List<Story>> ReadGuestChangesAsync (this DbSet<Story> stories, Guid parentAccountId)
        {
            return stories
                .Include(s => s.account)
                .Include(s => s.shares)
                .Where(s =>
                    s.account.parent_account_id == parentAccountId &&
                    (ClientUploadStatus)s.client_status != ClientUploadStatus.None &&
                    s.ready_to_upload == true
                ).ToListAsync();
        }

        public static async Task CreateOrUpdateAsync(this DbSet<Story> stories, Story story, DbContext context)
        {
            // Soft-deleted rows are looked up too, so a story is never added again under an id
            // already stored; ReadDetailsAsync loads shares, so the assignment below replaces the
            // tracked collection.
            var existing = await stories.ReadDetailsAsync(story.id, includeDeleted: true);

            if (existing == null)
            {
                stories.Add(story);
            }
            else
            {
                // SetValues copies only scalar property values from the incoming story onto the
                // tracked entity, so the shares navigation has to be assigned separately.
                context.Entry(existing).CurrentValues.SetValues(story);
                existing.shares = story.shares;
                stories.Update(existing);
            }
        }

        public static void ClearDownloadedStories (this DbSet<Story> stories)
        {
            // RemoveRange enumerates the query, which loads every Complete story across all
            // accounts, soft-deleted ones included, and marks each one Deleted; the rows are
            // removed only when the context saves.
            stories.RemoveRange(stories.Where(s => (ClientUploadStatus)s.client_status == ClientUploadStatus.Complete));
        }
    }
}
