/*
 * Builds two-dimensional and general Bezier curves from point lists and evaluates them. The static
 * Bezier factory picks a curve type from the point count: two points give a straight Bezier1, four
 * give a cubic Bezier3, and any other count goes to NBezier. MakePolygon turns a closed outline
 * into one straight segment per edge. The curve classes evaluate points and tangents at a
 * parameter t, give bounding boxes, and split at t. The ToCsharpConstruction methods print curves
 * back as C# source that calls these same factory methods.
 */
namespace GalmeRel.Shapes2
{
	using Alpha;
	using System.Linq;
	using System.Collections.Generic;
	using System.Text;

	public class Bezier
	{
		/// <summary>
		/// Pairs each point with the one before it, and the first point with the last, so the
		/// outline is closed. For A, B, C it yields C→A, A→B, B→C. Empty input yields nothing, and
		/// a single point yields one segment from that point to itself.
		/// </summary>
		public static IEnumerable<IBezier<TVector>> MakePolygon<TVector>(IEnumerable<TVector> points)
			where TVector : IVector<TVector>
		{
			var p = points.ToArray();

			for (var i = 0; i < p.Length; i++)
			{
				if (i == 0)
				{
					yield return Make(p[p.Length - 1], p[i]);
				}
				else
				{
					yield return Make(p[i - 1], p[i]);
				}
			}
		}

		public static IBezier<TVector> Make<TVector>(TVector point1, TVector point2)
			where TVector : IVector<TVector>
		{
			return Make(EnumerableExtensions.Enumerate(point1, point2));
		}

		/// <summary>
		/// Make3 takes points in curve order (start, control1, control2, end), which is the order
		/// GetControlPoints returns.
		/// </summary>
		public static IBezier<TVector> Make<TVector>(IEnumerable<TVector> points)
			where TVector : IVector<TVector>
		{
			var p = points.ToArray();

			if (p.Length == 2)
			{
				return Make1(p);
			}

			if (p.Length == 4)
			{
				return Make3(p);
			}

			return new NBezier<TVector>(p);
		}

		public static IBezier<TVector> MakeN<TVector>(IEnumerable<TVector> points)
			where TVector : IVector<TVector>
		{
			var p = points.ToArray();

			return new NBezier<TVector>(p);
		}

		public static IBezier<TVector> Make1<TVector>(IEnumerable<TVector> points)
			where TVector : IVector<TVector>
		{
			var p = points.ToArray();

			return new Bezier1<TVector>(p[0], p[1]);
		}

		public static IBezier<TVector> Make3<TVector>(IEnumerable<TVector> points)
			where TVector : IVector<TVector>
		{
			var p = points.ToArray();

			// The Bezier3 constructor takes (start, end, control1, control2), so the two ends come
			// first here.
			return new Bezier3<TVector>(p[0], p[3], p[1], p[2]);
		}

		public static string ToCsharpConstruction<TVector>(IBezier<TVector> bezier)
			where TVector : IVector<TVector>
		{
			var sb = new StringBuilder();

			// For Float2 curves, the letter picks the factory method the printed code calls:
			// Make1, Make3 or MakeN. For Float2, a two-point curve prints as "Bezier.Make1(new
			// []{a, b, })".
			var t = 'N';
			if (bezier is Bezier1<Float2>)
				t = '1';
			if (bezier is Bezier3<Float2>)
				t = '3';

			sb.AppendFormat("Bezier.Make{0}(new []{{", t);

			foreach (var pt in bezier.GetControlPoints())
			{
				sb.Append(pt.ConstructionString);
				sb.Append(", ");
			}

			sb.Append("})");

			return sb.ToString();
		}

		public static string ToCsharpConstruction<TVector>(IEnumerable<IBezier<TVector>> beziers)
			where TVector : IVector<TVector>
		{
			var sb = new StringBuilder();

			sb.Append("new []{");

			foreach (var b in beziers)
			{
				sb.Append(ToCsharpConstruction(b));
				sb.Append(", ");
			}

			sb.Append("}");

			return sb.ToString();
		}
	}

	public class Bezier1<TVector> : IBezier<TVector, Bezier1<TVector>>
		where TVector : IVector<TVector>
	{
		private readonly TVector start;
		private readonly TVector end;

		public Bezier1(TVector point1, TVector point2)
		{
			this.start = point1;
			this.end = point2;
		}

		public TVector CalculateTangent(float t)
		{
			// A line has the same direction everywhere, so t is ignored.
			return end.Subtract(start).Normalize();
		}

		public TVector CalculatePoint(float t)
		{
			return this.start.Lerp(this.end, t);
		}

		public BoundingBoxN<TVector> GetBounds()
		{
			return new BoundingBoxN<TVector>(this.start, this.end);
		}

		/// <summary>
		/// Wraps the typed Bezier1 pieces into the interface tuple.
		/// </summary>
		Tuple<IBezier<TVector>, IBezier<TVector>> IBezier<TVector>.Subdivide(float t, float overlap)
		{
			var subs = this.Subdivide(t, overlap);
			return new Tuple<IBezier<TVector>, IBezier<TVector>>(subs.Item1, subs.Item2);
		}

		public int ControlPointsCount
		{
			get { return 2; }
		}

		public IEnumerable<TVector> GetControlPoints()
		{
			yield return this.start;
			yield return this.end;
		}

		/// <summary>
		/// The two pieces overlap in parameter by twice the overlap. With t = 0.5 and overlap =
		/// 0.1, the first piece runs from the start to lerp 0.6, and the second runs from lerp 0.4
		/// to the end.
		/// </summary>
		public Tuple<Bezier1<TVector>, Bezier1<TVector>> Subdivide(float t, float overlap)
		{
			var mid1 = this.start.Lerp(this.end, t + overlap);
			var mid2 = this.start.Lerp(this.end, t - overlap);

			return new Tuple<Bezier1<TVector>, Bezier1<TVector>>(new Bezier1<TVector>(this.start, mid1), new Bezier1<TVector>(mid2, this.end));
		}

		public override string ToString()
		{
			return this.start + " ; " + this.end;
		}
	}

	/// <summary>
	/// Cubic Bezier curve.
	/// http://en.wikipedia.org/wiki/B%C3%A9zier_curve#Cubic_B.C3.A9zier_curves
	/// </summary>
	public class Bezier3<TVector> : IBezier<TVector>
		where TVector : IVector<TVector>
	{
		private readonly TVector start, end;
		private readonly TVector control1, control2;

		public Bezier3(TVector start, TVector end, TVector control1, TVector control2)
		{
			this.start = start;
			this.end = end;
			this.control1 = control1;
			this.control2 = control2;
		}

		/// <summary>
		/// Uses the derivative 3(1−t)²(c1−s) + 6(1−t)t(c2−c1) + 3t²(e−c2). The factor (1−t) is
		/// folded into b, then b is scaled by t.
		/// </summary>
		public TVector CalculateTangent(float t)
		{
			var mt = 1.0f - t;
			var mt2 = mt * mt;
			var t2 = t * t;

			var a = control1.Subtract(this.start).Scale(3);
			var b = control2.Subtract(this.control1).Scale(6).Scale(mt);
			var c = end.Subtract(this.control2).Scale(3);

			var curve = a.Scale(mt2).Add(b.Scale(t)).Add(c.Scale(t2));

			return curve.Normalize();
		}

		/// <summary>
		/// Uses the Bernstein form (1−t)³s + 3(1−t)²t·c1 + 3(1−t)t²·c2 + t³e. Each term gets its
		/// remaining powers of t in the sum below.
		/// </summary>
		public TVector CalculatePoint(float t)
		{
			var mt = 1.0f - t;
			var mt2 = mt * mt;
			var mt3 = mt2 * mt;

			var t2 = t * t;
			var t3 = t2 * t;

			var a = this.start.Scale(mt3);
			var b = this.control1.Scale(3).Scale(mt2);
			var c = this.control2.Scale(3).Scale(mt);
			var d = this.end;

			var sum = a.Add(b.Scale(t)).Add(c.Scale(t2)).Add(d.Scale(t3));

			return sum;
		}

		public BoundingBoxN<TVector> GetBounds()
		{
			// A cubic lies inside the convex hull of its control points, so a box over all four
			// points contains the curve.
			return BoundingBoxN.FromPoints(EnumerableExtensions.Enumerate(this.start, this.control1, this.control2, this.end));
		}

		public Tuple<IBezier<TVector>, IBezier<TVector>> Subdivide(float t, float overlap)
		{
			// NBezier works on points in curve order, and each returned half is then reordered
			// into this constructor's argument order.
			var subs = NBezier<TVector>.Subdivide(new[] { this.start, this.control1, this.control2, this.end }, t, overlap);
			return new Tuple<IBezier<TVector>, IBezier<TVector>>(new Bezier3<TVector>(subs.Item1[0], subs.Item1[3], subs.Item1[1], subs.Item1[2]), new Bezier3<TVector>(subs.Item2[0], subs.Item2[3], subs.Item2[1], subs.Item2[2]));
		}

		public int ControlPointsCount
		{
			get { return 4; }
		}

		public IEnumerable<TVector> GetControlPoints()
		{
			yield return this.start;
			yield return this.control1;
			yield return this.control2;
			yield return this.end;
		}
	}
}
