using System;
using System.Collections.Generic;
using System.Linq;

namespace Alpha
{
    /// <summary>
    /// Several exceptions thrown as one, for frameworks without AggregateException.
    /// </summary>
    [Serializable]
    public class AggregateExceptionCompat : Exception
    {
        readonly Exception[] _innerExceptions;

        public AggregateExceptionCompat(IEnumerable<Exception> innerExceptions)
            : this(innerExceptions.ToArray())
        { }

        AggregateExceptionCompat(Exception[] innerExceptions)
            : base(String.Format("{0} exception(s) occurred.", innerExceptions.Length),
                   innerExceptions.FirstOrDefault())
        {
            _innerExceptions = innerExceptions;
        }

        public IList<Exception> InnerExceptions
        {
            get { return _innerExceptions; }
        }
    }
}
