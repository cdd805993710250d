/*
 * Extension helpers for sequences, queues, arrays and lists: uniqueness and position checks,
 * one-pass first/last and min/max selection, lazy concatenation and pairing, and generation of
 * index-based combinations. Several are iterators, so their work runs only when the result is
 * enumerated. Some are built on others here: IndexOf on WithIndices, Except on Yield, DequeueUntil
 * on DequeueWhile, and Min on ForFirstAndOthers. Both combination builders use the private
 * ForEachCombinations, which passes one shared buffer to a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Alpha {
    public static class EnumerableExtensions {
        /// <summary>
        /// Pairs an element with its zero-based position in the sequence. WithIndices produces it,
        /// and IndexOf reads it.
        /// </summary>
        public struct Indexed<T> {
            public readonly int Index;
            /// <summary>
            /// Always false: the constructor sets it to false, and so does default(Indexed).
            /// </summary>
            public readonly bool IsDefault;
            public readonly T Item;

            public Indexed( int index, T item ) {
                IsDefault = false;
                Index = index;
                Item = item;
            }
        }

        /// <summary>
        /// Stops at the first element the set rejects, so a duplicate near the start avoids reading
        /// the rest. An empty sequence returns true.
        /// </summary>
        public static bool AreUnique<T>( this IEnumerable<T> items, IEqualityComparer<T> comparer = null ) {
            if( comparer == null )
                comparer = EqualityComparer<T>.Default;
            var hashset = new HashSet<T>( comparer );
            foreach( var item in items )
                if( !hashset.Add( item ) )
                    return false;
            return true;
        }

        /// <summary>
        /// Lazily yields the single item first and then each element of items.
        /// </summary>
        public static IEnumerable<T> Concat<T>( this T item, IEnumerable<T> items ) {
            yield return item;
            foreach( var i in items )
                yield return i;
        }

        /// <summary>
        /// Each item is yielded while it is still at the head of the queue and is dequeued only
        /// when the consumer asks for the next one. If enumeration stops after an item is received,
        /// that item stays in the queue.
        /// </summary>
        public static IEnumerable<T> DequeueWhile<T>( this Queue<T> queue, Func<T, bool> condition ) {
            while( queue.Count > 0 ) {
                var item = queue.Peek();
                if( !condition( item ) )
                    break;
                yield return item;
                queue.Dequeue();
            }
        }

        public static IEnumerable<T> DequeueUntil<T>( this Queue<T> queue, Func<T, bool> condition ) {
            // Inverts the condition so items are taken until the first one that satisfies it. That
            // item is left at the head.
            return queue.DequeueWhile( t => !condition( t ) );
        }

        public static Queue<T> ToQueue<T>( this IEnumerable<T> items ) {
            int capacity = 4;
            // Only the non-generic ICollection is checked, to presize the queue. Other sequences
            // start with a capacity of 4 and grow.
            var list = items as ICollection;
            if( list != null )
                capacity = list.Count;
            var queue = new Queue<T>( capacity );
            foreach( var item in items )
                queue.Enqueue( item );
            return queue;
        }

        /// <summary>
        /// Unlike LINQ's Aggregate, the seed is computed from the first element, and combine folds
        /// in the rest. An empty sequence returns default(TResult) without calling either function.
        /// </summary>
        public static TResult Aggregate<TResult, TInput>( this IEnumerable<TInput> items, Func<TInput, TResult> seed,
                                                          Func<TResult, TInput, TResult> combine ) {
            var aggregate = default( TResult );
            using( var enumerator = items.GetEnumerator() ) {
                if( !enumerator.MoveNext() )
                    return aggregate;
                aggregate = seed( enumerator.Current );
                while( enumerator.MoveNext() )
                    aggregate = combine( aggregate, enumerator.Current );
            }
            return aggregate;
        }

        [Pure]
        public static IEnumerable<T> Append<T>( this IEnumerable<T> items, T with ) {
            foreach( var item in items )
                yield return item;
            yield return with;
        }


        [Pure]
        public static T[] Concat<T>( T[] first, T[] second ) {
            // Elements of first come before those of second. For example, [1,2] and [3] give
            // [1,2,3].
            var result = new T[first.Length + second.Length];
            Array.Copy( first, result, first.Length );
            Array.Copy( second, 0, result, first.Length, second.Length );
            return result;
        }

        public static bool Empty<T>( this IEnumerable<T> items ) {
            return !items.Any();
        }

        public static IEnumerable<T> Enumerate<T>( params T[] args ) {
            return args;
        }

        [Pure]
        public static IEnumerable<T> Except<T>( this IEnumerable<T> items, T item ) {
            // LINQ Except has set semantics, so besides removing every occurrence of item it also
            // drops repeated elements from the result.
            return items.Except( item.Yield() );
        }

        /// <summary>
        /// Uses one pass to find both ends. A single element is both first and last. An empty
        /// sequence throws.
        /// </summary>
        public static Tuple<T, T> FirstLast<T>( this IEnumerable<T> items ) {
            using( var enumerator = items.GetEnumerator() ) {
                if( !enumerator.MoveNext() )
                    throw new InvalidOperationException();
                var first = enumerator.Current;
                var last = first;
                while( enumerator.MoveNext() )
                    last = enumerator.Current;
                return new Tuple<T, T>( first, last );
            }
        }

        /// <summary>
        /// The first element goes to first and every later element goes to others. An empty
        /// sequence calls neither.
        /// </summary>
        public static void ForFirstAndOthers<T>( this IEnumerable<T> items, Action<T> first, Action<T> others ) {
            using( var enumerator = items.GetEnumerator() ) {
                if( !enumerator.MoveNext() )
                    return;
                first( enumerator.Current );
                while( enumerator.MoveNext() )
                    others( enumerator.Current );
            }
        }

        public static IList<IList<T>> GetAllCombinations<T>( this IList<T> list ) {
            var result = new List<IList<T>>();
            // Collects the combinations of each size from 1 to Count. For 3 elements that is 3 + 3
            // + 1 = 7 lists. An empty list gives an empty result.
            for( int i = 1; i <= list.Count; i++ )
                result.AddRange( list.GetCombinations( i ) );
            return result;
        }

        public static IList<IList<T>> GetCombinations<T>( this IList<T> list, int? resultSize = null ) {
            var result = new List<IList<T>>();
            // ForEachCombinations reuses one buffer for every callback, so each combination must
            // be copied here.
            ForEachCombinations( list, l => result.Add( new List<T>( l ) ), resultSize );
            return result;
        }

        /// <summary>
        /// Reads at most two elements, so it also works on long or endless sequences.
        /// </summary>
        public static bool HasOne<T>( this IEnumerable<T> items ) {
            using( var enumerator = items.GetEnumerator() ) {
                if( !enumerator.MoveNext() )
                    return false;
                if( enumerator.MoveNext() )
                    return false;
                return true;
            }
        }

        public static int IndexOf<T>( this IEnumerable<T> items, T item ) {
            foreach( var indexed in items.WithIndices() )
                if( Equals( indexed.Item, item ) )
                    return indexed.Index;
            return -1;
        }

        /// <summary>
        /// Fills result by depth-first search. indices[d] holds the list position chosen for slot
        /// d. Initial values of Length - d - 2 become Length - d - 1 after the first increment. For
        /// [a,b,c] with size 2, indices start as [0,-1], and the callback sees [b,a], [c,a] and
        /// [c,b]. If the size exceeds list.Count, depth 0 hits its limit at once and nothing is
        /// emitted.
        /// </summary>
        private static void ForEachCombinations<T>( this IList<T> list, Action<IList<T>> action, int? resultSize = null,
                                                    bool allowDuplicates = false ) {
            if( list == null )
                throw new ArgumentNullException( "list" );
            if( action == null )
                throw new ArgumentNullException( "action" );
            if( resultSize.HasValue && resultSize.Value <= 0 )
                throw new ArgumentException( "resultSize" );
            var result = new T[resultSize.HasValue ? resultSize.Value : list.Count];
            var indices = new int[result.Length];
            for( int i = 0; i < indices.Length; i++ )
                indices[i] = allowDuplicates ? -1 : indices.Length - i - 2;
            int depth = 0;
            while( depth != -1 ) {
                indices[depth]++;
                // Each depth's index may not reach the index of the depth above it, which keeps
                // them strictly falling. Depth 0 stops at or past list.Count; at that limit the slot is
                // reset and the search backs up one level.
                if( indices[depth] >= ( depth == 0 ? list.Count : indices[depth - 1] + ( allowDuplicates ? 1 : 0 ) ) ) {
                    indices[depth] = allowDuplicates ? -1 : indices.Length - depth - 2;
                    depth--;
                    continue;
                }
                // Only the last depth triggers the callback, so every slot is filled before action
                // runs.
                result[depth] = list[indices[depth]];
                if( depth < indices.Length - 1 )
                    depth++;
                else
                    action( result );
            }
        }

        public static T Max2<T, TComparable>( this IEnumerable<T> items, Func<T, TComparable> selector ) where TComparable : IComparable {
            using( var e = items.GetEnumerator() ) {
                if( !e.MoveNext() )
                    throw new InvalidOperationException( "Collection is empty." );
                var result = e.Current;
                var maxValue = selector( result );
                while( e.MoveNext() ) {
                    var v = selector( e.Current );
                    // The strict comparison keeps the earliest element among equal maxima. For
                    // values 3, 5, 5 it returns the first 5.
                    if( maxValue.CompareTo( v ) < 0 ) {
                        result = e.Current;
                        maxValue = v;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the smallest projected value, not the element. An empty sequence leaves min at
        /// default(T2). Ties keep the first value because replacement needs Compare &gt; 0.
        /// </summary>
        public static T2 Min<T, T2>( this IEnumerable<T> items, Func<T, T2> select, IComparer<T2> comparer ) {
            var min = default( T2 );
            items.Select( select ).ForFirstAndOthers( t => min = t, t => {
                                                                         if( comparer.Compare( min, t ) > 0 )
                                                                                 min = t;
                                                                     } );
            return min;
        }

        public static T Min2<T, TComparable>( this IEnumerable<T> items, Func<T, TComparable> selector ) where TComparable : IComparable {
            using( var e = items.GetEnumerator() ) {
                if( !e.MoveNext() )
                    throw new InvalidOperationException( "Collection is empty." );
                var result = e.Current;
                var minValue = selector( result );
                while( e.MoveNext() ) {
                    var v = selector( e.Current );
                    // The strict comparison keeps the earliest element among equal minima.
                    if( minValue.CompareTo( v ) > 0 ) {
                        result = e.Current;
                        minValue = v;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Returns every element whose value is within epsilon of the maximum. For values 5, 4.95
        /// and 3 with epsilon 0.1, it keeps the first two. The source is enumerated once for Max
        /// and again when the result is read. LINQ Max throws on an empty sequence.
        /// </summary>
        public static IEnumerable<T> MultiMax<T>( this IEnumerable<T> items, Func<T, float> selector, float epsilon ) {
            var max = items.Max( selector );
            return items.Where( t => ( max - selector( t ) ) <= epsilon );
        }

        public static T Next<T>( this T[] items, int index ) {
            var next = index + 1;
            // Wraps once from the last index to 0, so the array is treated as a ring.
            if( next >= items.Length )
                next = 0;
            return items[next];
        }

        public static IEnumerable<T> NotNull<T>( this IEnumerable<T> items ) where T : class {
            return items.Where( item => item != null );
        }

        public static T Previous<T>( this T[] items, int index ) {
            var prev = index - 1;
            // Wraps from index 0 to the last element.
            if( prev < 0 )
                prev = items.Length - 1;
            return items[prev];
        }

        /// <summary>
        /// The enumerator only captures the head into result and is disposed before returning. The
        /// returned sequence is a fresh Skip(1) over items, so items must be enumerable more than
        /// once.
        /// </summary>
        public static IEnumerable<T> PullHead<T>( this IEnumerable<T> items, out T result ) {
            using( var e = items.GetEnumerator() ) {
                if( !e.MoveNext() )
                    throw new InvalidOperationException();
                result = e.Current;
                return items.Skip( 1 );
            }
        }

        public static T SingleOrDefault2<T>( this IEnumerable<T> items ) {
            return items.SingleOrDefault2( t => true );
        }

        /// <summary>
        /// Unlike LINQ's SingleOrDefault, returns default(T) instead of throwing when more than one
        /// element matches. It stops at the second match. With no match it also returns default(T).
        /// </summary>
        public static T SingleOrDefault2<T>( this IEnumerable<T> items, Predicate<T> predicate ) {
            var found = false;
            var value = default( T );
            foreach( var item in items ) {
                if( !predicate( item ) )
                    continue;
                if( found )
                    return default( T );
                value = item;
                found = true;
            }
            return value;
        }

        public static CircularLinkedList<T> ToCircularList<T>( this IEnumerable<T> items ) {
            return new CircularLinkedList<T>( items );
        }

        public static IEnumerable<Indexed<T>> WithIndices<T>( this IEnumerable<T> items ) {
            var i = 0;
            foreach( var item in items )
                yield return new Indexed<T>( i++, item );
        }

        public static IEnumerable<T> Yield<T>( this T item ) {
            yield return item;
        }

        [Pure]
        public static IEnumerable<TResult> Zip<TResult, TLeft, TRight>( this IEnumerable<TLeft> items, IEnumerable<TRight> other,
                                                                        Func<TLeft, TRight, TResult> selector ) {
            // Both enumerators advance together on each step.
            using( var leftEnumerator = items.GetEnumerator() )
            using( var rightEnumerator = other.GetEnumerator() ) {
                while( true ) {
                    bool leftMoved = leftEnumerator.MoveNext();
                    bool rightMoved = rightEnumerator.MoveNext();
                    // Unequal lengths throw only when the shorter side runs out, after the matched
                    // pairs have already been yielded.
                    if( leftMoved != rightMoved )
                        throw new InvalidOperationException();
                    if( !leftMoved )
                        yield break;
                    yield return selector( leftEnumerator.Current, rightEnumerator.Current );
                }
            }
        }
    }
}
