/*
 * Tests a value against predicates registered for specific subtypes of T. A predicate runs only
 * when the value's runtime type is its declared type or derives from it, and the first predicate
 * that returns true makes the value match. ItemCarrierMatcher uses one such test to recognise
 * carriers of a given type and pull out their Item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alpha
{
    public class Matcher<T>
    {
        /// <summary>
        /// Holds Func&lt;TTag, bool&gt; delegates with differing TTag types, so the list element
        /// type is Object.
        /// </summary>
        readonly List<Object> _exprs;

        public Matcher()
        {
            _exprs = new List<Object>();
        }

        public void Add<TTag>(Func<TTag, bool> test)
            where TTag : T
        {
            _exprs.Add(test);
        }

        public bool Matches(T tag)
        {
            foreach (var expr in _exprs)
            {
                // The delegate type's first generic argument is the TTag it was added with. tag
                // must not be null, because its runtime type is read.
                if (expr.GetType().GetGenericArguments()[0] == tag.GetType() || 
                        expr.GetType().GetGenericArguments()[0].IsAssignableFrom(tag.GetType()))
                {
                    var func = (Delegate) expr;
                    // DynamicInvoke is used because TTag is only known at run time.
                    var result = (bool) func.DynamicInvoke(tag);
                    if (result)
                    {
                        return true;
                    }
                }
            }
            // This is also the result when no predicates were added.
            return false;
        }

        public bool MatchesAny(IEnumerable<T> tags)
        {
            return tags.Any(Matches);
        }
    }

    public class ItemCarrierMatcher<TCarrierBase, TCarrier, TItem> : Matcher<TCarrierBase>
        where TCarrier : IItemCarrier<TItem>, TCarrierBase
    {
        public ItemCarrierMatcher(Func<TCarrier, bool> predicate = null)
        {
            // Without a predicate, any TCarrier matches.
            predicate = predicate ?? (_ => true);
            Add<TCarrier>(match => predicate(match));
        }

        public bool TryMatch(TCarrierBase carrierBase, out TItem item)
        {
            if (Matches(carrierBase))
            {
                // A match from the constructor's test means carrierBase is a TCarrier.
                var carrier = (TCarrier) carrierBase;
                item = carrier.Item;
                return true;
            }

            item = default(TItem);
            return false;
        }
    }
}
