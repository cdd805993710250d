/*
 * Contract for equality within a tolerance whose type the implementer chooses.
 */
namespace GalmeRel
{
    public interface IEpsilonEquatable<T, TEpsilon>
    {
        bool EpsilonEquals(T other, TEpsilon epsilon);
    }
}
