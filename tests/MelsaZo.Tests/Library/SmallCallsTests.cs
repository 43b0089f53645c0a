/*
 * Pins the rules of three small helpers: LSB parsing of "upper/lower", RangePair's limit order,
 * and ChunkBy's in-order cutting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaRel;
using Xunit;

namespace MelsaZo.Tests.Library
{
    /// <summary>
    /// The small public calls of part 001 keep their rules.
    /// </summary>
    public class SmallCallsTests
    {
        [Fact]
        public void LsbParsesUpperSlashLower()
        {
            LSB lsb;
            // The text must be two numbers joined by a slash, and ToString gives back the same
            // form.
            Assert.True(LSB.TryParse("3/40", out lsb));
            Assert.Equal((3, 40, "3/40"), (lsb.U, lsb.L, lsb.ToString()));
            // Any other separator, or a part that is not a number, makes TryParse return false.
            Assert.False(LSB.TryParse("3-40", out lsb));
            Assert.False(LSB.TryParse("3/x", out lsb));
        }

        [Fact]
        public void RangePairRefusesALowerLimitAboveTheUpper()
        {
            // The first argument is the upper limit and the second the lower. Passing a lower
            // limit above the upper throws instead of swapping them.
            Assert.Equal(2u, new RangePair(5, 2).lowerLimit);
            Assert.Throws<ArgumentOutOfRangeException>(() => new RangePair(2, 5));
        }

        [Fact]
        public void ChunkByCutsInOrder()
        {
            // 25 items cut by 10 give 10, 10 and 5, and the last chunk starts at 21, so the order
            // is kept and the short chunk comes last.
            List<List<int>> chunks = Enumerable.Range(1, 25).ToList().ChunkBy(10);
            Assert.Equal(new[] { 10, 10, 5 }, chunks.Select(o => o.Count));
            Assert.Equal(21, chunks[2][0]);
        }
    }
}
