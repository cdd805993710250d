using Alpha;

namespace GalmeRel.Shapes2
{
    public static class ShapeExtensions
    {
        /// <summary>
        /// Merges the bounds of every segment into one box; a shape with no segments gives the
        /// default box, as Alpha's Aggregate does.
        /// </summary>
        public static BoundingBoxN<TVector> GetBounds<TVector>(this IShape<TVector> shape) where TVector : IVector<TVector>
        {
            return shape.GetSegments().Aggregate((bezier => bezier.GetBounds()),
                (n, bezier) => n.Combine(bezier.GetBounds()));
        }
    }
}
