/*
 * A shape exposed as a sequence of Bezier segments over one vector type.
 */
using System.Collections.Generic;

namespace GalmeRel.Shapes2
{
    public interface IShape<TVector> where TVector : IVector<TVector>
    {
        IEnumerable<IBezier<TVector>> GetSegments();
    }
}
