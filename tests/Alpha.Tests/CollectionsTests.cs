using System.Collections.Generic;
using System.Linq;
using Alpha;
using Xunit;

namespace Alpha.Tests
{
    public class LinkedListTests
    {
        [Fact]
        public void AddInsertAndRemoveKeepTheOrder()
        {
            var list = new LinkedList2<int>();
            var two = list.AddTail(2);
            list.InsertHead(1);
            list.Insert(two, 4);
            list.Insert(two, 3);

            Assert.Equal(new[] { 1, 2, 3, 4 }, list.ToArray());
            Assert.Equal(4, list.Count);
            Assert.Equal(1, list.FirstNode.Item);
            Assert.Equal(4, list.LastNode.Item);

            list.Remove(4);
            list.AddTail(5);
            list.Remove(42);
            Assert.Equal(new[] { 1, 2, 3, 5 }, list.ToArray());
            Assert.Equal(new[] { 5, 3, 2, 1 }, Backwards(list.LastNode).ToArray());
        }

        [Fact]
        public void RemovingNodesWhileWalkingReachesTheRest()
        {
            var list = new LinkedList2<int>();
            foreach (var i in Enumerable.Range(1, 6))
            {
                list.AddTail(i);
            }

            var visited = new List<int>();
            foreach (var node in list.Nodes)
            {
                visited.Add(node.Item);
                if (node.Item % 2 == 0)
                {
                    list.Remove(node);
                }
            }

            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, visited);
            Assert.Equal(new[] { 1, 3, 5 }, list.ToArray());
            Assert.Equal(3, list.Count);
            // The tail fell back to 5 when 6 was removed, so a new item follows it.
            list.AddTail(7);
            Assert.Equal(new[] { 1, 3, 5, 7 }, list.ToArray());
        }

        [Fact]
        public void RemovingEveryNodeEmptiesTheList()
        {
            var list = new LinkedList2<string>();
            list.AddTail("a");
            list.AddTail("b");
            foreach (var node in list.Nodes)
            {
                list.Remove(node);
            }

            Assert.Empty(list);
            Assert.Equal(0, list.Count);
            Assert.Same(list.HeadNode, list.LastNode);
            list.AddTail("c");
            Assert.Equal(new[] { "c" }, list.ToArray());
        }

        [Fact]
        public void CircularListWrapsAroundAtBothEnds()
        {
            var ring = new CircularLinkedList<char>();
            ring.Add('a');
            ring.Add('b');
            ring.Add('c');

            Assert.Equal("abc", new string(ring.ToArray()));
            var nodes = ring.Nodes.ToArray();
            Assert.Equal(3, nodes.Length);
            Assert.Equal('a', nodes[2].Next.Item);
            Assert.Equal('c', nodes[0].Previous.Item);
            Assert.Equal('b', nodes[0].Next.Item);
            Assert.Equal('b', nodes[2].Previous.Item);

            var single = new[] { 'z' }.ToCircularList().Nodes.Single();
            Assert.Same(single, single.Next);
            Assert.Same(single, single.Previous);
        }

        static IEnumerable<T> Backwards<T>(ILinkedListNode<T> node)
        {
            for (; !node.IsPseudoNode; node = node.Previous)
            {
                yield return node.Item;
            }
        }
    }
}
