using System;

namespace GalmeRel
{
    /// <summary>
    /// Which corners and sides of a triangle lie on the mesh's outer edge. Side1 joins vertices 1
    /// and 2, Side2 vertices 2 and 3, Side3 vertices 3 and 1.
    /// </summary>
    [Flags]
    public enum TriangularMeshEdgeKind
    {
        None = 0,
        Vertex1 = 1,
        Vertex2 = 2,
        Vertex3 = 4,
        Side1 = 8,
        Side2 = 16,
        Side3 = 32
    }

    /// <summary>
    /// One side or corner of the triangle PrimitiveIndex.
    /// </summary>
    public struct TriangularMeshEdgeInfo
    {
        public int PrimitiveIndex;
        public TriangularMeshEdgeKind Kind;
    }

    public enum TriangleEdges
    {
        Edge01,
        Edge12,
        Edge20
    }
}
