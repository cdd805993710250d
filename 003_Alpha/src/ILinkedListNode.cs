/*
 * Node view used by LinkedList2, where IsPseudoNode marks the list's sentinel head.
 */
namespace Alpha
{
    public interface ILinkedListNode<T>
    {
        T Item { get; set; }
        ILinkedListNode<T> Next { get; }
        ILinkedListNode<T> Previous { get; }
        bool IsPseudoNode { get; }
    }
}
