/*
 * Records a hit on one primitive (distance, point, primitive index, U and V) and treats two
 * records as equal when the index matches exactly and U, V and Distance each differ by less than
 * 1e-5; Point takes no part in equality or hashing.
 */
using System;

namespace GalmeRel
{
    public struct IntersectInformation : IEquatable<IntersectInformation>
    {
        public float Distance;
        public Float3 Point;
        public uint PrimitiveIndex;
        public float U;
        public float V;

        public static bool operator ==(IntersectInformation left, IntersectInformation right)
        {
            // With two struct arguments this resolves to object.Equals(object, object), because
            // the ref overload needs ref arguments, so both sides are boxed and the test ends in
            // the typed Equals below.
            return Equals(right, left);
        }

        public static bool operator !=(IntersectInformation left, IntersectInformation right)
        {
            return !Equals(right, left);
        }

        /// <summary>
        /// Equality allows a 1e-5 tolerance on U, V and Distance, so only the exact index is
        /// hashed; values that are equal always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return PrimitiveIndex.GetHashCode();
        }

        public override bool Equals(object value)
        {
            if (value == null)
            {
                return false;
            }

            if (!(value is IntersectInformation))
            {
                return false;
            }

            return Equals((IntersectInformation)value);
        }

        public bool Equals(IntersectInformation other)
        {
            // For example, U values 0.5 and 0.500004 compare equal, while 0.5 and 0.50002 do not;
            // the float differences are widened to double before the check.
            const double k_epsilon = 1e-5;
            return this.PrimitiveIndex == other.PrimitiveIndex &&
                Math.Abs(this.U - other.U) < k_epsilon &&
                Math.Abs(this.V - other.V) < k_epsilon &&
                Math.Abs(this.Distance - other.Distance) < k_epsilon;
        }

        /// <summary>
        /// Runs the same test through references, so neither struct is copied.
        /// </summary>
        public static bool Equals(ref IntersectInformation right, ref IntersectInformation left)
        {
            const double k_epsilon = 1e-5;
            return right.PrimitiveIndex == left.PrimitiveIndex &&
                Math.Abs(right.U - left.U) < k_epsilon &&
                Math.Abs(right.V - left.V) < k_epsilon &&
                Math.Abs(right.Distance - left.Distance) < k_epsilon;
        }
    }
}
