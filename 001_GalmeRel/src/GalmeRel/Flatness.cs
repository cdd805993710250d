/*
 * Holds one shared tolerance value in a public, assignable static field.
 */
using JetBrains.Annotations;

namespace GalmeRel
{
    public class Flatness
    {
        public static float TheFlatness = 0.0001f;
    }
}
