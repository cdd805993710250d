/*
 * Unit tests fix the arithmetic of the Float2, Float3 and Float4x4 value types and of the
 * epsilon-based point set, point map and list helpers built on them. Each fact builds small
 * vectors or matrices inline, calls one operation and compares the result with values worked out
 * by hand. Wherever float rounding can creep in, the comparison passes a precision in decimal
 * places. Matrices come from the statically imported Translation, Perspective and Identity
 * helpers, and Near checks vectors whose components come from square roots or trigonometry. No
 * test shares state with another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalmeRel.Shapes2;
using Xunit;
using static GalmeRel.Tests.Helpers;

namespace GalmeRel.Tests
{
    public class VectorTests
    {
        [Fact]
        public void VectorsAndMatricesDoTheirArithmetic()
        {
            var x = new Float3(1, 0, 0);
            var y = new Float3(0, 1, 0);

            // The x and y unit axes cross to +z, so Cross follows the right-hand rule, and
            // perpendicular axes have a zero dot product.
            Assert.Equal(new Float3(0, 0, 1), Float3.Cross(x, y));
            Assert.Equal(0f, Float3.Dot(x, y));
            // 2 * x + y is (2, 0, 0) + (0, 1, 0).
            Assert.Equal(new Float3(2, 1, 0), 2 * x + y);
            Assert.Equal(5f, new Float2(3, 4).Length());
            // (3, 4) has length 5, so normalizing divides each component by 5.
            Assert.Equal(new Float2(0.6f, 0.8f), new Float2(3, 4).Normalize());
            // TransformCoordinate adds the translation (1, 2, 3) to the point (1, 0, 0).
            Assert.Equal(new Float3(2, 2, 3), Float3.TransformCoordinate(x, Translation(1, 2, 3)));
        }

        [Fact]
        public void TransformNormalLeavesOutTheTranslation()
        {
            // A normal is a direction, so the same translation that moves a point leaves (1, 0, 0)
            // unchanged.
            Assert.Equal(new Float3(1, 0, 0), Float3.TransformNormal(new Float3(1, 0, 0), Translation(1, 2, 3)));
        }

        [Fact]
        public void TransformCoordinateDividesByW()
        {
            // (2, 0, -2) lies on the right edge of a 90 degree view, so x / w is 1.
            var projected = Float3.TransformCoordinate(new Float3(2, 0, -2), Perspective(1, 10));

            // The division by w leaves float rounding, hence the 5-place comparison.
            Assert.Equal(1f, projected.X, 5);
        }

        [Fact]
        public void MultiplyAppliesTheLeftMatrixFirst()
        {
            // Only the diagonal is set, so this matrix doubles every axis and keeps w at 1.
            var scale = new Float4x4 { M11 = 2, M22 = 2, M33 = 2, M44 = 1 };
            var translation = Translation(1, 0, 0);
            Float4x4 product;
            Float4x4.Multiply(ref scale, ref translation, out product);

            // Scaling first takes (1, 0, 0) to (2, 0, 0), and the translation then gives (3, 0,
            // 0); the opposite order would give (4, 0, 0).
            Assert.Equal(new Float3(3, 0, 0), Float3.TransformCoordinate(new Float3(1, 0, 0), product));
        }

        [Fact]
        public void InvertGivesTheGeneralInverse()
        {
            var m = new Float4x4
            {
                M11 = 4, M12 = 7, M13 = 2, M14 = 3,
                M21 = 0, M22 = 5, M23 = 1, M24 = 1,
                M31 = 1, M32 = 2, M33 = 6, M34 = 0,
                M41 = 3, M42 = 1, M43 = 0, M44 = 2
            };
            var inverse = m;
            // Invert works in place on inverse, and m times its inverse must come out as the
            // identity.
            inverse.Invert();
            Float4x4 product;
            Float4x4.Multiply(ref m, ref inverse, out product);

            var expected = Identity();
            // Both matrices are flattened row by row so the sixteen entries can be compared to 4
            // places, since the inverse of this general matrix carries rounding error.
            var actual = new[] { product.M11, product.M12, product.M13, product.M14, product.M21, product.M22, product.M23, product.M24, product.M31, product.M32, product.M33, product.M34, product.M41, product.M42, product.M43, product.M44 };
            var identity = new[] { expected.M11, expected.M12, expected.M13, expected.M14, expected.M21, expected.M22, expected.M23, expected.M24, expected.M31, expected.M32, expected.M33, expected.M34, expected.M41, expected.M42, expected.M43, expected.M44 };
            for (var i = 0; i < 16; i++)
                Assert.Equal(identity[i], actual[i], 4);
        }

        [Fact]
        public void EqualityIsExactWhileEpsilonEqualsIsTolerant()
        {
            var a = new Float2(1, 2);
            var b = new Float2(1.001f, 2);

            // The two vectors differ by 0.001 in X, so exact equality fails, a 0.01 tolerance
            // accepts them and 0.0001 rejects them.
            Assert.False(a == b);
            Assert.False(a.Equals(b));
            Assert.True(a.EpsilonEquals(b, 0.01f));
            Assert.False(a.EpsilonEquals(b, 0.0001f));
        }

        [Fact]
        public void PolarCoordinatesRoundTrip()
        {
            // An angle of pi/2 with length 2 points along +y, giving (0, 2), and GetPolarAngle
            // recovers the angle.
            var v = Float2.FromPolarCoordinates((float)Math.PI / 2, 2);

            Near(new Float2(0, 2), v);
            Assert.Equal((float)Math.PI / 2, v.GetPolarAngle(), 5);
            // MakeRandom is expected to return a unit-length direction.
            Assert.Equal(1f, Float2.MakeRandom().Length(), 5);
        }

        [Fact]
        public void SortComponentsGivesPerComponentMinAndMax()
        {
            // Min takes the smaller of each pair, 1, 2 and 3, and Max the larger, 4, 5 and 3; the
            // equal Z components land in both.
            var range = new Float3(1, 5, 3).SortComponents(new Float3(4, 2, 3));

            Assert.Equal(new Float3(1, 2, 3), range.Min);
            Assert.Equal(new Float3(4, 5, 3), range.Max);
        }

        [Fact]
        public void ConstructionStringIsCSharpThatRebuildsTheVector()
        {
            // Whole numbers are written without a decimal point, as -2f, and every component
            // carries the f suffix.
            Assert.Equal("new Float2(1.5f, -2f)", new Float2(1.5f, -2).ConstructionString);
            Assert.Equal("new Float3(0.1f, 0f, 3f)", new Float3(0.1f, 0, 3).ConstructionString);
        }

        [Fact]
        public void PointCollectionsMatchWithinEpsilon()
        {
            // Adding (1, 1) twice is accepted; Contains then matches any stored point within 0.1,
            // so 1.05 is found and 1.2 is not.
            var set = new PointSet<Float2>(0.1f);
            set.AddPoint(new Float2(1, 1));
            set.AddPoint(new Float2(1, 1));

            Assert.True(set.Contains(new Float2(1.05f, 1)));
            Assert.False(set.Contains(new Float2(1.2f, 1)));

            // Keys also match within 0.1, and adding a key that falls within 0.1 of an existing
            // one throws InvalidOperationException.
            var map = new PointsMap<Float2, string>(0.1f) { { new Float2(0, 0), "origin" } };
            string value;

            Assert.True(map.TryGetValue(new Float2(0.05f, 0), out value));
            Assert.Equal("origin", value);
            Assert.False(map.TryGetValue(new Float2(1, 0), out value));
            Assert.Throws<InvalidOperationException>(() => map.Add(new Float2(0, 0.05f), "again"));
        }

        [Fact]
        public void AddUniqueSkipsNearItems()
        {
            var list = new List<Float2>();
            // The two-number Add appends one point; AddUnique returns false and adds nothing when
            // the new point lies within the tolerance of an existing one.
            list.Add(1, 1);

            Assert.False(list.AddUnique(new Float2(1.05f, 1), 0.1f));
            Assert.True(list.AddUnique(new Float2(2, 1), 0.1f));
            Assert.Equal(2, list.Count);
        }

        [Fact]
        public void EliminateCloseKeepsTheFirstOfEachCloseGroup()
        {
            // With threshold 1, EliminateClose drops 0.8 as close to 0 but keeps 1.6, which is 1.6
            // from the kept 0, so each point is compared with the kept points rather than with its
            // dropped neighbour; EliminateNonCloseToFirst keeps only points within 1 of the first.
            var points = new[] { 0f, 0.8f, 1.6f }.Select(x => new Float2(x, 0));

            Assert.Equal(new[] { 0f, 1.6f }, points.EliminateClose(p => p, 1f).Select(p => p.X));
            Assert.Equal(new[] { 0f, 0.8f }, points.EliminateNonCloseToFirst(p => p, 1f).Select(p => p.X));
        }

        [Fact]
        public void VectorExtensionsCompareComponentwise()
        {
            var a = new Float2(1, 3);
            var b = new Float2(2, 1);

            // Neither (1, 3) nor (2, 1) dominates the other, since each is larger in one
            // component.
            Assert.False(a.GreaterEqualByAllComponents(b));
            Assert.False(a.LessEqualByAllComponents(b));
            Assert.True(new Float2(2, 3).GreaterEqualByAllComponents(b));
            // The dot product is 1·2 + 3·1 = 5; Lerp at 0.5 gives the midpoint, and Inverse takes
            // each component's reciprocal.
            Assert.Equal(5f, a.Dot(b));
            Assert.Equal(new Float2(1.5f, 2), a.Lerp(b, 0.5f));
            Assert.Equal(new Float2(0.5f, 0.25f), new Float2(2, 4).Inverse());
            // (0.6, 0.8) lies on the same side as (1, 0), while the opposite direction (-1, 0)
            // does not.
            Assert.True(new Float2(1, 0).PointInSameHalfSpace(new Float2(0.6f, 0.8f)));
            Assert.False(new Float2(1, 0).PointInSameHalfSpace(new Float2(-1, 0)));
        }
    }
}
