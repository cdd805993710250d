/*
 * Extension helpers for 2D and 3D boxes: the edge lengths and area of a 2D box, its outline as
 * four vertices, and the eight corners of a 3D box. Transform builds on GetCorners: it moves every
 * corner through a 4x4 matrix and rebuilds an axis-aligned box around the results with
 * BoundingBoxN.FromPoints.
 */
using Alpha;
using JetBrains.Annotations;
using GalmeRel.Shapes2;

namespace GalmeRel
{
    public static class BoundingBoxExtensions
    {
        public static float Width(this BoundingBoxN<Float2> box) => box.Maximum.X - box.Minimum.X;

        public static float Height(this BoundingBoxN<Float2> box) => box.Maximum.Y - box.Minimum.Y;

        [Pure]
        public static float Area(this BoundingBoxN<Float2> box) => Width(box) * Height(box);

        /// <summary>
        /// The vertices run Minimum, (Maximum.X, Minimum.Y), Maximum, (Minimum.X, Maximum.Y), since
        /// Minimum.X plus Width is Maximum.X; this is counter-clockwise when Y points up.
        /// </summary>
        [Pure]
        public static Float2[] GetPolygon(this BoundingBoxN<Float2> box)
        {
            return new[]
                   {
                       box.Minimum,
                       new Float2(box.Minimum.X + Width(box), box.Minimum.Y),
                       box.Maximum,
                       new Float2(box.Minimum.X, box.Minimum.Y + Height(box))
                   };
        }

        /// <summary>
        /// Indices 0 to 3 lie on the Maximum.Z face and 4 to 7 on the Minimum.Z face; each face is
        /// listed in the same order, (min X, max Y), (max X, max Y), (max X, min Y), (min X, min
        /// Y).
        /// </summary>
        [Pure]
        public static Float3[] GetCorners(this BoundingBoxN<Float3> box)
        {
            var corners = new Float3[8];

            var p1 = box.Minimum;
            var p2 = box.Maximum;

            corners[0] = new Float3(p1.X, p2.Y, p2.Z);
            corners[1] = new Float3(p2.X, p2.Y, p2.Z);
            corners[2] = new Float3(p2.X, p1.Y, p2.Z);
            corners[3] = new Float3(p1.X, p1.Y, p2.Z);
            corners[4] = new Float3(p1.X, p2.Y, p1.Z);
            corners[5] = new Float3(p2.X, p2.Y, p1.Z);
            corners[6] = new Float3(p2.X, p1.Y, p1.Z);
            corners[7] = new Float3(p1.X, p1.Y, p1.Z);

            return corners;
        }

        public static BoundingBoxN<Float3> Transform(this BoundingBoxN<Float3> boundingBox, Float4x4 transform)
        {
            // All eight corners are transformed, so under a rotation the result still encloses the
            // transformed box.
            var corners = boundingBox.GetCorners();
            for (int i = 0; i < corners.Length; i++)
                corners[i] = Float3.TransformCoordinate(corners[i], transform);

            // The refit box is axis-aligned again, so after a rotation it can be larger than the
            // rotated box itself.
            return BoundingBoxN.FromPoints(corners);
        }
    }
}
