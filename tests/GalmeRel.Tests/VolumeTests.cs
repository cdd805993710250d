/*
 * Unit tests fix the behaviour of axis-aligned BoundingBoxN boxes, BoundingSphere, Plane, Frustum
 * and the static Intersect queries. Each class builds a unit cube or a few small shapes inline and
 * checks containment results, extents, normals or hit distances against values worked out by hand.
 * Boundary cases, such as touching spheres, a point on a surface or a ray along a triangle edge,
 * pin down whether contact counts as a hit, and this differs between queries. Frustum tests build
 * their volume from an identity view and the Perspective helper, giving a near plane at z = -1 and
 * a far plane at z = -10.
 */
using System;
using System.Linq;
using GalmeRel.Planes;
using GalmeRel.Shapes2;
using VeltaZa.Math;
using Xunit;
using static GalmeRel.Tests.Helpers;

namespace GalmeRel.Tests
{
    public class BoxTests
    {
        /// <summary>
        /// The unit cube from the origin to (1, 1, 1) is shared by several facts in this class.
        /// </summary>
        static readonly BoundingBoxN<Float3> UnitCube = new BoundingBoxN<Float3>(new Float3(0, 0, 0), new Float3(1, 1, 1));

        [Fact]
        public void UnitCubeFromItsCorners()
        {
            // FromPoints over the cube's eight corners rebuilds the cube; Contains treats the face
            // x = 1 as inside, while 1.1 lies out.
            var box = BoundingBoxN.FromPoints(UnitCube.GetCorners());

            Assert.Equal(new Float3(0, 0, 0), box.Minimum);
            Assert.Equal(new Float3(1, 1, 1), box.Maximum);
            Assert.Equal(1f, box.Size());
            Assert.Equal(new Float3(0.5f, 0.5f, 0.5f), box.GetCenter());
            Assert.True(box.Contains(new Float3(1, 0.5f, 0)));
            Assert.False(box.Contains(new Float3(1.1f, 0.5f, 0)));
        }

        [Fact]
        public void ConstructorSortsTheCorners()
        {
            // The two corners are mixed per axis, so the constructor takes the per-component
            // minimum (0, 0) and maximum (2, 3).
            var box = new BoundingBoxN<Float2>(new Float2(2, 0), new Float2(0, 3));

            Assert.Equal(new Float2(0, 0), box.Minimum);
            Assert.Equal(new Float2(2, 3), box.Maximum);
            Assert.True(box.IsNormalized);
        }

        [Fact]
        public void InflateGrowAndCombine()
        {
            // The second argument is the full size: 4 around (10, 10) puts the corners 2 away, at
            // 8 and 12.
            var box = BoundingBoxN.Inflate(new Float2(10, 10), 4);

            Assert.Equal(new Float2(8, 8), box.Minimum);
            Assert.Equal(new Float2(12, 12), box.Maximum);
            // GrowBy moves each side out by the given amount: the minimum (8, 8) less (1, 2) is
            // (7, 6), and growing by 1 moves the maximum to 13.
            Assert.Equal(new Float2(7, 6), box.GrowBy(new Float2(1, 2)).Minimum);
            Assert.Equal(new Float2(13, 13), box.GrowBy(1).Maximum);

            // Combining with (0, 9)-(1, 20) takes the smaller minimum and the larger maximum per
            // axis; combining with the point (20, 9) widens only X, since 9 already lies inside in
            // Y.
            var combined = box.Combine(new BoundingBoxN<Float2>(new Float2(0, 9), new Float2(1, 20)));
            Assert.Equal(new Float2(0, 8), combined.Minimum);
            Assert.Equal(new Float2(12, 20), combined.Maximum);
            Assert.Equal(new Float2(20, 12), box.Combine(new Float2(20, 9)).Maximum);
            // The combined box spans 12 in X (0 to 12) and 12 in Y (8 to 20), so its largest
            // extent is 12.
            Assert.Equal(12f, combined.GetMaxExtent());
            // This returns true when the argument, box, lies within the receiver, combined.
            Assert.True(combined.IsSubBoxOf(box));
        }

        [Fact]
        public void IntersectionsOfBoxes()
        {
            var a = new BoundingBoxN<Float2>(new Float2(0, 0), new Float2(2, 2));
            var b = new BoundingBoxN<Float2>(new Float2(1, 1.5f), new Float2(3, 3));
            var far = new BoundingBoxN<Float2>(new Float2(2.5f, 0), new Float2(3, 1));
            BoundingBoxN<Float2> result;

            // far starts 0.5 past a's right edge, so it misses with no margin and counts as
            // touching once the margin equals the gap.
            Assert.True(a.Intersects(b, 0));
            Assert.False(a.Intersects(far, 0));
            Assert.True(a.Intersects(far, 0.5f));
            // a and b overlap over 1 in X and 0.5 in Y, so the overlap area is 0.5 and its larger
            // extent is 1.
            Assert.True(a.TryGetIntersection(b, out result));
            Assert.Equal(new Float2(1, 1.5f), result.Minimum);
            Assert.Equal(new Float2(2, 2), result.Maximum);
            Assert.False(a.TryGetIntersection(far, out result));
            Assert.Equal(0.5f, a.GetIntersectionSize(b));
            Assert.Equal(1f, a.GetIntersectionMaxExtent(b));
            // A nested box: the intersection runs from the later start to the earlier end.
            var inner = new BoundingBoxN<Float2>(new Float2(0.5f, 0.5f), new Float2(1, 1.5f));
            // The nested box is its own intersection with a, with area 0.5 · 1 = 0.5 and largest
            // extent 1, whichever box the call starts from.
            Assert.True(a.TryGetIntersection(inner, out result));
            Assert.Equal(new Float2(1, 1.5f), result.Maximum);
            Assert.Equal(0.5f, a.GetIntersectionSize(inner));
            Assert.Equal(1f, inner.GetIntersectionMaxExtent(a));
        }

        [Fact]
        public void AvoidDirectionPushesAlongTheAxisOfLeastOverlap()
        {
            var moving = new BoundingBoxN<Float2>(new Float2(0, 0), new Float2(2, 2));
            var still = new BoundingBoxN<Float2>(new Float2(1, 1.5f), new Float2(3, 3));

            // The boxes overlap by 1 in X but only 0.5 in Y, so moving is pushed 0.5 along -Y,
            // away from still, which sits higher; boxes that do not overlap get a zero vector.
            Assert.Equal(new Float2(0, -0.5f), moving.CalculateIntersectionAvoidDirection(still));
            Assert.Equal(new Float2(0, 0), moving.CalculateIntersectionAvoidDirection(new BoundingBoxN<Float2>(new Float2(5, 5), new Float2(6, 6))));
        }

        [Fact]
        public void TwoDimensionalHelpers()
        {
            var box = new BoundingBoxN<Float2>(new Float2(1, 1), new Float2(4, 3));

            // Width and height are the X and Y extents, 3 and 2, and the area is their product.
            Assert.Equal(3f, box.Width());
            Assert.Equal(2f, box.Height());
            Assert.Equal(6f, box.Area());
            // The polygon starts at the minimum corner and runs counterclockwise.
            Assert.Equal(new[] { new Float2(1, 1), new Float2(4, 1), new Float2(4, 3), new Float2(1, 3) }, box.GetPolygon());
        }

        [Fact]
        public void CornersRunAroundTheMaxZFaceThenTheMinZFace()
        {
            var corners = UnitCube.GetCorners();

            // Corners 0 and 2 are opposite corners of the z = 1 face, and corners 5 and 7 are
            // opposite corners of the z = 0 face.
            Assert.Equal(new Float3(0, 1, 1), corners[0]);
            Assert.Equal(new Float3(1, 0, 1), corners[2]);
            Assert.Equal(new Float3(1, 1, 0), corners[5]);
            Assert.Equal(new Float3(0, 0, 0), corners[7]);
        }

        [Fact]
        public void TransformMovesTheBox()
        {
            // A pure translation shifts the minimum and the maximum by the same (1, 2, 3).
            var moved = UnitCube.Transform(Translation(1, 2, 3));

            Assert.Equal(new Float3(1, 2, 3), moved.Minimum);
            Assert.Equal(new Float3(2, 3, 4), moved.Maximum);

            // Turned 45 degrees about z, the box encloses every turned corner.
            var c = (float)Math.Sqrt(0.5);
            // The turned corners reach X = ±c and Y = 2c, so the result is the axis-aligned box
            // around them, about 1.41 wide in X and Y, not the turned cube itself.
            var turned = UnitCube.Transform(new Float4x4 { M11 = c, M12 = c, M21 = -c, M22 = c, M33 = 1, M44 = 1 });
            Near(new Float3(-c, 0, 0), turned.Minimum);
            Near(new Float3(c, 2 * c, 1), turned.Maximum);
        }
    }

    public class SphereTests
    {
        static readonly BoundingBoxN<Float3> UnitCube = new BoundingBoxN<Float3>(new Float3(0, 0, 0), new Float3(1, 1, 1));

        [Fact]
        public void SphereAroundTheUnitCube()
        {
            // The sphere sits at the box centre with radius half the diagonal, √3 / 2 ≈ 0.866, so
            // a radius-1 sphere at that centre holds the whole cube.
            var sphere = BoundingSphere.FromBox(UnitCube);

            Assert.Equal(new Float3(0.5f, 0.5f, 0.5f), sphere.Center);
            Assert.Equal((float)Math.Sqrt(3) / 2, sphere.Radius, 5);
            Assert.Equal(ContainmentType.Contains, BoundingSphere.Contains(new BoundingSphere(sphere.Center, 1), UnitCube));
        }

        /// <summary>
        /// A radius of 0.6 inside the cube is smaller than the 0.866 half-diagonal, so it only
        /// intersects; a centre at X = 3 is 2 from the face X = 1, beyond radius 1; at X = 2 the
        /// sphere just touches that face, and touching counts as Intersects.
        /// </summary>
        [Theory]
        [InlineData(0.5f, 0.5f, 0.5f, 0.6f, ContainmentType.Intersects)]
        [InlineData(3f, 0.5f, 0.5f, 1f, ContainmentType.Disjoint)]
        [InlineData(2f, 0.5f, 0.5f, 1f, ContainmentType.Intersects)]
        public void ContainsBox(float x, float y, float z, float radius, ContainmentType expected)
        {
            Assert.Equal(expected, BoundingSphere.Contains(new BoundingSphere(new Float3(x, y, z), radius), UnitCube));
        }

        /// <summary>
        /// Against radius 3, a sphere at 5 spans 4 to 6 and misses, one at 2.5 reaches 3.5 and
        /// pokes out, one at 1 reaches only 2 and is inside, and a radius-4 sphere at the centre is
        /// larger, so it only intersects.
        /// </summary>
        [Theory]
        [InlineData(5f, 1f, ContainmentType.Disjoint)]
        [InlineData(2.5f, 1f, ContainmentType.Intersects)]
        [InlineData(1f, 1f, ContainmentType.Contains)]
        [InlineData(0f, 4f, ContainmentType.Intersects)]
        public void ContainsSphere(float x, float radius, ContainmentType expected)
        {
            var big = new BoundingSphere(new Float3(0, 0, 0), 3);

            Assert.Equal(expected, BoundingSphere.Contains(big, new BoundingSphere(new Float3(x, 0, 0), radius)));
        }

        [Fact]
        public void PointOnTheSurfaceIsNotContained()
        {
            var sphere = new BoundingSphere(new Float3(0, 0, 0), 1);

            // A point at distance 1 from the centre of a radius-1 sphere lies on the surface and
            // is reported Disjoint, so the point test is strict.
            Assert.Equal(ContainmentType.Contains, BoundingSphere.Contains(sphere, new Float3(0.5f, 0, 0)));
            Assert.Equal(ContainmentType.Disjoint, BoundingSphere.Contains(sphere, new Float3(1, 0, 0)));
        }

        [Fact]
        public void MergeSpansBothSpheres()
        {
            var a = new BoundingSphere(new Float3(0, 0, 0), 1);
            var b = new BoundingSphere(new Float3(4, 0, 0), 1);
            // Spheres at 0 and 4 of radius 1 span -1 to 5, so the merged centre is 2 and the
            // radius 3.
            var merged = BoundingSphere.Merge(a, b);

            Near(new Float3(2, 0, 0), merged.Center);
            Assert.Equal(3f, merged.Radius, 5);
            // When one sphere lies inside the other, Merge returns the outer one unchanged, in
            // either argument order.
            Assert.Equal(a, BoundingSphere.Merge(a, new BoundingSphere(new Float3(0.5f, 0, 0), 0.2f)));
            Assert.Equal(b, BoundingSphere.Merge(new BoundingSphere(new Float3(4, 0, 0), 0.5f), b));
        }

        [Fact]
        public void FromPointsCentersOnTheBoxAndReachesTheFarthestPoint()
        {
            // The centre is the middle of the points' box, X 0 to 2 and Y 0 to 0.5, and the radius
            // reaches the farthest points, √(1 + 0.0625) from (1, 0.25, 0) to either end; (1, 0.5,
            // 0) is only 0.25 away.
            var sphere = BoundingSphere.FromPoints(new[] { new Float3(0, 0, 0), new Float3(2, 0, 0), new Float3(1, 0.5f, 0) });

            Assert.Equal(new Float3(1, 0.25f, 0), sphere.Center);
            Assert.Equal((float)Math.Sqrt(1 + 0.0625), sphere.Radius, 5);
            // ToBoundingBox of a unit sphere spans -1 to 1 on each axis.
            Assert.Equal(new Float3(-1, -1, -1), new BoundingSphere(new Float3(0, 0, 0), 1).ToBoundingBox().Minimum);
        }

        [Fact]
        public void RayAndPlaneTests()
        {
            var sphere = new BoundingSphere(new Float3(0, 0, 0), 1);
            float distance;

            // The ray from z = 5 toward the origin meets the surface at z = 1, 4 along; the plane
            // z = 0.5 (normal +z, D = -0.5) cuts the sphere.
            Assert.True(BoundingSphere.Intersects(sphere, new Ray<Float3>(new Float3(0, 0, 5), new Float3(0, 0, -1)), out distance));
            Assert.Equal(4f, distance);
            Assert.Equal(PlaneIntersectionType.Intersecting, BoundingSphere.Intersects(sphere, new Plane(0, 0, 1, -0.5f)));
        }
    }

    public class PlaneTests
    {
        [Fact]
        public void PlaneThroughThreePoints()
        {
            // Three points at z = 1 give normal +z for this winding and D = -1; Distance is
            // signed, normal · point + D, so 3 - 1 = 2 and 0 - 1 = -1.
            var plane = new Plane(new Float3(0, 0, 1), new Float3(1, 0, 1), new Float3(0, 1, 1));

            Assert.Equal(new Float3(0, 0, 1), plane.Normal);
            Assert.Equal(-1f, plane.D);
            Assert.Equal(2f, plane.Distance(new Float3(5, 5, 3)));
            Assert.Equal(-1f, plane.Distance(new Float3(0, 0, 0)));
        }

        [Fact]
        public void NormalizeScalesNormalAndD()
        {
            var plane = new Plane(0, 0, 2, -4);
            // Normalize divides both the normal and D by the normal's length 2.
            plane.Normalize();

            Assert.Equal(new Float3(0, 0, 1), plane.Normal);
            Assert.Equal(-2f, plane.D);
        }

        /// <summary>
        /// Against the plane z = 0 and radius 2, centres at 3 and -3 lie wholly on one side, 1.5
        /// crosses, and 2 touches, which counts as Intersecting.
        /// </summary>
        [Theory]
        [InlineData(3f, PlaneIntersectionType.Front)]
        [InlineData(-3f, PlaneIntersectionType.Back)]
        [InlineData(1.5f, PlaneIntersectionType.Intersecting)]
        [InlineData(2f, PlaneIntersectionType.Intersecting)]
        public void AgainstASphere(float z, PlaneIntersectionType expected)
        {
            var plane = new Plane(0, 0, 1, 0);

            Assert.Equal(expected, Plane.Intersects(plane, new BoundingSphere(new Float3(0, 0, z), 2)));
        }

        [Fact]
        public void AdjacentIsoscelesPlanesOpenToTheWidestCorner()
        {
            // A 90 degree wedge around -z, meeting on the y axis; the farthest corner from the axis
            // sits at atan(2 / 1), so both planes open to that angle.
            var right = new Plane(-1, 0, -1, 0);
            var left = new Plane(1, 0, -1, 0);
            right.Normalize();
            left.Normalize();
            Plane newRight, newLeft;
            Plane.AdjacentIsoscelesPlanes(new[] { new Float3(2, 0, -1), new Float3(0, 1, -3) }, right, left, out newRight, out newLeft);

            var norm = (float)Math.Sqrt(5);
            // The new normals are mirror images, (∓1, 0, -2) / √5, with D = 0 so they still pass
            // through the origin, and the widest point (2, 0, -1) lies on the new right plane: (-2
            // + 2) / √5 = 0.
            Near(new Float3(-1 / norm, 0, -2 / norm), newRight.Normal);
            Near(new Float3(1 / norm, 0, -2 / norm), newLeft.Normal);
            Assert.Equal(0f, newRight.D, 5);
            Assert.Equal(0f, newRight.Distance(new Float3(2, 0, -1)), 5);
        }
    }

    public class FrustumTests
    {
        /// <summary>
        /// The planes face inward: the near plane z = -1 has normal -z and the far plane z = -10
        /// has normal +z with D = 10, so points between them get positive distances.
        /// </summary>
        static Frustum MakeFrustum() => Frustum.FromViewProjection(Identity(), Perspective(1, 10));

        [Fact]
        public void PerspectiveFrustumLookingDownMinusZ()
        {
            var frustum = MakeFrustum();

            Assert.Equal(ContainmentType.Contains, frustum.Contains(new Float3(0, 0, -5)));
            Assert.Equal(ContainmentType.Disjoint, frustum.Contains(new Float3(0, 0, -20)));
            Assert.Equal(ContainmentType.Disjoint, frustum.Contains(new Float3(0, 0, 5)));
            // (5, 0, -5) lies exactly on the right plane of the 90 degree view, and a point on a
            // plane is reported as Intersects rather than Contains.
            Assert.Equal(ContainmentType.Intersects, frustum.Contains(new Float3(5, 0, -5)));
            // At z = -4 to -6 the view is ±4 to ±6 wide, so a box within ±1 fits.
            Assert.Equal(ContainmentType.Contains, frustum.Contains(new BoundingBoxN<Float3>(new Float3(-1, -1, -6), new Float3(1, 1, -4))));
            Assert.True(frustum.Intersects(new BoundingSphere(new Float3(0, 0, -5), 1)));
        }

        [Fact]
        public void GetPlaneNamesNearAndFarRight()
        {
            var frustum = MakeFrustum();

            Near(new Float3(0, 0, -1), frustum.GetPlane(FrustumPlane.Near).Normal);
            Assert.Equal(-1f, frustum.GetPlane(FrustumPlane.Near).D, 4);
            Near(new Float3(0, 0, 1), frustum.GetPlane(FrustumPlane.Far).Normal);
            Assert.Equal(10f, frustum.GetPlane(FrustumPlane.Far).D, 4);
            var s = (float)Math.Sqrt(0.5);
            // The side planes lean 45 degrees, so each normal mixes a sideways component and -Z in
            // equal parts.
            Near(new Float3(-s, 0, -s), frustum.GetPlane(FrustumPlane.Right).Normal);
            Near(new Float3(0, s, -s), frustum.GetPlane(FrustumPlane.Bottom).Normal);
        }

        [Fact]
        public void CloneKeepsEveryPlaneInItsSlot()
        {
            var frustum = MakeFrustum();
            // IsPointInside writes one distance per plane, so equal arrays show that the clone
            // keeps the same planes in the same order.
            var clone = frustum.Clone();
            float[] expected, actual;
            frustum.IsPointInside(new Float3(0.1f, 0.2f, -5), out expected);
            clone.IsPointInside(new Float3(0.1f, 0.2f, -5), out actual);

            Assert.Equal(expected, actual);
        }

        /// <summary>
        /// A sphere at z = -10 straddles the far plane; one at z = -11.5 lies 1.5 past it, more
        /// than its radius, so it is Disjoint.
        /// </summary>
        [Theory]
        [InlineData(0, 0, -5, 1, ContainmentType.Contains)]
        [InlineData(0, 0, -10, 1, ContainmentType.Intersects)]
        [InlineData(0, 0, 5, 1, ContainmentType.Disjoint)]
        [InlineData(0, 0, -11.5f, 1, ContainmentType.Disjoint)]
        public void ContainsSphere(float x, float y, float z, float radius, ContainmentType expected)
        {
            Assert.Equal(expected, MakeFrustum().Contains(new BoundingSphere(new Float3(x, y, z), radius)));
        }

        [Fact]
        public void BoxesAcrossAndOutside()
        {
            var frustum = MakeFrustum();
            // This box runs from z = -12 to -8, across the far plane at z = -10, so it is partly
            // inside; the behind box at z = 4 to 6 lies wholly behind the near plane.
            var across = new BoundingBoxN<Float3>(new Float3(-1, -1, -12), new Float3(1, 1, -8));

            Assert.Equal(ContainmentType.Intersects, frustum.Contains(across));
            Assert.True(frustum.Intersects(across));
            Assert.False(frustum.Intersects(new BoundingSphere(new Float3(0, 0, 5), 1)));
            var behind = new BoundingBoxN<Float3>(new Float3(-1, -1, 4), new Float3(1, 1, 6));
            Assert.Equal(ContainmentType.Disjoint, frustum.Contains(behind));
            Assert.False(frustum.Intersects(behind));
        }

        [Fact]
        public void EveryCornerOfTheBoxIsTested()
        {
            // Only corners 6 and 7, the low y and low z edge of the box, lie behind the tilted
            // near plane y + z >= -1.
            Plane right = new Plane(-1, 0, 0, 5), left = new Plane(1, 0, 0, 5), bottom = new Plane(0, 1, 0, 5),
                top = new Plane(0, -1, 0, 5), far = new Plane(0, 0, 1, 5), near = new Plane(0, 1, 1, 1);
            // Only the near plane needs rescaling; the other normals already have unit length and
            // sit 5 from the origin, so the cube lies fully in front of each.
            near.Normalize();
            var frustum = new Frustum(ref right, ref left, ref bottom, ref top, ref far, ref near);

            // At y = z = -1, y + z + 1 is -1, so only checking all eight corners finds the two
            // behind the near plane and turns Contains into Intersects.
            Assert.Equal(ContainmentType.Intersects, frustum.Contains(new BoundingBoxN<Float3>(new Float3(-1, -1, -1), new Float3(1, 1, 1))));
        }

        [Fact]
        public void IsPointInsideStopsAtTheFirstFailingPlane()
        {
            float[] distances;

            // The point at X = 20 fails the first plane, so distances[0] is negative and the
            // entries from index 2 onward are still zero, showing that the checks stop there.
            Assert.True(MakeFrustum().IsPointInside(new Float3(0, 0, -5), out distances));
            Assert.False(MakeFrustum().IsPointInside(new Float3(20, 0, -5), out distances));
            Assert.True(distances[0] < 0);
            Assert.Equal(new[] { 0f, 0f, 0f, 0f }, distances.Skip(2));
        }

        [Fact]
        public void NarrowFitsTheSidePlanesToTheBox()
        {
            // The box's nearest face at z = -4 reaches x and y = ±1, so each side plane turns to
            // atan(1/4) from the axis and touches those corners.
            var frustum = MakeFrustum();
            // The right normal (-4, 0, -1) / √17 describes x = -z / 4, which reaches x = 1 at z =
            // -4; its D stays 0, through the eye, and the near plane keeps D = -1.
            frustum.Narrow(new BoundingBoxN<Float3>(new Float3(-1, -1, -6), new Float3(1, 1, -4)));

            var norm = (float)Math.Sqrt(17);
            Near(new Float3(-4 / norm, 0, -1 / norm), frustum.GetPlane(FrustumPlane.Right).Normal);
            Near(new Float3(4 / norm, 0, -1 / norm), frustum.GetPlane(FrustumPlane.Left).Normal);
            Near(new Float3(0, -4 / norm, -1 / norm), frustum.GetPlane(FrustumPlane.Top).Normal);
            Assert.Equal(0f, frustum.GetPlane(FrustumPlane.Right).D, 4);
            Assert.Equal(-1f, frustum.GetPlane(FrustumPlane.Near).D, 4);
        }
    }

    public class IntersectTests
    {
        static readonly BoundingBoxN<Float3> UnitCube = new BoundingBoxN<Float3>(new Float3(0, 0, 0), new Float3(1, 1, 1));

        [Fact]
        public void RayThroughTheUnitCubeAndTheTriangle()
        {
            float distance, u, v;

            // The ray starts at x = -1 and runs along +X through the middle of the cube.
            Assert.True(Intersect.Intersects(new Ray<Float3>(new Float3(-1, 0.5f, 0.5f), new Float3(1, 0, 0)), UnitCube));
            Assert.True(Intersect.Intersects(new Ray<Float3>(new Float3(0.2f, 0.3f, 1), new Float3(0, 0, -1)), new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(0, 1, 0), out distance, out u, out v));
            // Straight down from z = 1, the ray meets the triangle in the z = 0 plane after a
            // distance of 1.
            Assert.Equal(1f, distance, 5);
            // u weights the third vertex and v the second.
            Assert.Equal(0.3f, u, 5);
            Assert.Equal(0.2f, v, 5);
            // A slanted direction 2.17 long hits the same point as its unit direction.
            Assert.True(Intersect.Intersects(new Ray<Float3>(new Float3(0.1f, 0.3f, 1), new Float3(0.651f, 0, -2.17f)), new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(0, 1, 0), out distance, out u, out v));
            // The direction's ratio 0.651 / 2.17 = 0.3 shifts X by 0.3 on the way to z = 0, so the
            // hit is (0.4, 0.3, 0), giving u = 0.3 and v = 0.4.
            Assert.Equal(0.3f, u, 4);
            Assert.Equal(0.4f, v, 4);
        }

        /// <summary>
        /// A ray pointing away from the cube misses, one passing at y = 2 misses, one starting
        /// inside hits, and the diagonal from (-1, -1) runs through the cube from the edge at x = y
        /// = 0 to x = y = 1.
        /// </summary>
        [Theory]
        [InlineData(-1f, 0.5f, 0.5f, -1f, 0f, 0f, false)]
        [InlineData(-1f, 2f, 0.5f, 1f, 0f, 0f, false)]
        [InlineData(0.5f, 0.5f, 0.5f, 0f, 1f, 0f, true)]
        [InlineData(-1f, -1f, 0.5f, 1f, 1f, 0f, true)]
        public void RayAgainstBox(float ox, float oy, float oz, float dx, float dy, float dz, bool expected)
        {
            Assert.Equal(expected, Intersect.Intersects(new Ray<Float3>(new Float3(ox, oy, oz), new Float3(dx, dy, dz)), UnitCube));
        }

        [Fact]
        public void BoxAndSphereTouchingCount()
        {
            // The sphere at X = 2 with radius 1 just touches the face X = 1, which counts, while
            // at 2.1 it misses by 0.1.
            Assert.True(Intersect.Intersects(UnitCube, new BoundingSphere(new Float3(2, 0.5f, 0.5f), 1)));
            Assert.False(Intersect.Intersects(UnitCube, new BoundingSphere(new Float3(2.1f, 0.5f, 0.5f), 1)));
        }

        [Fact]
        public void RayAgainstSphere()
        {
            var sphere = new BoundingSphere(new Float3(0, 0, 0), 1);
            float distance;

            Assert.True(Intersect.Intersects(new Ray<Float3>(new Float3(0, 0, -5), new Float3(0, 0, 2)), sphere, out distance));
            // The direction has length 2, yet the distance is 4, the gap from z = -5 to the
            // surface at z = -1, so the distance is in world units.
            Assert.Equal(4f, distance);
            Assert.True(Intersect.Intersects(new Ray<Float3>(new Float3(0, 0.5f, 0), new Float3(0, 0, 1)), sphere, out distance));
            // A ray starting inside the sphere reports distance 0.
            Assert.Equal(0f, distance);
            // A ray pointing away, or passing at y = 2 beyond radius 1, misses.
            Assert.False(Intersect.Intersects(new Ray<Float3>(new Float3(0, 0, -5), new Float3(0, 0, -1)), sphere, out distance));
            Assert.False(Intersect.Intersects(new Ray<Float3>(new Float3(0, 2, -5), new Float3(0, 0, 1)), sphere, out distance));
        }

        [Fact]
        public void TouchingSpheresDoNotIntersect()
        {
            var a = new BoundingSphere(new Float3(0, 0, 0), 1);

            // Centres 2 apart with radii 1 touch exactly and do not count, unlike the touching box
            // and sphere above; 1.5 apart they overlap.
            Assert.False(Intersect.Intersects(a, new BoundingSphere(new Float3(2, 0, 0), 1)));
            Assert.True(Intersect.Intersects(a, new BoundingSphere(new Float3(1.5f, 0, 0), 1)));
        }

        [Fact]
        public void RayMissesTriangleOutsideAndOnTheFarEdge()
        {
            float distance, u, v;
            var a = new Float3(0, 0, 0);
            var b = new Float3(1, 0, 0);
            var c = new Float3(0, 1, 0);

            // (0.8, 0.8) lies past the edge x + y = 1, and (0.5, 0.5) lies exactly on it yet still
            // misses, so that edge is excluded.
            Assert.False(Intersect.Intersects(new Ray<Float3>(new Float3(0.8f, 0.8f, 1), new Float3(0, 0, -1)), a, b, c, out distance, out u, out v));
            Assert.False(Intersect.Intersects(new Ray<Float3>(new Float3(0.5f, 0.5f, 1), new Float3(0, 0, -1)), a, b, c, out distance, out u, out v));
            // A ray parallel to the triangle's plane misses and leaves u at -1.
            Assert.False(Intersect.Intersects(new Ray<Float3>(new Float3(0.2f, 0.2f, 1), new Float3(1, 0, 0)), a, b, c, out distance, out u, out v));
            Assert.Equal(-1f, u);
        }

        [Fact]
        public void RayAgainstPlane()
        {
            var plane = new Plane(0, 0, 1, 0);
            float distance;

            // With a length-2 direction the distance is still 3, the gap from z = 3 to the plane z
            // = 0; rays pointing away from the plane or parallel to it miss.
            Assert.True(Intersect.Intersects(new Ray<Float3>(new Float3(0, 0, 3), new Float3(0, 0, -2)), plane, out distance));
            Assert.Equal(3f, distance);
            Assert.False(Intersect.Intersects(new Ray<Float3>(new Float3(0, 0, 3), new Float3(0, 0, 1)), plane, out distance));
            Assert.False(Intersect.Intersects(new Ray<Float3>(new Float3(0, 0, 3), new Float3(1, 0, 0)), plane, out distance));
        }
    }
}
