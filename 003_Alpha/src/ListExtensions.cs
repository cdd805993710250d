/*
 * List helpers for adding several items in one call, and for adding an item only when it is
 * absent.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alpha
{
    public static class ListExtensions
    {
        public static void AddRange<T>(this IList<T> list, params T[] items)
        {
            foreach (var item in items)
            {
                list.Add(item);
            }
        }

        public static void AddUnique<T>(this IList<T> list, T item)
        {
            // Contains uses the list's own equality check and scans linearly.
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }
    }
}
