/*
 * Issues increasing numeric identifiers starting at 1, with a separate static counter for each
 * type argument T.
 */
using System;
using System.Threading;

namespace Alpha
{
    public class Id<T>
    {
        static long nextId;

        public Id()
        {
            // Interlocked keeps instances created concurrently from receiving the same value.
            Value = Interlocked.Increment(ref nextId);
        }

        public long Value { get; private set; }

        public override string ToString()
        {
            return String.Format("{0}", Value);
        }
    }
}
