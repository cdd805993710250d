/*
 * A sphere stored as a mutable center and radius, with static tests that classify a box, another
 * sphere or a point against it as a ContainmentType. Spheres can be built around a box or a point
 * set, merged pairwise, or turned back into an enclosing box. Ray and plane tests hand off to
 * Intersect and Plane. Equality compares center and radius exactly, and the hash code mixes the
 * same two fields.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;
using Alpha;
using GalmeRel.Planes;
using GalmeRel.Shapes2;
using VeltaZa.Math;

namespace GalmeRel
{
    [Serializable]
    public struct BoundingSphere : IEquatable<BoundingSphere>
    {
        /// <summary>
        /// Four thirds of pi, so Volume for radius 2 is about 4.18879 * 8 = 33.51.
        /// </summary>
        private const float FRACTION_4_DIV_3_MUL_PI = 4.1887903f;

        /// <summary>
        /// Gets or sets the center of the bounding sphere.
        /// </summary>
        public Float3 Center;

        /// <summary>
        /// Gets or sets the radius of the bounding sphere.
        /// </summary>
        public float Radius;

        /// <summary>
        /// Gets the Volume of the Sphere
        /// </summary>
        public float Volume => FRACTION_4_DIV_3_MUL_PI * Radius * Radius * Radius;

        public BoundingSphere(Float3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        /// <summary>
        /// A box that passes the intersection test is contained only when all eight corners lie
        /// within the sphere, since the sphere is convex and the box is the hull of its corners.
        /// The corners are tried in GetCorners order, and the first one outside returns Intersects.
        /// </summary>
        public static ContainmentType Contains(BoundingSphere sphere, BoundingBoxN<Float3> box)
        {
            if (!Intersect.Intersects(box, sphere))
            {
                return ContainmentType.Disjoint;
            }

            Float3 vector;
            // Squared lengths are compared against the squared radius, so no square root is needed
            // per corner.
            float radiusSquared = sphere.Radius * sphere.Radius;
            float x = sphere.Center.X - box.Minimum.X;
            float y = sphere.Center.Y - box.Maximum.Y;
            float z = sphere.Center.Z - box.Maximum.Z;
            vector = new Float3(x, y, z);
            if (vector.LengthSquared() > radiusSquared)
            {
                return ContainmentType.Intersects;
            }
            x = sphere.Center.X - box.Maximum.X;
            y = sphere.Center.Y - box.Maximum.Y;
            z = sphere.Center.Z - box.Maximum.Z;
            vector = new Float3(x, y, z);
            if (vector.LengthSquared() > radiusSquared)
            {
                return ContainmentType.Intersects;
            }
            x = sphere.Center.X - box.Maximum.X;
            y = sphere.Center.Y - box.Minimum.Y;
            z = sphere.Center.Z - box.Maximum.Z;
            vector = new Float3(x, y, z);
            if (vector.LengthSquared() > radiusSquared)
            {
                return ContainmentType.Intersects;
            }
            x = sphere.Center.X - box.Minimum.X;
            y = sphere.Center.Y - box.Minimum.Y;
            z = sphere.Center.Z - box.Maximum.Z;
            vector = new Float3(x, y, z);
            if (vector.LengthSquared() > radiusSquared)
            {
                return ContainmentType.Intersects;
            }
            x = sphere.Center.X - box.Minimum.X;
            y = sphere.Center.Y - box.Maximum.Y;
            z = sphere.Center.Z - box.Minimum.Z;
            vector = new Float3(x, y, z);
            if (vector.LengthSquared() > radiusSquared)
            {
                return ContainmentType.Intersects;
            }
            x = sphere.Center.X - box.Maximum.X;
            y = sphere.Center.Y - box.Maximum.Y;
            z = sphere.Center.Z - box.Minimum.Z;
            vector = new Float3(x, y, z);
            if (vector.LengthSquared() > radiusSquared)
            {
                return ContainmentType.Intersects;
            }
            x = sphere.Center.X - box.Maximum.X;
            y = sphere.Center.Y - box.Minimum.Y;
            z = sphere.Center.Z - box.Minimum.Z;
            vector = new Float3(x, y, z);
            if (vector.LengthSquared() > radiusSquared)
            {
                return ContainmentType.Intersects;
            }
            x = sphere.Center.X - box.Minimum.X;
            y = sphere.Center.Y - box.Minimum.Y;
            z = sphere.Center.Z - box.Minimum.Z;
            vector = new Float3(x, y, z);
            if (vector.LengthSquared() > radiusSquared)
            {
                return ContainmentType.Intersects;
            }
            return ContainmentType.Contains;
        }

        /// <summary>
        /// With r1 = 5 and r2 = 2, a center distance of 8 exceeds 7 and gives Disjoint, 4 exceeds 3
        /// and gives Intersects, and 2 gives Contains.
        /// </summary>
        public static ContainmentType Contains(BoundingSphere sphere1, BoundingSphere sphere2)
        {
            float distance;
            float difX = sphere1.Center.X - sphere2.Center.X;
            float difY = sphere1.Center.Y - sphere2.Center.Y;
            float difZ = sphere1.Center.Z - sphere2.Center.Z;
            distance = MathF.Sqrt(difX * difX + difY * difY + difZ * difZ);
            var r1 = sphere1.Radius;
            var r2 = sphere2.Radius;
            if (r1 + r2 < distance)
            {
                return ContainmentType.Disjoint;
            }
            if (r1 - r2 < distance)
            {
                return ContainmentType.Intersects;
            }
            return ContainmentType.Contains;
        }

        public static ContainmentType Contains(BoundingSphere sphere, Float3 vector)
        {
            float difX = vector.X - sphere.Center.X;
            float difY = vector.Y - sphere.Center.Y;
            float difZ = vector.Z - sphere.Center.Z;
            float distance = difX * difX + difY * difY + difZ * difZ;

            // The comparison is on squared distance and the surface is excluded: with radius 1, a
            // point at distance exactly 1 is Disjoint.
            if (distance >= sphere.Radius * sphere.Radius)
            {
                return ContainmentType.Disjoint;
            }
            return ContainmentType.Contains;
        }

        public static BoundingSphere FromBox(BoundingBoxN<Float3> box)
        {
            BoundingSphere result;
            // The center is the box midpoint and the radius half the diagonal; (0,0,0)-(2,2,1)
            // gives center (1,1,0.5) and radius sqrt(9) / 2 = 1.5.
            result.Center = box.Minimum.Lerp(box.Maximum, 0.5f);

            float distX = box.Minimum.X - box.Maximum.X;
            float distY = box.Minimum.Y - box.Maximum.Y;
            float distZ = box.Minimum.Z - box.Maximum.Z;
            float distSquared = distX * distX + distY * distY + distZ * distZ;
            result.Radius = (float)Math.Sqrt(distSquared) * 0.5f;
            
            return result;
        }

        [Pure]
        public BoundingBoxN<Float3> ToBoundingBox()
        {
            // The cube has edge 2 * Radius on every axis and touches the sphere at six points.
            return new BoundingBoxN<Float3>(new Float3(Center.X - Radius, Center.Y - Radius, Center.Z - Radius), new Float3(Center.X + Radius, Center.Y + Radius, Center.Z + Radius));
        }

        /// <summary>
        /// The center is the middle of the points' bounding box and the radius the farthest point
        /// from it, which encloses all points but is not minimal; empty input gives a sphere of
        /// radius 0 at the origin.
        /// </summary>
        public static BoundingSphere FromPoints(Float3[] points)
        {
            // Points (0,0,0), (2,0,0) and (0,2,0) give box center (1,1,0); each point is sqrt(2)
            // from it, so the radius is about 1.414.
            var bound = BoundingBoxN.FromPoints(points);
            var center = bound.GetCenter();

            var radius = 0f;
            foreach (var t in points)
            {
                var distance = Float3.Distance(t, center);
                if (radius < distance)
                    radius = distance;
            }

            return new BoundingSphere(center, radius);
        }

        /// <summary>
        /// Creates the smallest BoundingSphere that can contain two spheres.
        /// </summary>
        /// <param name="sphere1">First sphere to contain.</param>
        /// <param name="sphere2">Second sphere to contain.</param>
        /// <returns>The smallest BoundingSphere that can contain two spheres.</returns>
        public static BoundingSphere Merge(BoundingSphere sphere1, BoundingSphere sphere2)
        {
            BoundingSphere result;
            Float3 difference = sphere2.Center - sphere1.Center;
            
            float length = difference.Length();
            float radius1 = sphere1.Radius;
            float radius2 = sphere2.Radius;

            // When one sphere already encloses the other it is returned as is. With coincident
            // centers and non-negative radii one of these returns always fires, so the division
            // below never sees a zero length.
            if (radius1 + radius2 >= length)
            {
                if (radius1 - radius2 >= length)
                {
                    return sphere1;
                }

                if (radius2 - radius1 >= length)
                {
                    return sphere2;
                }
            }

            Float3 vectorDelta = difference * (1f / length);
            // Measured along the line of centers with sphere1 at 0, sphere1 spans [-r1, r1] and
            // sphere2 [length - r2, length + r2]; the result covers the lower and upper end of
            // both. For centers 0 and (4,0,0) with radius 1 each, nearEnd is -1, radius is (5 + 1)
            // / 2 = 3, and the center is 3 - 1 = 2 along the line.
            float nearEnd = MathF.Min(-radius1, length - radius2);
            float radius = (MathF.Max(radius1, length + radius2) - nearEnd) * 0.5f;
            result.Center = sphere1.Center + vectorDelta * (radius + nearEnd);
            result.Radius = radius;

            return result;
        }

        /// <summary>
        /// Determines whether a <see cref="GalmeRel.Shapes2.Ray{T}"/> intersects <see cref="BoundingSphere"/>.
        /// </summary>
        /// <param name="sphere">The sphere to test.</param>
        /// <param name="ray">The ray to test.</param>
        /// <param name="distance">When the method completes, contains the distance of the intersection,
        /// or 0 if there was no intersection.</param>
        /// <returns>Whether the two objects intersected.</returns>
        public static bool Intersects(BoundingSphere sphere, GalmeRel.Shapes2.Ray<Float3> ray, out float distance)
        {
            // The ray and sphere are passed in the reverse order.
            return Intersect.Intersects(ray, sphere, out distance);
        }

        /// <summary>
        /// Determines whether an instance of <see cref="BoundingSphere"/> intersects an instance of <see cref="Plane"/>.
        /// </summary>
        /// <param name="sphere">The sphere to test.</param>
        /// <param name="plane">The plane to test.</param>
        /// <returns>One of the values from <see cref="PlaneIntersectionType"/> describing how the plane
        /// intersects the sphere.</returns>
        public static PlaneIntersectionType Intersects(BoundingSphere sphere, Plane plane)
        {
            return Plane.Intersects(plane, sphere);
        }

        public static bool operator ==(BoundingSphere left, BoundingSphere right)
        {
            // object.Equals boxes both values and calls the Equals(object) override.
            return Equals(left, right);
        }

        public static bool operator !=(BoundingSphere left, BoundingSphere right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Center:{0} Radius:{1}", Center.ToString(), Radius.ToString(CultureInfo.InvariantCulture));
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked arithmetic lets the 17 and 23 mixing wrap on overflow.
                int hashCode = 17;
                hashCode = hashCode * 23 + Center.GetHashCode();
                hashCode = hashCode * 23 + Radius.GetHashCode();
                return hashCode;
            }
        }

        public override bool Equals(object value)
        {
            if (value == null)
                return false;

            // The type check rejects boxed values of any other type before the unboxing cast.
            if (value.GetType() != GetType())
                return false;

            return Equals((BoundingSphere)value);
        }

        public bool Equals(BoundingSphere value)
        {
            return Center == value.Center && Radius == value.Radius;
        }

        /// <summary>
        /// Compares the two arguments and ignores the instance it is called on; ref avoids copying
        /// the structs.
        /// </summary>
        public bool Equals(ref BoundingSphere value1, ref BoundingSphere value2)
        {
            return value1.Center == value2.Center && value1.Radius == value2.Radius;
        }
    }
}
