/*
 * Geometry on areas made of closed loops of Bézier segments: point containment, area intersection,
 * loop splitting, inversion, transformation, and a search for a move that separates two areas.
 * Contains casts a ray from the point and uses the parity of hits on the nearest loop together
 * with that loop's orientation. Intersection builds a ring of vertices and edges for each area and
 * splits both rings where they cross, binding the paired crossing vertices. It then marks each
 * edge inside or outside the other area using Contains and walks the inside edges, switching rings
 * at bound vertices. CalculateIntersectionAvoidDirection repeatedly calls Intersection on shifted
 * copies. Graph inconsistencies raise UnprocessableShapeException, which Intersection rethrows as
 * FindAreaIntersectionException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alpha;

namespace GalmeRel.Shapes2 {
    public static class AreaExtensions {
        /// <summary>
        /// Returns a displacement for movingArea that clears staticArea, or a zero vector when they
        /// do not intersect or their bounds give no avoid vector. The bounding-box avoid vector is
        /// the first candidate. Directions are then tried around it, and each direction that clears
        /// is shortened by bisection.
        /// </summary>
        public static Float2 CalculateIntersectionAvoidDirection(this Area<Float2> movingArea, Area<Float2> staticArea, float epsilon) {
            if (!movingArea.Intersection(staticArea, epsilon).Any()) {
                return new Float2(0, 0);
            }

            var movingAreaBounds = movingArea.GetBounds();
            var staticAreaBounds = staticArea.GetBounds();

            var movingAreaCenter = movingAreaBounds.GetCenter();
            var staticAreaCenter = staticAreaBounds.GetCenter();
            var boxesIntersection = movingAreaBounds.CalculateIntersectionAvoidDirection(staticAreaBounds);
            var avoidDirection = boxesIntersection;

            if (MathF.EpsilonEquals(boxesIntersection.LengthSquared(), 0f, epsilon)) {
                return new Float2(0f);
            }

            var boxesIntersectionAngle = boxesIntersection.GetPolarAngle();
            var knownAvoidDirectionDistance = boxesIntersection.Length();
            var centersAngle = staticAreaCenter.Subtract(movingAreaCenter).GetPolarAngle();
            // The search range spans from the smaller to the larger of the two angles, widened by
            // π/2 on each side. Example: center angle 0 and box angle 1 give a range of about
            // -1.571 to 2.571 radians.
            var avoidDirectionSearchMinAngle = Math.Min(centersAngle, boxesIntersectionAngle) - 1.5707964f;
            var avoidDirectionSearchMaxAngle = Math.Max(centersAngle, boxesIntersectionAngle) + 1.5707964f;

            // Every angle in the range, in steps of 0.06981317 radians (4 degrees), is queued.
            // Take drains the box one angle at a time until it is empty, so every angle is tried
            // exactly once.
            var rb = new RandomBox<float>();
            for (var angle = avoidDirectionSearchMinAngle; angle <= avoidDirectionSearchMaxAngle; angle += 0.06981317f) {
                rb.Put(angle);
            }

            while (!rb.IsEmpty) {
                var angle = rb.Take();
                var direction = Float2.FromPolarCoordinates(angle, 1);
                // A direction is tested at the current best distance first, so it is considered
                // only if it clears at least as well as the distance already known.
                var movedArea = movingArea.Transform(float2 => float2.Add(direction * knownAvoidDirectionDistance));
                var intersections = movedArea.Intersection(staticArea, epsilon).ToArray();

                if (intersections.Length == 0) {
                    Func<float, bool> isMovedAreaIntersectWithStaticAreaBsFunc = null;
                    // The delegate reassigns the captured movedArea and intersections on each
                    // call. It reports whether shifting by delta along this direction leaves no
                    // intersection.
                    isMovedAreaIntersectWithStaticAreaBsFunc = delta => {
                        var movementDirection = direction * delta;
                        movedArea = movingArea.Transform(float2 => float2.Add(movementDirection));
                        intersections = movedArea.Intersection(staticArea, epsilon).ToArray();
                        return intersections.Length == 0;
                    };

                    // The bisection result becomes the trial length for all remaining angles, and
                    // avoidDirection keeps the last direction that passed.
                    knownAvoidDirectionDistance = BisectionHelper.BinarySearchOpen(isMovedAreaIntersectWithStaticAreaBsFunc,
                        knownAvoidDirectionDistance,
                        -knownAvoidDirectionDistance / 10,
                        epsilon);

                    avoidDirection = direction * knownAvoidDirectionDistance;
                }
            }

            return avoidDirection;
        }

        /// <summary>
        /// One crossing of the containment ray: the loop orientation, the distance from the query
        /// point, and the hit point.
        /// </summary>
        private class RayHit {
            public readonly float Distance;
            public readonly bool IsCcw;
            public readonly Float2 Point;

            public RayHit(bool isCcw, float distance, Float2 point) {
                IsCcw = isCcw;
                Distance = distance;
                Point = point;
            }
        }

        /// <summary>
        /// Ray-casting test starting with a +X ray. If any segment runs parallel to the ray, or a
        /// hit lands within epsilon of a segment end that is not the query point itself, a random
        /// direction is chosen and every loop is rescanned. Hits on shared ends would otherwise be
        /// counted twice or missed.
        /// </summary>
        public static bool Contains(this Area<Float2> area, Float2 point, float epsilon) {
            Ray<Float2> ray = new Ray<Float2>(point, new Float2(1, 0).Normalize());

            List<KeyValuePair<IEnumerable<IBezier<Float2>>, List<RayHit>>> shapesWithHits;
            bool restart;
            do {
                restart = false;
                shapesWithHits = new List<KeyValuePair<IEnumerable<IBezier<Float2>>, List<RayHit>>>();
                // Split throws InvalidOperationException if the segments do not close into loops.
                foreach (var shape in area.GetSegments().Split(epsilon)) {
                    var isShapeCcw = shape.IsCcw();

                    var intersections = new List<RayHit>();
                    foreach (var bezier in shape) {
                        var direction = bezier.GetDirection();
                        if (direction.EpsilonEquals(ray.Direction, epsilon)) {
                            ray = new Ray<Float2>(point, Float2.MakeRandom().Normalize());
                            restart = true;
                            break;
                        }

                        foreach (var r in bezier.FindIntersections(ray, epsilon)) {
                            var p = r.CalculatePoint();
                            var start = bezier.GetControlPoints().First();
                            var end = bezier.GetControlPoints().Last();
                            var distanceToStart = p.DistanceTo(start);
                            var distanceToEnd = p.DistanceTo(end);
                            if ((distanceToStart < epsilon && !point.EpsilonEquals(start, epsilon)) ||
                                (distanceToEnd < epsilon && !point.EpsilonEquals(end, epsilon))) {
                                ray = new Ray<Float2>(point, Float2.MakeRandom().Normalize());
                                restart = true;
                                break;
                            }

                            var hit = new RayHit(isShapeCcw, p.DistanceTo(point), p);
                            intersections.Add(hit);
                        }

                        if (restart) {
                            break;
                        }
                    }

                    if (restart) {
                        break;
                    }

                    shapesWithHits.Add(new KeyValuePair<IEnumerable<IBezier<Float2>>, List<RayHit>>(shape, intersections));
                }
            } while (restart);

            // Reached only when the area yields no loops, in which case the orientation of all
            // segments decides the answer.
            if (!shapesWithHits.Any()) {
                return area.GetSegments().IsCcw();
            }
            
            // With one loop, its hit count is used directly. With several, the loop whose nearest
            // point lies closest to the query point wins, and only that loop's hits are counted.
            var shapeWithClosestIntersection = shapesWithHits.First();
            var currentShape = shapeWithClosestIntersection.Key;
            var currentDistance = float.PositiveInfinity;
            var intersectionCount = shapesWithHits.First().Value.Count;
            if (shapesWithHits.Count > 1) {
                foreach (var kvp in shapesWithHits) {
                    var nearestPoint = kvp.Key.FindNearestPoint(point, epsilon);
                    var distance = nearestPoint.DistanceTo(point);
                    if (distance < currentDistance) {
                        currentDistance = distance;
                        currentShape = kvp.Key;
                        intersectionCount = kvp.Value.Count;
                    }
                }
            }

            var isIntersectionCountOdd = intersectionCount % 2 != 0;
            // A loop reported as CCW counts an even number of crossings as containing the point,
            // while the other orientation counts an odd number. Example: 1 hit on a CCW loop
            // returns false.
            var isPointInsideCcw = currentShape.IsCcw() ? !isIntersectionCountOdd : isIntersectionCountOdd;

            return isPointInsideCcw;
        }

        /// <summary>
        /// Node of the ring built by Intersection. NextEdge and PreviousEdge link it into its own
        /// area's ring. BoundVertex links a crossing vertex to its twin on the other area's ring.
        /// IsOriginalVertex marks segment start points, and IsThis marks which area it came from.
        /// </summary>
        private class Vertex {
            public Vertex BoundVertex;
            public bool IsOriginalVertex;
            public bool IsThis;
            public IBezier<Float2> NextBezier;
            public Edge NextEdge;
            public Float2 Point;
            public Edge PreviousEdge;

            public Vertex Next {
                get { return NextEdge.End; }
            }

            /// <summary>
            /// Chooses the step for walking an intersection region. An unbound vertex, or a bound
            /// vertex whose own next edge lies inside the other area, continues on its own ring.
            /// Otherwise the walk jumps to the next edge of the bound twin on the other ring.
            /// </summary>
            public Alpha.Tuple<Vertex, Edge> GetIntersectingNext() {
                if (BoundVertex == null) {
                    return Alpha.Tuple.Create(NextEdge.End, NextEdge);
                }

                if (NextEdge.IsInsideAnother) {
                    return Alpha.Tuple.Create(NextEdge.End, NextEdge);
                }

                return Alpha.Tuple.Create(BoundVertex.NextEdge.End, BoundVertex.NextEdge);
            }

            /// <summary>
            /// Merges the two edges around this vertex into one edge and relinks the neighbors to
            /// it. This is only allowed when both edges belong to the same segment and share the
            /// same inside flag, so the merged edge is still one sub-range of one Bézier with a
            /// single classification.
            /// </summary>
            public void Remove() {
                if (PreviousEdge.IsInsideAnother != NextEdge.IsInsideAnother) {
                    throw new UnprocessableShapeException();
                }

                if (!ReferenceEquals(PreviousEdge.OwnerBezier, NextEdge.OwnerBezier)) {
                    throw new UnprocessableShapeException();
                }

                var newEdge = new Edge {
                    Start = PreviousEdge.Start,
                    StartT = PreviousEdge.StartT,
                    End = NextEdge.End,
                    EndT = NextEdge.EndT,
                    OwnerBezier = PreviousEdge.OwnerBezier,
                    IsInsideAnother = PreviousEdge.IsInsideAnother
                };

                PreviousEdge.Start.NextEdge = newEdge;
                NextEdge.End.PreviousEdge = newEdge;
            }

            public override string ToString() {
                if (BoundVertex != null) {
                    return Point + ". bound.";
                }

                return Point.ToString();
            }
        }

        /// <summary>
        /// Builds the crossing graph and walks each inside region once. processedPoints collects
        /// every point a walk visits, so a region is not emitted again when the cycle reaches
        /// another of its vertices. The result is empty when no edge of this area lies inside the
        /// other.
        /// </summary>
        public static IEnumerable<Area<Float2>> Intersection(this Area<Float2> thisArea, Area<Float2> otherArea,
            float epsilon) {
            try {
                var firstVertex = WhileIntersection(thisArea, otherArea, epsilon);
                ValidateThisVertices(firstVertex);

                var processedPoints = new PointSet<Float2>(epsilon);
                var result = new List<Area<Float2>>();
                firstVertex.Cycle(vertex => {
                    if (vertex.NextEdge.IsInsideAnother && !processedPoints.Contains(vertex.Point)) {
                        // WalkExt is lazy, so the points are recorded while the Area constructor
                        // enumerates the edges, before the cycle moves to the next vertex.
                        result.Add(new Area<Float2>(vertex.WalkExt(processedPoints.AddPoint).Select(edge => edge.GetBezier())));
                    }
                });

                return result;
            }
            catch (UnprocessableShapeException e) {
                throw new FindAreaIntersectionException<Float2>(epsilon, e, thisArea, otherArea);
            }
        }

        /// <summary>
        /// Flips orientation: each closed loop is emitted with its segments in reverse order and
        /// each segment inverted by BezierTools.Invert. Loops keep their relative order.
        /// </summary>
        public static IEnumerable<IBezier<TVector>> Invert<TVector>(this IEnumerable<IBezier<TVector>> shapes, float epsilon)
            where TVector : IVector<TVector>, IEpsilonEquatable<TVector, float> {
            foreach (var shape in shapes.Split(epsilon)) {
                foreach (var bezier in shape.Reverse()) {
                    yield return BezierTools.Invert(bezier);
                }
            }
        }

        /// <summary>
        /// Groups consecutive segments into loops, ending a loop when a segment's end point equals,
        /// within epsilon, the start of the first segment in that loop. Empty input yields nothing.
        /// Because the method is lazy, the unclosed-shape exception surfaces only after the earlier
        /// loops have been consumed.
        /// </summary>
        public static IEnumerable<IEnumerable<IBezier<TVector>>> Split<TVector>(this IEnumerable<IBezier<TVector>> shape, float epsilon)
            where TVector : IVector<TVector>, IEpsilonEquatable<TVector, float> {
            var startPoint = default(TVector);
            var hasStartPoint = false;
            var currentShape = new List<IBezier<TVector>>();
            foreach (var bezier in shape) {
                if (!hasStartPoint) {
                    hasStartPoint = true;
                    startPoint = BezierTools.GetStartPoint(bezier);
                }

                currentShape.Add(bezier);
                var endPoint = BezierTools.GetEndPoint(bezier);
                if (endPoint.EpsilonEquals(startPoint, epsilon)) {
                    yield return currentShape;
                    currentShape = new List<IBezier<TVector>>();
                    hasStartPoint = false;
                }
            }

            if (hasStartPoint) {
                throw new InvalidOperationException("Unclosed shape.");
            }
        }

        /// <summary>
        /// Builds a new area by applying the point function through BezierTools.Transform to every
        /// segment. Contains and Intersection work on the result, not on the input area.
        /// </summary>
        public static Area<TVector> Transform<TVector>(this Area<TVector> area, Func<TVector, TVector> transform)
            where TVector : IVector<TVector>, IEpsilonEquatable<TVector, float> {
            return new Area<TVector>(area.GetSegments().Select(t => BezierTools.Transform(t, transform)));
        }

        /// <summary>
        /// A piece of OwnerBezier between parameters StartT and EndT, joining the Start and End
        /// vertices.
        /// </summary>
        private class Edge {
            public Vertex End;
            public float EndT;
            public bool IsInsideAnother;
            public IBezier<Float2> OwnerBezier;
            public Vertex Start;
            public float StartT;

            public IBezier<Float2> GetBezier() {
                // After cutting at StartT, the remaining curve maps [StartT, 1] onto [0, 1], so
                // EndT is rescaled. Example: StartT 0.2 and EndT 0.6 give t2 = 0.4 / 0.8 = 0.5.
                var t2 = (EndT - StartT) / (1 - StartT);
                var r2 = OwnerBezier.Subdivide(StartT, 0).Item2;
                r2 = r2.Subdivide(t2, 0).Item1;

                return r2;
            }

            public Float2 GetMiddlePoint() {
                var t = MathF.Lerp(StartT, EndT, 0.5f);
                return OwnerBezier.CalculatePoint(t);
            }

            /// <summary>
            /// Inserts a new vertex at parameter t, replacing this edge with two edges that share
            /// the vertex. t must lie within [StartT, EndT]. The new edges keep IsInsideAnother
            /// false until GetInsideOutsideInfo sets it.
            /// </summary>
            public Vertex Split(float t, bool isThis) {
                if (t < StartT || t > EndT) {
                    throw new UnprocessableShapeException();
                }

                var vertex = new Vertex {
                    IsThis = isThis,
                    NextBezier = OwnerBezier,
                    Point = OwnerBezier.CalculatePoint(t)
                };
                var edge1 = new Edge {
                    Start = Start,
                    StartT = StartT,
                    End = vertex,
                    EndT = t,
                    OwnerBezier = OwnerBezier
                };
                var edge2 = new Edge {
                    Start = vertex,
                    StartT = t,
                    End = End,
                    EndT = EndT,
                    OwnerBezier = OwnerBezier
                };
                vertex.PreviousEdge = edge1;
                vertex.NextEdge = edge2;
                Start.NextEdge = edge1;
                End.PreviousEdge = edge2;
                return vertex;
            }

            public override string ToString() {
                return Start + " : " + End;
            }
        }

        /// <summary>
        /// Builds both rings and splits them at every crossing of segment pairs, checking crossings
        /// at epsilon / 4. A crossing that lands on an existing segment start reuses that vertex
        /// instead of splitting. A pair is bound only if neither vertex is already bound. After
        /// classifying every edge, crossings where the inside flag does not change are unbound and,
        /// unless they are segment starts, removed. Returns a vertex of this area's ring that is
        /// still linked.
        /// </summary>
        private static Vertex WhileIntersection(Area<Float2> a, Area<Float2> b, float epsilon) {
            var thisVertices = CreateVertices(a.GetSegments(), true, b, epsilon).ToArray();
            var otherVertices = CreateVertices(b.GetSegments(), false, a, epsilon).ToArray();

            foreach (var thisVertex in thisVertices) {
                foreach (var otherVertex in otherVertices) {
                    var ip = thisVertex.NextBezier.FindIntersections(otherVertex.NextBezier, epsilon / 4);
                    foreach (var intersection in ip) {
                        intersection.AssertEpsilon(epsilon / 4);
                        var p = intersection.CalculatePoint();
                        Vertex v1;
                        FindExactVertex(thisVertex, p, epsilon, out v1);
                        Vertex v2;
                        FindExactVertex(otherVertex, p, epsilon, out v2);

                        if (v1 == null || v1.BoundVertex == null) {
                            if (v2 == null || v2.BoundVertex == null) {
                                if (v1 == null) {
                                    v1 = SplitAt(thisVertex, intersection.T1, true);
                                }

                                if (v2 == null) {
                                    v2 = SplitAt(otherVertex, intersection.T2, false);
                                }

                                v1.BoundVertex = v2;
                                v2.BoundVertex = v1;
                                ValidateThisVertices(thisVertex);
                                ValidateThisVertices(otherVertex);
                            }
                        }
                    }
                }
            }

            ValidateThisVertices(thisVertices.First());
            ValidateThisVertices(otherVertices.First());

            thisVertices[0].Count();
            otherVertices[0].Count();
            GetInsideOutsideInfo(thisVertices.First(), b, epsilon);
            GetInsideOutsideInfo(otherVertices.First(), a, epsilon);
            var verticesToRemove = new List<Vertex>();
            // A bound vertex whose edges on both sides share the same inside flag is a touch, not
            // a crossing, and would send the walk onto the wrong ring. Its twin is removed only if
            // the twin is a touch too.
            Action<Vertex> unbindVertex = vertex => {
                if (vertex.BoundVertex != null && vertex.NextEdge.IsInsideAnother == vertex.PreviousEdge.IsInsideAnother) {
                    var bound = vertex.BoundVertex;
                    bound.BoundVertex = null;
                    vertex.BoundVertex = null;

                    if (!bound.IsOriginalVertex && bound.NextEdge.IsInsideAnother == bound.PreviousEdge.IsInsideAnother) {
                        verticesToRemove.Add(bound);
                    }

                    if (!vertex.IsOriginalVertex) {
                        verticesToRemove.Add(vertex);
                    }
                }
            };
            thisVertices.First().Cycle(unbindVertex);
            otherVertices.First().Cycle(unbindVertex);
            thisVertices[0].Count();
            otherVertices[0].Count();
            foreach (var v in verticesToRemove) {
                v.Remove();
                ValidateThisVertices(thisVertices.First());
                ValidateThisVertices(otherVertices.First());
            }

            return thisVertices.First(t => !verticesToRemove.Contains(t));
        }

        /// <summary>
        /// Emits C# source text for a test that rebuilds both areas from their segments and asserts
        /// that their intersection has exactly one area.
        /// </summary>
        private static string ToIntersectionTestCode(Area<Float2> a, Area<Float2> b, float c) {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("[Test] public void SemiSyntheticIntersectionTest{1}() {{var epsilon = {0}f; var area1 = new Area<Float2>(", c, DateTime.Now.ToString("yyMMddhhmmss"));
            sb.Append(Bezier.ToCsharpConstruction(a.GetSegments()));
            sb.Append(");");
            sb.Append("var area2 = new Area<Float2>(");
            sb.Append(Bezier.ToCsharpConstruction(b.GetSegments()));
            sb.Append("); try{var intersection = area1.Intersection(area2, epsilon).ToArray(); Assert.AreEqual(1, intersection.Length);}catch(InvalidOperationException){Bezier2DRenderer.Render(area1, area2);throw;}}");
            return sb.ToString();
        }

        /// <summary>
        /// Signals that the vertex graph cannot be built consistently. Intersection converts it to
        /// FindAreaIntersectionException along with both input areas.
        /// </summary>
        private class UnprocessableShapeException : Exception {
            public UnprocessableShapeException() {}

            public UnprocessableShapeException(string message) : base(message) { }
        }

        /// <summary>
        /// Walks the ring by NextEdge and throws if a vertex repeats before the walk returns to
        /// firstVertex, if a vertex's PreviousEdge does not end at it, or if a split vertex has no
        /// bound twin.
        /// </summary>
        private static void ValidateThisVertices(Vertex firstVertex) {
            var visitedVertices = new HashSet<Vertex>(ReferenceEqualityComparer<Vertex>.Instance);

            var activeVertex = firstVertex;
            do {
                if (visitedVertices.Contains(activeVertex)) {
                    throw new UnprocessableShapeException("Vertex already processed.");
                }

                visitedVertices.Add(activeVertex);
                if (!ReferenceEquals(activeVertex.PreviousEdge.End, activeVertex)) {
                    throw new UnprocessableShapeException("Invalid link.");
                }

                activeVertex = activeVertex.NextEdge.End;
                if (!activeVertex.IsOriginalVertex) {
                    if (activeVertex.BoundVertex == null) {
                        throw new UnprocessableShapeException();
                    }
                }
            } while (!ReferenceEquals(firstVertex, activeVertex));
        }

        private static int Count(this Vertex firstVertex) {
            var result = 0;
            firstVertex.Cycle(vertex => result++);
            return result;
        }

        /// <summary>
        /// Starts at the segment's original vertex and skips edges that end before t, staying
        /// within that segment's own edges. Example: with the segment already split at 0.3, t = 0.7
        /// skips [0, 0.3] and splits [0.3, 1].
        /// </summary>
        private static Vertex SplitAt(this Vertex firstVertex, float t, bool isThis) {
            var edge = firstVertex.NextEdge;
            while (edge.EndT < t) {
                edge = edge.End.NextEdge;
                if (!ReferenceEquals(edge.OwnerBezier, firstVertex.NextBezier)) {
                    throw new UnprocessableShapeException();
                }
            }

            return edge.Split(t, isThis);
        }

        /// <summary>
        /// Takes the nearest point on each segment and keeps the one with the smallest squared
        /// distance to the query point.
        /// </summary>
        private static TVector FindNearestPoint<TVector>(this IEnumerable<IBezier<TVector>> shape, TVector point, float epsilon) where TVector : IVector<TVector> {
            return shape.Select(t => t.FindNearestPoint(point, epsilon)).Min2(v => v.DistanceToSquared(point));
        }

        /// <summary>
        /// Shoelace-style sum over the start points of consecutive segments, ignoring curvature.
        /// Example: start points (0,0), (1,0), (1,1), (0,1) give -2, so the result is true.
        /// </summary>
        private static bool IsCcw(this IEnumerable<IBezier<Float2>> shape) {
            var s = shape.Select(t => new Range<Float2>(t.CalculatePoint(0), t.CalculatePoint(1)));
            var p = new CircularLinkedList<Range<Float2>>(s);
            float total = 0;
            foreach (var node in p.Nodes) {
                var v1 = node.Item.Min;
                var v2 = node.Previous.Item.Min;
                total += (v1.X - v2.X) * (v1.Y + v2.Y);
            }

            return total < 0;
        }

        /// <summary>
        /// Makes one original vertex per segment at its first control point and links them in a
        /// ring whose edges each cover a whole segment, from 0 to 1.
        /// </summary>
        private static IEnumerable<Vertex> CreateVertices(IEnumerable<IBezier<Float2>> shape, bool isThis, Area<Float2> otherArea, float epsilon) {
            var bezierList = new CircularLinkedList<Vertex>();
            foreach (var bezier in shape) {
                var p = bezier.GetControlPoints().First();
                var thisVertex = new Vertex {
                    Point = p,
                    IsThis = isThis,
                    NextBezier = bezier,
                    IsOriginalVertex = true
                };
                bezierList.Add(thisVertex);
            }

            foreach (var node in bezierList.Nodes) {
                var vertex = node.Item;
                var nextVertex = node.Next.Item;
                var edge = new Edge {
                    Start = vertex,
                    StartT = 0,
                    OwnerBezier = vertex.NextBezier,
                    End = nextVertex,
                    EndT = 1
                };

                vertex.NextEdge = edge;
                nextVertex.PreviousEdge = edge;
            }

            ValidateThisVertices(bezierList.First());

            return bezierList;
        }
        
        /// <summary>
        /// Each edge is classified by testing its parametric midpoint against the other area, so an
        /// edge is assumed not to cross the other boundary between its end vertices.
        /// </summary>
        private static void GetInsideOutsideInfo(Vertex firstVertex, Area<Float2> b, float epsilon) {
            firstVertex.Cycle(vertex => {
                var middle = vertex.NextEdge.GetMiddlePoint();
                vertex.NextEdge.IsInsideAnother = b.Contains(middle, epsilon);
            });
        }

        /// <summary>
        /// Visits each vertex once, starting at firstVertex, and stops when NextEdge.End leads back
        /// to it. The links must form a closed ring or the loop does not end.
        /// </summary>
        private static void Cycle(this Vertex firstVertex, Action<Vertex> action) {
            var vertex = firstVertex;
            do {
                action(vertex);
                vertex = vertex.NextEdge.End;
            } while (!ReferenceEquals(firstVertex, vertex));
        }

        /// <summary>
        /// Lazily yields the edges of one region and reports each visited point. It throws if a
        /// step leaves the other area's interior, and it stops on returning to the start or to the
        /// start's bound twin.
        /// </summary>
        private static IEnumerable<Edge> WalkExt(this Vertex start, Action<Float2> onPointVisit) {
            var v = start;
            while (true) {
                onPointVisit(v.Point);
                var tuple = v.GetIntersectingNext();
                if (!tuple.Item2.IsInsideAnother) {
                    throw new UnprocessableShapeException();
                }

                yield return tuple.Item2;
                v = tuple.Item1;
                if (ReferenceEquals(v, start) || ReferenceEquals(v, start.BoundVertex)) {
                    yield break;
                }
            }
        }

        /// <summary>
        /// Sets vertex to the single segment start within epsilon of point, or to null if there is
        /// none. Two matches throw, because the crossing could not be assigned to one corner.
        /// </summary>
        private static void FindExactVertex(Vertex firstVertex, Float2 point, float epsilon, out Vertex vertex) {
            vertex = null;
            var origVertex = firstVertex;
            var item = origVertex;
            do {
                if (item.Point.EpsilonEquals(point, epsilon) && item.IsOriginalVertex) {
                    if (vertex != null) {
                        throw new UnprocessableShapeException();
                    }
                    vertex = item;
                }

                item = item.NextEdge.End;
            } while (!ReferenceEquals(origVertex, item));
        }
    }
}
