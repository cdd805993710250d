/*
 * Exercises two library helpers and one disposal helper with xUnit facts. The first matcher keeps
 * predicates per subtype of a common base and runs only those whose type the tested object has.
 * The second also hands back the item a matching object carries. MultiDisposable disposes a set of
 * children and gathers their failures. Small nested types supply the subtypes, and a child whose
 * disposal can be made to throw.
 */
using System;
using System.Linq;
using Alpha;
using Xunit;

namespace Alpha.Tests
{
    public class MatchingTests
    {
        class Tag
        {
        }

        class Box : Tag, IItemCarrier<string>
        {
            public string Item { get; set; }
        }

        class Bag : Tag
        {
        }

        [Fact]
        public void MatcherRunsOnlyTheTestsOfTheTagsType()
        {
            var matcher = new Matcher<Tag>();
            var bagTests = 0;
            // The counter rises on every call while the predicate always yields false, so bagTests
            // records how often the Bag test ran without ever letting a Bag match.
            matcher.Add<Bag>(t => ++bagTests > 0 && false);
            matcher.Add<Box>(t => t.Item == "yes");

            Assert.True(matcher.Matches(new Box { Item = "yes" }));
            Assert.False(matcher.Matches(new Box { Item = "no" }));
            // Two Box objects have been tested and bagTests is still 0, so the Bag predicate was
            // skipped for them.
            Assert.Equal(0, bagTests);
            Assert.False(matcher.Matches(new Bag()));
            Assert.Equal(1, bagTests);
            // MatchesAny holds because one element passes: the Bag fails its test and the Box
            // carrying "yes" passes.
            Assert.True(matcher.MatchesAny(new Tag[] { new Bag(), new Box { Item = "yes" } }));
        }

        [Fact]
        public void MatcherTestsOfABaseTypeAcceptSubtypes()
        {
            var matcher = new Matcher<Tag>();
            matcher.Add<Tag>(t => t is Bag);

            Assert.True(matcher.Matches(new Bag()));
            // A Box is a Tag, so the Tag predicate runs for it and returns false, because a Box is
            // not a Bag.
            Assert.False(matcher.Matches(new Box()));
        }

        [Fact]
        public void ItemCarrierMatcherYieldsTheCarriedItem()
        {
            var matcher = new ItemCarrierMatcher<Tag, Box, string>(t => t.Item.Length > 1);
            string item;

            Assert.True(matcher.TryMatch(new Box { Item = "ok" }, out item));
            Assert.Equal("ok", item);
            Assert.False(matcher.TryMatch(new Box { Item = "x" }, out item));
            // After a failed match the out item is null rather than the value of the previous
            // successful call.
            Assert.Null(item);
            Assert.False(matcher.TryMatch(new Bag(), out item));
            // Built without a predicate, the matcher accepts any Box, even one carrying an empty
            // string.
            Assert.True(new ItemCarrierMatcher<Tag, Box, string>().TryMatch(new Box { Item = "" }, out item));
        }
    }

    public class DisposalTests
    {
        class Child : IDisposable
        {
            readonly Exception _failure;

            public Child(Exception failure = null)
            {
                _failure = failure;
            }

            public bool Disposed { get; private set; }

            public void Dispose()
            {
                Disposed = true;
                if (_failure != null)
                {
                    throw _failure;
                }
            }
        }

        [Fact]
        public void EveryChildIsDisposedAndAllFailuresAreReportedTogether()
        {
            var first = new InvalidOperationException("first");
            var second = new NotSupportedException("second");
            var children = new[] { new Child(first), new Child(), new Child(second) };

            // The first child throws, yet the later children are still disposed. Both failures
            // arrive in one AggregateExceptionCompat in child order, and the middle child adds
            // nothing.
            var thrown = Assert.Throws<AggregateExceptionCompat>(() => new MultiDisposable(children).Dispose());

            Assert.All(children, t => Assert.True(t.Disposed));
            Assert.Equal(new Exception[] { first, second }, thrown.InnerExceptions.ToArray());
        }

        [Fact]
        public void DisposingWithoutFailuresThrowsNothing()
        {
            var child = new Child();
            new MultiDisposable(child).Dispose();
            Assert.True(child.Disposed);
        }

        [Fact]
        public void NullChildrenAreRejected()
        {
            Assert.Throws<ArgumentNullException>(() => new MultiDisposable(new Child(), null));
            Assert.Throws<ArgumentNullException>(() => new MultiDisposable((IDisposable[]) null));
        }
    }
}
