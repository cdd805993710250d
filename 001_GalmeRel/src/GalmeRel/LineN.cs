/*
 * Factory helpers for the generic line type and the shared 1e-6 default tolerance for parallel and
 * coincident-point tests. TryMakeFromPoints rejects near-equal points before FromPoints, whose
 * zero direction would make the line constructor throw.
 */
using System;
using Alpha;
using GalmeRel.Shapes2;

namespace GalmeRel {
	public static class LineN {
		public const float ParallelLinesTestEpsilon = 1e-06f;

		/// <summary>
		/// Angles within epsilon of ±π/2 and ±π get exact axis vectors, since cos and sin of those
		/// float angles leave a tiny nonzero component.
		/// </summary>
		public static LineN<Float2> FromAngleAndPoint(float angle, Float2 point) {
			var unitary = Float2.FromPolarCoordinates(angle, 1f);
			if (MathF.EpsilonEquals(angle, (float) Math.PI/2f, ParallelLinesTestEpsilon)) {
				unitary = new Float2(0f, 1f);
			}
			if (MathF.EpsilonEquals(angle, -(float) Math.PI/2f, ParallelLinesTestEpsilon)) {
				unitary = new Float2(0f, -1f);
			}
			if (MathF.EpsilonEquals(angle,-(float) Math.PI, ParallelLinesTestEpsilon)) {
				unitary = new Float2(-1f, 0f);
			}
			if (MathF.EpsilonEquals(angle, (float) Math.PI, ParallelLinesTestEpsilon)) {
				unitary = new Float2(-1f, 0f);
			}
			return new LineN<Float2>(point, unitary);
		}

		public static LineN<T> FromPoints<T> (T point1, T point2) where T : IVector<T>, IEpsilonEquatable<T, float> {
			var direction = point2.Subtract(point1);
			return new LineN<T>(point1, direction);
		}

		public static bool TryMakeFromPoints<T>(T item1, T item2, out LineN<T> line, float epsilon = ParallelLinesTestEpsilon) where T : IVector<T>, IEpsilonEquatable<T, float> {
			line = null;
			if (item1.EpsilonEquals(item2, epsilon)) {
				return false;
			}
			line = FromPoints(item1, item2);
			return true;
		}
	}
}
