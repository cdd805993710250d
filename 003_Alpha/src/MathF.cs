using System;

namespace Alpha
{
    /// <summary>
    /// Float versions of the System.Math helpers, plus a few small ones of their own.
    /// </summary>
    public static class MathF
    {
        /// <summary>
        /// True when a and b differ by at most epsilon, so an epsilon of 0 asks for exact equality.
        /// </summary>
        public static bool EpsilonEquals(float a, float b, float epsilon)
        {
            return Math.Abs(a - b) <= epsilon;
        }

        /// <summary>
        /// a + (b - a) * t; t is not clamped.
        /// </summary>
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        public static void Swap(ref float a, ref float b)
        {
            var temp = a;
            a = b;
            b = temp;
        }

        public static float Sqrt(float value)
        {
            return (float)Math.Sqrt(value);
        }

        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }

        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        public static float Abs(float value)
        {
            return Math.Abs(value);
        }

        public static float Cos(float angle)
        {
            return (float)Math.Cos(angle);
        }

        public static float Sin(float angle)
        {
            return (float)Math.Sin(angle);
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// Clamps to the range 0..1.
        /// </summary>
        public static float Saturate(float value)
        {
            return Clamp(value, 0f, 1f);
        }
    }
}
