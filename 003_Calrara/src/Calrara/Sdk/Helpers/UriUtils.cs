/*
 * Joins two URI parts with exactly one slash by trimming every trailing slash from the first and
 * every leading slash from the second, e.g. "a//" and "/b" give "a/b".
 */
using System;
using System.Text;

namespace Calrara.Sdk.Helpers
{
    public static class UriUtils
    {
        public static string SimpleCombine(string uri1, string uri2)
        {
            var simpleCombineBuilder = new StringBuilder();
            simpleCombineBuilder.Append(uri1.TrimEnd('/'));
            simpleCombineBuilder.Append("/");
            simpleCombineBuilder.Append(uri2.TrimStart('/'));

            return simpleCombineBuilder.ToString();
        }
    }
}
