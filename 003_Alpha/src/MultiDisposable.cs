/*
 * Disposes a fixed set of children together, in the order given, and reports every failure at once
 * after all children have been disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alpha
{
    public class MultiDisposable : IDisposable
    {
        readonly IDisposable[] _children;

        public MultiDisposable(params IDisposable[] children)
            : this((IEnumerable<IDisposable>) children)
        { }

        public MultiDisposable(IEnumerable<IDisposable> children)
        {
            if (children == null)
            {
                throw new ArgumentNullException("children");
            }
            // The children are copied at construction, so later changes to the source sequence do
            // not affect which children are disposed; a null child is rejected here rather than at
            // disposal.
            _children = children.ToArray();
            if (_children.Any(t => t == null))
            {
                throw new ArgumentNullException("children");
            }

        }

        public void Dispose()
        {
            // Created only on the first failure. If the second of three children throws, the first
            // and third are still disposed, and one AggregateExceptionCompat built from that
            // single exception is thrown afterwards.
            List<Exception> exceptions = null;
            foreach (var child in _children)
            {
                try
                {
                    child.Dispose();
                }
                catch (Exception e)
                {
                    if (exceptions == null)
                    {
                        exceptions = new List<Exception>();
                    }
                    exceptions.Add(e);
                }
            }

            if (exceptions != null)
            {
                throw new AggregateExceptionCompat(exceptions);
            }
        }
    }
}
