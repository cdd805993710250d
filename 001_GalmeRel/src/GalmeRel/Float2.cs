/*
 * Two-component float vector whose IVector members forward to its operators, so generic code and
 * direct arithmetic give identical results. It adds polar conversion and a random unit direction
 * drawn from one static Random shared by every MakeRandom call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alpha;
using GalmeRel.Shapes2;

namespace GalmeRel
{
    /// <summary>
    /// Two-component float vector. == and Equals compare exactly; EpsilonEquals allows a tolerance
    /// per component.
    /// </summary>
    [Serializable]
    public struct Float2 : IVector<Float2>, IEpsilonEquatable<Float2, float>
    {
        /// <summary>
        /// Created once for the type, so successive MakeRandom calls continue one sequence instead
        /// of each seeding a new generator.
        /// </summary>
        private static readonly Random Random = new Random();

        public float X;
        public float Y;

        public Float2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public Float2(float value) : this(value, value)
        {
        }

        public int Dimensions => 2;

        /// <summary>
        /// Lets generic IVector code read components by position: 0 gives X, 1 gives Y, and any
        /// other index throws ArgumentOutOfRangeException.
        /// </summary>
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return X;
                    case 1:
                        return Y;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(index));
                }
            }
        }

        /// <summary>
        /// The "r" format round-trips each float and the invariant culture keeps '.' as the decimal
        /// separator, so the emitted text compiles back to the same value; (1.5, -2) gives "new
        /// Float2(1.5f, -2f)".
        /// </summary>
        public string ConstructionString => string.Format(CultureInfo.InvariantCulture, "new Float2({0}f, {1}f)", X.ToString("r", CultureInfo.InvariantCulture), Y.ToString("r", CultureInfo.InvariantCulture));

        public Float2 Make(IEnumerable<float> components)
        {
            // Only the first two components are used and extras are ignored; fewer than two makes
            // the array index throw IndexOutOfRangeException. The values of this instance play no
            // part.
            var c = components.ToArray();
            return new Float2(c[0], c[1]);
        }

        public Float2 Add(Float2 other) => this + other;

        public Float2 Subtract(Float2 other) => this - other;

        public Float2 Scale(float factor) => this * factor;

        /// <summary>
        /// (3, 4) gives LengthSquared 25 and Length 5.
        /// </summary>
        public float Length() => MathF.Sqrt(LengthSquared());

        public float LengthSquared() => X * X + Y * Y;

        /// <summary>
        /// A zero vector gives NaN components.
        /// </summary>
        public Float2 Normalize() => this * (1f / Length());

        public Range<Float2> SortComponents(Float2 other)
        {
            // Example: (1, 5) and (3, 2) give the range from (1, 2) to (3, 5).
            return new Range<Float2>(new Float2(Math.Min(X, other.X), Math.Min(Y, other.Y)), new Float2(Math.Max(X, other.X), Math.Max(Y, other.Y)));
        }

        public bool EpsilonEquals(Float2 other, float epsilon)
        {
            return MathF.EpsilonEquals(X, other.X, epsilon) && MathF.EpsilonEquals(Y, other.Y, epsilon);
        }

        /// <summary>
        /// Angle of the vector from the +X axis, in radians, from -pi to pi.
        /// </summary>
        public float GetPolarAngle() => (float)Math.Atan2(Y, X);

        public static Float2 FromPolarCoordinates(float angle, float radius)
        {
            return new Float2(radius * MathF.Cos(angle), radius * MathF.Sin(angle));
        }

        /// <summary>
        /// A unit vector pointing in a random direction.
        /// </summary>
        public static Float2 MakeRandom()
        {
            // NextDouble is in [0, 1), so the angle covers [0, 2π) and radius 1 gives a unit
            // vector.
            return FromPolarCoordinates((float)(Random.NextDouble() * 2 * Math.PI), 1f);
        }

        public static float Dot(Float2 left, Float2 right) => left.X * right.X + left.Y * right.Y;

        public static Float2 operator +(Float2 left, Float2 right) => new Float2(left.X + right.X, left.Y + right.Y);

        public static Float2 operator -(Float2 left, Float2 right) => new Float2(left.X - right.X, left.Y - right.Y);

        public static Float2 operator *(Float2 vector, float scale) => new Float2(vector.X * scale, vector.Y * scale);

        public static Float2 operator *(float scale, Float2 vector) => vector * scale;

        public static Float2 operator /(Float2 vector, float scale) => new Float2(vector.X / scale, vector.Y / scale);

        /// <summary>
        /// Divides the scalar by each component: 1 / (2, 4) is (0.5, 0.25); a zero component gives
        /// an infinity or NaN.
        /// </summary>
        public static Float2 operator /(float value, Float2 vector) => new Float2(value / vector.X, value / vector.Y);

        /// <summary>
        /// Exact float comparison: a NaN component makes == false, even for a vector compared with
        /// itself.
        /// </summary>
        public static bool operator ==(Float2 left, Float2 right) => left.X == right.X && left.Y == right.Y;

        public static bool operator !=(Float2 left, Float2 right) => !(left == right);

        public override bool Equals(object obj) => obj is Float2 && this == (Float2)obj;

        /// <summary>
        /// X's hash is multiplied by 397 before the XOR, because multiplication binds tighter, so
        /// (a, b) and (b, a) usually hash differently.
        /// </summary>
        public override int GetHashCode() => X.GetHashCode() * 397 ^ Y.GetHashCode();

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1})", X, Y);
    }
}
