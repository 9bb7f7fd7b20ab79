/*
 * Query helpers on the Video set. One reads a single video together with its account and hides
 * soft-deleted rows unless asked. The other inserts or updates a video by id. CreateOrUpdateAsync
 * only stages the change, so the caller must save the context.
 */
namespace Calrara.App
{
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Models;

    public static class VideoExtensions
    {
        /// <summary>
        /// SingleOrDefaultAsync gives null when nothing matches, including a soft-deleted row when
        /// includeDeleted is false.
        /// </summary>
        public static Task<Video> ReadDetailsAsync(this DbSet<Video> videos, Guid id, bool includeDeleted = false)
        {
            return videos.Include(s => s.account)
                         .Where(s => s.id == id &&
                                    (includeDeleted ||
                                     s.deleted == null))
                         .SingleOrDefaultAsync();
        }

        public static async Task CreateOrUpdateAsync(this DbSet<Video> videos, Video video)
        {
            var existing = await videos.Where(s => s.id == video.id)
                                           .SingleOrDefaultAsync();
            if (existing == null)
            {
                videos.Add(video);
            }
            else
            {
                // Incoming values are copied onto the already tracked row rather than attaching
                // the second instance, because the context cannot track two instances with the
                // same key.
                AutoMapper.Mapper.Map(video, existing);
                videos.Update(existing);
            }
        }
    }
}
