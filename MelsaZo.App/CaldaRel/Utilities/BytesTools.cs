/*
 * Turns hex digit pairs into bytes; Convert.FromHexString throws FormatException on an odd length
 * or a non-hex digit.
 */
using System;

namespace CaldaRel.Utilities
{
    public static class BytesTools
    {
        /// <summary>
        /// "0A1B" -> { 0x0A, 0x1B }
        /// </summary>
        public static byte[] hexStringToByteArray(string hexString)
        {
            return Convert.FromHexString(hexString);
        }
    }
}
