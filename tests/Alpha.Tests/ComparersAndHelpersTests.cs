using System;
using System.Collections.Generic;
using System.Linq;
using Alpha;
using Xunit;

namespace Alpha.Tests
{
    public class ComparersTests
    {
        [Fact]
        public void LambdaComparersDriveSortingAndHashing()
        {
            var byLength = new LambdaComparer<string>((x, y) => x.Length - y.Length);
            var items = new List<string> { "ccc", "a", "bb" };
            items.Sort(byLength);
            Assert.Equal(new[] { "a", "bb", "ccc" }, items);

            Assert.True("ccc".GreaterThan("a", byLength));
            Assert.True("a".LessThan("bb", byLength));
            Assert.True("ab".IsEqualTo("cd", byLength));
            Assert.False("ab".GreaterThan("cd", byLength));

            var ignoreCase = new LambdaEqualityComparer<string>((x, y) => x.ToUpperInvariant() == y.ToUpperInvariant(),
                                                                t => t.ToUpperInvariant().GetHashCode());
            Assert.Single(new HashSet<string>(new[] { "a", "A" }, ignoreCase));

            Assert.Throws<ArgumentNullException>(() => new LambdaComparer<string>(null));
        }

        [Fact]
        public void ReferenceEqualityTellsEqualCopiesApart()
        {
            var first = new string('x', 3);
            var second = new string('x', 3);
            var comparer = Alpha.ReferenceEqualityComparer<string>.Instance;

            Assert.False(comparer.Equals(first, second));
            Assert.True(comparer.Equals(first, first));
            Assert.Equal(2, new HashSet<string>(new[] { first, second, first }, comparer).Count);
        }
    }

    public class HelpersTests
    {
        [Flags]
        enum Access
        {
            None = 0,
            Read = 1,
            Write = 2,
        }

        enum Other
        {
            Any = 1,
        }

        class Keyed
        {
            public int Key;
            public string Name;

            public override bool Equals(object obj)
            {
                return ((Keyed) obj).Key == Key;
            }

            public override int GetHashCode()
            {
                return Key;
            }
        }

        [Fact]
        public void LimitedListOverwritesTheOldestSlot()
        {
            var list = new LimitedList<int>(3);
            foreach (var i in Enumerable.Range(1, 4))
            {
                list.Put(i);
            }

            Assert.Equal(new[] { 4, 2, 3 }, list.Items);
        }

        [Fact]
        public void RandomBoxGivesEveryItemOnceThenIsEmpty()
        {
            var box = new RandomBox<int>();
            foreach (var i in Enumerable.Range(1, 5))
            {
                box.Put(i);
            }

            var taken = new List<int>();
            while (!box.IsEmpty)
            {
                taken.Add(box.Take());
            }

            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, taken.OrderBy(t => t).ToArray());
            Assert.Throws<ArgumentOutOfRangeException>(() => box.Take());
        }

        [Fact]
        public void IdsAreUniqueAndRising()
        {
            var first = new Id<HelpersTests>();
            var second = new Id<HelpersTests>();

            Assert.Equal(first.Value + 1, second.Value);
            Assert.Equal(second.Value.ToString(), second.ToString());
        }

        [Fact]
        public void SetAndListAdditions()
        {
            var set = new HashSet<Keyed> { new Keyed { Key = 1, Name = "old" } };
            set.AddOrReplace(new Keyed { Key = 1, Name = "new" });
            set.AddOrReplace(new Keyed { Key = 2, Name = "two" });
            Assert.Equal(new[] { "new", "two" }, set.Select(t => t.Name).OrderBy(t => t).ToArray());

            IList<int> list = new List<int>();
            list.AddRange(1, 2);
            list.AddUnique(2);
            list.AddUnique(3);
            Assert.Equal(new[] { 1, 2, 3 }, list);
        }

        [Fact]
        public void FlagsAreAddedTestedAndRemoved()
        {
            var access = Access.Read.Add(Access.Write);

            Assert.Equal(Access.Read | Access.Write, access);
            Assert.True(access.Has(Access.Write));
            Assert.True(Access.Read.Has(Access.None));
            Assert.False(Access.Read.Has(Access.Read | Access.Write));
            Assert.Equal(Access.Read, access.Remove(Access.Write));
            Assert.Throws<ArgumentException>(() => Access.Read.Add(Other.Any));
            Assert.Throws<ArgumentException>(() => Access.Read.Has(Other.Any));
        }
    }
}
