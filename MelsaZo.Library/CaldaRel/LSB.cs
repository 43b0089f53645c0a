/*
 * Converts a pair of integers to and from the text form "U/L".
 */
using System;

namespace CaldaRel
{
    public struct LSB
    {
        public int U;
        public int L;

        public static bool TryParse(string src, out LSB lsb)
        {
            string[] split = src.Split(new char[] { '/' });
            int u, l;
            // The text must contain exactly one slash with an integer on each side. For example,
            // "3/4" gives U=3 and L=4. Inputs like "3/4/5" or "a/4" return false with a zeroed
            // LSB.
            if (split.Length == 2 && int.TryParse(split[0], out u) && int.TryParse(split[1], out l))
            {
                lsb = new LSB() { U = u, L = l};
                return true;
            }
            lsb = new LSB();
            return false;
        }

        public override string ToString()
        {
            return this.U.ToString() + "/" + this.L.ToString();
        }
    }
}
