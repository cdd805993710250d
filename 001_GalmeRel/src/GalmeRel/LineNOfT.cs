using System;
using Alpha;
using JetBrains.Annotations;
using GalmeRel.Shapes2;

namespace GalmeRel {
	public class LineN<T> where T : IVector<T>, IEpsilonEquatable<T, float> {
		public readonly T Direction;
		public readonly T SecondPoint;
		public readonly T Start;

		public LineN (T start, T direction) {
			Start = start;
			// A near-zero direction cannot be normalized, so it throws.
			if (MathF.EpsilonEquals(direction.Length (), 0, 0.00001f)) {
				throw new UnknownAlgorithmProblemException ();
			}
			Direction = direction.Normalize();
			// Direction is unit length, so SecondPoint is always exactly one unit from Start.
			SecondPoint = Start.Add (Direction);
		}

		[Pure]
		public T CalculatePoint(float t) {
			return Start.Add(Direction.Scale(t));
		}

		[Pure]
		public T GetNearestPoint(T point) {
			var origTargVector = Start.Subtract(point);
			// Removes the component along the direction from the offset, leaving only the
			// perpendicular part. Adding that to the point gives the foot of the perpendicular on
			// the line.
			var perpendicular = origTargVector.Subtract(Direction.Scale(VectorExtensions.Dot (origTargVector, Direction)));
			return point.Add(perpendicular);
		}

		[Pure]
		public bool IsNormalized (float epsilon) {
			return MathF.EpsilonEquals(Start[0], 0, epsilon);
		}

		[Pure]
		public bool IsParallelTo(LineN<T> other, float epsilon = LineN.ParallelLinesTestEpsilon) {
			// Works only because directions are unit length, so opposite directions are exact
			// negatives of each other.
			return Direction.EpsilonEquals (other.Direction, epsilon) || Direction.EpsilonEquals (other.Direction.Scale(-1f), epsilon);
		}

		[Pure]
		public bool IsSameAs(LineN<T> other, float epsilon) {
			if (!IsParallelTo(other, epsilon)) return false;
			// The point of this line that matches the other line's start on the first coordinate
			// the direction moves along is that start itself only when the lines are the same.
			var start = this.CalculatePoint (this.TForPoint (other.Start, epsilon));
			return start.EpsilonEquals(other.Start, epsilon);
		}

		[Pure]
		public LineN<T> Normalize(float epsilon = 0.0f) {
			if (this.IsNormalized(epsilon)) {
				return this;
			}
			var vals = new float[Start.Dimensions];
			for (int i = 1; i < Start.Dimensions; i++) {
				// Slides Start along the line by -Start[0]/Direction[0], giving the point where
				// coordinate 0 equals zero.
				vals [i] = Start [i] - (Start [0]*Direction [i])/Direction [0];
			}
			return new LineN<T>(Start.Make (vals), this.Direction);
		}

		[Pure]
		public float TForPoint(T point, float epsilon) {
			// Solves CalculatePoint(t) = point on the first coordinate whose direction is not near zero.
			int i = 0;
			while (MathF.EpsilonEquals(Direction[i], 0f, epsilon)) {
				i++;
			}
			return (point [i] - Start [i])/Direction [i];
		}
	}
}
