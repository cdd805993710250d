/*
 * Axis-aligned boxes over any IVector type, stored as a readonly Minimum/Maximum pair. The static
 * BoundingBoxN class builds boxes from a center and size or by folding points through Combine.
 * Every query works axis by axis through the vector's indexer and Dimensions: containment, overlap
 * tests with an optional tolerance, the shared box, overlap volume and a push vector out of
 * another box. Methods that change a box return a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alpha;
using JetBrains.Annotations;
using GalmeRel.Shapes2;

namespace GalmeRel
{
    public static class BoundingBoxN
    {
        [Pure]
        public static BoundingBoxN<T> Inflate<T>(T center, float dimensions) where T:IVector<T>
        {
            // Uses the same edge length on every axis; e.g. center (1,1) with 4 gives (-1,-1) to
            // (3,3).
            return Inflate(center, center.Make((Enumerable.Repeat(dimensions, center.Dimensions))));
        }

        [Pure]
        public static BoundingBoxN<T> Inflate<T>(T center, T dimensions) where T:IVector<T>
        {
            // The dimensions are full edge lengths, so half goes to each side; center (0,0,0) with
            // (2,4,6) gives (-1,-2,-3) to (1,2,3).
            var halfDimensions = dimensions.Scale(0.5f);
            var minimum = center.Add(halfDimensions.Scale(-1f));
            var maximum = center.Add(halfDimensions);

            return new BoundingBoxN<T>(minimum, maximum);
        }

        [Pure]
        public static BoundingBoxN<T> FromPoints<T>(IEnumerable<T> points) where T : IVector<T>
        {
            // Seeds with a zero-size box at the first point, then grows it per point; an empty
            // sequence gives the default box, as Alpha's Aggregate does.
            return points.Aggregate(point => new BoundingBoxN<T>(point, point), (box, point) => box.Combine(point));
        }

        [Pure]
        public static BoundingBoxN<T> FromPoints<T>(params T[] points) where T : IVector<T>
        {
            // Same fold as the enumerable overload; passing no points gives the default box.
            return points.Aggregate(point => new BoundingBoxN<T>(point, point), (box, point) => box.Combine(point));
        }
    }

    public struct BoundingBoxN<T> where T : IVector<T>
    {
        public readonly T Maximum;

        public readonly T Minimum;

        /// <summary>
        /// The fields take the Min and Max of minimum.SortComponents(maximum), not the arguments as
        /// passed.
        /// </summary>
        public BoundingBoxN(T minimum, T maximum)
        {
            var range = minimum.SortComponents(maximum);

            Minimum = range.Min;
            Maximum = range.Max;
        }

        /// <summary>
        /// Zip pairs the components axis by axis; the box counts as normalized unless some axis has
        /// its minimum above its maximum.
        /// </summary>
        public bool IsNormalized => !Minimum.EnumerateComponents()
            .Zip(Maximum.EnumerateComponents(), (min, max) => new {min, max})
            .Any(t => t.min > t.max);

        [Pure]
        public float Size()
        {
            // Product of the edge lengths, so area in 2D and volume in 3D; (0,0,0) to (2,3,4)
            // gives 24.
            var dimensions = Maximum.Subtract(Minimum);

            return dimensions.EnumerateComponents().Aggregate(1f, (f, f1) => f * f1);
        }

        [Pure]
        public T GetDimensions() => Maximum.Subtract(Minimum);

        [Pure]
        public BoundingBoxN<T> Clone() => new BoundingBoxN<T>(Minimum, Maximum);

        [Pure]
        public BoundingBoxN<T> Combine(BoundingBoxN<T> other)
        {
            var minima = Minimum.SortComponents(other.Minimum);
            var maxima = Maximum.SortComponents(other.Maximum);

            return new BoundingBoxN<T>(minima.Min, maxima.Max);
        }

        /// <summary>
        /// A point already inside leaves the box unchanged; one outside extends only the axes it
        /// lies beyond.
        /// </summary>
        [Pure]
        public BoundingBoxN<T> Combine(T other)
        {
            var minima = Minimum.SortComponents(other);
            var maxima = Maximum.SortComponents(other);

            return new BoundingBoxN<T>(minima.Min, maxima.Max);
        }

        /// <summary>
        /// Returns true only when, on every axis, this box's minimum is at or below other's and its
        /// maximum at or above other's; e.g. this (0,0)-(10,10) with other (2,2)-(3,3) gives true.
        /// </summary>
        [Pure]
        public bool IsSubBoxOf(BoundingBoxN<T> other)
        {
            var count = Minimum.Dimensions;

            for (int i = 0; i < count; i++)
            {
                if (Minimum[i] > other.Minimum[i])
                    return false;

                if (Maximum[i] < other.Maximum[i])
                    return false;
            }

            return true;
        }

        [Pure]
        public float GetMaxExtent() => (Maximum.Subtract(Minimum)).EnumerateComponents().Max();

        [Pure]
        public T GetCenter() => Minimum.Lerp(Maximum, 0.5f);

        /// <summary>
        /// Takes the interval that starts first and checks that its end reaches the other's start
        /// within epsilon, so touching intervals overlap; [0,1] and [1.05,2] overlap at epsilon 0.1
        /// because 1 - 1.05 = -0.05 is at least -0.1.
        /// </summary>
        [Pure]
        static bool intervalsDoOverlap(float mina, float maxa, float minb, float maxb, float epsilon)
        {
            return mina < minb ? maxa - minb >= -epsilon : maxb - mina >= -epsilon;
        }

        /// <summary>
        /// Runs from the later start to the end of the interval that starts first; a=[0,4], b=[3,6]
        /// gives (3,4).
        /// </summary>
        [Pure]
        static Range<float> overlapRange(float mina, float maxa, float minb, float maxb)
        {
            return mina < minb ? new Range<float>(minb, maxa) : new Range<float>(mina, maxb);
        }

        [Pure]
        static float intervalIntersectionSize(float mina, float maxa, float minb, float maxb)
        {
            // Overlap length per axis: from the later start to the earlier end.
            if (intervalsDoOverlap(mina, maxa, minb, maxb, 0f))
                return Math.Min(maxa, maxb) - Math.Max(mina, minb);
            else return 0;
        }

        /// <summary>
        /// One separated axis is enough to return false; a positive epsilon also accepts gaps up to
        /// that size.
        /// </summary>
        [Pure]
        public bool Intersects(BoundingBoxN<T> box, float epsilon)
        {
            for (int i = 0; i < Minimum.Dimensions; i++)
            {
                if (!intervalsDoOverlap(Minimum[i], Maximum[i], box.Minimum[i], box.Maximum[i], epsilon))
                    return false;
            }

            return true;
        }
        
        /// <summary>
        /// Only the axis with the shortest overlap gets a nonzero entry, and axes that do not
        /// overlap are skipped, so with no overlap the zero vector comes back. With Range keeping
        /// its arguments in order, this (0,0)-(2,2) against (1,1.5)-(5,5) gives spans of 1 on X and
        /// 0.5 on Y, both reversed because this box starts lower, so the result is (0,-0.5).
        /// </summary>
        [Pure]
        public T CalculateIntersectionAvoidDirection(BoundingBoxN<T> staticBox)
        {
            var closest = float.PositiveInfinity;
            var result = new float[Minimum.Dimensions];
            int pushDimension;
            int dim;

            for (pushDimension = 0, dim = 0; dim < Minimum.Dimensions; dim++)
            {
                if (!intervalsDoOverlap(Minimum[dim], Maximum[dim], staticBox.Minimum[dim], staticBox.Maximum[dim], 0f))
                    continue;

                var overlap = overlapRange(Minimum[dim], Maximum[dim], staticBox.Minimum[dim], staticBox.Maximum[dim]);

                if (Minimum[dim] < staticBox.Minimum[dim])
                    overlap = new Range<float>(overlap.Max, overlap.Min);

                var distance = Math.Abs(overlap.Max - overlap.Min);

                if (distance < closest)
                {
                    closest = distance;
                    // Clears the entry of the axis picked before, so only the new best axis stays
                    // set.
                    result[pushDimension] = 0;
                    pushDimension = dim;
                    result[dim] = overlap.Max - overlap.Min;
                }
            }

            return Minimum.Make(result);
        }

        [Pure]
        public bool TryGetIntersection(BoundingBoxN<T> other, out BoundingBoxN<T> result)
        {
            // On failure result stays the default box.
            result = default(BoundingBoxN<T>);

            var intersectionInfo = new Range<float>[Minimum.Dimensions];

            for (int i = 0; i < Minimum.Dimensions; i++)
            {
                // Per axis, the later minimum to the earlier maximum; (0,0)-(4,4) with (2,3)-(6,8)
                // gives (2,3)-(4,4), and touching boxes give a zero-thickness result.
                var overlap = new Range<float>(Math.Max(Minimum[i], other.Minimum[i]), Math.Min(Maximum[i], other.Maximum[i]));

                if (overlap.Min > overlap.Max)
                    return false;
                else
                    intersectionInfo[i] = overlap;
            }

            var minimum = Minimum.Make(intersectionInfo.Select(t => t.Min));
            var maximum = Minimum.Make(intersectionInfo.Select(t => t.Max));

            result = new BoundingBoxN<T>(minimum, maximum);

            return true;
        }

        [Pure]
        public float GetIntersectionSize(BoundingBoxN<T> box)
        {
            // Seeded with 1 and multiplied per axis, so one separated or touching axis makes the
            // product 0; the example boxes above give 2 * 1 = 2.
            var result = 1f;

            for (int i = 0; i < Minimum.Dimensions; i++)
                result *= intervalIntersectionSize(Minimum[i], Maximum[i], box.Minimum[i], box.Maximum[i]);

            return result;
        }

        [Pure]
        public float GetIntersectionMaxExtent(BoundingBoxN<T> box)
        {
            // Each axis is measured on its own, so a positive result alone does not mean the boxes
            // intersect.
            var result = 0f;

            for (int i = 0; i < Minimum.Dimensions; i++)
            {
                var size = intervalIntersectionSize(Minimum[i], Maximum[i], box.Minimum[i], box.Maximum[i]);

                if (size > result)
                    result = size;
            }

            return result;
        }

        [Pure]
        public override string ToString()
        {
            return $"Minimum: {Minimum}, Maximum: {Maximum}, IsNormalized: {IsNormalized}";
        }

        [Pure]
        public bool Contains(T point)
        {
            // Both bounds are inclusive, so points on a face count as inside.
            for (int i = 0; i < Minimum.Dimensions; i++)
            {
                if (point[i] < Minimum[i])
                    return false;

                if (point[i] > Maximum[i])
                    return false;
            }

            return true;
        }

        [Pure]
        public BoundingBoxN<T> GrowBy(T sizeDelta)
        {
            // The delta is applied on both sides, so each edge grows by twice it; (0,0)-(2,2)
            // grown by 1 becomes (-1,-1)-(3,3).
            return new BoundingBoxN<T>(Minimum.Subtract(sizeDelta), Maximum.Add(sizeDelta));
        }

        [Pure]
        public BoundingBoxN<T> GrowBy(float sizeDelta) => GrowBy(Minimum.Make(Enumerable.Repeat(sizeDelta, Minimum.Dimensions)));
    }
}
