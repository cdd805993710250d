/*
 * Broadcasts each pushed event synchronously to every handler currently attached to EventPushed.
 */
using System;

namespace Alpha
{
    public class EventBus : IEventSink
    {
        public event Action<IEvent> EventPushed;

        protected virtual void OnEventPushed(IEvent obj)
        {
            // The local copy keeps a handler removed between the null check and the call from
            // causing a null invocation.
            var handler = EventPushed;
            if (handler != null)
            {
                handler(obj);
            }
        }

        public void PushEvent(IEvent busEvent)
        {
            OnEventPushed(busEvent);
        }
    }
}
