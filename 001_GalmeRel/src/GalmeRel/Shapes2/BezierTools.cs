/*
 * Works on IBezier curves: compares two curves, finds where a curve meets another curve or a ray,
 * finds the curve point nearest a given point, and cuts a curve into straight chords. The
 * intersection searches and Linearize split pieces at their middle with Subdivide, track each
 * piece's parameter range on the starting curve, and stop on a piece once GetMaxExtent of its
 * bounds is small against epsilon. Raw search parameters pass through EliminateClose before they
 * are wrapped as result objects.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Alpha;
using Math = Alpha.MathF;

namespace GalmeRel.Shapes2
{
	public static class BezierTools
	{
		/// <summary>
		/// Chord of one sub-curve: Start and End are its outer control points, and StartT to EndT
		/// is its span in the parameter of the curve given to Linearize.
		/// </summary>
		public struct BezierLinearizedSegment<TVector>
		{
			public readonly float StartT;
			public readonly float EndT;
			public readonly TVector Start;
			public readonly TVector End;

			public BezierLinearizedSegment(float startT, float endT, TVector start, TVector end)
			{
				StartT = startT;
				EndT = endT;
				Start = start;
				End = end;
			}
		}

		/// <summary>
		/// Deepest recursion level reached so far, shared by all calls; only the ray search raises
		/// it, as FindIntersectionParameters is entered at depth 0 and loops over a queue instead
		/// of recursing.
		/// </summary>
		public static int MaxDepth;

		/// <summary>
		/// Yields each curve's point at t = 0 lazily; the last curve's end point is not included.
		/// </summary>
		public static IEnumerable<TVector> EnumerateVertices<TVector>(this IEnumerable<IBezier<TVector>> beziers)
			where TVector : IVector<TVector>
		{
			return beziers.Select(bezier => bezier.GetStartPoint());
		}

		public static bool AreSame<TVector>(IBezier<TVector> bezier1, IBezier<TVector> bezier2, float epsilon)
			where TVector : IVector<TVector>, IEpsilonEquatable<TVector, float>
		{
			var points1 = bezier1.GetControlPoints().ToArray();
			var points2 = bezier2.GetControlPoints().ToArray();
			// With equal control-point counts, corresponding points must match within epsilon, so
			// a curve and its reverse count as different; unequal counts fall through to sampling.
			if (points1.Length == points2.Length)
			{
				for (int pi = 0; pi < points1.Length; pi++)
				{
					if (!points1[pi].EpsilonEquals(points2[pi], epsilon))
						return false;
				}
				return true;
			}

			// Both curves are walked with parameter step epsilon, so epsilon 0.01 gives about 100
			// samples each. When the points drift apart, one parameter is pulled back to its
			// previous value so that curve waits a step. If neither pulled-back point matches, the
			// curves differ, and once either parameter passes 1 they match.
			var step = epsilon;
			var t1 = 0f;
			var lastT1 = 0f;
			var t2 = 0f;
			var lastT2 = 0f;
			while (t1 <= 1f && t2 <= 1f)
			{
				var point1 = bezier1.CalculatePoint(t1);
				if (!point1.EpsilonEquals(bezier2.CalculatePoint(t2), epsilon))
				{
					if (point1.EpsilonEquals(bezier2.CalculatePoint(lastT2), epsilon))
						t2 = lastT2;
					else if (bezier1.CalculatePoint(lastT1).EpsilonEquals(bezier2.CalculatePoint(t2), epsilon))
						t1 = lastT1;
					else
						return false;
				}
				else
				{
					lastT1 = t1;
					t1 += step;

					lastT2 = t2;
					t2 += step;
				}
			}

			return true;
		}

		public static IEnumerable<BezierIntersection<TVector>> FindIntersections<TVector>(this IBezier<TVector> bezier1, IBezier<TVector> bezier2, float epsilon)
			where TVector : IVector<TVector>, IEpsilonEquatable<TVector, float>
		{
			if (AreSame(bezier1, bezier2, epsilon))
				return Enumerable.Empty<BezierIntersection<TVector>>();

			// Both ranges start at 0 to 1. Hits are thinned by EliminateClose on their point on
			// bezier1 with tolerance 2 * epsilon, as neighbouring piece pairs at one crossing can
			// each report it.
			return FindIntersectionParameters(
					bezier1,
					bezier2,
					epsilon,
					new Range<float>(0f, 1f),
					new Range<float>(0f, 1f),
					0)
				.ToArray()
				.EliminateClose(intersection => bezier1.CalculatePoint(intersection.Item1), epsilon * 2f)
				.Select(t => new BezierIntersection<TVector>(bezier1, bezier2, t.Item1, t.Item2));
		}

		public static IEnumerable<RayIntersection<TVector>> FindIntersections<TVector>(this IBezier<TVector> bezier, Ray<TVector> ray, float epsilon)
			where TVector : IVector<TVector>, IEpsilonEquatable<TVector, float>
		{
			// ToArray forces the lazy search. Overlapping halves can yield one crossing twice,
			// hence the thinning by point with tolerance 2 * epsilon.
			var intersections = FindRayIntersectionParameters(
					bezier,
					ray,
					epsilon,
					new Range<float>(0f, 1f),
					0)
				.ToArray();

			return intersections
				.EliminateClose(bezier.CalculatePoint, epsilon*2f)
				.Select(t => new RayIntersection<TVector>(t, bezier));
		}

		public static TVector FindNearestPoint<TVector>(this IBezier<TVector> bezier, TVector point,
			float epsilon) where TVector : IVector<TVector>
		{
			// Ten samples per control point: a cubic's 4 points give 40 samples at step 1/39, from
			// t = 0 to about 1. Distances are squared, so the tolerance passed on is squared too.
			var count = bezier.ControlPointsCount*10;
			var step = 1f/(count - 1);

			var lut = new LutEntry<TVector>[count];
			var t = 0f;
			for (int i = 0; i < count; i++)
			{
				lut[i] = new LutEntry<TVector>
				{
					Point = bezier.CalculatePoint(t),
					T = t
				};

				lut[i].Distance = lut[i].Point.DistanceToSquared(point);

				t += step;
			}

			var startLutEntry = lut.Min2(pt => pt.Distance);

			return RefineNearestPoint(bezier,
				point,
				startLutEntry.T,
				startLutEntry.Distance,
				step,
				epsilon*epsilon).Point;
		}

		/// <summary>
		/// Unit vector from the first to the last control point: the chord direction, not the
		/// tangent anywhere on the curve.
		/// </summary>
		public static TVector GetDirection<TVector>(this IBezier<TVector> bezier) where TVector : IVector<TVector>
		{
			var controlPoints = bezier.GetControlPoints();
			var lastPoint = controlPoints.Last();
			return lastPoint.Subtract(controlPoints.First()).Normalize();
		}

		public static TVector GetEndPoint<TVector>(this IBezier<TVector> bezier) where TVector : IVector<TVector>
		{
			return bezier.CalculatePoint(1f);
		}

		public static TVector GetStartPoint<TVector>(this IBezier<TVector> bezier) where TVector : IVector<TVector>
		{
			return bezier.CalculatePoint(0f);
		}

		/// <summary>
		/// Reversed control points trace the same curve backwards: the result's point at t is the
		/// input's point at 1 − t.
		/// </summary>
		public static IBezier<TVector> Invert<TVector>(this IBezier<TVector> bezier) where TVector : IVector<TVector>
		{
			return Bezier.Make(bezier.GetControlPoints().Reverse());
		}

		/// <summary>
		/// Maps only the control points, which matches mapping every point of the curve just for
		/// affine transforms.
		/// </summary>
		public static IBezier<TVector> Transform<TVector>(this IBezier<TVector> bezier, Func<TVector, TVector> transform) where TVector : IVector<TVector>
		{
			return Bezier.Make(bezier.GetControlPoints().Select(transform));
		}

		private class LinearizationNode<TVector>
			where TVector : IVector<TVector>
		{
			public BezierLinearizedSegment<TVector> Segment;
			public IBezier<TVector> Bezier;
		}

		private static Tuple<LinearizationNode<TVector>, LinearizationNode<TVector>> SplitInHalf<TVector>(LinearizationNode<TVector> node)
			where TVector : IVector<TVector>
		{
			var halves = node.Bezier.Subdivide(0.5f, 0f);
			// The split parameter is the middle of the node's span, e.g. span 0.5 to 1 gives
			// children 0.5 to 0.75 and 0.75 to 1. The shared chord end is the sub-curve's own
			// point at local t = 0.5.
			var t = Math.Lerp(node.Segment.StartT, node.Segment.EndT, 0.5f);
			var midPoint = node.Bezier.CalculatePoint(0.5f);
			var nodeEdges = node.Bezier.GetControlPoints().FirstLast();
			var seg1 = new LinearizationNode<TVector>
			{
				Bezier = halves.Item1,
				Segment = new BezierLinearizedSegment<TVector>(node.Segment.StartT, t, nodeEdges.Item1, midPoint)
			};
			var seg2 = new LinearizationNode<TVector>
			{
				Bezier = halves.Item2,
				Segment = new BezierLinearizedSegment<TVector>(t, node.Segment.EndT, midPoint, nodeEdges.Item2)
			};

			return new Tuple<LinearizationNode<TVector>, LinearizationNode<TVector>>(seg1, seg2);
		}

		/// <summary>
		/// Chords come back in list order, not sorted by StartT, since halves are appended at the
		/// end. Pieces with two or fewer control points are lines and are never split.
		/// </summary>
		public static IEnumerable<BezierLinearizedSegment<TVector>> Linearize<TVector>(this IBezier<TVector> bezier,
			float epsilon) where TVector : IVector<TVector>
		{
			var list = new List<LinearizationNode<TVector>>();

			list.Add(new LinearizationNode<TVector>
			{
				Bezier = bezier,
				Segment = new BezierLinearizedSegment<TVector>(0f, 1f, bezier.GetControlPoints().First(), bezier.GetControlPoints().Last())
			});

			while (true)
			{
				var divided = false;
				for (var i = 0; i < list.Count; i++)
				{
					var node = list[i];
					if (node.Bezier.ControlPointsCount <= 2)
						continue;

					// Splitting follows the size of the bounds, not flatness, so even a straight
					// piece with more than two control points is split until GetMaxExtent is at
					// most epsilon.
					if (node.Bezier.GetBounds().GetMaxExtent() > epsilon)
					{
						divided = true;
						list.RemoveAt(i);

						var subTwo = SplitInHalf(node);
						list.Add(subTwo.Item1);
						list.Add(subTwo.Item2);
						// Stepping i back re-examines the entry that slid into slot i. The
						// appended halves are reached later in this same pass because the loop
						// re-reads list.Count, and passes repeat until one splits nothing.
						i--;
					}
				}

				if (!divided)
					break;
			}

			return list.Select(t => t.Segment);
		}

		private static IEnumerable<float> FindRayIntersectionParameters<TVector>(
			IBezier<TVector> bezier,
			Ray<TVector> ray,
			float epsilon,
			Range<float> t1,
			int depth)
			where TVector : IVector<TVector>
		{
			if (depth > MaxDepth)
				MaxDepth = depth;

			var boundingBox = bezier.GetBounds();
			if (!Intersect.Intersects(ray, boundingBox))
				yield break;

			// A piece under epsilon reports the middle of its range: 0.25 to 0.3 yields 0.275.
			if (boundingBox.GetMaxExtent() < epsilon)
			{
				yield return (t1.Max - t1.Min)/2f + t1.Min;
				yield break;
			}

			const float k = 0.5f;
			var dived = bezier.Subdivide(k, epsilon);
			// Halves overlap by epsilon in both the curve split and the ranges: range 0 to 1 with
			// epsilon 0.01 gives 0 to 0.51 and 0.49 to 1, so a crossing at the split lies inside
			// both.
			var t1_1 = new Range<float>(t1.Min, Math.Lerp(t1.Min, t1.Max, (k + epsilon)));
			var t1_2 = new Range<float>(Math.Lerp(t1.Min, t1.Max, (k - epsilon)), t1.Max);

			var checkFirst = FindRayIntersectionParameters(
				dived.Item1,
				ray,
				epsilon,
				t1_1,
				depth + 1);

			var checkSecond = FindRayIntersectionParameters(
				dived.Item2,
				ray,
				epsilon,
				t1_2,
				depth + 1);

			foreach (var i in checkFirst)
				yield return i;

			foreach (var i0 in checkSecond)
				yield return i0;
		}

		/// <summary>
		/// Breadth-first over pairs of sub-curves, each tagged with its parameter range on its
		/// original curve; depth only feeds MaxDepth.
		/// </summary>
		private static List<Tuple<float, float>> FindIntersectionParameters<TVector>(IBezier<TVector> bezier1, IBezier<TVector> bezier2,
			float epsilon, Range<float> t1, Range<float> t2, int depth) where TVector : IVector<TVector>
		{
			if (depth > MaxDepth)
				MaxDepth = depth;

			var queue = new Queue<IntersectionFindParameters<TVector>>();
			var intersections = new List<Tuple<float, float>>();
			queue.Enqueue(new IntersectionFindParameters<TVector>
			{
				bezier1 = bezier1,
				bezier2 = bezier2,
				t1 = t1,
				t2 = t2
			});
			while (queue.Count != 0)
			{
				// Each unresolved overlapping pair adds four more, so over 20000 pending pairs
				// aborts with FindBeziersIntersectionException carrying epsilon and both curves.
				if (queue.Count > 20000)
				{
					throw new FindBeziersIntersectionException<TVector>(epsilon, bezier1, bezier2);
				}

				var parameters = queue.Dequeue();
				var b1 = parameters.bezier1;
				var b2 = parameters.bezier2;
				var t1_ = parameters.t1;
				var t2_ = parameters.t2;
				var boundingBox1 = b1.GetBounds();
				var boundingBox2 = b2.GetBounds();
				if (boundingBox1.Intersects(boundingBox2, 0f))
				{
					var max1Extent = boundingBox1.GetMaxExtent();
					var max2Extent = boundingBox2.GetMaxExtent();

					var tAverage = Tuple.Create(Math.Lerp(t1_.Min, t1_.Max, 0.5f), Math.Lerp(t2_.Min, t2_.Max, 0.5f));
					// Points come from the original curves, not from b1 and b2, because tAverage
					// is in the original curves' parameters.
					var point1 = bezier1.CalculatePoint(tAverage.Item1);
					var point2 = bezier2.CalculatePoint(tAverage.Item2);
					var distanceBetweenPoints = point1.DistanceTo(point2);
					// A hit needs both pieces under epsilon in size and their midpoints closer
					// than epsilon; otherwise the pair is split further, even when both pieces are
					// already small.
					if (max1Extent < epsilon && max2Extent < epsilon && distanceBetweenPoints < epsilon)
					{
						new BezierIntersection<TVector>(bezier1, bezier2, tAverage.Item1, tAverage.Item2).AssertEpsilon(
							epsilon);
						intersections.Add(tAverage);
					}
					else
					{
						// i and i0 are zero, so halves and ranges split exactly: 0.5 to 1 becomes
						// 0.5 to 0.75 and 0.75 to 1.
						var k = 0.5f;
						int i, i0;

						i = i0 = 0;

						var dived = b1.Subdivide(k, i);
						var dived2 = b2.Subdivide(k, i0);
						var t1_1 = new Range<float>(t1_.Min, Math.Lerp(t1_.Min, t1_.Max, (k + i)));
						var t1_2 = new Range<float>(Math.Lerp(t1_.Min, t1_.Max, (k - i)), t1_.Max);
						var t2_1 = new Range<float>(t2_.Min, Math.Lerp(t2_.Min, t2_.Max, (k + i0)));
						var t2_2 = new Range<float>(Math.Lerp(t2_.Min, t2_.Max, (k - i0)), t2_.Max);
						queue.Enqueue(new IntersectionFindParameters<TVector>
						{
							bezier1 = dived.Item1,
							bezier2 = dived2.Item1,
							t1 = t1_1,
							t2 = t2_1
						});

						queue.Enqueue(new IntersectionFindParameters<TVector>
						{
							bezier1 = dived.Item1,
							bezier2 = dived2.Item2,
							t1 = t1_1,
							t2 = t2_2
						});

						queue.Enqueue(new IntersectionFindParameters<TVector>
						{
							bezier1 = dived.Item2,
							bezier2 = dived2.Item1,
							t1 = t1_2,
							t2 = t2_1
						});

						queue.Enqueue(new IntersectionFindParameters<TVector>
						{
							bezier1 = dived.Item2,
							bezier2 = dived2.Item2,
							t1 = t1_2,
							t2 = t2_2
						});
					}
				}
			}

			return intersections;
		}

		private struct IntersectionFindParameters<TVector>
			where TVector : IVector<TVector>
		{
			public IBezier<TVector> bezier1, bezier2;
			public Range<float> t1, t2;
		}

		public class BezierIntersection<TVector>
			where TVector : IVector<TVector>
		{
			public readonly IBezier<TVector> Bezier1;
			public readonly IBezier<TVector> Bezier2;
			public readonly float T1;
			public readonly float T2;

			public BezierIntersection(IBezier<TVector> bezier1, IBezier<TVector> bezier2, float t1, float t2)
			{
				Bezier1 = bezier1;
				Bezier2 = bezier2;
				T1 = t1;
				T2 = t2;
			}

			public void AssertEpsilon(float epsilon)
			{
				if (Bezier1.CalculatePoint(T1).DistanceTo(Bezier2.CalculatePoint(T2)) > epsilon)
					throw new InvalidOperationException();
			}

			/// <summary>
			/// Halfway between the two curves' points, which lie under epsilon apart at a found
			/// crossing.
			/// </summary>
			public TVector CalculatePoint()
			{
				return Bezier1.CalculatePoint(T1).Lerp(Bezier2.CalculatePoint(T2), 0.5f);
			}
		}

		/// <summary>
		/// Holds only the curve parameter T; the position along the ray is not kept.
		/// </summary>
		public class RayIntersection<TVector>
			where TVector : IVector<TVector>
		{
			public readonly IBezier<TVector> Bezier;
			public readonly float T;

			public RayIntersection(float t, IBezier<TVector> bezier)
			{
				T = t;
				Bezier = bezier;
			}

			public TVector CalculatePoint()
			{
				return Bezier.CalculatePoint(T);
			}
		}

		/// <summary>
		/// Hill-climbs: probes knownT ± step and moves to a probe inside 0 to 1 that is closer,
		/// trying the lower side first; when neither is closer, it halves step. bestDistance is
		/// squared and only decreases.
		/// </summary>
		private static LutEntry<TVector> RefineNearestPoint<TVector>(IBezier<TVector> bezier, TVector point, float knownT,
			float bestDistance, float step, float epsilon) where TVector : IVector<TVector>
		{
			while (true)
			{
				var lowerT = knownT - step;
				var upperT = knownT + step;

				var lowerPoint = bezier.CalculatePoint(lowerT);
				var upperPoint = bezier.CalculatePoint(upperT);

				var lowerDistance = point.DistanceToSquared(lowerPoint);
				var upperDistance = point.DistanceToSquared(upperPoint);

				// It returns only once step is below epsilon and a neighbour's squared distance is
				// within epsilon of the best. Epsilon 0.01 in FindNearestPoint arrives here as
				// 0.0001, so a starting step of 1/39 is halved nine times before a return is
				// possible.
				if (step < epsilon)
				{
					if (Math.EpsilonEquals(lowerDistance, bestDistance, epsilon) || Math.EpsilonEquals(upperDistance, bestDistance, epsilon))
					{
						return new LutEntry<TVector>
						{
							Distance = bestDistance,
							Point = bezier.CalculatePoint(knownT),
							T = knownT
						};
					}
				}

				if (lowerT >= 0f && lowerDistance < bestDistance)
				{
					knownT = lowerT;
					bestDistance = lowerDistance;
				}
				else if (upperT <= 1f && upperDistance < bestDistance)
				{
					knownT = upperT;
					bestDistance = upperDistance;
				}
				else
				{
					step /= 2f;
				}
			}
		}

		private struct LutEntry<TVector>
		{
			public float Distance;
			public TVector Point;
			public float T;
		}
	}
}
