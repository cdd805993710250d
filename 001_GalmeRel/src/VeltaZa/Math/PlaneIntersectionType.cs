namespace VeltaZa.Math {
    /// <summary>
    /// Represents the type of intersection.
    /// </summary>
    public enum PlaneIntersectionType { Intersecting, Front, Back }
}
