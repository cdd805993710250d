namespace VeltaZa.Math {
    /// <summary>
    /// Represents the type of containment(to frustum).
    /// </summary>
    public enum ContainmentType { Intersects, Contains, Disjoint }
}
