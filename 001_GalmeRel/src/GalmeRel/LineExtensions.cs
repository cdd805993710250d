/*
 * Two-dimensional line helpers. Two lines are intersected by solving their a·x + b·y = c forms
 * from GetABCForm, and GetRectangleIntersection clips a line by intersecting it with the lines
 * through the rectangle's four edges. The rest derive slope, intercept, angle, side and distance
 * from the start and the point one unit along the direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alpha;
using JetBrains.Annotations;
using GalmeRel.Shapes2;

namespace GalmeRel {
	public static class LineExtensions {
		/// <summary>
		/// Like TryGetIntersection, but parallel lines throw UnknownAlgorithmProblemException.
		/// </summary>
		[Pure]
		public static Float2 GetIntersection(this LineN<Float2> line, LineN<Float2> other, float epsilon = LineN.ParallelLinesTestEpsilon) {
			Float2 intersection;
			if (!TryGetIntersection(line, other, out intersection, epsilon)) {
				throw new UnknownAlgorithmProblemException();
			}
			return intersection;
		}

		/// <summary>
		/// Solves both a·x + b·y = c equations by Cramer's rule after rejecting near-parallel
		/// lines; x = 3 with y = 2 gives determinant 1 and the point (3, 2).
		/// </summary>
		public static bool TryGetIntersection(this LineN<Float2> line, LineN<Float2> other, out Float2 intersection, float epsilon = LineN.ParallelLinesTestEpsilon) {
			// Based on http://webdocs.cs.ualberta.ca/~graphics/books/GraphicsGems/gemsii/xlines.c

			intersection = default(Float2);
			if (line.IsParallelTo(other, epsilon)) {
				return false;
			}

			float a, b, c;
			line.GetABCForm(out a, out b, out c);
			float a1, b1, c1;
			other.GetABCForm(out a1, out b1, out c1);

			var x = (c*b1 - b*c1)/(a*b1 - b*a1);
			var y = (a*c1 - c*a1)/(a*b1 - b*a1);
			// A non-finite result that got past the parallel test throws rather than being
			// returned.
			if (float.IsNaN(x) || float.IsNaN(y) || float.IsInfinity(x) || float.IsInfinity(y)) {
				throw new UnknownAlgorithmProblemException();
			}
			intersection = new Float2(x, y);
			return true;
		}

		/// <summary>
		/// Nearly horizontal lines fix b = -1 and divide by X; all others fix a = -1 and divide by
		/// Y. Example: direction (0, 1) through (3, 5) gives a = -1, b = 0, c = -3, i.e. x = 3.
		/// </summary>
		public static void GetABCForm(this LineN<Float2> line, out float a, out float b, out float c) {
			float inverseLineDirection;
			if (Math.Abs(line.Direction.Y) < 1e-09f) {
				inverseLineDirection = line.Direction.Y/line.Direction.X;
				a = inverseLineDirection;
				b = -1;
				c = inverseLineDirection*line.Start.X - line.Start.Y;
			} else {
				inverseLineDirection = line.Direction.X/line.Direction.Y;
				a = -1;
				b = inverseLineDirection;
				c = inverseLineDirection*line.Start.Y - line.Start.X;
			}
		}

		[Pure]
		public static bool IntersectsRectangle(this LineN<Float2> line, BoundingBoxN<Float2> rectangle, float epsilon) {
			return GetRectangleIntersection(line, rectangle, epsilon) != null;
		}

		/// <summary>
		/// A line matching an edge returns that whole edge. Otherwise only crossings with the edge
		/// lines that the rectangle contains are kept: none gives null, two give the segment, and
		/// other counts pair the first point with the first one more than epsilon from it.
		/// </summary>
		[Pure]
		public static LineSegment GetRectangleIntersection(this LineN<Float2> line, BoundingBoxN<Float2> rectangle, float epsilon) {
			var left = LineN.FromPoints(rectangle.Minimum, new Float2(rectangle.Minimum.X, rectangle.Maximum.Y));
			var right = LineN.FromPoints(rectangle.Maximum, new Float2(rectangle.Maximum.X, rectangle.Minimum.Y));
			var bottom = LineN.FromPoints(rectangle.Minimum, new Float2(rectangle.Maximum.X, rectangle.Minimum.Y));
			var top = LineN.FromPoints(rectangle.Maximum, new Float2(rectangle.Minimum.X, rectangle.Maximum.Y));
			if (left.IsSameAs(line, epsilon)) {
				return new LineSegment (rectangle.Minimum, new Float2 (rectangle.Minimum.X, rectangle.Maximum.Y));
			}

			if (right.IsSameAs(line, epsilon)) {
				return new LineSegment (rectangle.Maximum, new Float2 (rectangle.Maximum.X, rectangle.Minimum.Y));
			}

			if (bottom.IsSameAs(line, epsilon)) {
				return new LineSegment (rectangle.Minimum, new Float2 (rectangle.Maximum.X, rectangle.Minimum.Y));
			}

			if (top.IsSameAs(line, epsilon)) {
				return new LineSegment (new Float2 (rectangle.Minimum.X, rectangle.Maximum.Y), rectangle.Maximum);
			}
			Float2 intersection;
			var intersections = new List<Float2>(capacity: 4);
			if (left.TryGetIntersection(line, out intersection, epsilon)) {
				intersections.Add(intersection);
			}
			if (right.TryGetIntersection(line, out intersection, epsilon)) {
				intersections.Add(intersection);
			}
			if (bottom.TryGetIntersection(line, out intersection, epsilon)) {
				intersections.Add(intersection);
			}
			if (top.TryGetIntersection(line, out intersection, epsilon)) {
				intersections.Add(intersection);
			}
			var values = intersections.Where (rectangle.Contains).ToArray();
			if (values.Length == 0) {
				return null;
			}
			if (values.Length == 2) {
				return new LineSegment(values[0], values[1]);
			}
			var first = values[0];
			for (int i = 1; i < values.Length; i++) {
				if (!first.EpsilonEquals(values[i], epsilon)) {
					return new LineSegment(first, values[i]);
				}
			}
			// All kept points coincide; only a rectangle whose largest extent is within epsilon of
			// zero yields a zero-length segment, any other throws.
			if (MathF.EpsilonEquals(rectangle.GetMaxExtent(), 0f, epsilon)) {
				return new LineSegment(first, first);
			}
			throw new UnknownAlgorithmProblemException();
		}

		[Pure]
		public static float GetAngle(this LineN<Float2> line) {
			return line.Direction.GetPolarAngle();
		}

		[Pure]
		public static float GetYIntercept(this LineN<Float2> line) {
			return line.SecondPoint.Y - line.GetSlope()*line.SecondPoint.X;
		}

		/// <summary>
		/// Equals Direction.Y / Direction.X, as the second point is one unit step from the start; a
		/// zero X gives an infinite slope.
		/// </summary>
		[Pure]
		public static float GetSlope(this LineN<Float2> line) {
			return (line.SecondPoint.Y - line.Start.Y)/(line.SecondPoint.X - line.Start.X);
		}

		/// <summary>
		/// Sign of the cross product of the direction and the point's offset from the start, with
		/// no tolerance: from (0, 0) heading (1, 0), point (0, 2) gives 2, so Up.
		/// </summary>
		[Pure]
		public static LineSide GetLineSide(this LineN<Float2> line, Float2 point) {
			var startPoint = line.Start;
			var endPoint = line.SecondPoint;
			var d = (endPoint.X - startPoint.X)*(point.Y - startPoint.Y) - (endPoint.Y - startPoint.Y)*(point.X - startPoint.X);
			if (d < 0f) {
				return LineSide.Down;
			}
			if (d > 0f) {
				return LineSide.Up;
			}
			return LineSide.OnTheLine;
		}

		[Pure]
		public static float DistanceTo(this LineN<Float2> line, Float2 point) {
			return line.GetNearestPoint(point).DistanceTo(point);
		}

		public enum LineSide {
			Up,
			Down,
			OnTheLine
		}
	}
}
