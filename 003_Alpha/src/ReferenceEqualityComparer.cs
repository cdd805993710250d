/*
 * Compares by object identity, ignoring any Equals or GetHashCode overrides on T.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Alpha
{
    public class ReferenceEqualityComparer<T> : IEqualityComparer<T>
    {
        public static ReferenceEqualityComparer<T> Instance = new ReferenceEqualityComparer<T>();

        public bool Equals(T x, T y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode(T obj)
        {
            // Identity-based hash, consistent with ReferenceEquals as a hashing comparer requires.
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
