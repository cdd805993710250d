/*
 * A 2D segment with a proper-crossing test and distance queries; both distance methods project the
 * point onto the segment, clamp to the endpoints and treat a zero-length segment as its single
 * point.
 */
using System;
using Alpha;
using GalmeRel.Shapes2;

namespace GalmeRel {
	public class LineSegment
	{
		public readonly Float2 Start;
		public readonly Float2 End;

		public LineSegment(Float2 start, Float2 end) {
			Start = start;
			End = end;
		}

		/// <summary>
		/// Each segment's endpoints must lie strictly on opposite sides of the other, by
		/// cross-product sign, so endpoint touching or collinear overlap gives false. (0,0)-(2,2)
		/// against (0,2)-(2,0) gives both products -16: true.
		/// </summary>
		public bool CheckIntersection(LineSegment segment) {
			var b1  = (segment.End.X - segment.Start.X) * (Start.Y - segment.Start.Y) - (segment.End.Y - segment.Start.Y) * (Start.X - segment.Start.X );
			var b2  = (segment.End.X - segment.Start.X) * (End.Y - segment.Start.Y) - (segment.End.Y - segment.Start.Y) * (End.X - segment.Start.X);
			var a1  = (End.X - Start.X) * (segment.Start.Y - Start.Y) - (End.Y - Start.Y) * (segment.Start.X - Start.X);
			var a2 = (End.X - Start.X) * (segment.End.Y - Start.Y) - (End.Y - Start.Y) * (segment.End.X - Start.X);
			return ((a1 * a2 < 0) && (b1 * b2 < 0));
		}

		public float DistanceTo(Float2 point) {
			return (float)Math.Sqrt (SquaredDistanceTo (point));
		}

		public Float2 GetNearestPointOnLineSegment(Float2 point) {
			var direction = End - Start;
			// The projection fraction is clamped to [0,1]. A zero-length segment gives its single
			// point, as in SquaredDistanceTo.
			var l2 = Start.DistanceToSquared (End);
			if ( l2 == 0 ) return Start;
			var part = Float2.Dot(point - Start, direction) / l2;
			part = MathF.Saturate(part);
			return Start + (part*direction);
		}
		private float SquaredDistanceTo(Float2 a)
		{
			var l2 = Start.DistanceToSquared(End);
			if ( l2 == 0 ) return a.DistanceToSquared (Start);
			// Segment (0,0)-(4,0) and point (6,3) give t = 24/16 = 1.5, so the squared distance to
			// End, 13.
			var t = ((a.X - Start.X) * (End.X - Start.X) + (a.Y - Start.Y) * (End.Y - Start.Y)) / l2;
			if ( t < 0 ) return a.DistanceToSquared (Start);
			if ( t > 1 ) return a.DistanceToSquared (End);
			return a.DistanceToSquared(new Float2(Start.X + t * (End.X - Start.X), Start.Y + t * (End.Y - Start.Y)));
		}
	}
}
