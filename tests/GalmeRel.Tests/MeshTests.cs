/*
 * Checks triangle meshes and the operations around them. Builders make cuboids, rectangles and
 * extruded walls, and meshes are tested for ray and screen hits under world transforms, front-side
 * checks, combining, centering and bounds. Edge detection flags the triangle sides and vertices
 * that lie on a mesh's outline. The tessellator splits triangles whose edges exceed a length
 * limit, carrying positions, normals, texture coordinates and edge flags along. Transforms use the
 * row-vector Float4x4 matrices from Helpers.
 */
using System;
using System.Linq;
using GalmeRel.Shapes2;
using Xunit;
using static GalmeRel.Tests.Helpers;

namespace GalmeRel.Tests
{
    public class MeshTests
    {
        /// <summary>
        /// A ray pointing straight down from z = 5 at x 0.1, y 0.2, so it passes through a unit
        /// cube's top and bottom faces.
        /// </summary>
        static readonly Ray<Float3> DownRay = new Ray<Float3>(new Float3(0.1f, 0.2f, 5), new Float3(0, 0, -1));

        [Fact]
        public void RayPicksTheUnitCubesTopAndBottomFaces()
        {
            // A cube has 8 corners and 6 faces of two triangles each, giving 12 × 3 = 36 indexes.
            var cube = MeshBuilder.BuildCuboid(1, 1, 1);
            IntersectInformation[] hits;

            Assert.Equal(8, cube.Points.Length);
            Assert.Equal(36, cube.Indices.Length);
            Assert.True(cube.TestRayIntersection(Identity(), DownRay, out hits));
            Assert.Equal(2, hits.Length);
            var points = hits.Select(h => h.Point).OrderBy(p => p.Z).ToArray();
            // The hits at z = -0.5 and 0.5 show that the unit cube is centred on the origin.
            Near(new Float3(0.1f, 0.2f, -0.5f), points[0]);
            Near(new Float3(0.1f, 0.2f, 0.5f), points[1]);
        }

        [Fact]
        public void HitPointIsInTheWorldWhenTheMeshIsMoved()
        {
            var cube = MeshBuilder.BuildCuboid(1, 1, 1);
            var ray = new Ray<Float3>(new Float3(2.1f, 0.2f, 5), new Float3(0, 0, -1));
            IntersectInformation[] hits;

            // Moved by 2 in x, the cube's top is hit at world point (2.1, 0.2, 0.5), 5 - 0.5 = 4.5
            // from the ray's start.
            Assert.True(cube.TestRayIntersection(Translation(2, 0, 0), ray, out hits));
            var top = hits.OrderBy(h => h.Distance).First();
            Near(new Float3(2.1f, 0.2f, 0.5f), top.Point);
            Assert.Equal(4.5f, top.Distance, 4);
        }

        [Fact]
        public void HitPointWithoutIndexes()
        {
            // With an empty index array, the points are read in order as one triangle, whose
            // primitive index is 0.
            var triangle = new TriangleMesh(new[] { new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(0, 1, 0) }, new int[0]);
            IntersectInformation[] hits;

            Assert.True(triangle.TestRayIntersection(Translation(0, 0, 1), new Ray<Float3>(new Float3(0.1f, 0.6f, 5), new Float3(0, 0, -1)), out hits));
            Near(new Float3(0.1f, 0.6f, 1), hits.Single().Point);
            Assert.Equal(0u, hits[0].PrimitiveIndex);
        }

        [Fact]
        public void RayMissingTheBoundingSphereHitsNothing()
        {
            IntersectInformation[] hits;

            Assert.False(MeshBuilder.BuildCuboid(1, 1, 1).TestRayIntersection(Identity(), new Ray<Float3>(new Float3(5, 5, 5), new Float3(0, 0, -1)), out hits));
            // A miss returns false with an empty hit array, not null.
            Assert.Empty(hits);
            Assert.False(MeshBuilder.BuildCuboid(1, 1, 1).TestScreenIntersection(1, 1, out hits));
        }

        [Fact]
        public void CuboidFacesFaceInwardUntilInverted()
        {
            var cube = MeshBuilder.BuildCuboid(1, 1, 1);
            var transform = Identity();
            var outward = new Float3(0, 0, 1);
            var inward = new Float3(0, 0, -1);
            IntersectInformation[] hits;
            cube.TestRayIntersection(transform, DownRay, out hits);
            var top = hits.OrderBy(h => h.Distance).First();

            // The top-face hit counts as front side when the vector passed points along +z, not
            // along -z. After Invert, the -z vector counts.
            Assert.False(cube.CheckFrontSideHit(top, ref inward, ref transform));
            Assert.True(cube.CheckFrontSideHit(top, ref outward, ref transform));
            Assert.True(cube.Invert().CheckFrontSideHit(top, ref inward, ref transform));
        }

        [Fact]
        public void CombineShiftsTheSecondMeshIndexes()
        {
            var a = MeshBuilder.Rectangle(new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(0, 1, 0), new Float3(1, 1, 0));
            var combined = a.Combine(a);

            Assert.Equal(8, combined.Points.Length);
            // The second mesh's indexes are shifted by the first mesh's 4 points, so 0, 3, 2, 0,
            // 1, 3 becomes 4, 7, 6, 4, 5, 7.
            Assert.Equal(new[] { 0, 3, 2, 0, 1, 3, 4, 7, 6, 4, 5, 7 }, combined.Indices);
            // Combining with a mesh built with an additional Float3 array, which a does not have,
            // is rejected.
            Assert.Throws<InvalidOperationException>(() => a.Combine(new TriangleMesh(a.Points, new Float3[4], null, a.Indices)));
        }

        [Fact]
        public void RectangleFromAnArrayReadsThePerimeter()
        {
            var square = new[] { new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(1, 1, 0), new Float3(0, 1, 0) };

            // Perimeter order 0, 1, 2, 3 is stored as 0, 1, 3, 2, the bottom pair then the top
            // pair that the four-point Rectangle takes. Three points are rejected.
            Assert.Equal(new[] { square[0], square[1], square[3], square[2] }, MeshBuilder.Rectangle(square).Points);
            Assert.Throws<ArgumentException>(() => MeshBuilder.Rectangle(new Float3[3]));
        }

        [Fact]
        public void ExtrudeSegmentsStandsThemUpAroundZeroHeight()
        {
            var wall = MeshBuilder.ExtrudeSegment(new LineSegment(new Float2(0, 0), new Float2(2, 0)), 4);

            // The segment's x and y stay, and z spans -2 to 2 for height 4. The points come bottom
            // pair first, with the same index pattern as Rectangle.
            Assert.Equal(new[] { new Float3(0, 0, -2), new Float3(2, 0, -2), new Float3(0, 0, 2), new Float3(2, 0, 2) }, wall.Points);
            Assert.Equal(new[] { 0, 3, 2, 0, 1, 3 }, wall.Indices);
            // Each segment brings its own four points, so two segments give 8, and no segments
            // give none.
            Assert.Equal(8, MeshBuilder.ExtrudeSegments(new[] { new LineSegment(new Float2(0, 0), new Float2(2, 0)), new LineSegment(new Float2(2, 0), new Float2(2, 2)) }, 4).Points.Length);
            Assert.Empty(MeshBuilder.ExtrudeSegments(new LineSegment[0], 4).Points);
        }

        [Fact]
        public void TransformCenterAndBounds()
        {
            // By the asserts below, these arguments give a box from (1, 2, 3) to (2, 4, 6), of
            // size (1, 2, 3) and centre (1.5, 3, 4.5).
            var cube = MeshBuilder.BuildCuboid(1, 2, 3, 2, 4, 6);
            var centered = cube.Center();

            Assert.Equal(new Float3(-0.5f, -1, -1.5f), BoundingBoxN.FromPoints(centered.Points).Minimum);
            Assert.Equal(new Float3(2, 4, 6), BoundingBoxN.FromPoints(cube.Transform(Translation(1, 2, 3)).Points).Maximum - new Float3(1, 2, 3));
            Assert.Equal(new Float3(11, 2, 3), cube.CalculateBoundingBox(Translation(10, 0, 0)).Minimum);
            Assert.Equal(new Float3(11.5f, 3, 4.5f), cube.CalculateBoundingSphere(Translation(10, 0, 0)).Center);

            var c = (float)Math.Sqrt(0.5);
            // A 45-degree turn about z with c = sqrt(0.5). CalculateBoundingBox must match the box
            // of the turned points, so it follows the rotation and not only the shift.
            var turn = new Float4x4 { M11 = c, M12 = c, M21 = -c, M22 = c, M33 = 1, M44 = 1 };
            var turnedBox = BoundingBoxN.FromPoints(cube.Transform(turn).Points);
            Near(turnedBox.Minimum, cube.CalculateBoundingBox(turn).Minimum);
            Near(turnedBox.Maximum, cube.CalculateBoundingBox(turn).Maximum);
        }
    }

    public class MeshEdgeTests
    {
        // A fan of four triangles around vertex 0, open between vertices 1 and 5.
        static readonly Float3[] FanVertices =
        {
            new Float3(0, 0, 0), new Float3(-2, 1, 0), new Float3(-1, 2, 0), new Float3(0, 2.5f, 0), new Float3(1, 2, 0), new Float3(2, 1, 0)
        };

        /// <summary>
        /// Four triangles, 0-1-2, 0-2-3, 0-3-4 and 0-4-5, sharing vertex 0.
        /// </summary>
        static readonly int[] FanIndexes = { 0, 1, 2, 0, 2, 3, 0, 3, 4, 0, 4, 5 };

        [Fact]
        public void QuadHasFourOuterSides()
        {
            var result = MeshEdgeDetector.DetectForIndexedTriangularMesh(new[] { 0, 1, 2, 0, 2, 3 }, new[] { new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(1, 1, 0), new Float3(0, 1, 0) });

            // Side1 is v0-v1, Side2 v1-v2 and Side3 v2-v0. The shared diagonal 0-2 is inner, so it
            // is flagged in neither triangle.
            Assert.Equal(new[] { TriangularMeshEdgeKind.Side1 | TriangularMeshEdgeKind.Side2, TriangularMeshEdgeKind.Side2 | TriangularMeshEdgeKind.Side3 }, result);
        }

        [Fact]
        public void InnerTrianglesOfAFanMarkTheirCornerOnTheEdge()
        {
            // The middle triangles have only their far side on the edge, but their vertex 0 sits
            // where the outer sides 0-1 and 5-0 meet.
            var result = MeshEdgeDetector.DetectForIndexedTriangularMesh(FanIndexes, FanVertices);

            // The first and last triangles carry no Vertex1 flag, because their vertex 0 already
            // lies on one of their own flagged sides.
            Assert.Equal(new[]
            {
                TriangularMeshEdgeKind.Side1 | TriangularMeshEdgeKind.Side2,
                TriangularMeshEdgeKind.Side2 | TriangularMeshEdgeKind.Vertex1,
                TriangularMeshEdgeKind.Side2 | TriangularMeshEdgeKind.Vertex1,
                TriangularMeshEdgeKind.Side2 | TriangularMeshEdgeKind.Side3
            }, result);
        }

        [Fact]
        public void SidesAreSharedByPositionToo()
        {
            // The second triangle repeats vertices 0 and 2 under new indexes.
            var vertexes = new[] { new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(1, 1, 0), new Float3(0, 0, 0), new Float3(1, 1, 0), new Float3(0, 1, 0) };
            // Ushort indexes are accepted as well. Matched by position, the quad gives the same
            // flags as with shared indexes.
            var result = MeshEdgeDetector.DetectForIndexedTriangularMesh(new ushort[] { 0, 1, 2, 3, 4, 5 }, vertexes);

            Assert.Equal(new[] { TriangularMeshEdgeKind.Side1 | TriangularMeshEdgeKind.Side2, TriangularMeshEdgeKind.Side2 | TriangularMeshEdgeKind.Side3 }, result);
        }

        [Fact]
        public void BadInputIsRejected()
        {
            // An index count that is not a multiple of three is rejected. A triangle 0, 1, 1 over
            // only two vertices is rejected too.
            Assert.Throws<ArgumentException>(() => MeshEdgeDetector.DetectForIndexedTriangularMesh(new[] { 0, 1 }, FanVertices));
            Assert.Throws<ArgumentException>(() => MeshEdgeDetector.DetectForIndexedTriangularMesh(new[] { 0, 1, 1 }, new Float3[2]));
        }
    }

    public class TessellatorTests
    {
        const TriangularMeshEdgeKind AllSides = TriangularMeshEdgeKind.Side1 | TriangularMeshEdgeKind.Side2 | TriangularMeshEdgeKind.Side3;

        [Fact]
        public void LongTriangleSplitsIntoFour()
        {
            int[] indexes;
            Float3[] vertexes, normals;
            Float2[] texCoords;
            TriangularMeshEdgeKind[] edges;
            var corners = new[] { new Float3(0, 0, 0), new Float3(2, 0, 0), new Float3(0, 2, 0) };
            // With limit 1.5, all three edges, 2, 2 and about 2.83, are too long, so each is
            // halved. The midpoints become vertices 3 (edge 0-1), 4 (edge 1-2) and 5 (edge 2-0).
            TriangleTessellator.Tessellate(1.5f, new[] { 0, 1, 2 }, corners, null, new[] { new Float2(0, 0), new Float2(1, 0), new Float2(0, 1) }, new[] { AllSides }, out indexes, out vertexes, out normals, out texCoords, out edges);

            Assert.Equal(new[] { new Float3(1, 0, 0), new Float3(1, 1, 0), new Float3(0, 1, 0) }, vertexes.Skip(3));
            // This gives three corner triangles, 0-3-5, 3-1-4 and 5-4-2, plus the middle one,
            // 3-4-5.
            Assert.Equal(new[] { 0, 3, 5, 3, 1, 4, 5, 4, 2, 3, 4, 5 }, indexes);
            // Vertex 4's texture coordinate is the mean of (1, 0) and (0, 1). With no normals
            // passed in, none come out.
            Assert.Equal(new Float2(0.5f, 0.5f), texCoords[4]);
            Assert.Null(normals);
            // Each corner triangle keeps the two sides that halve the outer edges. The middle
            // triangle touches the outline only at its three corners.
            Assert.Equal(new[]
            {
                TriangularMeshEdgeKind.Side1 | TriangularMeshEdgeKind.Side3,
                TriangularMeshEdgeKind.Side1 | TriangularMeshEdgeKind.Side2,
                TriangularMeshEdgeKind.Side2 | TriangularMeshEdgeKind.Side3,
                TriangularMeshEdgeKind.Vertex1 | TriangularMeshEdgeKind.Vertex2 | TriangularMeshEdgeKind.Vertex3
            }, edges);
        }

        [Fact]
        public void OuterSideFlagsTraceTheOutline()
        {
            // A 4 by 2 rectangle of two triangles whose shared diagonal is inside; the flagged
            // sides of the pieces add up to its outline of 12.
            int[] indexes;
            Float3[] vertexes, normals;
            Float2[] texCoords;
            TriangularMeshEdgeKind[] edges;
            var corners = new[] { new Float3(0, 0, 0), new Float3(4, 0, 0), new Float3(4, 2, 0), new Float3(0, 2, 0) };
            var kinds = new[] { TriangularMeshEdgeKind.Side1 | TriangularMeshEdgeKind.Side2, TriangularMeshEdgeKind.Side2 | TriangularMeshEdgeKind.Side3 };
            // With limit 3, the 4-long edges and the diagonal of sqrt(20) ≈ 4.47 are split, and
            // the 2-long edges are not. The outline is 4 + 2 + 4 + 2 = 12.
            TriangleTessellator.Tessellate(3, new[] { 0, 1, 2, 0, 2, 3 }, corners, null, null, kinds, out indexes, out vertexes, out normals, out texCoords, out edges);

            var outline = 0f;
            for (var i = 0; i < indexes.Length; i += 3)
            {
                var a = vertexes[indexes[i]];
                var b = vertexes[indexes[i + 1]];
                var c = vertexes[indexes[i + 2]];
                if ((edges[i / 3] & TriangularMeshEdgeKind.Side1) != 0) outline += Float3.Distance(a, b);
                if ((edges[i / 3] & TriangularMeshEdgeKind.Side2) != 0) outline += Float3.Distance(b, c);
                if ((edges[i / 3] & TriangularMeshEdgeKind.Side3) != 0) outline += Float3.Distance(c, a);
            }
            Assert.Equal(12f, outline, 4);
        }

        [Fact]
        public void ShortTrianglePassesThrough()
        {
            int[] indexes;
            Float3[] vertexes, normals;
            Float2[] texCoords;
            TriangularMeshEdgeKind[] edges;
            // All edges are under 5, so the triangle passes through unchanged. Ushort indexes come
            // back as ints, and null edge kinds stay null.
            TriangleTessellator.Tessellate(5, new ushort[] { 0, 1, 2 }, new[] { new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(0, 1, 0) }, null, null, null, out indexes, out vertexes, out normals, out texCoords, out edges);

            Assert.Equal(new[] { 0, 1, 2 }, indexes);
            Assert.Equal(3, vertexes.Length);
            Assert.Null(edges);
        }

        [Fact]
        public void OneLongEdgeIsHalvedWithItsFlagsTurned()
        {
            // Edge 1-2 is the long one, so the triangle is turned to start at vertex 1 and the
            // outer side flag follows it.
            int[] indexes;
            Float3[] vertexes, normals;
            Float2[] texCoords;
            TriangularMeshEdgeKind[] edges;
            var corners = new[] { new Float3(1, 0.5f, 0), new Float3(0, 0, 0), new Float3(2, 0, 0) };
            var up = new Float3(0, 0, 1);
            // Edges 0-1 and 2-0 are each sqrt(1.25) ≈ 1.118 and edge 1-2 is 2, so only 1-2 exceeds
            // 1.5. Its midpoint (1, 0) becomes vertex 3.
            TriangleTessellator.Tessellate(1.5f, new[] { 0, 1, 2 }, corners, new[] { up, up, up }, null, new[] { TriangularMeshEdgeKind.Side2 }, out indexes, out vertexes, out normals, out texCoords, out edges);

            Assert.Equal(new[] { 1, 3, 0, 3, 2, 0 }, indexes);
            Assert.Equal(new Float3(1, 0, 0), vertexes[3]);
            // The new vertex's normal comes from the two equal corner normals, giving up again.
            Assert.Equal(up, normals[3]);
            // The outer side 1-2 becomes the halves 1-3 and 3-2, each the first side of its
            // triangle, so both triangles carry Side1.
            Assert.Equal(new[] { TriangularMeshEdgeKind.Side1, TriangularMeshEdgeKind.Side1 }, edges);
        }

        [Fact]
        public void ThinTriangleEndsWithShortEdgesAndTheSameArea()
        {
            int[] indexes;
            Float3[] vertexes, normals;
            Float2[] texCoords;
            TriangularMeshEdgeKind[] edges;
            var corners = new[] { new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(0.5f, 6, 0) };
            // Base 1, apex height 6, sides about 6.02, limit 1. The asserts allow 5% over the
            // limit and require the area to stay base × height / 2 = 3.
            TriangleTessellator.Tessellate(1, new[] { 0, 1, 2 }, corners, null, null, new[] { AllSides }, out indexes, out vertexes, out normals, out texCoords, out edges);

            var area = 0f;
            for (var i = 0; i < indexes.Length; i += 3)
            {
                var a = vertexes[indexes[i]];
                var b = vertexes[indexes[i + 1]];
                var c = vertexes[indexes[i + 2]];
                Assert.All(new[] { Float3.Distance(a, b), Float3.Distance(b, c), Float3.Distance(c, a) }, d => Assert.True(d <= 1.05f, d.ToString()));
                area += Float3.Cross(b - a, c - a).Z / 2;
            }
            Assert.Equal(3f, area, 4);
            Assert.Equal(indexes.Length / 3, edges.Length);
        }

        [Fact]
        public void ShortSideAtTheLimitLetsOneChainRunOut()
        {
            // The short side is just under the limit with its slack, so the chain towards b runs
            // out while the next point of the chain towards a is still too far from b.
            int[] indexes;
            Float3[] vertexes, normals;
            Float2[] texCoords;
            TriangularMeshEdgeKind[] edges;
            // The side from corner 0 to corner 1 is about sqrt(0.1244 + 0.9756) ≈ 1.049, just
            // under the 1.05 allowance.
            var corners = new[] { new Float3(2.749395f, 0.9877103f, 0), new Float3(2.3966508f, 0, 0), new Float3(0, 0, 0) };
            TriangleTessellator.Tessellate(1, new[] { 0, 1, 2 }, corners, null, null, null, out indexes, out vertexes, out normals, out texCoords, out edges);

            var area = 0f;
            for (var i = 0; i < indexes.Length; i += 3)
                area += Float3.Cross(vertexes[indexes[i + 1]] - vertexes[indexes[i]], vertexes[indexes[i + 2]] - vertexes[indexes[i]]).Z / 2;
            // The pieces' signed areas must sum to the whole triangle's, so no piece is lost,
            // doubled or wound the other way.
            Assert.Equal(Float3.Cross(corners[1] - corners[0], corners[2] - corners[0]).Z / 2, area, 4);
        }
    }
}
