using System;

namespace Alpha {
    /// <summary>Extensions to enum types.</summary>
    public static class EnumerationExtensions {
        /// <summary>Add a bitmask to an enum value.</summary>
        public static T Add<T>( this Enum flag, T value ) where T : struct {
            // Both values must be of the same enum type. The int casts below throw for any enum
            // whose underlying type is not int.
            if( flag.GetType() != value.GetType() )
                throw new ArgumentException();
            return (T)(object)((int)(object)flag | (int)(object)value);
        }

        /// <summary>Check to see if a value has a certain bitmask.</summary>
        public static bool Has<T>( this Enum flag, T value ) where T : struct {
            if( flag.GetType() != value.GetType() )
                throw new ArgumentException();
            // True only if every bit in value is set; a zero value always passes.
            return ( (int)(object)flag & (int)(object)value ) == (int)(object)value;
        }

        /// <summary>Remove a bitmask from an enum value.</summary>
        public static T Remove<T>( this Enum flag, T value ) where T : struct {
            if( flag.GetType() != value.GetType() )
                throw new ArgumentException();
            // Clears the bits of value and keeps the other bits of flag.
            return (T)(object)((int)(object)flag & ~(int)(object)value);
        }
    }
}
