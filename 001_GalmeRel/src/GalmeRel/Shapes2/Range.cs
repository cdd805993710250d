/*
 * Pairs a read-only minimum and maximum of any type; Min and Max are stored as given, without
 * being ordered.
 */
namespace GalmeRel.Shapes2
{
    public struct Range<T>
    {
        public readonly T Min;

        public readonly T Max;

        public Range(T min, T max)
        {
            this.Min = min;
            this.Max = max;
        }
    }
}
