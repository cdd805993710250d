/*
 * Three-component float vector whose IVector members forward to its operators. It adds the dot and
 * cross products, distances, per-component clamping, and point and direction transforms by a
 * Float4x4 under the row-vector convention.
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
    /// Three-component float vector. Matrices act on it as a row vector (v·M). == and Equals
    /// compare exactly; EpsilonEquals allows a tolerance per component.
    /// </summary>
    [Serializable]
    public struct Float3 : IVector<Float3>, IEpsilonEquatable<Float3, float>
    {
        public float X;
        public float Y;
        public float Z;

        public Float3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Extends a 2D point with a depth: ((1, 2), 3) gives (1, 2, 3).
        /// </summary>
        public Float3(Float2 xy, float z) : this(xy.X, xy.Y, z)
        {
        }

        public int Dimensions => 3;

        /// <summary>
        /// 0, 1 and 2 give X, Y and Z; any other index throws ArgumentOutOfRangeException.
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
                    case 2:
                        return Z;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(index));
                }
            }
        }

        /// <summary>
        /// Round-trip "r" formatting in the invariant culture, so the text compiles back to the
        /// same three components.
        /// </summary>
        public string ConstructionString => string.Format(CultureInfo.InvariantCulture, "new Float3({0}f, {1}f, {2}f)", X.ToString("r", CultureInfo.InvariantCulture), Y.ToString("r", CultureInfo.InvariantCulture), Z.ToString("r", CultureInfo.InvariantCulture));

        public Float3 Make(IEnumerable<float> components)
        {
            // Uses the first three components; fewer than three makes the array index throw
            // IndexOutOfRangeException.
            var c = components.ToArray();
            return new Float3(c[0], c[1], c[2]);
        }

        public Float3 Add(Float3 other) => this + other;

        public Float3 Subtract(Float3 other) => this - other;

        public Float3 Scale(float factor) => this * factor;

        public float Length() => MathF.Sqrt(LengthSquared());

        public float LengthSquared() => X * X + Y * Y + Z * Z;

        /// <summary>
        /// A zero vector gives NaN components.
        /// </summary>
        public Float3 Normalize() => this * (1f / Length());

        public Range<Float3> SortComponents(Float3 other)
        {
            return new Range<Float3>(new Float3(Math.Min(X, other.X), Math.Min(Y, other.Y), Math.Min(Z, other.Z)), new Float3(Math.Max(X, other.X), Math.Max(Y, other.Y), Math.Max(Z, other.Z)));
        }

        public bool EpsilonEquals(Float3 other, float epsilon)
        {
            return MathF.EpsilonEquals(X, other.X, epsilon) && MathF.EpsilonEquals(Y, other.Y, epsilon) && MathF.EpsilonEquals(Z, other.Z, epsilon);
        }

        /// <summary>
        /// The instance forms only forward to the static transforms below.
        /// </summary>
        public Float3 TransformCoordinate(Float4x4 transform) => TransformCoordinate(this, transform);

        public Float3 TransformNormal(Float4x4 transform) => TransformNormal(this, transform);

        /// <summary>
        /// Transforms the point (x, y, z, 1) and divides the result by its w.
        /// </summary>
        public static Float3 TransformCoordinate(Float3 v, Float4x4 m)
        {
            // w is the dot product of (x, y, z, 1) with the matrix's fourth column. For an affine
            // matrix (M14 = M24 = M34 = 0, M44 = 1) it is 1 and the division changes nothing; with
            // an identity rotation and M41 = 10, (1, 2, 3) maps to (11, 2, 3). A w of 0 gives
            // infinities or NaN.
            var w = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
            return new Float3(
                (v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41) / w,
                (v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42) / w,
                (v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43) / w);
        }

        /// <summary>
        /// Transforms the direction (x, y, z, 0), so the translation is left out. The result is not
        /// normalized.
        /// </summary>
        public static Float3 TransformNormal(Float3 v, Float4x4 m)
        {
            // Only the upper 3x3 block is read, so a translation-only matrix leaves (1, 2, 3)
            // unchanged.
            return new Float3(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);
        }

        public static void Clamp(ref Float3 value, ref Float3 min, ref Float3 max, out Float3 result)
        {
            // Each component is clamped on its own against the matching components of min and max;
            // the ref parameters only avoid copying the structs.
            result = new Float3(MathF.Clamp(value.X, min.X, max.X), MathF.Clamp(value.Y, min.Y, max.Y), MathF.Clamp(value.Z, min.Z, max.Z));
        }

        public static float Dot(Float3 left, Float3 right) => left.X * right.X + left.Y * right.Y + left.Z * right.Z;

        public static Float3 Cross(Float3 left, Float3 right)
        {
            // Right-handed: Cross((1, 0, 0), (0, 1, 0)) is (0, 0, 1), and swapping the arguments
            // negates the result.
            return new Float3(left.Y * right.Z - left.Z * right.Y, left.Z * right.X - left.X * right.Z, left.X * right.Y - left.Y * right.X);
        }

        /// <summary>
        /// Length of the difference: (0, 0, 0) and (1, 2, 2) are sqrt(9) = 3 apart.
        /// </summary>
        public static float Distance(Float3 left, Float3 right) => (left - right).Length();

        /// <summary>
        /// Skips the square root, which is enough when distances are only compared.
        /// </summary>
        public static float DistanceSquared(Float3 left, Float3 right) => (left - right).LengthSquared();

        public static Float3 Subtract(Float3 left, Float3 right) => left - right;

        public static Float3 operator +(Float3 left, Float3 right) => new Float3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);

        public static Float3 operator -(Float3 left, Float3 right) => new Float3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);

        public static Float3 operator *(Float3 vector, float scale) => new Float3(vector.X * scale, vector.Y * scale, vector.Z * scale);

        public static Float3 operator *(float scale, Float3 vector) => vector * scale;

        public static Float3 operator /(Float3 vector, float scale) => new Float3(vector.X / scale, vector.Y / scale, vector.Z / scale);

        public static bool operator ==(Float3 left, Float3 right) => left.X == right.X && left.Y == right.Y && left.Z == right.Z;

        public static bool operator !=(Float3 left, Float3 right) => !(left == right);

        public override bool Equals(object obj) => obj is Float3 && this == (Float3)obj;

        /// <summary>
        /// Folds in X, then Y, then Z, multiplying by 397 before each XOR, so the order of the
        /// components affects the hash.
        /// </summary>
        public override int GetHashCode() => (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
    }
}
