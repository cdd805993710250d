/*
 * Lets subscribers receive callbacks without the event keeping them alive. Subscribe wraps the
 * subscriber and its handle in a record. The event's list holds only a weak reference to that
 * record, while the handle's attached list holds it strongly, so a subscription lasts as long as
 * its handle keeps it attached. Raise first fires the plain Raised delegate, then calls the given
 * action on each live record's subscriber, pruning cleared references as it goes. A subscription
 * ends through the disposer that Subscribe returns, or, for every event at once, through
 * UnsubscribeAll on the handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Alpha
{
    /// <summary>
    /// Lets an object expose the handle its subscriptions attach to, which SubscribeTo and the
    /// owner overload of Subscribe use.
    /// </summary>
    public interface IWeakEventHandleOwner
    {
        WeakEventHandle Handle { get; }
    }

    /// <summary>
    /// Non-generic base that lets UnsubscribeAll reach events of any subscriber type through the
    /// records attached to one handle.
    /// </summary>
    public abstract class WeakEvent
    {
        /// <summary>
        /// Implemented by records, so a handle's attached items lead back to the event that owns
        /// them.
        /// </summary>
        protected interface IAttachedToHandle
        {
            WeakEvent Event { get; }
        }

        protected abstract void UnsubscribeAllImpl(WeakEventHandle handle);
        /// <summary>
        /// Each attached item is cast to IAttachedToHandle, so the handle must hold only records;
        /// the owning event then removes all of its records for this handle. Items are detached
        /// while this loop walks the same list, and the walk continues because a removed node keeps
        /// its Next link.
        /// </summary>
        public static void UnsubscribeAll(WeakEventHandle handle)
        {
            foreach (IAttachedToHandle attachedToHandle in handle.GetAttached())
            {
                attachedToHandle.Event.UnsubscribeAllImpl(handle);
            }
        }
    }

    public sealed class WeakEvent<T> : WeakEvent
        where T : class
    {
        /// <summary>
        /// Weak references to records in subscription order; entries whose record was collected are
        /// removed lazily by GetSubscribersCount and Raise.
        /// </summary>
        readonly LinkedList2<WeakReference<WeakEventRecord>> _records;

        /// <summary>
        /// Backing delegate for Raised, which the accessors replace as a whole rather than change
        /// in place.
        /// </summary>
        Action _raised;

        public event Action Raised
        {
            add
            {
                Action current;
                Action snapshot;
                do
                {
                    // Lock-free update: the combined delegate is stored only if _raised still
                    // equals the value read, and if another thread changed it meanwhile the loop
                    // rereads and retries.
                    current = _raised;
                    snapshot = (Action) Delegate.Combine(current, value);
                }
                while (Interlocked.CompareExchange(ref _raised, snapshot, current) != current);
            }
            remove
            {
                Action current;
                Action snapshot;
                do
                {
                    // Uses the same compare-and-swap retry as add; removing a handler that is not
                    // present leaves the delegate unchanged.
                    current = _raised;
                    snapshot = (Action) Delegate.Remove(current, value);
                }
                while (Interlocked.CompareExchange(ref _raised, snapshot, current) != current);
            }
        }

        void OnRaised()
        {
            // Copying to a local keeps a concurrent removal of the last handler from nulling the
            // field between the check and the call.
            var raised = _raised;
            if (raised != null)
            {
                raised();
            }
        }

        public int GetSubscribersCount()
        {
            // Collected records are pruned before counting, so the result counts only records
            // alive at this moment. Removing the current node does not stop the walk, because
            // LinkedList2 leaves its Next link intact.
            foreach (var record in _records.Nodes)
            {
                var target = record.Item.Target;
                if (target == null)
                {
                    _records.Remove(record);
                }
            }

            return _records.Count;
        }

        public void Raise(Action<T> invoke)
        {
            // Raised fires once per call, before any subscriber is called and even when there are
            // no subscribers.
            OnRaised();
            foreach (var recordNode in _records.Nodes)
            {
                var record = recordNode.Item.Target;
                // A collected record means no handle holds it any longer, so its entry is dropped
                // and skipped.
                if (record == null)
                {
                    _records.Remove(recordNode);
                    continue;
                }

                // A live record whose handle was disposed but not unsubscribed stops the whole
                // raise, and subscribers after it are not called on this pass.
                if (record.Handle.IsDisposed)
                {
                    throw new InvalidOperationException();
                }

                // Subscribers are called in subscription order, synchronously on the raising
                // thread.
                invoke(record.Subscriber);
            }
        }

        /// <summary>
        /// Returns a disposer for this one subscription; subscribing the same subscriber again
        /// creates another record.
        /// </summary>
        public IDisposable Subscribe(WeakEventHandle handle, T subscriber)
        {
            var record = new WeakEventRecord(subscriber, handle, this);
            // Only this weak reference goes into the event's list; the strong reference belongs to
            // the handle.
            var reference = Weak.Reference(record);
            _records.AddTail(reference);

            // The local record is still referenced here, so Target cannot be null; attaching it to
            // the handle is what keeps it from being collected.
            handle.Attach(reference.Target);
            return new WeakEventDisposer(reference, this);
        }

        public IDisposable Subscribe(IWeakEventHandleOwner handleOwner, T subscriber)
        {
            return Subscribe(handleOwner.Handle, subscriber);
        }

        /// <summary>
        /// Ties a subscriber to its handle and its owning event; the handle's attached list keeps
        /// it alive.
        /// </summary>
        class WeakEventRecord : IAttachedToHandle
        {
            public readonly T Subscriber;
            public readonly WeakEventHandle Handle;
            public readonly WeakEvent<T> Parent;

            public WeakEventRecord(T subscriber, WeakEventHandle handle, WeakEvent<T> parent)
            {
                Subscriber = subscriber;
                Handle = handle;
                Parent = parent;
            }

            public WeakEvent Event
            {
                get { return Parent; }
            }
        }

        /// <summary>
        /// Undoes one subscription by removing its weak reference from the event's list and
        /// detaching the record from its handle.
        /// </summary>
        class WeakEventDisposer : IDisposable
        {
            readonly WeakReference<WeakEventRecord> _recordReference;
            readonly WeakEvent<T> _eventBase;

            public WeakEventDisposer(WeakReference<WeakEventRecord> recordReference, WeakEvent<T> eventBase)
            {
                _recordReference = recordReference;
                _eventBase = eventBase;
            }

            public void Dispose()
            {
                // Finds the entry holding this same reference object; if it is no longer listed,
                // nothing is removed.
                _eventBase._records.Remove(_recordReference);
                // The record is gone once it was unsubscribed and collected; then there is nothing
                // left to detach.
                var record = _recordReference.Target;
                if (record != null)
                {
                    record.Handle.Detach(record);
                }
            }
        }

        /// <summary>
        /// Removes only this event's records attached to the handle, each found by the identity of
        /// the record behind its weak reference.
        /// </summary>
        protected override void UnsubscribeAllImpl(WeakEventHandle handle)
        {
            foreach (var item in handle.GetAttached())
            {
                var attached = (IAttachedToHandle) item;
                if (Object.ReferenceEquals(attached.Event, this))
                {
                    // First throws if the record is no longer listed, so this expects each
                    // attached record of this event to still be in _records.
                    var recordNode = _records.Nodes.First(node => ReferenceEquals(node.Item.Target, attached));
                    _records.Remove(recordNode);
                    // Detaching drops the handle's strong reference, after which the record can be
                    // collected.
                    handle.Detach(attached);
                }
            }
        }

        public WeakEvent()
        {
            _records = new LinkedList2<WeakReference<WeakEventRecord>>();
        }
    }

    /// <summary>
    /// Holds its attached records strongly until they are detached; Dispose only sets IsDisposed
    /// and detaches nothing.
    /// </summary>
    public class WeakEventHandle : IDisposable
    {
        readonly LinkedList2<object> _attached = new LinkedList2<object>();

        /// <summary>
        /// Read by Raise, which throws when it reaches a record whose handle is disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        public WeakEventHandle()
        {
            IsDisposed = false;
        }
        
        public IEnumerable<object> GetAttached()
        {
            // Returns the live list itself, so callers see later Attach and Detach calls.
            return _attached;
        }

        public void Attach(object item)
        {
            _attached.AddTail(item);
        }

        /// <summary>
        /// Removes the first attached item that is equal by object.Equals; nothing happens if the
        /// item is absent.
        /// </summary>
        public void Detach(object item)
        {
            _attached.Remove(item);
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    /// <summary>
    /// Convenience forms that forward to WeakEvent.Subscribe and WeakEvent.UnsubscribeAll.
    /// </summary>
    public static class WeakEventHandleExtensions
    {
        public static IDisposable SubscribeTo<T>(this IWeakEventHandleOwner handleOwner, WeakEvent<T> e, T subscriber)
            where T : class
        {
            return e.Subscribe(handleOwner, subscriber);
        }

        public static void UnsubscribeAll(this WeakEventHandle handle)
        {
            WeakEvent.UnsubscribeAll(handle);
        }
    }

    public static class Weak
    {
        public static WeakReference<T> Reference<T>(T item) where T : class
        {
            return new WeakReference<T>(item);
        }
    }

    /// <summary>
    /// Typed wrapper over System.WeakReference; Target hides the untyped base property and returns
    /// null once the target has been collected.
    /// </summary>
    public class WeakReference<T> : WeakReference
        where T: class 
    {
        public new T Target
        {
            get { return (T) base.Target; }
            set { base.Target = value; }
        }

        public WeakReference(T target)
            : base(target)
        { }

        public WeakReference(T target, bool trackResurrection)
            : base(target, trackResurrection)
        { }

        /// <summary>
        /// Constructor used when the reference is deserialized.
        /// </summary>
        protected WeakReference(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
