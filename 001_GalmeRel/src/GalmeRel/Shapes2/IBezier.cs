using System.Collections.Generic;

namespace GalmeRel.Shapes2
{
    /// <summary>
    /// A Bezier curve over t in [0, 1], given by its control points.
    /// </summary>
    public interface IBezier<TVector> where TVector : IVector<TVector>
    {
        TVector CalculatePoint(float t);

        /// <summary>
        /// Unit direction of the curve at t.
        /// </summary>
        TVector CalculateTangent(float t);

        /// <summary>
        /// A box that holds the whole curve.
        /// </summary>
        BoundingBoxN<TVector> GetBounds();

        /// <summary>
        /// Splits the curve at t; the first part ends at t + overlap and the second starts at
        /// t - overlap.
        /// </summary>
        Alpha.Tuple<IBezier<TVector>, IBezier<TVector>> Subdivide(float t, float overlap);

        int ControlPointsCount { get; }

        IEnumerable<TVector> GetControlPoints();
    }

    /// <summary>
    /// A curve whose Subdivide gives two curves of its own type.
    /// </summary>
    public interface IBezier<TVector, TSelf> : IBezier<TVector> where TVector : IVector<TVector>
    {
        new Alpha.Tuple<TSelf, TSelf> Subdivide(float t, float overlap);
    }
}
