using System.Collections.Generic;
using GalmeRel.Shapes2;

namespace GalmeRel
{
    /// <summary>
    /// A vector of any dimension, as the generic boxes, lines and curves use it. Every operation
    /// returns a new vector.
    /// </summary>
    public interface IVector<T>
    {
        int Dimensions { get; }

        float this[int index] { get; }

        /// <summary>
        /// Builds a vector of this type from its components.
        /// </summary>
        T Make(IEnumerable<float> components);

        T Add(T other);

        T Subtract(T other);

        T Scale(float factor);

        float Length();

        float LengthSquared();

        T Normalize();

        /// <summary>
        /// Per-component minimum and maximum of this vector and other.
        /// </summary>
        Range<T> SortComponents(T other);

        /// <summary>
        /// C# text that builds this vector, e.g. "new Float2(1f, 2f)".
        /// </summary>
        string ConstructionString { get; }
    }
}
