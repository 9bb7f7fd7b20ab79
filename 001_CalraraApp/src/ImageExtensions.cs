/*
 * Loads one image by id with its account eagerly included, for callers that need the owner
 * alongside the image.
 */
namespace Calrara.App
{
	using Data;
	using Microsoft.EntityFrameworkCore;
	using Models;
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using Validation;

	public static class ImageExtensions
	{
		public static Task<Image> ReadDetailsAsync(this DbSet<Image> images, Guid id, bool includeDeleted = false) =>
			images
				.Include(s => s.account)
				.Where(s => s.id == id && (includeDeleted || s.deleted == null))
				.SingleOrDefaultAsync();
	}
}
