/*
 * Holds a read-only origin and direction vector; the direction is stored as given, without being
 * normalised.
 */
namespace GalmeRel.Shapes2
{
    public class Ray<TVector> where TVector : IVector<TVector>
    {
        public readonly TVector Origin;
        public readonly TVector Direction;

        public Ray(TVector origin, TVector direction)
        {
            Origin = origin;
            Direction = direction;
        }
    }
}
