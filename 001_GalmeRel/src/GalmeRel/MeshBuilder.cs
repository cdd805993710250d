/*
 * Builds small triangle meshes from plain geometry: an axis-aligned box given by its bounds or by
 * its size around the origin, an upright quad raised from a line segment, a chain of such quads,
 * and a quad from four corners. Each builder fills a vertex array and an index list with two
 * triangles per quad and hands both to TriangleMesh; the segment chain folds single quads together
 * with Combine.
 */
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace GalmeRel
{
    public class MeshBuilder
    {
        //     5 ___________ 4      1 ___________ 2
        //      /          /|         |\  4 3    |
        //     /          / |         |  \       |
        //  0 /__________/1 |        1|0 2\      |
        //    |          |  |         |    \     |
        //    |          |  |      5  |   3 \    |
        //    |          |  |          \      \  |
        //    |          |  / 7       0 \2 5   5\ |
        //    |          | /               \      \
        //    |__________|/                 \______\
        //   3            2                  4      3
        // OpenGl          XNA  
        public static TriangleMesh BuildCuboid(float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
        {
            // OpenGl          XNA  
            var indices = new[] { 
                0, 2, 1,   0, 3, 2,
                0, 4, 3,   4, 7, 3, 
                3, 7, 2,   7, 6, 2, 
                5, 0, 1,   5, 4, 0, 
                1, 2, 5,   5, 2, 6, 
                4, 5, 7,   7, 5, 6 
            };

            // Vertices 0 to 3 form the maxY face and 4 to 7 the minY face, each walking
            // (minX,minZ), (minX,maxZ), (maxX,maxZ), (maxX,minZ); the 36 indices above give two
            // triangles for each of the six faces.
            var vertices = new[]
            {
                new Float3(minX, maxY, minZ),
                new Float3(minX, maxY, maxZ),
                new Float3(maxX, maxY, maxZ),
                new Float3(maxX, maxY, minZ),
                new Float3(minX, minY, minZ),
                new Float3(minX, minY, maxZ),
                new Float3(maxX, minY, maxZ),
                new Float3(maxX, minY, minZ)
            };

            return new TriangleMesh(vertices, null, null, indices);
        }

        public static TriangleMesh ExtrudeSegment(LineSegment segment, float height)
        {
            var points = new Float3[4];
            var a = segment.Start;
            var b = segment.End;

            // Each end is copied at -height/2 and +height/2 as the Float3's extra coordinate, so
            // height 2 puts the copies at -1 and 1.
            points[0] = new Float3(a, -height / 2);
            points[1] = new Float3(b, -height / 2);
            points[2] = new Float3(a, height / 2);
            points[3] = new Float3(b, height / 2);

            // Two triangles split the quad along the diagonal from a at the low coordinate to b at
            // the high one.
            var indexes = new[] { 0, 3, 2, 0, 1, 3 };

            return new TriangleMesh(points, null, null, indexes);
        }

        public static TriangleMesh ExtrudeSegments(IEnumerable<LineSegment> segments, float height)
        {
            // An empty sequence returns the empty seed mesh.
            return segments.Aggregate(new TriangleMesh(new Float3[0], new int[0]), (mesh, segment) => mesh.Combine(ExtrudeSegment(segment, height)));
        }

        public static TriangleMesh Rectangle(Float3[] points)
        {
            if (points.Length != 4)
            {
                throw new System.ArgumentException();
            }

            // Swapping the last two points lets the array list corners in order around the
            // rectangle, so the triangles come out as (0,2,3) and (0,1,2) of the array.
            return Rectangle(points[0], points[1], points[3], points[2]);
        }

        public static TriangleMesh Rectangle(Float3 p1, Float3 p2, Float3 p3, Float3 p4)
        {
            var pos = new[] { p1, p2, p3, p4 };

            // The shared diagonal runs from p1 to p4, so these two must be opposite corners.
            var ind = new[] { 0, 3, 2, 0, 1, 3 };

            return new TriangleMesh(pos, null, null, ind);
        }

        public static TriangleMesh BuildCuboid(float x, float y, float z)
        {
            // Centres the box on the origin: x = 2 spans -1 to 1.
            return BuildCuboid(-x / 2, -y / 2, -z / 2, x / 2, y / 2, z / 2);
        }
    }
}
