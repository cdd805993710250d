/*
 * Exposes a read-only Item, which ItemCarrierMatcher extracts after a successful match.
 */
namespace Alpha
{
    public interface IItemCarrier<out T>
    {
        T Item { get; }
    }
}
