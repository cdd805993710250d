/*
 * A Bezier curve of any degree over a list of control points, along with static helpers that work
 * on raw point arrays. Evaluation and subdivision both build the de Casteljau triangle of repeated
 * linear interpolations. Its last row is the curve point, and its left and right edges are the
 * control points of the two halves. Bounds come from the control points, which enclose the curve.
 */
using System;
using System.Collections.Generic;
using Alpha;
using System.Linq;

namespace GalmeRel.Shapes2
{
	public partial class NBezier<TVector> : IBezier<TVector, NBezier<TVector>>
		where TVector : IVector<TVector>
	{
		public float Parallel;
		/// <summary>
		/// Owned copy of the points given to a constructor, but Points and GetControlPoints hand
		/// out this list itself, so changes made through them alter the curve.
		/// </summary>
		private readonly List<TVector> controlPoints;

		public NBezier(IEnumerable<TVector> points)
		{
			if (points == null)
				throw new ArgumentNullException("points");

			controlPoints = new List<TVector>(points);
			Parallel = 0;
		}

		public NBezier(params TVector[] points)
		{
			if (points == null)
				throw new ArgumentNullException("points");

			controlPoints = new List<TVector>(points);
			Parallel = 0;
		}

		public NBezier(float parallel, params TVector[] points)
		{
			if (points == null)
				throw new ArgumentNullException("points");

			Parallel = parallel;
			controlPoints = new List<TVector>(points);
		}

		public NBezier(float parallel, IEnumerable<TVector> points)
		{
			if (points == null)
				throw new ArgumentNullException("points", "Must point to a valid list of T structures.");

			Parallel = parallel;
			controlPoints = new List<TVector>(points);
		}

		public IList<TVector> Points
		{
			get { return controlPoints; }
		}

		private int Order
		{
			get { return controlPoints.Count - 1; }
		}

		public static float CalculateLength(IList<TVector> points, float precision)
		{
			return CalculateLength(points, precision, 0f);
		}

		/// <summary>
		/// Sums chord lengths of a polyline through points at steps of precision; the loop limit of
		/// 1 + precision lets the last sample reach t = 1 despite float error, and no sample goes past it.
		/// </summary>
		public static float CalculateLength(IList<TVector> points, float precision, float parallel)
		{
			var length = 0f;
			var previousPoint = CalculatePoint(points, 0f, parallel);
			// With precision 0.25 the samples are t = 0.25, 0.5, 0.75 and 1, giving four chords.
			// If float drift leaves an extra step below 1.25, Min clamps it to t = 1 and it adds
			// only a near-zero chord.
			for (float step = precision; step < 1d + precision; step += precision)
			{
				var point = CalculatePoint(points, Math.Min(step, 1f), parallel);
				length += point.Subtract(previousPoint).Length();

				previousPoint = point;
			}

			return length;
		}

		public static TVector CalculatePoint(IList<TVector> points, float t)
		{
			return CalculatePoint(points, t, 0f);
		}

		public float CalculateLength(float precision)
		{
			return CalculateLength(controlPoints, precision, Parallel);
		}

		public TVector CalculatePoint(float t)
		{
			// Row r of the triangle has Count − r entries, so the last row holds the single curve
			// point; with one control point, the triangle is just that point.
			var triangleMatrix = BuildDeCasteljauMatrix(controlPoints, t);
			return triangleMatrix[triangleMatrix.Length - 1][0];
		}

		public BoundingBoxN<TVector> GetBounds()
		{
			// These bounds are usually looser than the curve's own extent, which keeps the size
			// tests in BezierTools on the cautious side.
			return BoundingBoxN.FromPoints(controlPoints);
		}

		public Tuple<NBezier<TVector>, NBezier<TVector>> Subdivide(float t, float overlap)
		{
			// The first half covers 0 to t + overlap and the second covers t − overlap to 1, so
			// overlap 0 splits exactly at the shared point.
			return new Tuple<NBezier<TVector>, NBezier<TVector>>(CreateSubdivision(t + overlap, true), CreateSubdivision(t - overlap, false));
		}

		public int ControlPointsCount
		{
			get { return controlPoints.Count; }
		}

		public IEnumerable<TVector> GetControlPoints()
		{
			return controlPoints;
		}

		/// <summary>
		/// Tuple is a class and cannot be covariant, so the halves are rewrapped as IBezier.
		/// </summary>
		Tuple<IBezier<TVector>, IBezier<TVector>> IBezier<TVector>.Subdivide(float t, float overlap)
		{
			var halves = Subdivide(t, overlap);
			return new Tuple<IBezier<TVector>, IBezier<TVector>>(halves.Item1, halves.Item2);
		}

		public static Tuple<TVector[], TVector[]> Subdivide(TVector[] bezier, float t, float overlap)
		{
			return new Tuple<TVector[], TVector[]>(Subdivide(bezier, t + overlap, true), Subdivide(bezier, t - overlap, false));
		}

		public static TVector[] Subdivide(TVector[] bezier, float t, bool first)
		{
			var triangleMatrix = BuildDeCasteljauMatrix(bezier, t);
			if (bezier.Length == 1)
			{
				return new[] { bezier[0] };
			}

			if (bezier.Length == 2)
			{
				var tx = bezier[0].Lerp(bezier[1], t);
				if (first)
					return new[] { bezier[0], tx };
				return new[] {tx, bezier[1]};
			}

			var list = new List<TVector>(bezier.Length);
			// For a cubic, the first half takes the triangle's left edge, rows 0 to 3 at column 0.
			// The second takes rows 3 down to 0 at columns 0 to 3, starting at the curve point and
			// ending at the last control point.
			for (var i = 0; i < bezier.Length; i++)
			{
				if (first)
					list.Add(triangleMatrix[i][0]);
				else
					list.Add(triangleMatrix[bezier.Length - 1 - i][i]);
			}
			return list.ToArray();
		}

		private static TVector[][] BuildDeCasteljauMatrix(IList<TVector> points, float t)
		{
			var order = points.Count - 1;
			var resultMatrix = new TVector[order + 1][];
			resultMatrix[0] = points.ToArray();

			// Each row interpolates neighbouring entries of the row above at t, e.g. 4 points give
			// rows of 4, 3, 2 and 1 entries.
			for (var row = 1; row < order + 1; row++)
			{
				var rowLength = order + 1 - row;

				resultMatrix[row] = new TVector[rowLength];

				var previousRow = resultMatrix[row - 1];
				resultMatrix[row][0] = previousRow[0].Lerp(previousRow[1], t);

				for (var column = 1; column < rowLength; column++)
				{
					resultMatrix[row][column] = previousRow[column].Lerp(previousRow[column + 1], t);
				}
			}

			return resultMatrix;
		}

		/// <summary>
		/// Instance twin of the static array Subdivide that returns new NBezier halves.
		/// </summary>
		private NBezier<TVector> CreateSubdivision(float t, bool first)
		{
			if (controlPoints.Count == 1)
			{
				return new NBezier<TVector>(controlPoints[0]);
			}

			if (controlPoints.Count == 2)
			{
				var tx = controlPoints[0].Lerp(controlPoints[1], t);
				if (first)
					return new NBezier<TVector>(controlPoints[0], tx);
				return new NBezier<TVector>(tx, controlPoints[1]);
			}

			var resultMatrix = BuildDeCasteljauMatrix(controlPoints, t);
			var list = new List<TVector>(controlPoints.Count);
			for (var i = 0; i < controlPoints.Count; i++)
			{
				if (first)
					list.Add(resultMatrix[i][0]);
				else
					list.Add(resultMatrix[controlPoints.Count - 1 - i][i]);
			}
			return new NBezier<TVector>(list);
		}

		public override string ToString()
		{
			// Joins the points' strings with no separator.
			return controlPoints.Aggregate(string.Empty, (s, vector) => s + vector);
		}
	}
}
