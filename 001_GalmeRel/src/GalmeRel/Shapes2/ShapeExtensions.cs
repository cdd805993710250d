using Alpha;

namespace GalmeRel.Shapes2
{
    public static class ShapeExtensions
    {
        /// <summary>
        /// Merges the bounds of every segment into one box. Aggregate with a seed selector has no
        /// seed value, so a shape with no segments throws.
        /// </summary>
        public static BoundingBoxN<TVector> GetBounds<TVector>(this IShape<TVector> shape) where TVector : IVector<TVector>
        {
            var res = shape.GetSegments().Aggregate((bezier => bezier.GetBounds()),
                (n, bezier) => n.Combine(bezier.GetBounds()));

            return res;
        }
    }
}
