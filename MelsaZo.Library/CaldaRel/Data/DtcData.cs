/*
 * One DTC record. Clone makes a field-by-field copy and Clear resets every field; with an int and
 * three strings, a clone shares no mutable state.
 */
using System;

namespace CaldaRel.Data
{
    /// <summary>
    /// One DTC record of the DTC database.
    /// </summary>
    public class DtcData : ICloneable
    {
        public int DtcHexNumber;
        public string DtcName;
        public string DtcCodeForDisplay;
        public string ImgName;

        public object Clone()
        {
            return MemberwiseClone();
        }

        public void Clear()
        {
            DtcHexNumber = 0;
            DtcName = null;
            DtcCodeForDisplay = null;
            ImgName = null;
        }
    }
}
