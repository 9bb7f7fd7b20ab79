/*
 * Formats a Guid as 32 lower-case hex digits with the hyphens removed.
 */
using System;

namespace Calrara.App
{
    public static class GuidExtensions
    {
        public static string ToLowerStripped(this Guid guid)
        {
            return guid.ToString().ToLowerInvariant().Replace("-","");
        }
    }
}
