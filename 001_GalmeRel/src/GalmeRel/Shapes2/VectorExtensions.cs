using System;
using System.Collections.Generic;
using System.Linq;
using Alpha;
using JetBrains.Annotations;

namespace GalmeRel.Shapes2
{
    public static class VectorExtensions
    {
        /// <summary>
        /// Removes all points that are close to each other,
        /// leaving only one.
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <typeparam name="TVector">The type of the vector.</typeparam>
        /// <param name="items">The items.</param>
        /// <param name="selector">The selector.</param>
        /// <param name="epsilon">The epsilon.</param>
        public static IEnumerable<TItem> EliminateClose<TItem, TVector>(
            this IEnumerable<TItem> items,
            Func<TItem, TVector> selector,
            float epsilon)
            where TVector : IEpsilonEquatable<TVector, float>
        {
            // Kept vectors are compared pairwise, so the cost is quadratic. Order is preserved and
            // the first item of each close group wins. Closeness is not transitive: with epsilon
            // 1, points 0, 0.8 and 1.6 keep 0 and 1.6.
            var uniqueVectors = new List<TVector>();
            var returnedItems = new List<TItem>();

            foreach (var item in items)
            {
                var vector = selector(item);

                if (uniqueVectors.Any(t => vector.EpsilonEquals(t, epsilon)))
                {
                    continue;
                }

                returnedItems.Add(item);
                uniqueVectors.Add(vector);
            }

            // The list is built eagerly, so the source is enumerated once, when the call is made.
            return returnedItems;
        }

        /// <summary>
        /// Removes all points that are not close to first item
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <typeparam name="TVector">The type of the vector.</typeparam>
        /// <param name="items">The items.</param>
        /// <param name="selector">The selector.</param>
        /// <param name="epsilon">The epsilon.</param>
        public static IEnumerable<TItem> EliminateNonCloseToFirst<TItem, TVector>(
            this IEnumerable<TItem> items,
            Func<TItem, TVector> selector,
            float epsilon)
            where TVector : IEpsilonEquatable<TVector, float>
        {
            // The first item is always kept, and it is the reference for every later item. An
            // empty input gives an empty result.
            var returnedItems = new List<TItem>();
            TVector first = default(TVector);

            items.ForFirstAndOthers(
                item =>
                {
                    first = selector(item);
                    returnedItems.Add(item);
                },
                item =>
                {
                    if (selector(item).EpsilonEquals(first, epsilon))
                    {
                        returnedItems.Add(item);
                    }
                });

            return returnedItems;
        }

        /// <summary>
        /// Lazy: components are read only as the sequence is enumerated.
        /// </summary>
        public static IEnumerable<float> EnumerateComponents<T>(this IVector<T> vector) where T  : IVector<T>
        {
            for (var i = 0; i < vector.Dimensions; i++)
            {
                yield return vector[i];
            }
        }

        /// <summary>
        /// True only if every component is at least the other's. For example, (1,3) against (2,1)
        /// is neither greater nor less by all components.
        /// </summary>
        public static bool GreaterEqualByAllComponents<T>(this T vector, T other) where T : IVector<T>
        {
            for (var i = 0; i < vector.Dimensions; i++)
            {
                if (vector[i] < other[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds vector + (other - vector) * t. t is not clamped, so t=0 gives vector, t=1 gives
        /// other, and t=2 goes past other.
        /// </summary>
        public static T Lerp<T>(this T vector, T other, float t) where T : IVector<T>
        {
            var subtract = other.Subtract(vector);
            return vector.Add(subtract.Scale(t));
        }

        /// <summary>
        /// Gets a value indicating whether vector is less or equal than another vector by all components.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="other">The other.</param>
        public static bool LessEqualByAllComponents<T>(this T vector, T other) where T : IVector<T>
        {
            for (var i = 0; i < vector.Dimensions; i++)
            {
                if (vector[i] > other[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the dot product of the specified vectors.
        /// </summary>
        /// <param name="vector">The left unit vector. <see cref="IVector{T}"/></param>
        /// <param name="other">The right unit vector. <see cref="IVector{T}"/></param>
        [Pure]
        public static float Dot<T>(this T vector, T other) where T : IVector<T>
        {
            // Plain component sum. It gives a cosine only when both inputs are unit length.
            var dot = 0f;
            for (var i = 0; i < vector.Dimensions; i++)
            {
                dot += vector[i] * other[i];
            }

            return dot;
        }

        /// <summary>
        /// Determines whether the specified vectors are placed on same half space.
        /// </summary>
        /// <param name="vector">The left.</param>
        /// <param name="other">The right.</param>
        /// <returns>
        /// true if the specified vectors are in same half space; otherwise, false.
        /// </returns>
        [Pure]
        public static bool PointInSameHalfSpace<T>(this T vector,T other) where T : IVector<T>
        {
            // Acos assumes unit vectors. Rounding that pushes the dot product past ±1 yields NaN,
            // and NaN < PI/2 is false, so such input returns true.
            var angle = Math.Acos(vector.Dot(other));

            // An angle under 90 degrees returns true and 90 degrees or more returns false. So the
            // result is true when the vectors point the same way.
            if (angle >= Math.PI / 2)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calculates the distance from this vector to other.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="other">The other.</param>
        [Pure]
        public static float DistanceTo<T>(this T vector, T other) where T : IVector<T>
        {
            return vector.Subtract(other).Length();
        }

        /// <summary>
        /// Calculates the square of the distance from this vector to other.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="other">The other.</param>
        [Pure]
        public static float DistanceToSquared<T>(this T vector, T other) where T : IVector<T>
        {
            // Avoids the square root, so it suits comparing distances.
            return vector.Subtract(other).LengthSquared();
        }

        [Pure]
        public static Float2 Inverse(this Float2 vector)
        {
            // Divides 1 by each component; a zero component gives infinity.
            return 1.0f/vector;
        }
    }
}
