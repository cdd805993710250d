using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Alpha
{
    /// <summary>
    /// A ring over a sequence: enumerating gives each item once, in order, while each node's Next
    /// and Previous wrap around from the last node to the first and back.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class CircularLinkedList<T> : IEnumerable<T>
    {
        readonly List<Node> _nodes = new List<Node>();

        public CircularLinkedList()
        { }

        public CircularLinkedList(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public int Count
        {
            get { return _nodes.Count; }
        }

        public IEnumerable<ILinkedListNode<T>> Nodes
        {
            get { return _nodes.Cast<ILinkedListNode<T>>(); }
        }

        public ILinkedListNode<T> Add(T item)
        {
            var node = new Node(this, _nodes.Count) { Item = item };
            _nodes.Add(node);
            return node;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _nodes.Select(t => t.Item).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        class Node : ILinkedListNode<T>
        {
            readonly CircularLinkedList<T> _list;
            readonly int _index;

            public Node(CircularLinkedList<T> list, int index)
            {
                _list = list;
                _index = index;
            }

            public T Item { get; set; }

            public ILinkedListNode<T> Next
            {
                get { return _list._nodes[(_index + 1) % _list._nodes.Count]; }
            }

            public ILinkedListNode<T> Previous
            {
                get { return _list._nodes[(_index + _list._nodes.Count - 1) % _list._nodes.Count]; }
            }

            public bool IsPseudoNode
            {
                get { return false; }
            }
        }
    }
}
