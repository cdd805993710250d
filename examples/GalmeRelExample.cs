using System;
using System.Linq;
using GalmeRel;
using GalmeRel.Shapes2;
using VeltaZa.Math;

namespace Examples
{
    /// <summary>
    /// GalmeRel at work: a frustum test, a ray picking a cube, and two overlapping squares.
    /// </summary>
    public static class GalmeRelExample
    {
        public static void Run()
        {
            Console.WriteLine("== GalmeRel");

            // A 90 degree perspective looking down -z, near 1 and far 10 (row vectors, depth -w..w).
            var view = new Float4x4 { M11 = 1, M22 = 1, M33 = 1, M44 = 1 };
            var projection = new Float4x4 { M11 = 1, M22 = 1, M33 = -11f / 9, M34 = -1, M43 = -20f / 9 };
            var frustum = Frustum.FromViewProjection(view, projection);
            var box = new BoundingBoxN<Float3>(new Float3(-1, -1, -6), new Float3(1, 1, -4));
            Console.WriteLine("Box in frustum: {0}", frustum.Contains(box));
            Console.WriteLine("Sphere behind the camera: {0}", frustum.Contains(new BoundingSphere(new Float3(0, 0, 5), 1)));

            var cube = MeshBuilder.BuildCuboid(1, 1, 1);
            var move = new Float4x4 { M11 = 1, M22 = 1, M33 = 1, M44 = 1, M41 = 2 };
            IntersectInformation[] hits;
            cube.TestRayIntersection(move, new Ray<Float3>(new Float3(2.1f, 0.2f, 5), new Float3(0, 0, -1)), out hits);
            foreach (var hit in hits.OrderBy(h => h.Distance))
                Console.WriteLine("Ray hits triangle {0} at {1}", hit.PrimitiveIndex, hit.Point);

            var square1 = new Area<Float2>(Bezier.MakePolygon(new[] { new Float2(0, 0), new Float2(0, 1), new Float2(1, 1), new Float2(1, 0) }));
            var square2 = new Area<Float2>(Bezier.MakePolygon(new[] { new Float2(0.5f, 0.5f), new Float2(0.5f, 1.5f), new Float2(1.5f, 1.5f), new Float2(1.5f, 0.5f) }));
            foreach (var area in square1.Intersection(square2, 0.01f))
                Console.WriteLine("Squares overlap in {0}", area.GetBounds());
            Console.WriteLine("Square 1 holds (0.25, 0.25): {0}", square1.Contains(new Float2(0.25f, 0.25f), 0.001f));
        }
    }
}
