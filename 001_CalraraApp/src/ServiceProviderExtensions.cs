/*
 * Prepares the database at startup inside a short-lived DI scope: it drops the database when
 * AnyMigrationsRewritten returns true, then runs Migrate when AllMigrationsApplied returns false.
 */
namespace Calrara.App
{
	using Microsoft.EntityFrameworkCore;
	using Microsoft.Extensions.DependencyInjection;
	using Services;
	using System;

	internal static class ServiceProviderExtensions
	{
		private const string TAG = "CALRARA InitializeDatabase";

		public static void InitializeDatabase(this IServiceProvider serviceProvider)
		{
			using var scope = serviceProvider
				.GetRequiredService<IServiceScopeFactory>()
				.CreateScope();

			var scopedProvider = scope.ServiceProvider;

			using var dbContext = scopedProvider.GetService<Data.CalraraContext>();

			var log = scopedProvider.GetRequiredService<ILog>();
			if(dbContext.AnyMigrationsRewritten())
			{
				log.Info(TAG, "Recreating database");
				// Dropping happens before the migration check so that the Migrate step below can
				// rebuild the schema.
				dbContext.Database.EnsureDeleted();
			}

			if(!dbContext.AllMigrationsApplied())
			{
				log.Info(TAG, "Migrating database");
				dbContext.Database.Migrate();
			}
		}
	}
}
