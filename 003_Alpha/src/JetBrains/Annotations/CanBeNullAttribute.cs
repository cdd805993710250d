// ReSharper disable once CheckNamespace
namespace JetBrains.Annotations
{
    using System;

    /// <summary>
    /// Marker attribute in the annotation namespace, letting analysis tools treat the marked item as
    /// a value, parameter or result that may be null.
    /// </summary>
    public class CanBeNullAttribute : Attribute
    { }
}
