/*
 * Checks line helpers. Infinite lines are built from points or from an angle, then tested for
 * intersection, parallelism, clipping to a rectangle, side, slope, distance and sameness. Finite
 * segments are checked for strict crossing, distance and nearest point. Further classes cover
 * bisection searches and 2D helpers that fit sizes and turn arcs into points. Failed line
 * construction or intersection surfaces as UnknownAlgorithmProblemException.
 */
using System;
using System.Linq;
using GalmeRel.Shapes2;
using Xunit;
using static GalmeRel.Tests.Helpers;

namespace GalmeRel.Tests
{
    public class LineTests
    {
        /// <summary>
        /// A shared rectangle spanning 0..1 on both axes.
        /// </summary>
        static readonly BoundingBoxN<Float2> UnitSquare = new BoundingBoxN<Float2>(new Float2(0, 0), new Float2(1, 1));

        [Fact]
        public void DiagonalsOfTheUnitSquareMeetInItsCenter()
        {
            var diagonal = LineN.FromPoints(new Float2(0, 0), new Float2(1, 1));
            var other = LineN.FromPoints(new Float2(0, 1), new Float2(1, 0));

            Near(new Float2(0.5f, 0.5f), diagonal.GetIntersection(other));
        }

        [Fact]
        public void ParallelLinesHaveNoIntersection()
        {
            var a = LineN.FromPoints(new Float2(0, 0), new Float2(1, 0));
            // b runs the opposite way, one unit higher, and is still parallel. TryGetIntersection
            // reports false, while GetIntersection throws.
            var b = LineN.FromPoints(new Float2(0, 1), new Float2(-1, 1));
            Float2 intersection;

            Assert.True(a.IsParallelTo(b));
            Assert.False(a.TryGetIntersection(b, out intersection));
            Assert.Throws<UnknownAlgorithmProblemException>(() => a.GetIntersection(b));
        }

        [Fact]
        public void HorizontalLineUsesTheSlopeFreeForm()
        {
            var horizontal = LineN.FromPoints(new Float2(0, 2), new Float2(1, 2));
            var vertical = LineN.FromPoints(new Float2(3, 0), new Float2(3, 1));

            // The vertical line has no finite slope, yet the crossing is found: x comes from the
            // vertical line and y from the horizontal one.
            Near(new Float2(3, 2), horizontal.GetIntersection(vertical));
        }

        [Fact]
        public void LineCrossingTheRectangleIsClipped()
        {
            // The line y = 0.5 is clipped to where it enters and leaves through the left and right
            // edges.
            var segment = LineN.FromPoints(new Float2(-5, 0.5f), new Float2(5, 0.5f)).GetRectangleIntersection(UnitSquare, 1e-5f);

            Near(new Float2(0, 0.5f), segment.Start);
            Near(new Float2(1, 0.5f), segment.End);
        }

        [Fact]
        public void LineThroughTwoCornersGivesTheDiagonal()
        {
            // The line passes exactly through two corners and yields the diagonal between them.
            var segment = LineN.FromPoints(new Float2(-1, -1), new Float2(2, 2)).GetRectangleIntersection(UnitSquare, 1e-5f);

            Near(new Float2(0, 0), segment.Start);
            Near(new Float2(1, 1), segment.End);
        }

        [Fact]
        public void LineAlongAnEdgeGivesThatEdge()
        {
            // A line lying along the bottom edge gives that edge with exact end points.
            var segment = LineN.FromPoints(new Float2(-5, 0), new Float2(5, 0)).GetRectangleIntersection(UnitSquare, 1e-5f);

            Assert.Equal(new Float2(0, 0), segment.Start);
            Assert.Equal(new Float2(1, 0), segment.End);
        }

        [Fact]
        public void LineMissingTheRectangle()
        {
            var line = LineN.FromPoints(new Float2(-5, 3), new Float2(5, 3));

            // The line y = 3 passes above the square, so clipping returns null and the
            // intersection test returns false.
            Assert.Null(line.GetRectangleIntersection(UnitSquare, 1e-5f));
            Assert.False(line.IntersectsRectangle(UnitSquare, 1e-5f));
        }

        [Fact]
        public void SideSlopeAndDistance()
        {
            var line = LineN.FromPoints(new Float2(0, 1), new Float2(1, 3));
            var axis = LineN.FromPoints(new Float2(0, 0), new Float2(1, 0));

            // Through (0, 1) and (1, 3), the slope is (3 - 1) / (1 - 0) = 2 and the y-intercept is
            // 1.
            Assert.Equal(2f, line.GetSlope(), 5);
            Assert.Equal(1f, line.GetYIntercept(), 5);
            Assert.Equal(LineExtensions.LineSide.Up, axis.GetLineSide(new Float2(2, 1)));
            Assert.Equal(LineExtensions.LineSide.Down, axis.GetLineSide(new Float2(2, -1)));
            Assert.Equal(LineExtensions.LineSide.OnTheLine, axis.GetLineSide(new Float2(-3, 0)));
            // The distance from (3, 4) to the x axis is its y of 4, and the foot of the
            // perpendicular is (3, 0).
            Assert.Equal(4f, axis.DistanceTo(new Float2(3, 4)), 5);
            Assert.Equal(new Float2(3, 0), axis.GetNearestPoint(new Float2(3, 4)));
        }

        [Fact]
        public void LineNeedsTwoDistinctPoints()
        {
            LineN<Float2> line;

            // Equal points define no line: the try form returns false with a null line, and the
            // constructor throws.
            Assert.False(LineN.TryMakeFromPoints(new Float2(1, 1), new Float2(1, 1), out line));
            Assert.Null(line);
            Assert.True(LineN.TryMakeFromPoints(new Float2(1, 1), new Float2(1, 2), out line));
            Assert.Throws<UnknownAlgorithmProblemException>(() => new LineN<Float2>(new Float2(0, 0), new Float2(0, 0)));
        }

        [Fact]
        public void DirectionIsUnitAndPointsFollowIt()
        {
            // The second argument acts as a direction. (0, 3) becomes the unit (0, 1), SecondPoint
            // is start plus that unit, and CalculatePoint(2) moves two units along it.
            var line = new LineN<Float2>(new Float2(1, 1), new Float2(0, 3));

            Assert.Equal(new Float2(0, 1), line.Direction);
            Assert.Equal(new Float2(1, 2), line.SecondPoint);
            Assert.Equal(new Float2(1, 3), line.CalculatePoint(2));
            Assert.Equal(2f, line.TForPoint(new Float2(1, 3), 1e-5f));
            // TForPoint returns the distance along the unit direction: from (1, 1) along (1, 0),
            // the point (4, 1) lies at 3.
            Assert.Equal(3f, new LineN<Float2>(new Float2(1, 1), new Float2(2, 0)).TForPoint(new Float2(4, 1), 1e-5f));
        }

        [Fact]
        public void SameLineFromOtherPoints()
        {
            var line = LineN.FromPoints(new Float2(1, 1), new Float2(2, 2));

            // Points further down y = x and listed backwards still give the same line. The
            // parallel y = x + 1 does not.
            Assert.True(line.IsSameAs(LineN.FromPoints(new Float2(-3, -3), new Float2(-5, -5)), 1e-5f));
            Assert.False(line.IsSameAs(LineN.FromPoints(new Float2(1, 2), new Float2(2, 3)), 1e-5f));
            // Normalize moves the start to the line's point where x is zero, here the origin.
            Assert.Equal(new Float2(0, 0), line.Normalize().Start);
            // Vertical lines have no point where x is zero.
            var vertical = LineN.FromPoints(new Float2(5, 0), new Float2(5, 1));
            Assert.True(vertical.IsSameAs(LineN.FromPoints(new Float2(5, 7), new Float2(5, 3)), 1e-5f));
            Assert.False(vertical.IsSameAs(LineN.FromPoints(new Float2(6, 0), new Float2(6, 1)), 1e-5f));
        }

        [Fact]
        public void FromAngleSnapsAxisDirections()
        {
            // Exact equality shows that the axis angles π/2 and π give exact unit directions, free
            // of the float residue of cos and sin. 45 degrees gives (0.7071, 0.7071).
            Assert.Equal(new Float2(0, 1), LineN.FromAngleAndPoint((float)Math.PI / 2, new Float2(0, 0)).Direction);
            Assert.Equal(new Float2(-1, 0), LineN.FromAngleAndPoint((float)Math.PI, new Float2(0, 0)).Direction);
            Near(new Float2(0.7071f, 0.7071f), LineN.FromAngleAndPoint((float)Math.PI / 4, new Float2(5, 5)).Direction);
        }

        [Fact]
        public void SegmentsCrossOnlyStrictly()
        {
            var segment = new LineSegment(new Float2(0, 0), new Float2(2, 2));

            // The crossing diagonals count. A segment that only touches at the end point (2, 2)
            // does not, nor does one lying wholly apart.
            Assert.True(segment.CheckIntersection(new LineSegment(new Float2(0, 2), new Float2(2, 0))));
            Assert.False(segment.CheckIntersection(new LineSegment(new Float2(2, 2), new Float2(3, 0))));
            Assert.False(segment.CheckIntersection(new LineSegment(new Float2(3, 0), new Float2(4, 1))));
        }

        [Fact]
        public void SegmentDistanceAndNearestPointStayOnTheSegment()
        {
            var segment = new LineSegment(new Float2(0, 0), new Float2(2, 0));

            Assert.Equal(1f, segment.DistanceTo(new Float2(1, 1)), 5);
            // Past the segment's end, the distance is measured to the end point: from (5, 4) to
            // (2, 0) is sqrt(9 + 16) = 5.
            Assert.Equal(5f, segment.DistanceTo(new Float2(5, 4)), 5);
            Assert.Equal(new Float2(1, 0), segment.GetNearestPointOnLineSegment(new Float2(1, 1)));
            Assert.Equal(new Float2(2, 0), segment.GetNearestPointOnLineSegment(new Float2(5, 4)));
            // A zero-length segment measures distance to its single point.
            Assert.Equal(1f, new LineSegment(new Float2(0, 0), new Float2(0, 0)).DistanceTo(new Float2(0, 1)));
        }
    }

    public class BisectionTests
    {
        [Fact]
        public void BinarySearchOpenFindsWhereTheCriteriaStopsHolding()
        {
            // Stepping from 0 by 1, the criterion holds below 3, and the result lies within 0.01
            // above 3. An initial step of 0.001, already under the 0.01 precision, returns the
            // start of 0.
            var result = BisectionHelper.BinarySearchOpen(x => x < 3, 0, 1, 0.01f);

            Assert.InRange(result, 3f, 3.01f);
            Assert.Equal(0f, BisectionHelper.BinarySearchOpen(x => x < 3, 0, 0.001f, 0.01f));
        }

        [Fact]
        public void BinarySearchReturnsTheFailingSide()
        {
            // Over 0..1 the result lies just at or above 0.3, where x < 0.3 stops holding. A range
            // of 0.2..0.2005, narrower than 0.001, returns its lower end.
            Assert.InRange(BisectionHelper.BinarySearch(x => x < 0.3f, 0, 1, 0.001f), 0.3f, 0.301f);
            Assert.Equal(0.2f, BisectionHelper.BinarySearch(x => x < 0.3f, 0.2f, 0.2005f, 0.001f));
        }

        [Fact]
        public void BisectionFindsTheArgumentOfATarget()
        {
            // Doubling from 1 brackets the answer between 2 and 4; the ranged search then samples
            // at random.
            Assert.InRange(BisectionHelper.Bisection(x => x * x, 9, 0.001f), 2.9999f, 3.0001f);
            // The image of 1 under x * x already equals the target 1, and exactly 1 comes back.
            Assert.Equal(1f, BisectionHelper.Bisection(x => x * x, 1, 0.001f));
            // Samples on the flat part give equal images far from the target; the search goes on.
            for (var i = 0; i < 20; i++)
                Assert.InRange(BisectionHelper.Bisection(x => Math.Max(x, 5), 7, 0.001f, 0, 10, BisectionHelper.BisectionConstraint.DontCare), 6.9995f, 7.0005f);
        }
    }

    public class Utils2DTests
    {
        [Fact]
        public void ScaleSizeToFitKeepsTheAspect()
        {
            // Fitting 200 by 100 into 50 by 50 scales by min(50 / 200, 50 / 100) = 0.25, giving
            // (50, 25). For 1000 by 1, the expected height is 1 rather than 0.05.
            Assert.Equal(new Float2(50, 25), Utils2D.ScaleSizeToFit(new Float2(200, 100), new Float2(50, 50)));
            Assert.Equal(new Float2(50, 1), Utils2D.ScaleSizeToFit(new Float2(1000, 1), new Float2(50, 50)));

            // The fitted box starts at the target's minimum (0, 0) and has the fitted size 50 by
            // 25.
            var box = Utils2D.ScaleSizeToFit(new BoundingBoxN<Float2>(new Float2(5, 5), new Float2(205, 105)), new BoundingBoxN<Float2>(new Float2(0, 0), new Float2(50, 50)));
            Assert.Equal(new Float2(0, 0), box.Minimum);
            Assert.Equal(new Float2(50, 25), box.Maximum);
        }

        [Fact]
        public void QuarterArcStartsAtTheTopAndEndsOnTheRight()
        {
            // Angle 0 lies at (0, -100) and 90 at (100, 0), so angles turn from -y towards +x,
            // with every point at radius 100.
            var points = Utils2D.TransformArcToLineSegments(new Float2(0, 0), 0, 90, 100, 100);

            Near(new Float2(0, -100), points.First(), 1e-3f);
            Near(new Float2(100, 0), points.Last(), 1e-3f);
            Assert.All(points, p => Assert.Equal(100f, p.Length(), 3));
            // A step of about 5.7 degrees needs 16 segments for 90 degrees.
            Assert.Equal(17, points.Length);
            // Four whole steps of 22.5 degrees end on the end point once.
            Assert.Equal(5, Utils2D.TransformArcToLineSegments(new Float2(0, 0), 0, 90, 1, 1).Length);
        }
    }
}
