namespace VeltaZa.Math {
    /// <summary>
    /// Represents the plane types of the frustum
    /// </summary>
    public enum FrustumPlane { Near = 4, Far = 5, Left = 1, Right = 0, Top = 3, Bottom = 2 }
}
