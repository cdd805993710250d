/*
 * Checks the 2D curve types. Cubic and other Bezier curves are built and evaluated for points,
 * tangents, lengths and bounds, then subdivided, inverted and transformed. Intersections are found
 * with other curves and with rays. Area tests build closed squares from polygons and check area
 * intersection, point containment and the shift that moves one area clear of another. A last group
 * checks that algorithm failures produce a message of C# code that rebuilds their inputs. Near
 * from Helpers compares with a tolerance wherever float rounding would break exact equality.
 */
using System;
using System.Linq;
using GalmeRel.Shapes2;
using Xunit;
using static GalmeRel.Tests.Helpers;

namespace GalmeRel.Tests
{
    public class BezierTests
    {
        // Cubics whose control points sit evenly on a straight line, so point(t) is linear in t:
        // the first runs (t, t), the second (t, 1 - t); they cross at (0.5, 0.5) with t = 0.5.
        static IBezier<Float2> Rising() => Bezier.Make(new[] { new Float2(0, 0), new Float2(1 / 3f, 1 / 3f), new Float2(2 / 3f, 2 / 3f), new Float2(1, 1) });

        static IBezier<Float2> Falling() => Bezier.Make(new[] { new Float2(0, 1), new Float2(1 / 3f, 2 / 3f), new Float2(2 / 3f, 1 / 3f), new Float2(1, 0) });

        // A cubic arch from (0, 0) to (4, 0) with controls (0, 4) and (4, 4): point(0.5) = (2, 3).
        static IBezier<Float2> Arch() => Bezier.Make(new[] { new Float2(0, 0), new Float2(0, 4), new Float2(4, 4), new Float2(4, 0) });

        [Fact]
        public void TwoCrossingCubicsMeetOnce()
        {
            // Each intersection carries a parameter on both curves: T1 on Rising and T2 on
            // Falling. Since both curves are linear in t, both parameters should sit near the
            // crossing's t of 0.5.
            var intersections = Rising().FindIntersections(Falling(), 0.01f).ToArray();

            Assert.Single(intersections);
            // With a precision of 1, Assert.Equal compares both values rounded to one decimal, so
            // T1 only has to land close to 0.5.
            Assert.Equal(0.5f, intersections[0].T1, 1);
            Assert.Equal(0.5f, intersections[0].T2, 1);
            Near(new Float2(0.5f, 0.5f), intersections[0].CalculatePoint(), 0.01f);
        }

        [Fact]
        public void MakeKeepsTheControlPointOrder()
        {
            // Make chooses the type from the control point count: four points give a Bezier3, two
            // a Bezier1 and three an NBezier.
            Assert.IsType<Bezier3<Float2>>(Arch());
            Assert.Equal(new[] { new Float2(0, 0), new Float2(0, 4), new Float2(4, 4), new Float2(4, 0) }, Arch().GetControlPoints());
            // Worked: point(0.5) of a cubic is (P0 + 3P1 + 3P2 + P3) / 8 = ((0 + 0 + 12 + 4) / 8,
            // (0 + 12 + 12 + 0) / 8) = (2, 3).
            Assert.Equal(new Float2(2, 3), Arch().CalculatePoint(0.5f));
            Assert.IsType<Bezier1<Float2>>(Bezier.Make(new Float2(0, 0), new Float2(1, 0)));
            Assert.IsType<NBezier<Float2>>(Bezier.Make(new[] { new Float2(0, 0), new Float2(1, 2), new Float2(2, 0) }));
        }

        [Fact]
        public void TangentsFollowTheCurve()
        {
            // At t = 0 a cubic's tangent points from P0 to P1, here straight up, so it is (0, 1).
            // At t = 0.5 the derivative is 3/4 (P3 + P2 - P1 - P0) = 3/4 (8, 0), which normalises
            // to (1, 0).
            Near(new Float2(0, 1), Arch().CalculateTangent(0));
            Near(new Float2(1, 0), Arch().CalculateTangent(0.5f));
            // Rising runs along (t, t), so its unit tangent is (1, 1) / sqrt(2) at every t.
            Near(new Float2(0.7071f, 0.7071f), Rising().CalculateTangent(0.3f));
            // The quadratic's derivative at 0.5 equals P2 - P0 = (2, 0), which is (1, 0) once
            // normalised.
            Near(new Float2(1, 0), new NBezier<Float2>(new Float2(0, 0), new Float2(1, 2), new Float2(2, 0)).CalculateTangent(0.5f));
        }

        [Fact]
        public void SubdividedHalvesTraceTheCurve()
        {
            // The split at t = 0.5 uses no overlap: the first half ends at point(0.5) = (2, 3),
            // and the second half starts there.
            var halves = Arch().Subdivide(0.5f, 0);

            Assert.Equal(new Float2(0, 0), halves.Item1.CalculatePoint(0));
            Near(new Float2(2, 3), halves.Item1.CalculatePoint(1));
            Near(new Float2(2, 3), halves.Item2.CalculatePoint(0));
            // Point 0.5 of the second half equals point 0.75 of the whole curve, so each half is
            // reparametrised over 0..1.
            Near(Arch().CalculatePoint(0.75f), halves.Item2.CalculatePoint(0.5f));
            Assert.Equal(new Float2(4, 0), halves.Item2.CalculatePoint(1));
        }

        [Fact]
        public void OverlapMakesTheHalvesShareAStretch()
        {
            // On the line from (0, 0) to (10, 0), a split at 0.5 with overlap 0.1 makes the first
            // half end at x = 6 (t = 0.6) and the second start at x = 4 (t = 0.4). Each half thus
            // runs 0.1 of the parameter past the cut.
            var halves = Bezier.Make(new Float2(0, 0), new Float2(10, 0)).Subdivide(0.5f, 0.1f);

            Assert.Equal(new Float2(6, 0), halves.Item1.CalculatePoint(1));
            Assert.Equal(new Float2(4, 0), halves.Item2.CalculatePoint(0));
        }

        [Fact]
        public void InvertAndTransformKeepTheShape()
        {
            var inverted = Arch().Invert();
            var moved = Arch().Transform(p => p + new Float2(1, 0));

            // Inverting reverses the parameter, so t on the original curve is 1 - t on the
            // inverted one, and the start and end points swap.
            Near(Arch().CalculatePoint(0.25f), inverted.CalculatePoint(0.75f));
            Near(Arch().CalculatePoint(0.25f) + new Float2(1, 0), moved.CalculatePoint(0.25f));
            Assert.Equal(new Float2(4, 0), inverted.GetStartPoint());
            Assert.Equal(new Float2(0, 0), inverted.GetEndPoint());
            // The direction here equals the unit vector from the start point (0, 0) to the end
            // point (4, 0).
            Assert.Equal(new Float2(1, 0), Arch().GetDirection());
        }

        [Fact]
        public void NBezierPointLengthAndParallel()
        {
            var points = new[] { new Float2(0, 0), new Float2(1, 2), new Float2(2, 0) };

            // Worked: a quadratic at 0.5 is (P0 + 2P1 + P2) / 4 = ((0 + 2 + 2) / 4, (0 + 4 + 0) /
            // 4) = (1, 1).
            Assert.Equal(new Float2(1, 1), NBezier<Float2>.CalculatePoint(points, 0.5f));
            // A two-point curve is a straight line, so sampling it at steps of 0.25 gives its
            // exact length of 5, the 3-4-5 hypotenuse.
            Assert.Equal(5f, NBezier<Float2>.CalculateLength(new[] { new Float2(0, 0), new Float2(3, 4) }, 0.25f), 5);
            // Float steps of 0.01 would take a last sample past t = 1.
            Assert.Equal(10f, NBezier<Float2>.CalculateLength(new[] { new Float2(0, 0), new Float2(10, 0) }, 0.01f), 3);
            // The parallel curve lies one unit to the left of the straight line, and so does its
            // point.
            Near(new Float2(1, 1), NBezier<Float2>.CalculatePoint(new[] { new Float2(0, 0), new Float2(2, 0) }, 0.5f, 1f));
            // The quadratic's point at 0.5 is (1, 1) and its tangent there is (1, 0). Half a unit
            // to the left of that tangent is (1, 1.5).
            Near(new Float2(1, 1.5f), NBezier<Float2>.CalculatePoint(points, 0.5f, 0.5f));
            // The offset passed to this constructor gives the parallel of a straight line, which
            // keeps the line's length of 2.
            Assert.Equal(2f, new NBezier<Float2>(1f, new Float2(0, 0), new Float2(2, 0)).CalculateLength(0.25f), 5);
        }

        [Fact]
        public void BoundsHoldTheControlPoints()
        {
            // The bounds cover the control points, not just the traced curve: the arch peaks at y
            // = 3, yet the maximum is (4, 4).
            var bounds = Arch().GetBounds();

            Assert.Equal(new Float2(0, 0), bounds.Minimum);
            Assert.Equal(new Float2(4, 4), bounds.Maximum);
        }

        [Fact]
        public void RayCrossesTheCurve()
        {
            // The ray starts at (0, 0.5) and points along +x, so it meets Falling where y = 0.5,
            // at (0.5, 0.5). Pointed along -x, it has no curve ahead of it and finds nothing.
            var hits = Falling().FindIntersections(new Ray<Float2>(new Float2(0, 0.5f), new Float2(1, 0)), 0.001f).ToArray();

            Assert.Single(hits);
            Near(new Float2(0.5f, 0.5f), hits[0].CalculatePoint(), 0.01f);
            Assert.Empty(Falling().FindIntersections(new Ray<Float2>(new Float2(0, 0.5f), new Float2(-1, 0)), 0.001f));
        }

        [Fact]
        public void SameCurvesHaveNoIntersections()
        {
            Assert.True(BezierTools.AreSame(Rising(), Rising(), 0.001f));
            // Identical curves yield no intersections rather than a point for every t.
            Assert.Empty(Rising().FindIntersections(Rising(), 0.01f));
        }

        [Fact]
        public void ALineAndACubicFromOneStartPointStillCross()
        {
            // Different control point counts are compared by sampling; y = x meets the arch again
            // at t = (3 - sqrt(3)) / 2 of the arch.
            var line = Bezier.Make(new Float2(0, 0), new Float2(4, 4));

            Assert.False(BezierTools.AreSame(line, Arch(), 0.01f));
            // At t ≈ 0.634 the arch's x = 12t² - 8t³ and y = 12t(1 - t) both come to about 2.785,
            // the point the test looks for within 0.05.
            Assert.Contains(line.FindIntersections(Arch(), 0.01f), i => i.CalculatePoint().DistanceTo(new Float2(2.785f, 2.785f)) < 0.05f);
        }

        [Fact]
        public void NearestPointOnTheCurve()
        {
            // The nearest point on y = x to (0, 1) is the foot of the perpendicular, (0.5, 0.5).
            // For (2, 5), directly above the arch's top, it is the top (2, 3).
            Near(new Float2(0.5f, 0.5f), Rising().FindNearestPoint(new Float2(0, 1), 0.001f), 0.01f);
            Near(new Float2(2, 3), Arch().FindNearestPoint(new Float2(2, 5), 0.001f), 0.01f);
        }

        [Fact]
        public void LinearizeCoversTheWholeCurve()
        {
            // Sorted by StartT, the segments must tile 0..1 without gaps, and each segment end
            // must lie on the curve. A straight curve needs only one segment.
            var segments = Arch().Linearize(0.5f).OrderBy(s => s.StartT).ToArray();

            Assert.True(segments.Length > 1);
            Assert.Equal(0f, segments.First().StartT);
            Assert.Equal(1f, segments.Last().EndT);
            for (var i = 1; i < segments.Length; i++)
                Assert.Equal(segments[i - 1].EndT, segments[i].StartT);
            Assert.All(segments, s => Near(Arch().CalculatePoint(s.EndT), s.End));
            Assert.Single(Bezier.Make(new Float2(0, 0), new Float2(5, 5)).Linearize(0.1f));
        }

        [Fact]
        public void PolygonClosesTheLoop()
        {
            // MakePolygon places the closing edge, from the last vertex back to the first, at the
            // front, so the list starts with (1, 1) to (0, 0).
            var segments = Bezier.MakePolygon(new[] { new Float2(0, 0), new Float2(1, 0), new Float2(1, 1) }).ToArray();

            Assert.Equal(3, segments.Length);
            Assert.Equal(new Float2(1, 1), segments[0].GetStartPoint());
            Assert.Equal(new Float2(0, 0), segments[0].GetEndPoint());
            // The expected vertex list equals the start points of the three segments, taken in
            // order.
            Assert.Equal(new[] { new Float2(1, 1), new Float2(0, 0), new Float2(1, 0) }, segments.EnumerateVertices());
        }
    }

    public class AreaTests
    {
        // Squares listed clockwise (y up), the winding Contains reads as solid.
        static Area<Float2> Square(float x, float y, float size) =>
            new Area<Float2>(Bezier.MakePolygon(new[] { new Float2(x, y), new Float2(x, y + size), new Float2(x + size, y + size), new Float2(x + size, y) }));

        [Fact]
        public void OverlappingSquaresIntersectInTheSharedSquare()
        {
            // Unit squares at (0, 0) and (0.5, 0.5) share the square from (0.5, 0.5) to (1, 1).
            // The result must be one area with exactly those bounds.
            var intersection = Square(0, 0, 1).Intersection(Square(0.5f, 0.5f, 1), 0.01f).ToArray();

            Assert.Single(intersection);
            var bounds = intersection[0].GetBounds();
            Near(new Float2(0.5f, 0.5f), bounds.Minimum, 0.01f);
            Near(new Float2(1, 1), bounds.Maximum, 0.01f);
        }

        [Fact]
        public void EdgesCutTwiceKeepTheStretchBetweenTheCuts()
        {
            // The bar cuts the square's bottom and top edges twice each. What remains is the strip
            // from x = 0.5 to 1.5 and y = 0 to 2.
            var bar = new Area<Float2>(Bezier.MakePolygon(new[] { new Float2(0.5f, -1), new Float2(0.5f, 3), new Float2(1.5f, 3), new Float2(1.5f, -1) }));
            var intersection = Square(0, 0, 2).Intersection(bar, 0.01f).ToArray();

            Assert.Single(intersection);
            var bounds = intersection[0].GetBounds();
            Near(new Float2(0.5f, 0), bounds.Minimum, 0.01f);
            Near(new Float2(1.5f, 2), bounds.Maximum, 0.01f);
        }

        [Fact]
        public void DisjointSquaresHaveNoIntersection()
        {
            Assert.Empty(Square(0, 0, 1).Intersection(Square(3, 3, 1), 0.01f));
        }

        [Theory]
        [InlineData(0.5f, 0.5f, true)]
        [InlineData(0.2f, 0.9f, true)]
        [InlineData(2f, 0.5f, false)]
        [InlineData(-0.5f, 0.5f, false)]
        public void ContainsAPoint(float x, float y, bool expected)
        {
            // The data covers two interior points, one point right of the square and one left of
            // it.
            Assert.Equal(expected, Square(0, 0, 1).Contains(new Float2(x, y), 0.001f));
        }

        [Fact]
        public void AvoidDirectionMovesTheAreaClear()
        {
            var moving = Square(0, 0, 1);
            var still = Square(0.5f, 0.75f, 1);
            // The squares overlap by 0.5 in x and 0.25 in y, and the expected shift length of 0.2
            // to 0.3 matches the smaller overlap. Moving by 1.1 times the shift leaves no
            // intersection, and disjoint squares give a zero vector.
            var direction = moving.CalculateIntersectionAvoidDirection(still, 0.01f);

            Assert.InRange(direction.Length(), 0.2f, 0.3f);
            Assert.Empty(moving.Transform(p => p + direction * 1.1f).Intersection(still, 0.01f));
            Assert.Equal(new Float2(0, 0), moving.CalculateIntersectionAvoidDirection(Square(3, 3, 1), 0.01f));
        }

        [Fact]
        public void SplitInvertAndBounds()
        {
            var two = Square(0, 0, 1).GetSegments().Concat(Square(3, 0, 1).GetSegments()).ToArray();

            // The concatenated segments split into the two closed squares. Three segments of one
            // square do not close, and Split throws when enumerated.
            Assert.Equal(2, two.Split(0.001f).Count());
            var inverted = two.Invert(0.001f).ToArray();
            Assert.Equal(new Float2(1, 0), inverted[0].GetStartPoint());
            // The first four inverted segments trace the first square with the opposite winding,
            // which Contains no longer reads as solid.
            Assert.False(new Area<Float2>(inverted.Take(4)).Contains(new Float2(0.5f, 0.5f), 0.001f));
            Assert.Throws<InvalidOperationException>(() => two.Take(3).Split(0.001f).ToArray());
            // The bounds of both squares together reach (4, 1), the far corner of the second
            // square.
            Assert.Equal(new Float2(4, 1), new Area<Float2>(two).GetBounds().Maximum);
        }
    }

    public class AlgorithmProblemTests
    {
        [Fact]
        public void OverlappingCurvesReportCodeThatRebuildsThem()
        {
            var a = Bezier.Make(new Float2(0, 0), new Float2(1, 0));
            var b = Bezier.Make(new Float2(0.5f, 0), new Float2(1.5f, 0));

            // Two collinear segments sharing the stretch from 0.5 to 1 overlap instead of crossing
            // at points, so the search throws. The message is C# code that rebuilds epsilon and
            // both curves.
            var e = Assert.Throws<FindBeziersIntersectionException<Float2>>(() => a.FindIntersections(b, 1e-5f).ToArray());
            Assert.Equal("var epsilon = 1e-05f; var bezier1 = Bezier.Make1(new []{new Float2(0f, 0f), new Float2(1f, 0f), }); var bezier2 = Bezier.Make1(new []{new Float2(0.5f, 0f), new Float2(1.5f, 0f), });", e.Message);
        }

        [Fact]
        public void AreaAndRayProblemsPrintTheirEntities()
        {
            var square = new Area<Float2>(Bezier.MakePolygon(new[] { new Float2(0, 0), new Float2(0, 1), new Float2(1, 1) }));
            var area = new FindAreaIntersectionException<Float2>(0.5f, square, square);
            var ray = new FindRayBezierIntersectionException<Float3>(0.5f, Bezier.MakeN(new[] { new Float3(0, 0, 0), new Float3(1, 1, 1) }), new Ray<Float3>(new Float3(0, 0, 0), new Float3(1, 0, 0)));

            // The first area's code opens with the closing edge (1, 1) to (0, 0), matching the
            // segment order MakePolygon produces.
            Assert.StartsWith("var epsilon = 0.5f; var area1 = new Area<Float2>(new []{Bezier.Make1(new []{new Float2(1f, 1f), new Float2(0f, 0f), }), ", area.Message);
            Assert.EndsWith("});", area.Message);
            Assert.Contains("var area2 = new Area<Float2>(", area.Message);
            // Unlike the curve pair message, each statement after the epsilon ends with a newline
            // here.
            Assert.Equal("var epsilon = 0.5f; var ray = new Ray<Float3>(new Float3(0f, 0f, 0f), new Float3(1f, 0f, 0f));" + Environment.NewLine + "var bezier = Bezier.MakeN(new []{new Float3(0f, 0f, 0f), new Float3(1f, 1f, 1f), });" + Environment.NewLine, ray.Message);
        }

        [Fact]
        public void CubicCodeListsItsControlPointsInOrder()
        {
            var cubic = Bezier.Make(new[] { new Float2(0, 0), new Float2(0, 4), new Float2(4, 4), new Float2(4, 0) });

            Assert.Equal("Bezier.Make3(new []{new Float2(0f, 0f), new Float2(0f, 4f), new Float2(4f, 4f), new Float2(4f, 0f), })", Bezier.ToCsharpConstruction(cubic));
        }

        [Fact]
        public void UnknownProblemPrintsOnlyTheEpsilon()
        {
            // The text given to the constructor does not appear in the message; only the epsilon,
            // 0 here, is printed.
            Assert.Equal("var epsilon = 0f; ", new UnknownAlgorithmProblemException("ignored").Message);
        }
    }
}
