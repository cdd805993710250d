// ReSharper disable once CheckNamespace
namespace JetBrains.Annotations
{
    using System;

    /// <summary>
    /// Marker attribute in the annotation namespace, letting analysis tools treat a method as
    /// side-effect free.
    /// </summary>
    public class PureAttribute : Attribute
    { }
}
