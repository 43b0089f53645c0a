using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CaldaRel.Database.LorbefenDBHelper;

namespace CaldaRel.Data.Unpacker
{
    /// <summary>
    /// Live data (DM) parser for the BLE VDI.
    /// An id list (Add, Setting) is a row of big-endian 2-byte DM ids.
    /// A live-data frame (Unpack) is a big-endian 2-byte mask, then one big-endian 4-byte float for each set bit:
    /// bit i (from the lowest) stands for the i-th id given to Setting.
    /// </summary>
    public class BleVdiDataUnpacker
    {
        private DmLorbefenDBHelper mDmDBHelper;

        /// <summary>
        /// ids the ECU supports, by order of arrival
        /// </summary>
        private Dictionary<int, int> mAllDmIDValues = new Dictionary<int, int>();

        /// <summary>
        /// ids the live-data frames carry, by their bit in the mask
        /// </summary>
        private Dictionary<int, int> mCurrentDmIDValues = new Dictionary<int, int>();

        private ConcurrentDictionary<int, float> mValues = new ConcurrentDictionary<int, float>();

        public BleVdiDataUnpacker(DmLorbefenDBHelper dmDBHelper)
        {
            mDmDBHelper = dmDBHelper;
        }

        public GesturePos GesturePosValue { get; set; }

        public bool HardwareStatus { get; set; }

        /// <summary>
        /// Adds supported ids.
        /// </summary>
        public void Add(byte[] lvIds)
        {
            foreach (int id in ReadIds(lvIds))
            {
                if (!mAllDmIDValues.ContainsValue(id))
                {
                    mAllDmIDValues.Add(mAllDmIDValues.Count, id);
                }
            }
        }

        /// <summary>
        /// Sets the ids the live-data frames carry.
        /// </summary>
        public void Setting(byte[] lvIds)
        {
            Dictionary<int, int> current = new Dictionary<int, int>();
            foreach (int id in ReadIds(lvIds))
            {
                current.Add(current.Count, id);
            }
            mCurrentDmIDValues = current;
        }

        private static List<int> ReadIds(byte[] lvIds)
        {
            List<int> ids = new List<int>();
            for (int i = 0; i + 1 < lvIds.Length; i += 2)
            {
                ids.Add((lvIds[i] << 8) | lvIds[i + 1]);
            }
            return ids;
        }

        public void ClearLVIDs()
        {
            mAllDmIDValues.Clear();
        }

        public void ClearLVData()
        {
            mValues.Clear();
        }

        public bool Unpack(byte[] datas)
        {
            Dictionary<int, int> current = mCurrentDmIDValues;
            try
            {
                LorbefenBinaryReader br = new LorbefenBinaryReader(datas);
                int mask = br.ReadUInt16();
                for (int i = 0; i < 16; i++)
                {
                    if ((mask & (1 << i)) != 0)
                    {
                        float value = br.ReadSingle();
                        if (current.ContainsKey(i))
                        {
                            mValues[current[i]] = value;
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string ShowData()
        {
            return string.Join(", ", mValues.Select(o => o.Key + "=" + o.Value));
        }

        public ConcurrentDictionary<int, float> Values
        {
            get { return mValues; }
        }

        public Dictionary<int, int> AllDmIDValues
        {
            get { return mAllDmIDValues; }
        }

        public Dictionary<int, int> CurrentDmIDValues
        {
            get { return mCurrentDmIDValues; }
        }

        /// <summary>
        /// Supported ids that are readiness items.
        /// </summary>
        public Dictionary<int, int> AllReadinessIDValues
        {
            get
            {
                Dictionary<int, int> readiness = new Dictionary<int, int>();
                foreach (int id in mAllDmIDValues.Values.Where(o => mDmDBHelper.ReadinessValues.ContainsKey(o)))
                {
                    readiness.Add(readiness.Count, id);
                }
                return readiness;
            }
        }

        public List<DmData> AllLvDatasForGauge
        {
            get { return LvDatasForGauge(mAllDmIDValues); }
        }

        public List<DmData> CurrentLvDatasForGauge
        {
            get { return LvDatasForGauge(mCurrentDmIDValues); }
        }

        private List<DmData> LvDatasForGauge(Dictionary<int, int> ids)
        {
            Dictionary<int, DmData> gauge = mDmDBHelper.ValuesForGaugeDictionary;
            return ids.Values.Where(o => gauge.ContainsKey(o)).Select(o => gauge[o]).ToList();
        }
    }
}
