using System;
using VeltaZa.Math;

namespace GalmeRel.Planes
{
    /// <summary>
    /// The plane Normal·p + D = 0. Distance is positive on the side the normal faces.
    /// </summary>
    [Serializable]
    public struct Plane
    {
        public Float3 Normal;
        public float D;

        public Plane(float a, float b, float c, float d)
        {
            Normal = new Float3(a, b, c);
            D = d;
        }

        /// <summary>
        /// The normal is Cross(point2 - point1, point3 - point1), normalized, so it faces the side
        /// from which the points run counterclockwise.
        /// </summary>
        public Plane(Float3 point1, Float3 point2, Float3 point3)
        {
            Normal = Float3.Cross(point2 - point1, point3 - point1).Normalize();
            D = -Float3.Dot(Normal, point1);
        }

        /// <summary>
        /// Scales the normal to unit length, and D with it, so Distance gives true distances.
        /// </summary>
        public void Normalize()
        {
            var scale = 1f / Normal.Length();
            Normal = Normal * scale;
            D *= scale;
        }

        public float Distance(Float3 point)
        {
            return Float3.Dot(Normal, point) + D;
        }

        /// <summary>
        /// Front when the whole sphere is on the side the normal faces, Back when it is wholly
        /// behind, otherwise Intersecting, touching included.
        /// </summary>
        public static PlaneIntersectionType Intersects(Plane plane, BoundingSphere sphere)
        {
            var distance = plane.Distance(sphere.Center);
            if (distance > sphere.Radius)
                return PlaneIntersectionType.Front;
            if (distance < -sphere.Radius)
                return PlaneIntersectionType.Back;
            return PlaneIntersectionType.Intersecting;
        }

        /// <summary>
        /// Turns two normalized planes about the line where they meet, keeping them symmetric about
        /// their bisector, to the smallest equal opening that keeps every corner on the positive
        /// side of both. In the frame of the wedge, axis A = (plane1 + plane2) / |n1 + n2| and side
        /// S = (plane1 - plane2) / |n1 - n2| as 4-vectors; a corner at distances d1 and d2 lies at
        /// a = (d1 + d2) / |n1 + n2| along the axis and s = (d1 - d2) / |n1 - n2| across it, and
        /// the results are sin·A ± cos·S with the opening the largest atan2(|s|, a).
        /// </summary>
        public static void AdjacentIsoscelesPlanes(Float3[] corners, Plane plane1, Plane plane2, out Plane result1, out Plane result2)
        {
            var sum = (plane1.Normal + plane2.Normal).Length();
            var difference = (plane1.Normal - plane2.Normal).Length();

            var angle = 0.0;
            foreach (var corner in corners)
            {
                var distance1 = plane1.Distance(corner);
                var distance2 = plane2.Distance(corner);
                angle = Math.Max(angle, Math.Atan2(Math.Abs(distance1 - distance2) / difference, (distance1 + distance2) / sum));
            }

            var a = (float)Math.Sin(angle) / sum;
            var s = (float)Math.Cos(angle) / difference;
            var axis = (plane1.Normal + plane2.Normal) * a;
            var side = (plane1.Normal - plane2.Normal) * s;
            var axisD = (plane1.D + plane2.D) * a;
            var sideD = (plane1.D - plane2.D) * s;
            result1 = new Plane(axis.X + side.X, axis.Y + side.Y, axis.Z + side.Z, axisD + sideD);
            result2 = new Plane(axis.X - side.X, axis.Y - side.Y, axis.Z - side.Z, axisD - sideD);
        }
    }
}
