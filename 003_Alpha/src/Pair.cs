/*
 * Holds two mutable values of one type, with no constructor or equality logic.
 */
namespace Alpha
{
    public class Pair<T>
    {
        public T Item1 { get; set; }
        public T Item2 { get; set; }
    }
}
