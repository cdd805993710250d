using GalmeRel.Shapes2;

namespace GalmeRel
{
    /// <summary>
    /// An object that can be hit by a ray or a screen point.
    /// </summary>
    public interface IPickable
    {
        bool TestRayIntersection(Float4x4 transform, Ray<Float3> ray, out IntersectInformation[] hits);

        bool TestScreenIntersection(int x, int y, out IntersectInformation[] hits);

        bool CheckFrontSideHit(IntersectInformation hit, ref Float3 direction, ref Float4x4 transform);
    }

    /// <summary>
    /// An object whose bounds under a transform can be tested for culling.
    /// </summary>
    public interface ICullable
    {
        BoundingSphere CalculateBoundingSphere(Float4x4 transform);

        BoundingBoxN<Float3> CalculateBoundingBox(Float4x4 transform);
    }
}
