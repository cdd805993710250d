/*
 * Classifies the edges of an indexed triangle mesh and returns one flag set per triangle. It first
 * groups each triangle side with the other sides joining the same two vertices, matched by index
 * or, failing that, by position within 0.001. Sides left alone in their group are flagged as
 * Side1, Side2 or Side3 on their triangle. Then, for each shared side, the corners of the
 * neighbouring triangles that touch its endpoints gain Vertex flags, unless a side already flagged
 * on that triangle covers the corner.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalmeRel
{
    public static class MeshEdgeDetector
    {
        /// <summary>
        /// Two positions closer than this, as judged by Float3.EpsilonEquals, count as one point,
        /// so triangles that duplicate vertices along a seam still share an edge.
        /// </summary>
        private const float PointEqualityEpsilon = 0.001f;

        /// <summary>
        /// Widens the 16-bit indices into an int array and runs the int overload; every ushort fits
        /// in an int, so no value changes.
        /// </summary>
        public static TriangularMeshEdgeKind[] DetectForIndexedTriangularMesh(ushort[] indexes, Float3[] vertexes)
        {
            var intIndexes = new int[indexes.Length];

            for (int i = 0; i < indexes.Length; i++)
            {
                intIndexes[i] = indexes[i];
            }

            return DetectForIndexedTriangularMesh(intIndexes, vertexes);
        }

        public static TriangularMeshEdgeKind[] DetectForIndexedTriangularMesh(int[] indexes, Float3[] vertexes)
        {
            // Requires whole triangles, so a length of 7 fails the multiple-of-3 test; indices
            // past the end of vertexes are not checked here and throw when accessed.
            if (indexes == null || indexes.Length < 3 || indexes.Length % 3 != 0)
            {
                throw new System.ArgumentException("Value should not be null, the length should be greater or equal than 3 and base of 3.", "indexes");
            }

            if (vertexes == null || vertexes.Length < 3)
            {
                throw new System.ArgumentException("Value should not be null, the length should be greater or equal than 3.");
            }

            // Each inner list holds sides found to join the same two points; later sides are
            // compared only against a group's first entry.
            var allCommonEdgesGroups = new List<List<TriangularMeshEdgeInfo>>();

            var primitivesCount = indexes.Length / 3;

            for (int i1 = 0; i1 < primitivesCount; i1++)
            {
                var t = i1 * 3;
                for (int j1 = 0; j1 < 3; j1++)
                {
                    bool found = false;
                    // j and k are the corner positions the side joins: Side1 joins 0 and 1, Side2
                    // joins 1 and 2, and Side3 joins 2 and 0.
                    TriangularMeshEdgeKind cur = GetSideFromIndex(j1);
                    int j, k;
                    GetJAndKFromInfo(cur, out j, out k);

                    var indexA = indexes[t + j];
                    var indexB = indexes[t + k];

                    // Exact index matches are tried against every group before any positional
                    // match, so a side with a true index twin never lands in an earlier group that
                    // only matches by position; either vertex order counts, since neighbouring
                    // triangles can walk a shared side in opposite directions.
                    foreach (var commonEdgesGroup in allCommonEdgesGroups)
                    {
                        int l, m;
                        GetJAndKFromInfo(commonEdgesGroup[0].Kind, out l, out m);
                        var baseT = commonEdgesGroup[0].PrimitiveIndex * 3;

                        var indexC = indexes[baseT + l];
                        var indexD = indexes[baseT + m];

                        if (indexA == indexC && indexB == indexD || indexA == indexD && indexB == indexC)
                        {
                            commonEdgesGroup.Add(new TriangularMeshEdgeInfo() { PrimitiveIndex = i1, Kind = cur });
                            found = true;
                            break;
                        }
                    }

                    var vecA = vertexes[indexA];
                    var vecB = vertexes[indexB];

                    if (!found)
                    {
                        // Falls back to positions for meshes whose neighbours use separate vertex
                        // copies; group heads always carry a single Side flag, so the helper
                        // returns two points here.
                        foreach (var commonEdgesGroup in allCommonEdgesGroups)
                        {
                            var commonVertexes = ConstructCommonVertexesFromTrianglePrimitiveEdgeInfo(commonEdgesGroup[0], indexes, vertexes);

                            if (commonVertexes.Length == 2)
                            {
                                var vecC = commonVertexes[0];
                                var vecD = commonVertexes[1];

                                if (vecA.EpsilonEquals(vecC, PointEqualityEpsilon) && vecB.EpsilonEquals(vecD, PointEqualityEpsilon) ||
                                    vecA.EpsilonEquals(vecD, PointEqualityEpsilon) && vecB.EpsilonEquals(vecC, PointEqualityEpsilon))
                                {
                                    commonEdgesGroup.Add(new TriangularMeshEdgeInfo() { PrimitiveIndex = i1, Kind = cur });
                                    found = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (!found)
                    {
                        // A side with no match starts its own group; groups still holding one
                        // member at the end are the sides used by only one triangle.
                        var newGroup = new List<TriangularMeshEdgeInfo>() { new TriangularMeshEdgeInfo() { PrimitiveIndex = i1, Kind = cur } };
                        allCommonEdgesGroups.Add(newGroup);
                    }
                }
            }

            // Holds one flag set per triangle, each starting at zero.
            var result = new TriangularMeshEdgeKind[primitivesCount];

            // Calculate the edges that placed close to sharp
            // Add all edges that are non common for all primitives according to edges 
            foreach (var unitary in allCommonEdgesGroups.Where(commonEdgesGroup => commonEdgesGroup.Count == 1))
            {
                // For triangles (0,1,2) and (2,1,3), which share vertices 1 and 2, four groups
                // have one member, so triangle 0 gets Side1|Side3 and triangle 1 gets Side2|Side3.
                var item = unitary[0];
                result[item.PrimitiveIndex] |= item.Kind;
            }

            // i and j are positions within the group; the triangles they name are the entries'
            // PrimitiveIndex values.
            foreach (var commonEdgesGroup in allCommonEdgesGroups.Where(commonEdgesGroup => commonEdgesGroup.Count > 1))
            {
                // This pass only adds Vertex flags, so it must run after the one above, whose Side
                // flags it reads to decide which corners to skip.
                for (int i = 0; i < commonEdgesGroup.Count; i++)
                {
                    var triangleI = commonEdgesGroup[i].PrimitiveIndex;
                    // Every entry holds exactly one Side flag, so the switch below always picks a
                    // case; the None and default exits only guard other values.
                    var ii = commonEdgesGroup[i].Kind & (TriangularMeshEdgeKind.Side1 | TriangularMeshEdgeKind.Side2 | TriangularMeshEdgeKind.Side3);
                    if (ii == TriangularMeshEdgeKind.None)
                    {
                        continue;
                    }

                    int[] cur;
                    Float3[] curVecs;
                    switch (ii)
                    {
                        case TriangularMeshEdgeKind.Side1:
                            cur = new[] { indexes[triangleI * 3 + 0], indexes[triangleI * 3 + 1] };
                            curVecs = new[] { vertexes[cur[0]], vertexes[cur[1]] };
                            break;

                        case TriangularMeshEdgeKind.Side2:
                            cur = new[] { indexes[triangleI * 3 + 1], indexes[triangleI * 3 + 2] };
                            curVecs = new[] { vertexes[cur[0]], vertexes[cur[1]] };
                            break;

                        case TriangularMeshEdgeKind.Side3:
                            cur = new[] { indexes[triangleI * 3 + 2], indexes[triangleI * 3 + 0] };
                            curVecs = new[] { vertexes[cur[0]], vertexes[cur[1]] };
                            break;

                        default:
                            continue;
                    }

                    for (int j = 0; j < commonEdgesGroup.Count; j++)
                    {
                        if (i == j)
                        {
                            continue;
                        }

                        var triangleJ = commonEdgesGroup[j].PrimitiveIndex;
                        // For each end of side i, the first corner of triangle j that shares its
                        // index or lies within the tolerance is taken, and the break skips the
                        // later corners.
                        for (int k = 0; k < 2; k++)
                        {
                            var currentIndex = cur[k];
                            var currentPosition = curVecs[k];

                            for (int l = 0; l < 3; l++)
                            {
                                var commonIndex = indexes[triangleJ * 3 + l];
                                var commonPosition = vertexes[commonIndex];

                                if (currentIndex == commonIndex || currentPosition.EpsilonEquals(commonPosition, PointEqualityEpsilon))
                                {
                                    // Corner positions 0, 1 and 2 become Vertex1, Vertex2 and
                                    // Vertex3.
                                    var kind = GetEdgeInfoFromIndex(l);

                                    // A corner lying on a side flagged in the first pass is not
                                    // flagged as a vertex: Side1 covers corners 1 and 2, Side2
                                    // covers 2 and 3, and Side3 covers 3 and 1. In the
                                    // two-triangle example every shared endpoint lies on such a
                                    // side, so neither triangle gains a Vertex flag.
                                    if ((result[triangleJ] & TriangularMeshEdgeKind.Side1) == TriangularMeshEdgeKind.Side1)
                                    {
                                        // Delete Vertex1 and Vertex2
                                        kind &= ~(TriangularMeshEdgeKind.Vertex1 | TriangularMeshEdgeKind.Vertex2);
                                    }

                                    if ((result[triangleJ] & TriangularMeshEdgeKind.Side2) == TriangularMeshEdgeKind.Side2)
                                    {
                                        // Delete Vertex2 and Vertex3
                                        kind &= ~(TriangularMeshEdgeKind.Vertex2 | TriangularMeshEdgeKind.Vertex3);
                                    }


                                    if ((result[triangleJ] & TriangularMeshEdgeKind.Side3) == TriangularMeshEdgeKind.Side3)
                                    {
                                        // Delete Vertex3 and Vertex1
                                        kind &= ~(TriangularMeshEdgeKind.Vertex1 | TriangularMeshEdgeKind.Vertex3);
                                    }

                                    // The OR keeps flags from earlier groups, and only Vertex bits
                                    // are added here, so the Side bits read above stay as the
                                    // first pass left them.
                                    result[triangleJ] |= kind;

                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns one position for a single Vertex flag and two for a single Side flag, with the
        /// side's ends in the same order as GetJAndKFromInfo; combined flags throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static Float3[] ConstructCommonVertexesFromTrianglePrimitiveEdgeInfo(TriangularMeshEdgeInfo edge1, IList<int> indexes, IList<Float3> vertexes)
        {
            switch (edge1.Kind)
            {
                case TriangularMeshEdgeKind.Vertex1:
                    return new[] { vertexes[indexes[edge1.PrimitiveIndex * 3]] };
                case TriangularMeshEdgeKind.Vertex2:
                    return new[] { vertexes[indexes[edge1.PrimitiveIndex * 3 + 1]] };
                case TriangularMeshEdgeKind.Vertex3:
                    return new[] { vertexes[indexes[edge1.PrimitiveIndex * 3 + 2]] };
                case TriangularMeshEdgeKind.Side1:
                    return new[] { vertexes[indexes[edge1.PrimitiveIndex * 3]], vertexes[indexes[edge1.PrimitiveIndex * 3 + 1]] };
                case TriangularMeshEdgeKind.Side2:
                    return new[] { vertexes[indexes[edge1.PrimitiveIndex * 3 + 1]], vertexes[indexes[edge1.PrimitiveIndex * 3 + 2]] };
                case TriangularMeshEdgeKind.Side3:
                    return new[] { vertexes[indexes[edge1.PrimitiveIndex * 3 + 2]], vertexes[indexes[edge1.PrimitiveIndex * 3 + 0]] };
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Maps a single Side flag to the two corner positions it joins; any other value throws.
        /// </summary>
        private static void GetJAndKFromInfo(TriangularMeshEdgeKind a, out int j, out int k)
        {
            switch (a)
            {
                case TriangularMeshEdgeKind.Side1:
                    j = 0;
                    k = 1;
                    break;
                case TriangularMeshEdgeKind.Side2:
                    j = 1;
                    k = 2;
                    break;
                case TriangularMeshEdgeKind.Side3:
                    j = 2;
                    k = 0;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Maps corner position 0, 1 or 2 to Vertex1, Vertex2 or Vertex3.
        /// </summary>
        private static TriangularMeshEdgeKind GetEdgeInfoFromIndex(int j1)
        {
            switch (j1)
            {
                case 0:
                    return TriangularMeshEdgeKind.Vertex1;
                case 1:
                    return TriangularMeshEdgeKind.Vertex2;
                case 2:
                    return TriangularMeshEdgeKind.Vertex3;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Maps side number 0, 1 or 2 to Side1, Side2 or Side3, the side that starts at that
        /// corner.
        /// </summary>
        private static TriangularMeshEdgeKind GetSideFromIndex(int j1)
        {
            switch (j1)
            {
                case 0:
                    return TriangularMeshEdgeKind.Side1;
                case 1:
                    return TriangularMeshEdgeKind.Side2;
                case 2:
                    return TriangularMeshEdgeKind.Side3;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
