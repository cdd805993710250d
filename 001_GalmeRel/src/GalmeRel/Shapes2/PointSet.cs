/*
 * Keeps a list of points and reports whether any stored point lies within the epsilon of a given
 * one; adding never checks for near duplicates, and each lookup scans the whole list.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalmeRel.Shapes2
{
    public class PointSet<TEquatable> where TEquatable : IEpsilonEquatable<TEquatable, float>
    {
        readonly List<TEquatable> _vectors;
        readonly float _epsilon;

        public PointSet(float epsilon)
        {
            _vectors = new List<TEquatable>();
            _epsilon = epsilon;
        }

        public void AddPoint(TEquatable point)
        {
            _vectors.Add(point);
        }

        public bool Contains(TEquatable point)
        {
            return _vectors.Any(vector => vector.EpsilonEquals(point, _epsilon));
        }
    }
}
