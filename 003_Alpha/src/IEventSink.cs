/*
 * Receiver of events; EventBus implements it by passing each event to its handlers.
 */
namespace Alpha
{
    public interface IEventSink
    {
        void PushEvent(IEvent busEvent);
    }
}
