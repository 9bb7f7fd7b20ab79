/*
 * Adds a FindIndex to any sequence. It enumerates once and returns the zero-based position of the
 * first match, or -1 if nothing matches.
 */
namespace System.Collections.Generic
{
    public static class IEnumerableExtensions
    {
        public static int FindIndex<T>(this IEnumerable<T> items, Predicate<T> predicate)
        {
            int i = 0;

            foreach (var item in items)
            {
                if (predicate(item))
                    return i;

                i++;
            }

            return -1;
        }
    }
}
