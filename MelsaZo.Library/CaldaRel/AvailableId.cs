/*
 * Pairs two unsigned bounds. The constructor throws when upperLimit is below lowerLimit, but it
 * accepts equal limits. Note that the upper limit comes first.
 */
using System;

namespace CaldaRel
{
    public struct RangePair
    {
        public readonly uint upperLimit;
        public readonly uint lowerLimit;
        public RangePair(uint upperLimit, uint lowerLimit)
        {
            if (upperLimit < lowerLimit)
            {
                throw new ArgumentOutOfRangeException("lowerLimit greater than upperLimit");
            }
            this.upperLimit = upperLimit;
            this.lowerLimit = lowerLimit;
        }
    }
}
