/*
 * Bag that hands back its items one at a time in random order, with each item taken once.
 */
using System;
using System.Collections.Generic;

namespace Alpha
{
    public class RandomBox<T>
    {
        readonly Random _rand;
        readonly List<T> _items;

        public RandomBox()
        {
            // The fixed seed makes the same Put and Take calls yield the same order on every run.
            _rand = new Random(42);
            _items = new List<T>();
        }

        public void Put(T item)
        {
            _items.Add(item);
        }

        public T Take()
        {
            // Requires at least one item, so check IsEmpty first.
            var randomIndex = _rand.Next(_items.Count);
            var result = _items[randomIndex];
            _items.RemoveAt(randomIndex);

            return result;
        }

        public bool IsEmpty
        {
            get { return _items.Count == 0; }
        }
    }
}
