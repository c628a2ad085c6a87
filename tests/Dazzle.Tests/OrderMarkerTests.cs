/*
 * Checks OrderMarker, a text key whose ordering lets a new marker be made after any marker or
 * strictly between two.
 */
using Dazzle.ResourceProvider;
using Xunit;

namespace Dazzle.Tests
{
    public class OrderMarkerTests
    {
        /// <summary>
        /// Next raises the last symbol when it can, as 5 becomes 6; past the highest symbol z it
        /// appends 1, so z becomes z1 and 1z becomes 1z1.
        /// </summary>
        [Theory]
        [InlineData("0", "1")]
        [InlineData("5", "6")]
        [InlineData("z", "z1")]
        [InlineData("1z", "1z1")]
        public void NextRaisesTheLastSymbolOrExtendsPastTheHighest(string from, string next)
        {
            Assert.Equal(next, new OrderMarker(from).Next.Text);
            Assert.True(new OrderMarker(from).CompareTo(new OrderMarker(from).Next) < 0);
        }

        /// <summary>
        /// Between takes a symbol midway between the differing symbols, as A and a give N; when
        /// none fits, as between 1 and 2, it extends the lower marker, giving 1U.
        /// </summary>
        [Theory]
        [InlineData("0", "2", "1")]
        [InlineData("1", "2", "1U")]
        [InlineData("A", "a", "N")]
        [InlineData("1", "1U", "1F")]
        [InlineData("z", "z1", "z0U")]
        public void BetweenLiesStrictlyBetween(string low, string high, string expected)
        {
            OrderMarker mid = OrderMarker.Between(new OrderMarker(low), new OrderMarker(high));

            Assert.Equal(expected, mid.Text);
            Assert.True(new OrderMarker(low).CompareTo(mid) < 0);
            Assert.True(mid.CompareTo(new OrderMarker(high)) < 0);
        }

        [Fact]
        public void PrefixSortsFirstAndInfinitySortsLast()
        {
            // A marker that is a prefix of another sorts before it.
            Assert.True(new OrderMarker("1").CompareTo(new OrderMarker("1U")) < 0);
            Assert.True(new OrderMarker("1U").CompareTo(new OrderMarker("1")) > 0);
            Assert.True(new OrderMarker("zzz").CompareTo(OrderMarker.Infinity) < 0);
            // Comparing with null gives 0, not an ordering.
            Assert.Equal(0, new OrderMarker("1").CompareTo(null));
        }

        [Fact]
        public void MarkersWithTheSameTextAreEqual()
        {
            Assert.Equal(new OrderMarker("1U"), new OrderMarker("1U"));
            Assert.Equal(new OrderMarker("1U").GetHashCode(), new OrderMarker("1U").GetHashCode());
            // Equality and hash go by exact text, so case counts.
            Assert.NotEqual(new OrderMarker("1U"), new OrderMarker("1u"));
        }
    }
}
