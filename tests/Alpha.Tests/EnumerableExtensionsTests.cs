using System;
using System.Collections.Generic;
using System.Linq;
using Alpha;
using Xunit;

namespace Alpha.Tests
{
    public class EnumerableExtensionsTests
    {
        [Fact]
        public void CombinationsHoldFallingIndicesOfEachSize()
        {
            var list = new[] { "a", "b", "c", "d" };

            var pairs = list.GetCombinations(2).Select(t => String.Concat(t.ToArray())).ToArray();
            Assert.Equal(new[] { "ba", "ca", "cb", "da", "db", "dc" }, pairs);

            var all = list.GetAllCombinations();
            Assert.Equal(15, all.Count);
            Assert.Equal(new[] { 1, 2, 3, 4 }, all.Select(t => t.Count).Distinct().ToArray());
        }

        [Fact]
        public void CombinationsRejectAZeroSizeAndYieldNothingPastTheCount()
        {
            var list = new[] { 1, 2 };
            Assert.Throws<ArgumentException>(() => list.GetCombinations(0));
            Assert.Empty(list.GetCombinations(3));
            Assert.Empty(list.GetCombinations(4));
            Assert.Empty(new int[0].GetCombinations(2));
            Assert.Single(list.GetCombinations());
        }

        [Fact]
        public void DequeueWhileRemovesOnlyWhatWasPassed()
        {
            var queue = new[] { 1, 2, 3, 10, 4 }.ToQueue();

            Assert.Equal(new[] { 1, 2, 3 }, queue.DequeueWhile(t => t < 5).ToArray());
            Assert.Equal(new[] { 10, 4 }, queue.ToArray());

            // Stopping early leaves the last yielded item at the head.
            Assert.Equal(10, queue.DequeueUntil(t => t == 4).First());
            Assert.Equal(2, queue.Count);
            Assert.Equal(new[] { 10 }, queue.DequeueUntil(t => t == 4).ToArray());
            Assert.Equal(new[] { 4 }, queue.ToArray());
        }

        [Fact]
        public void MinMaxKeepTheFirstOfTiesAndThrowWhenEmpty()
        {
            var items = new[] { "bb", "a", "cc", "d" };

            Assert.Equal("a", items.Min2(t => t.Length));
            Assert.Equal("bb", items.Max2(t => t.Length));
            Assert.Equal(new[] { "bb", "cc" }, items.MultiMax(t => t.Length, 0.1f).ToArray());
            Assert.Equal(4, items.MultiMax(t => t.Length, 1f).Count());
            Assert.Throws<InvalidOperationException>(() => new string[0].Min2(t => t.Length));
            Assert.Throws<InvalidOperationException>(() => new string[0].Max2(t => t.Length));
            Assert.Equal(1, items.Min(t => t.Length, Comparer<int>.Default));
            Assert.Equal(0, new string[0].Min(t => t.Length, null));
        }

        [Fact]
        public void ZipPairsItemsAndThrowsOnDifferentLengths()
        {
            var zipped = EnumerableExtensions.Zip(new[] { 1, 2 }, new[] { "a", "b" }, (n, s) => s + n);
            Assert.Equal(new[] { "a1", "b2" }, zipped.ToArray());

            var uneven = EnumerableExtensions.Zip(new[] { 1, 2 }, new[] { "a" }, (n, s) => s + n).GetEnumerator();
            Assert.True(uneven.MoveNext());
            Assert.Equal("a1", uneven.Current);
            Assert.Throws<InvalidOperationException>(() => uneven.MoveNext());
        }

        [Fact]
        public void SingleOrDefault2GivesDefaultForNoneAndForMany()
        {
            Assert.Equal(3, new[] { 1, 3, 4 }.SingleOrDefault2(t => t == 3));
            Assert.Equal(0, new[] { 1, 3, 4 }.SingleOrDefault2(t => t > 1));
            Assert.Equal(0, new[] { 1, 3 }.SingleOrDefault2(t => t > 5));
            Assert.Equal(7, new[] { 7 }.SingleOrDefault2());
        }

        [Fact]
        public void HeadsTailsAndNeighbours()
        {
            var firstLast = new[] { 1, 2, 3 }.FirstLast();
            Assert.Equal(1, firstLast.Item1);
            Assert.Equal(3, firstLast.Item2);
            Assert.Throws<InvalidOperationException>(() => new int[0].FirstLast());

            int head;
            var tail = new[] { 5, 6, 7 }.PullHead(out head);
            Assert.Equal(5, head);
            Assert.Equal(new[] { 6, 7 }, tail.ToArray());
            Assert.Throws<InvalidOperationException>(() => new int[0].PullHead(out head));

            var ring = new[] { 'a', 'b', 'c' };
            Assert.Equal('a', ring.Next(2));
            Assert.Equal('b', ring.Next(0));
            Assert.Equal('c', ring.Previous(0));
            Assert.Equal('a', ring.Previous(1));
        }

        [Fact]
        public void IndicesUniquenessAndAggregation()
        {
            var indexed = new[] { "x", "y" }.WithIndices().ToArray();
            Assert.Equal(1, indexed[1].Index);
            Assert.Equal("y", indexed[1].Item);
            Assert.False(indexed[1].IsDefault);
            Assert.Equal(1, new[] { "x", "y" }.IndexOf("y"));
            Assert.Equal(-1, new[] { "x", "y" }.IndexOf("z"));

            Assert.True(new[] { 1, 2, 3 }.AreUnique());
            Assert.False(new[] { 1, 2, 1 }.AreUnique());
            Assert.False(new[] { "a", "A" }.AreUnique(StringComparer.OrdinalIgnoreCase));

            Assert.Equal("[1]23", new[] { 1, 2, 3 }.Aggregate(t => "[" + t + "]", (s, t) => s + t));
            Assert.Null(new int[0].Aggregate(t => "[" + t + "]", (s, t) => s + t));

            Assert.Equal(new[] { 1, 2, 3 }, new[] { 1, 2 }.Append(3).ToArray());
            Assert.Equal(new[] { 1, 3 }, new[] { 1, 2, 3, 1 }.Except(2).ToArray());
            Assert.True(new int[0].Empty());
            Assert.True(new[] { 1 }.HasOne());
            Assert.False(new[] { 1, 2 }.HasOne());
        }

        [Fact]
        public void QueueAndCircularListKeepTheOrder()
        {
            Assert.Equal(new[] { 1, 2, 3 }, Enumerable.Range(1, 3).ToQueue().ToArray());
            Assert.Equal(new[] { 4, 5 }, new List<int> { 4, 5 }.ToQueue().ToArray());
            Assert.Equal(new[] { 4, 5 }, new[] { 4, 5 }.ToCircularList().ToArray());
        }
    }
}
