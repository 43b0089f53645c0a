using System;
using System.Collections.Generic;

namespace CaldaRel.Data
{
    /// <summary>
    /// One Data Monitor (live data) item of the DM database.
    /// </summary>
    public class DmData : ICloneable
    {
        /// <summary>
        /// DTC encode type from the DM database: 1: Keihin, 2: TVS, other: original (see CustomDtcDataUnpacker)
        /// </summary>
        public static int DTC_EncodeType;

        public uint ID;
        public string Name;
        public uint NumberOfDecimals;
        public string Unit;
        public Dictionary<int, string> PatternDisplay = new Dictionary<int, string>();
        public bool SupportChart;
        public string ShortName;
        public double MinValue;
        public double MaxValue;
        public double ScaleInterval;
        public string ChartDisplayText;
        public double MultipleRate;
        public string GroupName;

        public object Clone()
        {
            return MemberwiseClone();
        }

        public void Clear()
        {
            ID = 0;
            Name = null;
            NumberOfDecimals = 0;
            Unit = null;
            PatternDisplay = new Dictionary<int, string>();
            SupportChart = false;
            ShortName = null;
            MinValue = 0;
            MaxValue = 0;
            ScaleInterval = 0;
            ChartDisplayText = null;
            MultipleRate = 0;
            GroupName = null;
        }
    }
}
