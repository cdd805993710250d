using GalmeRel;
using Xunit;

namespace GalmeRel.Tests
{
    /// <summary>
    /// Matrices for row vectors (v·M) and tolerant asserts.
    /// </summary>
    internal static class Helpers
    {
        public static Float4x4 Identity() => new Float4x4 { M11 = 1, M22 = 1, M33 = 1, M44 = 1 };

        public static Float4x4 Translation(float x, float y, float z) => new Float4x4 { M11 = 1, M22 = 1, M33 = 1, M44 = 1, M41 = x, M42 = y, M43 = z };

        /// <summary>
        /// Right-handed perspective looking down -z with a 90 degree field of view, square aspect
        /// and depth mapped to -w..w.
        /// </summary>
        public static Float4x4 Perspective(float near, float far) => new Float4x4
        {
            M11 = 1, M22 = 1, M33 = (near + far) / (near - far), M34 = -1, M43 = 2 * near * far / (near - far)
        };

        public static void Near(Float3 expected, Float3 actual, float epsilon = 1e-4f)
        {
            Assert.True(expected.EpsilonEquals(actual, epsilon), $"expected {expected}, got {actual}");
        }

        public static void Near(Float2 expected, Float2 actual, float epsilon = 1e-4f)
        {
            Assert.True(expected.EpsilonEquals(actual, epsilon), $"expected {expected}, got {actual}");
        }
    }
}
