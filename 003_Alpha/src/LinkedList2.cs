/*
 * Doubly linked list with a sentinel head node that enumeration never yields. Insert links a node
 * after any given node and keeps _tail and _count current, while AddTail and InsertHead insert
 * after the tail or after the sentinel. Remove unlinks a node without clearing the node's own
 * links. Callers hold nodes as ILinkedListNode and pass them back, so the list casts them to its
 * own node class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Alpha
{
    [DebuggerDisplay("Count = {Count}")]
    public class LinkedList2<T> : IEnumerable<T>
    {
        /// <summary>
        /// Sentinel flagged IsPseudoNode; because it always comes first, every real node has a
        /// non-null Previous.
        /// </summary>
        readonly LinkedListNode2<T> _head;
        int _count;
        /// <summary>
        /// The last real node, or the sentinel when the list is empty, so LastNode returns the
        /// sentinel then.
        /// </summary>
        LinkedListNode2<T> _tail;

        public ILinkedListNode<T> HeadNode
        {
            get { return _head; }
        }

        public ILinkedListNode<T> FirstNode
        {
            // Null when the list is empty.
            get { return _head.Next; }
        }

        public ILinkedListNode<T> LastNode
        {
            get { return _tail; }
        }

        public LinkedList2()
        {
            _head = new LinkedListNode2<T>
            {
                IsPseudoNode = true,
            };
            _tail = _head;
        }

        public int Count
        {
            get { return _count; }
        }

        public IEnumerable<ILinkedListNode<T>> Nodes
        {
            get
            {
                // Starts after the sentinel and reads each Next link as it goes, so a node removed
                // during the walk does not end it.
                for (var x = _head.Next; x != null; x = x.Next)
                {
                    yield return x;
                }
            }
        }

        public ILinkedListNode<T> AddTail(T item)
        {
            // Insert already moves _tail when inserting after the tail.
            var newNode = (LinkedListNode2<T>) Insert(_tail, item);
            _tail = newNode;

            return newNode;
        }

        public ILinkedListNode<T> InsertHead(T item)
        {
            // The new node goes right after the sentinel and becomes FirstNode.
            return Insert(_head, item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Nodes.Select(t => t.Item).GetEnumerator();
        }

        /// <summary>
        /// The node must be a LinkedListNode2 linked in this list. The removed node keeps its Next
        /// and Previous, which lets an ongoing walk of Nodes continue past it.
        /// </summary>
        public void Remove(ILinkedListNode<T> node)
        {
            var linkedListNode = (LinkedListNode2<T>) node;
            if (linkedListNode.Previous != null)
            {
                linkedListNode.Previous.Next = linkedListNode.Next;
            }

            if (linkedListNode.Next != null)
            {
                linkedListNode.Next.Previous = linkedListNode.Previous;
            }

            _count--;

            // When the tail is removed, its predecessor becomes the tail; that is the sentinel if
            // the list is now empty.
            if (node == _tail)
            {
                _tail = linkedListNode.Previous;
            }
        }

        /// <summary>
        /// Searches linearly and removes only the first item equal by object.Equals; does nothing
        /// when none matches.
        /// </summary>
        public void Remove(T item)
        {
            var node = TryGetNodeByItem(item);
            if (node != null)
            {
                Remove(node);
            }
        }

        LinkedListNode2<T> TryGetNodeByItem(T item)
        {
            return (LinkedListNode2<T>) Nodes.FirstOrDefault(t => object.Equals(t.Item, item));
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// after may be HeadNode or any node of this list. Example: for list A, B, Insert(A, X)
        /// gives A, X, B with B.Previous set to X; Insert(B, Y) also moves _tail to Y.
        /// </summary>
        public ILinkedListNode<T> Insert(ILinkedListNode<T> after, T item)
        {
            var innerAfter = (LinkedListNode2<T>) after;
            var newNode = new LinkedListNode2<T>
            {
                Previous = innerAfter,
                Item = item,
            };

            newNode.Next = innerAfter.Next;
            innerAfter.Next = newNode;
            if (newNode.Next != null)
            {
                newNode.Next.Previous = newNode;
            }

            if (Object.ReferenceEquals(after, _tail))
            {
                _tail = newNode;
            }
            _count++;
            return newNode;
        }
    }

    /// <summary>
    /// Next and Previous are typed to this class and settable so the list can relink them, while
    /// the interface exposes them read-only.
    /// </summary>
    public class LinkedListNode2<T> : ILinkedListNode<T>
    {
        public T Item { get; set; }
        public LinkedListNode2<T> Next { get; set; }
        public LinkedListNode2<T> Previous { get; set; }
        public bool IsPseudoNode { get; set; }

        ILinkedListNode<T> ILinkedListNode<T>.Next
        {
            get { return Next; }
        }

        ILinkedListNode<T> ILinkedListNode<T>.Previous
        {
            get { return Previous; }
        }
    }
}
