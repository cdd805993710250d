/*
 * Copying contract whose covariant out T lets an ICloneable of a derived type serve as one of its
 * base.
 */
using System;

namespace Alpha
{
    public interface ICloneable<out T>
    {
        T Clone();
    }
}
