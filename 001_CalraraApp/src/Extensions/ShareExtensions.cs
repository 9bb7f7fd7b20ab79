/*
 * Marks every share whose story_id equals the given id for deletion; the rows are removed when the
 * context next saves changes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Calrara.App.Models;

namespace Calrara.App.Extensions
{
    public static class ShareExtensions
    {
        public static async Task ClearSharesForStory(this DbSet<Share> shares, Guid id)
        {
            shares.RemoveRange(shares.Where(share => share.story_id == id));
        }
    }
}
