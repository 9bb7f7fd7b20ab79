/*
 * Compares the migrations recorded in the database's history table with those compiled into the
 * migrations assembly, to tell whether the schema is up to date or the database holds migration
 * IDs the code no longer knows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System.Linq;

namespace Calrara.App
{
    public static class DbContextExtensions
    {
        public static bool AllMigrationsApplied(this DbContext context)
        {
            var applied = context.GetService<IHistoryRepository>()
                .GetAppliedMigrations()
                .Select(m => m.MigrationId);

            var total = context.GetService<IMigrationsAssembly>()
                .Migrations
                .Select(m => m.Key);

            // This is true when every migration ID in the assembly appears in the history. For
            // example, an assembly with {A,B} and a history with {A} gives false.
            return !total.Except(applied).Any();
        }

        public static bool AnyMigrationsRewritten(this DbContext context)
        {
            var applied = context.GetService<IHistoryRepository>()
                .GetAppliedMigrations()
                .Select(m => m.MigrationId);

            var total = context.GetService<IMigrationsAssembly>()
                .Migrations
                .Select(m => m.Key);

            // For example, a history with {A,B,C} and an assembly with {A,B} gives true, because C
            // is applied but missing from the code.
            return applied.Except(total).Any();
        }
    }
}
