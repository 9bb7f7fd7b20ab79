/*
 * Stamps ITemporal records with the current UTC time; creation sets created and updated to the
 * same instant, since one DateTime.UtcNow read feeds both.
 */
using System;

namespace Calrara.Sdk
{
    public static class ITemporalExtensions
    {
        public static void SetCreatedDateTime(this ITemporal temporal)
        {
            temporal.created = temporal.updated = DateTime.UtcNow;
        }

        public static void SetUpdatedDateTime(this ITemporal temporal)
        {
            temporal.updated = DateTime.UtcNow;
        }

        public static void SetDeletedDateTime(this ITemporal temporal)
        {
            temporal.deleted = DateTime.UtcNow;
        }
    }
}
