using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Alpha;
using Xunit;

namespace Alpha.Tests
{
    public class EventsTests
    {
        class Listener
        {
            public readonly List<string> Heard = new List<string>();
        }

        class Owner : IWeakEventHandleOwner
        {
            readonly WeakEventHandle _handle = new WeakEventHandle();

            public WeakEventHandle Handle
            {
                get { return _handle; }
            }
        }

        class Ping : IEvent
        {
        }

        [Fact]
        public void RaiseReachesSubscribersAfterTheRaisedListeners()
        {
            var weakEvent = new WeakEvent<Listener>();
            var order = new List<string>();
            var listener = new Listener();
            var owner = new Owner();
            weakEvent.Raised += () => order.Add("raised");
            owner.SubscribeTo(weakEvent, listener);

            weakEvent.Raise(t => order.Add("subscriber"));

            Assert.Equal(new[] { "raised", "subscriber" }, order);
            Assert.Equal(1, weakEvent.GetSubscribersCount());
            GC.KeepAlive(owner);
        }

        [Fact]
        public void DisposingTheSubscriptionStopsDelivery()
        {
            var weakEvent = new WeakEvent<Listener>();
            var listener = new Listener();
            var handle = new WeakEventHandle();
            var subscription = weakEvent.Subscribe(handle, listener);

            subscription.Dispose();
            weakEvent.Raise(t => t.Heard.Add("x"));

            Assert.Empty(listener.Heard);
            Assert.Equal(0, weakEvent.GetSubscribersCount());
            Assert.Empty(handle.GetAttached());
        }

        [Fact]
        public void DisposingAnEndedSubscriptionIsQuiet()
        {
            // Once unsubscribed, nothing holds the record, so it can be collected before the
            // subscription is disposed.
            var weakEvent = new WeakEvent<Listener>();
            var handle = new WeakEventHandle();
            var subscription = weakEvent.Subscribe(handle, new Listener());
            handle.UnsubscribeAll();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            subscription.Dispose();
            subscription.Dispose();
            Assert.Equal(0, weakEvent.GetSubscribersCount());
        }

        [Fact]
        public void UnsubscribeAllLeavesEveryEventOfTheHandle()
        {
            var first = new WeakEvent<Listener>();
            var second = new WeakEvent<Listener>();
            var listener = new Listener();
            var handle = new WeakEventHandle();
            var other = new WeakEventHandle();
            first.Subscribe(handle, listener);
            second.Subscribe(handle, listener);
            first.Subscribe(handle, listener);
            second.Subscribe(other, listener);

            handle.UnsubscribeAll();
            first.Raise(t => t.Heard.Add("first"));
            second.Raise(t => t.Heard.Add("second"));

            Assert.Equal(new[] { "second" }, listener.Heard);
            Assert.Empty(handle.GetAttached());
            GC.KeepAlive(other);
        }

        [Fact]
        public void RaisingIntoADisposedHandleThrows()
        {
            var weakEvent = new WeakEvent<Listener>();
            var handle = new WeakEventHandle();
            weakEvent.Subscribe(handle, new Listener());
            handle.Dispose();

            Assert.True(handle.IsDisposed);
            Assert.Throws<InvalidOperationException>(() => weakEvent.Raise(t => { }));
        }

        [Fact]
        public void ASubscriberWhoseHandleWasCollectedIsDropped()
        {
            var weakEvent = new WeakEvent<Listener>();
            var listener = new Listener();
            SubscribeWithALostHandle(weakEvent, listener);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            weakEvent.Raise(t => t.Heard.Add("x"));

            Assert.Empty(listener.Heard);
            Assert.Equal(0, weakEvent.GetSubscribersCount());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SubscribeWithALostHandle(WeakEvent<Listener> weakEvent, Listener listener)
        {
            weakEvent.Subscribe(new WeakEventHandle(), listener);
        }

        [Fact]
        public void TypedWeakReferenceLetsGoOfItsTarget()
        {
            var reference = MakeLostReference();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            Assert.Null(reference.Target);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Alpha.WeakReference<Listener> MakeLostReference()
        {
            return Weak.Reference(new Listener());
        }

        [Fact]
        public void EventBusPushesEventsToItsSubscribers()
        {
            var bus = new EventBus();
            IEventSink sink = bus;
            var received = new List<IEvent>();
            sink.PushEvent(new Ping());
            bus.EventPushed += received.Add;
            var ping = new Ping();

            sink.PushEvent(ping);

            Assert.Same(ping, Assert.Single(received));
        }
    }
}
