/*
 * Builds IComparer and IEqualityComparer instances from delegates, plus helpers that turn a
 * comparer's integer result into a boolean.
 */
using System;
using System.Collections.Generic;

namespace Alpha
{
    public static class ComparisonExtensions
    {
        public static bool GreaterThan<T>(this T first, T second, IComparer<T> comparer)
        {
            // Only the sign of the comparer's result counts: a result of -3 makes LessThan true
            // and GreaterThan and IsEqualTo false.
            return comparer.Compare(first, second) > 0;
        }

        public static bool LessThan<T>(this T first, T second, IComparer<T> comparer)
        {
            return comparer.Compare(first, second) < 0;
        }

        public static bool IsEqualTo<T>(this T first, T second, IComparer<T> comparer)
        {
            return comparer.Compare(first, second) == 0;
        }
    }

    public class LambdaComparer<T> : IComparer<T>
    {
        readonly Func<T, T, int> _comparer;

        public LambdaComparer(Func<T, T, int> comparer)
        {
            // Rejecting null at construction means Compare never calls a null delegate.
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }
            _comparer = comparer;
        }

        public int Compare(T x, T y)
        {
            return _comparer(x, y);
        }
    }

    /// <summary>
    /// The two delegates must agree: items that _equals treats as equal need the same hash, or
    /// hash-based collections will not find them.
    /// </summary>
    public class LambdaEqualityComparer<T> : IEqualityComparer<T>
    {
        readonly Func<T, T, bool> _equals;
        readonly Func<T, int> _getHashCode;

        public LambdaEqualityComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
        {
            _equals = equals;
            _getHashCode = getHashCode;
        }

        public bool Equals(T x, T y)
        {
            return _equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return _getHashCode(obj);
        }
    }
}
