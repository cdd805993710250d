/*
 * Subdivides triangles so that no edge is much longer than a given length, carrying normals,
 * texture coordinates and per-triangle edge flags along. Tessellate copies the inputs into a
 * TessellationData, sends each input triangle to TessellateTriangle, and turns the grown lists
 * into arrays. TessellateTriangle counts the edges over the limit and rotates vertices and flags
 * into a fixed shape. It then emits the triangle as is, halves its one long edge, zips a strip
 * between its two long edges, or splits it into four and recurses. New vertices are only appended,
 * so input indexes stay valid in the output, and each child's flags come from the parent's by bit
 * masks and shifts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace GalmeRel
{
    public static class TriangleTessellator
    {
        /// <summary>
        /// Splits every triangle until each edge is at most about maxLength long (10% slack) and
        /// returns the new index, vertex, normal, texture and edge-flag arrays. Normals, texture
        /// coordinates and edge flags are optional: a null input gives a null output. Indexes are
        /// read three at a time, so a length that is not a multiple of three overruns the array.
        /// </summary>
        public static void Tessellate(float maxLength, ushort[] inIndexes, Float3[] inVertices, Float3[] inNormals, Float2[] inTexCoords, TriangularMeshEdgeKind[] inMeshEdges, out int[] outIndexes, out Float3[] outVertexes, out Float3[] outNormals, out Float2[] outTexCoords, out TriangularMeshEdgeKind[] outMeshEdges)
        {
            var data = new TessellationData(maxLength, inVertices, inNormals, inTexCoords);
            // i / 3 is the triangle number, so inMeshEdges holds one flag value per input
            // triangle; the output gets one per output triangle.
            for (int i = 0; i < inIndexes.Length; i += 3)
            {
                var kind = default(TriangularMeshEdgeKind?);
                if (inMeshEdges != null)
                {
                    int meshEdgeIndex = i / 3;
                    kind = inMeshEdges[meshEdgeIndex];
                }
                TessellateTriangle(inIndexes[i], inIndexes[i + 1], inIndexes[i + 2], kind, ref data);
            }

            // data is a struct passed by ref, and its lists are shared objects, so everything the
            // helpers appended is read here.
            outIndexes = data.Indexes.ToArray();
            outVertexes = data.Vertexes.ToArray();
            outNormals = inNormals == null ? null : data.Normals.ToArray();
            outTexCoords = inTexCoords == null ? null : data.TexCoords.ToArray();
            outMeshEdges = inMeshEdges == null ? null : data.MeshEdges.ToArray();
        }

        /// <summary>
        /// Behaves like the ushort overload above, with int indexes; both run the same helpers.
        /// </summary>
        public static void Tessellate(float maxLength, int[] inIndexes, Float3[] inVertices, Float3[] inNormals, Float2[] inTexCoords, TriangularMeshEdgeKind[] inMeshEdges, out int[] outIndexes, out Float3[] outVertexes, out Float3[] outNormals, out Float2[] outTexCoords, out TriangularMeshEdgeKind[] outMeshEdges)
        {
            var data = new TessellationData(maxLength, inVertices, inNormals, inTexCoords);
            for (int i = 0; i < inIndexes.Length; i += 3)
            {
                var kind = default(TriangularMeshEdgeKind?);
                if (inMeshEdges != null)
                {
                    int meshEdgeIndex = i / 3;
                    kind = inMeshEdges[meshEdgeIndex];
                }
                TessellateTriangle(inIndexes[i], inIndexes[i + 1], inIndexes[i + 2], kind, ref data);
            }

            outIndexes = data.Indexes.ToArray();
            outVertexes = data.Vertexes.ToArray();
            outNormals = inNormals == null ? null : data.Normals.ToArray();
            outTexCoords = inTexCoords == null ? null : data.TexCoords.ToArray();
            outMeshEdges = inMeshEdges == null ? null : data.MeshEdges.ToArray();
        }

        /// <summary>
        /// Appends one vertex at the midpoint of a and b, plus the normalized average normal and
        /// midpoint texture coordinate when those lists exist, and returns the new index. Every
        /// call adds a vertex, even when the same edge was already split for a neighbouring
        /// triangle.
        /// </summary>
        private static int LongestTriangleEdgeMedium(int a, int b, [NotNull] ref TessellationData data)
        {
            var vertexes = data.Vertexes;
            var va = vertexes[a];
            var vb = vertexes[b];

            vertexes.Add(va + (vb - va) / 2);

            var normals = data.Normals;
            if (normals != null)
            {
                var na = normals[a];
                var nb = normals[b];
                var averageNormal = ((na + nb) / 2).Normalize();

                normals.Add(averageNormal);
            }

            var texCoords = data.TexCoords;
            if (texCoords != null)
            {
                var ta = texCoords[a];
                var tb = texCoords[b];

                texCoords.Add(ta + (tb - ta) / 2);
            }

            return vertexes.Count - 1;
        }

        [NotNull]
        private static int[] LinearTriangleSubdivision(int a, int b, [NotNull] ref TessellationData data)
        {
            var vertexes = data.Vertexes;
            var normals = data.Normals;
            var texCoords = data.TexCoords;
            var va = vertexes[a];
            var vb = vertexes[b];
            var distance = Float3.DistanceSquared(va, vb);
            int exp = 1;
            var next = data.MaxLengthSqrPlusEps;
            while (distance > next)
            {
                next *= 4;
                exp *= 2;
            }
            // The result lists a, then the exp - 1 new vertices in order, then b. With exp 4 and
            // 10 existing vertices it is [a, 10, 11, 12, b]; an edge already short gives [a, b]
            // and adds nothing.
            var count = vertexes.Count;
            var result = new int[exp + 1];
            result[0] = a;
            for(var i = 1; i < exp; i++)
            {
                result[i] = count + i - 1;
            }
            result[exp] = b;
            var vertexStep = (vb - va) / exp;
            for (var i = 1; i < exp; i++)
            {
                vertexes.Add(va + vertexStep * i);
            }
            if (normals != null)
            {
                var na = normals[a];
                var nb = normals[b];
                var normalStep = (nb - na) / exp;
                for (var i = 1; i < exp; i++)
                {
                    // Normals are interpolated linearly and then normalized, while texture
                    // coordinates stay linear.
                    var normal = (na + normalStep * i).Normalize();
                    normals.Add(normal);
                }
            }
            if (texCoords != null)
            {
                var ta = texCoords[a];
                var tb = texCoords[b];
                var texCoordStep = (tb - ta) / exp;
                for (var i = 1; i < exp; i++)
                {
                    texCoords.Add(ta + texCoordStep * i);
                }
            }

            return result;
        }

        private static void TessellatePrimitive(int a, int b, int c, TriangularMeshEdgeKind? ea, [NotNull] ref TessellationData data)
        {
            // A flag is added only when one is given, so MeshEdges either stays empty or gets
            // exactly one entry per emitted triangle.
            data.Indexes.Add(a);
            data.Indexes.Add(b);
            data.Indexes.Add(c);
            if (ea != null) data.MeshEdges.Add(ea.Value);
        }

        /// <summary>
        /// Tessellates triangle taking in account maximum length.
        /// </summary>
        /// <param name="a">Index of first vertex of triangle.</param>
        /// <param name="b">Index of second vertex of triangle.</param>
        /// <param name="c">Index of third vertex of triangle.</param>
        /// <param name="ea">Mesh edge kind of triangle.</param>
        /// <param name="data">Data.</param>
        private static void TessellateTriangle(int a, int b, int c, TriangularMeshEdgeKind? ea, [NotNull] ref TessellationData data)
        {
            // Edges are compared squared against the limit with slack, so an edge passes up to
            // about 1.049 times maxLength.
            float max = data.MaxLengthSqrPlusEps;

            var vertices = data.Vertexes;
            var va = vertices[a];
            var vb = vertices[b];
            var vc = vertices[c];

            bool ab = Float3.DistanceSquared(va, vb) > max;
            bool bc = Float3.DistanceSquared(vb, vc) > max;
            bool ca = Float3.DistanceSquared(vc, va) > max;

            // Edges are checked in the order 01, 12, 20. longest ends as the last edge over the
            // limit and pick as the last edge under it, so with one long edge longest names it,
            // and with two pick names the short one.
            int count = 0;
            var longest = TriangleEdges.Edge01;
            var pick = TriangleEdges.Edge01;
            if (ab)
            {
                count++;
                longest = TriangleEdges.Edge01;
            }
            else
            {
                pick = TriangleEdges.Edge01;
            }
            if (bc)
            {
                count++;
                longest = TriangleEdges.Edge12;
            }
            else
            {
                pick = TriangleEdges.Edge12;
            }
            if (ca)
            {
                count++;
                longest = TriangleEdges.Edge20;
            }
            else
            {
                pick = TriangleEdges.Edge20;
            }

            switch (count)
            {
                case 0:
                    TessellatePrimitive(a, b, c, ea, ref data);
                    break;
                case 1:
                    // Rotating the vertex order makes the long edge the first one, and the flags
                    // are rotated by the same count. For a long edge b-c the call becomes (b, c,
                    // a).
                    switch (longest)
                    {
                        case TriangleEdges.Edge01:
                            TriangleOneEdge01(a, b, c, ea, ref data);
                            break;
                        case TriangleEdges.Edge12:
                            if (ea.HasValue) ea = RotateClockwise(ea.Value, 1);
                            TriangleOneEdge01(b, c, a, ea, ref data);
                            break;
                        case TriangleEdges.Edge20:
                            if (ea.HasValue) ea = RotateClockwise(ea.Value, 2);
                            TriangleOneEdge01(c, a, b, ea, ref data);
                            break;
                    }
                    break;
                case 2:
                    // Here the short edge becomes a-b, so TriangleTwoEdges always sees b-c and c-a
                    // as the long pair.
                    switch (pick)
                    {
                        case TriangleEdges.Edge01:
                            TriangleTwoEdges(a, b, c, ea, ref data);
                            break;
                        case TriangleEdges.Edge12:
                            if (ea.HasValue) ea = RotateClockwise(ea.Value, 1);
                            TriangleTwoEdges(b, c, a, ea, ref data);
                            break;
                        case TriangleEdges.Edge20:
                            if (ea.HasValue) ea = RotateClockwise(ea.Value, 2);
                            TriangleTwoEdges(c, a, b, ea, ref data);
                            break;
                    }
                    break;
                case 3:
                    // With all three edges long, the triangle is split into four and each part
                    // recurses, since halves may still be too long.
                    TriangleThreeEdges(a, b, c, ea, ref data);
                    break;
            }
        }

        /// <summary>
        /// Subdivides triangle on 4 triangles.
        /// </summary>
        /// <param name="a">Index of first vertex of triangle.</param>
        /// <param name="b">Index of second vertex of triangle.</param>
        /// <param name="c">Index of third vertex of triangle.</param>
        /// <param name="ea">Mesh edge kind of triangle.</param>
        /// <param name="data">Data.</param>
        private static void TriangleThreeEdges(int a, int b, int c, TriangularMeshEdgeKind? ea, [NotNull] ref TessellationData data)
        {
            int m0 = LongestTriangleEdgeMedium(a, b, ref data);
            int m1 = LongestTriangleEdgeMedium(b, c, ref data);
            int m2 = LongestTriangleEdgeMedium(c, a, ref data);

            TriangularMeshEdgeKind? e0 = null;
            TriangularMeshEdgeKind? e1 = null;
            TriangularMeshEdgeKind? e2 = null;
            TriangularMeshEdgeKind? e3 = null;
            if (ea.HasValue)
            {
                TriangularMeshEdgeKind e00, e01, e02, e03;
                // em0 to em3 go to the children in call order: corner a, corner b, corner c, then
                // the middle.
                LongestTriangleEdgeMedium(ea.Value, out e00, out e01, out e02, out e03);
                e0 = e00;
                e1 = e01;
                e2 = e02;
                e3 = e03;
            }
            // The three corner triangles and the middle one keep the parent's winding. Each is
            // tessellated again, so an edge four times the limit is halved twice.
            TessellateTriangle(a, m0, m2, e0, ref data);
            TessellateTriangle(m0, b, m1, e1, ref data);
            TessellateTriangle(m2, m1, c, e2, ref data);
            TessellateTriangle(m0, m1, m2, e3, ref data);
        }

        /// <summary>
        /// Tessellates triangle whose second and third edges are too long.
        /// </summary>
        /// <param name="a">Index of first vertex of triangle.</param>
        /// <param name="b">Index of second vertex of triangle.</param>
        /// <param name="c">Index of third vertex of triangle.</param>
        /// <param name="ea">Mesh edge kind of triangle.</param>
        /// <param name="data">Data.</param>
        private static void TriangleTwoEdges(int a, int b, int c, TriangularMeshEdgeKind? ea, [NotNull] ref TessellationData data)
        {
            float max = data.MaxLengthSqrPlusEps;
            var vertices = data.Vertexes;

            // Both long edges are cut from the shared vertex c, so lsb runs c to b and lsa runs c
            // to a. Each edge picks its own power of two, so the two can differ in length, but
            // each has at least three entries because its edge is over the limit.
            int[] lsb = LinearTriangleSubdivision(c, b, ref data);
            int[] lsa = LinearTriangleSubdivision(c, a, ref data);

            TriangularMeshEdgeKind? em01 = null;
            if(ea.HasValue)
                em01 = LongestTriangleEdgeMedium(ea.Value);

            // The tip triangle at c uses the first division point on each side, and the strip then
            // starts from index 2 on both.
            TessellatePrimitive(lsa[1], lsb[1], c, em01, ref data);
            int i = 2, j = 2;
            // Zips a strip between the two chains toward edge a-b. Each pass first advances along
            // lsb while the next point stays within the slack limit of the current lsa point, then
            // along lsa against the last lsb point. The loop ends when both chains reach b and a,
            // so the last triangles close on a-b.
            while(i < lsb.Length || j < lsa.Length)
            {
                var v = vertices[lsa[j - 1]];
                int oi;
                for (oi = i; i < lsb.Length; i++)
                {
                    var other = vertices[lsb[i]];
                    
                    if(Float3.DistanceSquared(other, v) >= max)
                        break;

                    if (ea.HasValue)
                        em01 = LongestTriangleEdgeMedium(ea.Value, j >= lsa.Length && i + 1 >= lsb.Length);
                    // One step along the b side; the triangle keeps the winding of (a, b, c).
                    TessellatePrimitive(lsa[j - 1], lsb[i], lsb[i - 1], em01, ref data);
                }
                var v2 = vertices[lsb[i - 1]];
                int oj;
                for (oj = j; j < lsa.Length; j++)
                {
                    var other = vertices[lsa[j]];

                    if (Float3.DistanceSquared(other, v2) >= max)
                        break;

                    if (ea.HasValue)
                        em01 = LongestTriangleEdgeMedium(ea.Value, i >= j, j + 1 >= lsa.Length && i >= lsb.Length);
                    // One step along the a side, also keeping the parent's winding.
                    TessellatePrimitive(lsa[j], lsb[i - 1], lsa[j - 1], em01, ref data);
                }

                // If neither chain could advance, the closing edge between the two next points is
                // too long, or one chain has run out.
                if (oi == i && oj == j)
                {
                    // This checks against the limit without slack, so a gap just shorter than it
                    // gets a quad of four triangles around a new midpoint. With one chain run out,
                    // the rest goes to TessellateTriangle below.
                    bool closingSideShort = i < lsb.Length && j < lsa.Length && Float3.DistanceSquared(vertices[lsb[i]], vertices[lsa[j]]) < data.MaxLengthSqr;
                    if (closingSideShort)
                    {
                        // mId splits the diagonal from lsb[i] to lsa[j-1]. The four triangles
                        // cover the quad lsa[j-1], lsb[i-1], lsb[i], lsa[j] and consume one point
                        // of each chain.
                        var mId = LongestTriangleEdgeMedium(lsb[i], lsa[j - 1], ref data);

                        TriangularMeshEdgeKind e00 = default(TriangularMeshEdgeKind), e01 = default(TriangularMeshEdgeKind), e02 = default(TriangularMeshEdgeKind), e03 = default(TriangularMeshEdgeKind);
                        if (ea.HasValue)
                            LongestTriangleEdgeMedium(ea.Value, j + 1 >= lsa.Length && i + 1 >= lsb.Length, out e00, out e01, out e02, out e03);

                        TessellatePrimitive(mId, lsb[i - 1], lsa[j - 1], ea.HasValue ? (TriangularMeshEdgeKind?)e00 : null, ref data);

                        TessellatePrimitive(mId, lsb[i], lsb[i - 1], ea.HasValue ? (TriangularMeshEdgeKind?)e03 : null, ref data);

                        TessellatePrimitive(lsa[j], mId, lsa[j - 1], ea.HasValue ? (TriangularMeshEdgeKind?)e02 : null, ref data);

                        TessellatePrimitive(lsa[j], lsb[i], mId, ea.HasValue ? (TriangularMeshEdgeKind?)e01 : null, ref data);


                        i++;
                        j++;
                        continue; //skip to next iteration
                    }
                    else
                    {
                        // The remaining lsb points are fanned from lsa[j-1], then the remaining
                        // lsa points from the last lsb point, which is b. These go through
                        // TessellateTriangle, so any still too long are split again. Both loops
                        // run to the end of their chains, so the outer loop stops.
                        while (i < lsb.Length)
                        {
                            if (ea.HasValue)
                                em01 = LongestTriangleEdgeMedium(ea.Value, i + 1 >= lsb.Length && j >= lsa.Length);
                            TessellateTriangle(lsa[j - 1], lsb[i], lsb[i - 1], em01, ref data);
                            i++;
                        }
                        for (; j < lsa.Length; j++)
                        {
                            if (ea.HasValue)
                                em01 = LongestTriangleEdgeMedium(ea.Value, i >= j, j + 1 >= lsa.Length && i + 1 >= lsb.Length);
                            TessellateTriangle(lsa[j], lsb[i - 1], lsa[j - 1], em01, ref data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Halves edge a-b at m0 into (a, m0, c) and (m0, b, c). The halves are emitted directly
        /// without testing their edges again, and Split supplies their flags.
        /// </summary>
        private static void TriangleOneEdge01(int a, int b, int c, TriangularMeshEdgeKind? ea, [NotNull] ref TessellationData data)
        {
            int m0 = LongestTriangleEdgeMedium(a, b, ref data);

            TriangularMeshEdgeKind? e0 = null, e1 = null;
            if (ea.HasValue)
            {
                TriangularMeshEdgeKind e00, e01;
                Split(ea.Value, out e00, out e01);
                e0 = e00;
                e1 = e01;
            }

            TessellatePrimitive(a, m0, c, e0, ref data);
            TessellatePrimitive(m0, b, c, e1, ref data);
        }

        /// <summary>
        /// Rotates the low three bits and the next three bits right by count, each within its own
        /// group; bits above those six are dropped. It is called with the same count as the vertex
        /// rotation in TessellateTriangle. With count 1, bit 0 moves to bit 2 and bit 3 moves to
        /// bit 5.
        /// </summary>
        private static TriangularMeshEdgeKind RotateClockwise(TriangularMeshEdgeKind source, int count)
        {
            int one = (int)source & 7;
            int rotOne = one >> count | (7 & (one << 3) >> count);

            int two = (int)source & 56;
            int rotTwo = (56 & two >> count) | (56 & (448 & two << 3) >> count);

            int result = rotOne | rotTwo;
            return (TriangularMeshEdgeKind)result;
        }

        /// <summary>
        /// Builds flags for the halves made by TriangleOneEdge01: first for (a, m0, c) and second
        /// for (m0, b, c). Each clears a fixed mask from source and ORs in one shifted group: Side2
        /// down by two for the first, Side3 down by three for the second.
        /// </summary>
        private static void Split(TriangularMeshEdgeKind source, [NotNull] out TriangularMeshEdgeKind first, [NotNull] out TriangularMeshEdgeKind second)
        {
            first = (TriangularMeshEdgeKind)(((int)source & ~18) | ((int)(source & TriangularMeshEdgeKind.Side2) >> 2));
            second = (TriangularMeshEdgeKind)(((int)source & ~33) | ((int)(source & TriangularMeshEdgeKind.Side3) >> 3));
        }

        /// <summary>
        /// Keeps only the Vertex3, Side2 and Side3 bits. It gives the tip triangle at c its flags,
        /// and those stay the strip's flags while ea has no value.
        /// </summary>
        private static TriangularMeshEdgeKind LongestTriangleEdgeMedium(TriangularMeshEdgeKind source)
        {
            return source & (TriangularMeshEdgeKind.Vertex3 | TriangularMeshEdgeKind.Side2 | TriangularMeshEdgeKind.Side3);
        }

        /// <summary>
        /// Flags for a step along the b side. Side2 is kept; width, true only for the strip's last
        /// triangle, keeps Side1, and otherwise Side3 is moved down by five bits.
        /// </summary>
        private static TriangularMeshEdgeKind LongestTriangleEdgeMedium(TriangularMeshEdgeKind source, bool width)
        {
            return (TriangularMeshEdgeKind)((int)(source & TriangularMeshEdgeKind.Side2) | (width ? (int)(source & TriangularMeshEdgeKind.Side1) : (int)(source & TriangularMeshEdgeKind.Side3) >> 5));
        }

        /// <summary>
        /// Flags for a step along the a side. Side3 is kept; h, true only for the strip's last
        /// triangle, keeps Side1, and otherwise Side2 is moved down by three bits when v holds and
        /// by two when it does not.
        /// </summary>
        private static TriangularMeshEdgeKind LongestTriangleEdgeMedium(TriangularMeshEdgeKind source, bool v, bool h)
        {
            return (TriangularMeshEdgeKind)((int)(source & TriangularMeshEdgeKind.Side3) | (h ? (int)(source & TriangularMeshEdgeKind.Side1) : (int)(source & TriangularMeshEdgeKind.Side2) >> (v ? 3 : 2)));
        }

        /// <summary>
        /// Flags for the four children of TriangleThreeEdges. The three corner results clear fixed
        /// masks from source, and the middle one takes the Side bits shifted down by three.
        /// </summary>
        private static void LongestTriangleEdgeMedium(TriangularMeshEdgeKind source, out TriangularMeshEdgeKind em0, out TriangularMeshEdgeKind em1, out TriangularMeshEdgeKind em2, out TriangularMeshEdgeKind em3)
        {
            em0 = (TriangularMeshEdgeKind)((int)source & ~22);
            em1 = (TriangularMeshEdgeKind)((int)source & ~37);
            em2 = (TriangularMeshEdgeKind)((int)source & ~11);
            em3 = (TriangularMeshEdgeKind)((int)(source & (TriangularMeshEdgeKind.Side1 | TriangularMeshEdgeKind.Side2 | TriangularMeshEdgeKind.Side3)) >> 3);
        }

        /// <summary>
        /// Flags for the quad's four triangles, which the caller uses in the order em0, em3, em2,
        /// em1 as it emits them. The flag is true when the quad ends both chains, and em1 then also
        /// gets the Side1 bit.
        /// </summary>
        private static void LongestTriangleEdgeMedium(TriangularMeshEdgeKind source, bool isFirstEdgeLongerThanTwoHalf, out TriangularMeshEdgeKind em0, out TriangularMeshEdgeKind em1, out TriangularMeshEdgeKind em2, out TriangularMeshEdgeKind em3)
        {
            em0 = (TriangularMeshEdgeKind)((int)(source & (TriangularMeshEdgeKind.Side2 | TriangularMeshEdgeKind.Side3)) >> 3);
            em1 = (TriangularMeshEdgeKind)(((int)(source & TriangularMeshEdgeKind.Side2) >> 3) | ((int)(source & TriangularMeshEdgeKind.Side3) >> 5) | (isFirstEdgeLongerThanTwoHalf ? (int)TriangularMeshEdgeKind.Side1 : 0));
            em2 = source & TriangularMeshEdgeKind.Side3;
            em3 = source & TriangularMeshEdgeKind.Side2;
        }

        /// <summary>
        /// Working state shared by every helper through ref: the input arrays copied into growing
        /// lists, plus the output index and flag lists. Vertexes, Normals and TexCoords are
        /// appended in step, so they stay index-aligned as long as the inputs had equal lengths.
        /// </summary>
        private struct TessellationData
        {
            public readonly float MaxLengthSqr;
            public readonly float MaxLengthSqrPlusEps;

            [NotNull]
            public List<int> Indexes;
            [NotNull]
            public List<Float3> Vertexes;
            [CanBeNull]
            public List<Float3> Normals;
            [CanBeNull]
            public List<Float2> TexCoords;
            [NotNull]
            public List<TriangularMeshEdgeKind> MeshEdges;

            public TessellationData(float maxLength, [NotNull] Float3[] vertexes, [CanBeNull] Float3[] normals, [CanBeNull] Float2[] texCoords) : this()
            {
                // Limits are kept squared so they can be compared with DistanceSquared directly.
                // The 1.1 factor on the square lets an edge exceed maxLength by about 4.9%:
                // maxLength 2 gives 4 and 4.4, so edges up to about 2.098 pass.
                MaxLengthSqr = maxLength * maxLength;
                MaxLengthSqrPlusEps = MaxLengthSqr * 1.1f;
                Indexes = new List<int>();
                // The lists copy the inputs, so the caller's arrays are not modified and original
                // indexes keep pointing at the same vertices.
                Vertexes = new List<Float3>(vertexes);
                Normals = normals == null ? null : new List<Float3>(normals);
                TexCoords = texCoords == null ? null : new List<Float2>(texCoords);
                MeshEdges = new List<TriangularMeshEdgeKind>();
            }
        }
    }
}
