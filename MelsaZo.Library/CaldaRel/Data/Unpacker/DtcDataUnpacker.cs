using System;
using System.Collections.Generic;
using System.IO;
using CaldaRel.Database;
using CaldaRel.Database.LorbefenDBHelper;

namespace CaldaRel.Data.Unpacker
{
    /// <summary>
    /// DTC frame parser: the frame is a row of records, each holding a big-endian DTC number; the DTC records
    /// come from the DTC database. The plain layout is 2-byte records holding just the DTC.
    /// </summary>
    public class DtcDataUnpacker
    {
        protected List<int> dtcs = new List<int>();

        protected DtcLorbefenDBHelper dtcDBHelper;

        public DtcDataUnpacker(Stream stream, String fileName, string iso3CountryCodeStr = null)
        {
            dtcDBHelper = new DtcLorbefenDBHelper(stream, fileName, iso3CountryCodeStr);
        }

        public DtcDataUnpacker(String dtcLorbefenDbPath, string iso3CountryCodeStr = null)
        {
            dtcDBHelper = new DtcLorbefenDBHelper(dtcLorbefenDbPath, iso3CountryCodeStr);
        }

        public DtcDataUnpacker(LorbefenDB dtcDB, string iso3CountryCodeStr = null)
        {
            dtcDBHelper = new DtcLorbefenDBHelper(dtcDB, iso3CountryCodeStr);
        }

        public virtual bool Unpack(byte[] datas)
        {
            return Unpack(datas, 2, 0, 2);
        }

        /// <summary>
        /// Reads the DTC of each record (a DTC of 0 fills an empty record) and looks them up.
        /// </summary>
        /// <param name="recordSize">bytes of one record</param>
        /// <param name="dtcOffset">where the DTC starts in the record</param>
        /// <param name="dtcLength">bytes of the DTC</param>
        protected bool Unpack(byte[] datas, int recordSize, int dtcOffset, int dtcLength)
        {
            dtcs.Clear();
            for (int i = 0; i + recordSize <= datas.Length; i += recordSize)
            {
                int dtcID = 0;
                for (int j = 0; j < dtcLength; j++)
                {
                    dtcID = (dtcID << 8) | datas[i + dtcOffset + j];
                }
                if (dtcID != 0 && !dtcs.Contains(dtcID))
                {
                    dtcs.Add(dtcID);
                }
            }

            if (dtcs.Count == 0)
            {
                dtcs.Add(0);
            }

            this.dtcDBHelper.GetInfoFromLorbefenDB(ref dtcs);

            return true;
        }

        public DtcData[] Values
        {
            get { return dtcDBHelper.Values; }
        }

        public Dictionary<int, DtcData> ValuesMap
        {
            get { return dtcDBHelper.ValuesMap; }
        }

        public void Clear()
        {
            dtcDBHelper.Clear();
        }
    }
}
