/*
 * Maps points to items by tolerance instead of by exact keys: a query finds an entry when the
 * stored point EpsilonEquals it within the epsilon given at construction. Entries are kept in a
 * list in insertion order, so every lookup is a linear scan and enumeration returns them in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalmeRel.Shapes2
{
    public class PointsMap<TVector, TItem> : IEnumerable<KeyValuePair<TVector, TItem>>
        where TVector : IEpsilonEquatable<TVector, float>
    {
        private readonly float _epsilon;
        private readonly List<Alpha.Tuple<TVector, TItem>> _items;

        public PointsMap(float epsilon)
        {
            _epsilon = epsilon;
            _items = new List<Alpha.Tuple<TVector, TItem>>();
        }

        public void Add(TVector vector, TItem item)
        {
            // Throws InvalidOperationException when a stored key already lies within epsilon, so
            // no two stored keys are that close.
            if (ContainsKey(vector))
            {
                throw new InvalidOperationException();
            }

            _items.Add(new Alpha.Tuple<TVector, TItem>(vector, item));
        }

        public bool ContainsKey(TVector v)
        {
            return _items.Any(t => t.Item1.EpsilonEquals(v, _epsilon));
        }

        public bool TryGetValue(TVector v, out TItem item)
        {
            item = default(TItem);
            // Takes the first stored key within epsilon; a query near two keys that are more than
            // epsilon apart gets the one added first.
            var tuple = _items.FirstOrDefault(t => t.Item1.EpsilonEquals(v, _epsilon));

            if (tuple == null)
            {
                return false;
            }

            item = tuple.Item2;
            return true;
        }

        public IEnumerator<KeyValuePair<TVector, TItem>> GetEnumerator()
        {
            return _items.Select(item => new KeyValuePair<TVector, TItem>(item.Item1, item.Item2)).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
