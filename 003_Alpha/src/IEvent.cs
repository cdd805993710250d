namespace Alpha
{
    /// <summary>
    /// Marks what an <see cref="EventBus"/> carries; subscribers test for the concrete type.
    /// </summary>
    public interface IEvent
    {
    }
}
