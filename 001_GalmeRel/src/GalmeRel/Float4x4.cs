using System;

namespace GalmeRel
{
    /// <summary>
    /// 4x4 float matrix, Mrc being row r and column c. Vectors are rows multiplied on the left
    /// (v·M), so the translation sits in M41, M42 and M43.
    /// </summary>
    [Serializable]
    public struct Float4x4
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        /// <summary>
        /// result = left·right, so a row vector is transformed by left first.
        /// </summary>
        public static void Multiply(ref Float4x4 left, ref Float4x4 right, out Float4x4 result)
        {
            Float4x4 a = left, b = right;
            result.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
            result.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
            result.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
            result.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
            result.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
            result.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
            result.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
            result.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
            result.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
            result.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
            result.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
            result.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
            result.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
            result.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
            result.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
            result.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
        }

        /// <summary>
        /// Replaces this matrix with its inverse, the adjugate over the determinant, both built from
        /// the 2x2 minors of the top two and bottom two rows. A singular matrix gives infinite or
        /// NaN entries.
        /// </summary>
        public void Invert()
        {
            var s0 = M11 * M22 - M21 * M12;
            var s1 = M11 * M23 - M21 * M13;
            var s2 = M11 * M24 - M21 * M14;
            var s3 = M12 * M23 - M22 * M13;
            var s4 = M12 * M24 - M22 * M14;
            var s5 = M13 * M24 - M23 * M14;

            var c5 = M33 * M44 - M43 * M34;
            var c4 = M32 * M44 - M42 * M34;
            var c3 = M32 * M43 - M42 * M33;
            var c2 = M31 * M44 - M41 * M34;
            var c1 = M31 * M43 - M41 * M33;
            var c0 = M31 * M42 - M41 * M32;

            var inv = 1f / (s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0);

            var m = this;
            M11 = (m.M22 * c5 - m.M23 * c4 + m.M24 * c3) * inv;
            M12 = (-m.M12 * c5 + m.M13 * c4 - m.M14 * c3) * inv;
            M13 = (m.M42 * s5 - m.M43 * s4 + m.M44 * s3) * inv;
            M14 = (-m.M32 * s5 + m.M33 * s4 - m.M34 * s3) * inv;
            M21 = (-m.M21 * c5 + m.M23 * c2 - m.M24 * c1) * inv;
            M22 = (m.M11 * c5 - m.M13 * c2 + m.M14 * c1) * inv;
            M23 = (-m.M41 * s5 + m.M43 * s2 - m.M44 * s1) * inv;
            M24 = (m.M31 * s5 - m.M33 * s2 + m.M34 * s1) * inv;
            M31 = (m.M21 * c4 - m.M22 * c2 + m.M24 * c0) * inv;
            M32 = (-m.M11 * c4 + m.M12 * c2 - m.M14 * c0) * inv;
            M33 = (m.M41 * s4 - m.M42 * s2 + m.M44 * s0) * inv;
            M34 = (-m.M31 * s4 + m.M32 * s2 - m.M34 * s0) * inv;
            M41 = (-m.M21 * c3 + m.M22 * c1 - m.M23 * c0) * inv;
            M42 = (m.M11 * c3 - m.M12 * c1 + m.M13 * c0) * inv;
            M43 = (-m.M41 * s3 + m.M42 * s1 - m.M43 * s0) * inv;
            M44 = (m.M31 * s3 - m.M32 * s1 + m.M33 * s0) * inv;
        }
    }
}
