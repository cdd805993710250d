/*
 * Stores an item in a set, replacing any equal element that is already there.
 */
using System.Collections.Generic;

namespace Alpha
{
    public static class HashSetExtensions
    {
        public static void AddOrReplace<T>(this HashSet<T> set, T item)
        {
            if (!set.Add(item))
            {
                // Removing and then adding swaps in the new instance when an equal but different
                // object was stored.
                set.Remove(item);
                set.Add(item);
            }
        }
    }
}
