namespace VeltaZa.Math {
    /// <summary>
    /// Represents the plane types of the frustum
    /// </summary>
    public enum FrustumPlane { Near = 5, Far = 4, Left = 1, Right = 0, Top = 3, Bottom = 2 }
}
