/*
 * Fixed-size ring buffer that overwrites its oldest slot once every slot is full.
 */
namespace Alpha
{
    public class LimitedList<T>
    {
        public readonly T[] Items;
        public readonly int Max;
        int _pos;

        public LimitedList(int max)
        {
            Max = max;
            Items = new T[max];
        }

        public void Put(T item)
        {
            Items[_pos] = item;
            // With Max 3, putting a, b, c, d leaves Items as d, b, c, so Items is in slot order
            // rather than insertion order.
            _pos = (_pos + 1) % Max;
        }
    }
}
