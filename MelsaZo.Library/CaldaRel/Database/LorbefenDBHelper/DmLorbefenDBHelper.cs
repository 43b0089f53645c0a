/*
 * Loads data-monitor definitions from a LorbefenDB at construction and keeps them in memory after
 * the database is disposed. Each constructor opens or takes a database, then GetDmInfo reads the
 * live-view table and the readiness table, picking a TWN or CHN variant of each when the file has
 * one, and finally the DTC encoding type, which goes into a static field on DmData and is
 * therefore shared by every instance. Each row becomes a cloned DmData keyed by its ID.
 * Chart-capable rows from both tables are also indexed in one gauge map, where a readiness row
 * replaces a live-view row with the same ID. The properties hand out the internal collections or
 * lists built from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CaldaRel.Data;

namespace CaldaRel.Database.LorbefenDBHelper
{
    public class DmLorbefenDBHelper
    {
        /// <summary>
        /// Used only while a constructor runs; every constructor disposes it once loading succeeds,
        /// so nothing after construction reads from it.
        /// </summary>
        private LorbefenDB db;

        /// <summary>
        /// Keyed by the table's uint ID cast to int; an ID above int.MaxValue wraps to a negative
        /// key under the default unchecked conversion.
        /// </summary>
        private Dictionary<int, DmData> DmDatas = new Dictionary<int, DmData>();
        /// <summary>
        /// Holds the very objects stored in DmDatas or ReadinessDatas, not further clones, for rows
        /// whose Support Chart cell parses as true. It is never cleared, which is what lets both
        /// loaders add to it in turn.
        /// </summary>
        private Dictionary<int, DmData> DmDatasForGauge = new Dictionary<int, DmData>();
        private Dictionary<int, DmData> ReadinessDatas = new Dictionary<int, DmData>();

        /// <summary>
        /// Null or any code other than TWN and CHN selects the unsuffixed tables.
        /// </summary>
        private string mAppIso3CountryStr;

        /// <summary>
        /// Opens the file and loads everything at once; a failed open throws before any table is
        /// read.
        /// </summary>
        public DmLorbefenDBHelper(string dbPath, string iso3CountryCodeStr = null)
        {
            db = LorbefenDB.OpenLorbefenDB(dbPath);
            if (db == null)
            {
                throw new Exception("NO DB FILE.");
            }
            mAppIso3CountryStr = iso3CountryCodeStr;

            GetDmInfo();
            db.Dispose();
        }

        /// <summary>
        /// Takes an already opened database but still disposes it once loading succeeds, so the
        /// caller's instance is disposed when this constructor returns.
        /// </summary>
        public DmLorbefenDBHelper(LorbefenDB db, string iso3CountryCodeStr = null)
        {
            this.db = db;
            if (this.db == null)
            {
                throw new Exception("NO DB FILE.");
            }
            mAppIso3CountryStr = iso3CountryCodeStr;

            GetDmInfo();
            db.Dispose();
        }

        /// <summary>
        /// Same loading as the path constructor, with the database read from stream and fileName
        /// passed through to OpenLorbefenDB.
        /// </summary>
        public DmLorbefenDBHelper(Stream stream, string fileName, string iso3CountryCodeStr = null)
        {
            db = LorbefenDB.OpenLorbefenDB(stream, fileName);
            if (db == null)
            {
                throw new Exception("NO DB FILE.");
            }
            mAppIso3CountryStr = iso3CountryCodeStr;

            GetDmInfo();
            db.Dispose();
        }

        /// <summary>
        /// Get Data Monitor information from Database
        /// </summary>
        private void GetDmInfo()
        {
            // Live view must load before readiness because both write into DmDatasForGauge. Either
            // loader throws if its table is missing, which aborts the constructor before the
            // database is disposed.
            GetLvDmInfo();
            GetReadinessDmInfo();
            // Any exception here, including a missing DTC_TYPE table, is discarded and leaves
            // DmData.DTC_EncodeType as it was.
            try
            {
                GetDtcEncodeTypeInfo();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Get Data Monitor information from Database for Live View
        /// </summary>
        private LorbefenDB.Table GetLvI18NTable()
        {
            LorbefenDB.Table table = null;
            // Returns DM_ZHTW or DM_ZHCN when the code matches and the file has that table, else
            // DM; the result is null only if DM is missing too.
            if (mAppIso3CountryStr != null)
            {
                if (mAppIso3CountryStr.Equals(ISO3CountryCode.TWN.ToString()))
                {
                    table = db.GetTableByName("DM_ZHTW");
                }
                else if (mAppIso3CountryStr.Equals(ISO3CountryCode.CHN.ToString()))
                {
                    table = db.GetTableByName("DM_ZHCN");
                }
            }

            //if there is no any i18n language table, use this one.
            if (table == null)
            {
                table = db.GetTableByName("DM");
            }
            return table;
        }
        private void GetLvDmInfo()
        {
            // Clearing makes this a rebuild rather than an append; it runs once per instance, from
            // the constructor.
            DmDatas.Clear();

            LorbefenDB.Table table;

            table = GetLvI18NTable();

            if (table == null)
            {
                throw new Exception("NO DM TABLE.");
            }
            string[][] rows = table.GetAll();
            // One scratch object is filled for each row, and a clone of it is stored, not the
            // object itself.
            DmData dmTempData = new DmData();

            uint fieldIndex;
            UInt32 uint32_placeholder = 0;
            bool bool_placeholder = false;
            double double_placeholder = 0;
            for (int i = 0; i < rows.Length; ++i)
            {
                // A failed TryParse writes 0 or false to its out variable, so an empty or
                // unparsable ID, count, flag or number is stored as 0 or false instead of raising.
                fieldIndex = table.GetFeildIndexByName("ID");
                UInt32.TryParse(rows[i][fieldIndex], out uint32_placeholder);
                dmTempData.ID = uint32_placeholder;

                fieldIndex = table.GetFeildIndexByName("Name");
                dmTempData.Name = rows[i][fieldIndex];

                fieldIndex = table.GetFeildIndexByName("Number of Decimals");
                UInt32.TryParse(rows[i][fieldIndex], out uint32_placeholder);
                dmTempData.NumberOfDecimals = uint32_placeholder;

                fieldIndex = table.GetFeildIndexByName("Unit");
                dmTempData.Unit = rows[i][fieldIndex];

                fieldIndex = table.GetFeildIndexByName("Pattern Display");
                // PatternDisplay is assigned only for non-empty cells, so a row with an empty cell
                // keeps whatever dmTempData.Clear left in it.
                if (!rows[i][fieldIndex].Equals(""))
                {
                    dmTempData.PatternDisplay = UnpackPatternDisplay(rows[i][fieldIndex]);
                }

                fieldIndex = table.GetFeildIndexByName("Support Chart");
                Boolean.TryParse(rows[i][fieldIndex], out bool_placeholder);
                dmTempData.SupportChart = bool_placeholder;

                fieldIndex = table.GetFeildIndexByName("Short Name");
                dmTempData.ShortName = rows[i][fieldIndex];

                fieldIndex = table.GetFeildIndexByName("Min");
                Double.TryParse(rows[i][fieldIndex], out double_placeholder);
                dmTempData.MinValue = double_placeholder;
                
                fieldIndex = table.GetFeildIndexByName("Max");
                Double.TryParse(rows[i][fieldIndex], out double_placeholder);
                dmTempData.MaxValue = double_placeholder;

                fieldIndex = table.GetFeildIndexByName("Scale Interval");
                Double.TryParse(rows[i][fieldIndex], out double_placeholder);
                dmTempData.ScaleInterval = double_placeholder;

                fieldIndex = table.GetFeildIndexByName("Chart Display Text");
                dmTempData.ChartDisplayText = rows[i][fieldIndex];

                fieldIndex = table.GetFeildIndexByName("Multiple Rate");
                Double.TryParse(rows[i][fieldIndex], out double_placeholder);
                dmTempData.MultipleRate = double_placeholder;
                // Any exception from looking up or reading the Group Name column is ignored, so
                // the row still loads with GroupName left at its cleared value.
                try
                {
                    fieldIndex = table.GetFeildIndexByName("Group Name");
                    dmTempData.GroupName = rows[i][fieldIndex];
                }
                catch (Exception) { }

                // A duplicate ID replaces the earlier entry, so the last row in table order wins.
                if (!DmDatas.ContainsKey((int)dmTempData.ID))
                {
                    DmDatas.Add((int)dmTempData.ID, (DmData)dmTempData.Clone());
                }
                else
                {
                    DmDatas[(int)dmTempData.ID] = (DmData)dmTempData.Clone();
                }

                // The gauge entry is the object just stored in DmDatas, so a change made through
                // one map shows in the other.
                if (dmTempData.SupportChart)
                {
                    if (!DmDatasForGauge.ContainsKey((int)dmTempData.ID))
                    {
                        DmDatasForGauge.Add((int)dmTempData.ID, DmDatas[(int)dmTempData.ID]);
                    }
                    else
                    {
                        DmDatasForGauge[(int)dmTempData.ID] = DmDatas[(int)dmTempData.ID];
                    }
                }
                // Reset before the next row because some fields are assigned only conditionally.
                dmTempData.Clear();
            }
            Console.WriteLine("DmDatas Count : " + DmDatas.Count);
        }

        /// <summary>
        /// Get Data Monitor information from Database for Readiness
        /// </summary>
        private LorbefenDB.Table GetReadinessDmI18NTable()
        {
            LorbefenDB.Table table = null;
            // Same choice as GetLvI18NTable, applied to the READINESS tables.
            if (mAppIso3CountryStr != null)
            {
                if (mAppIso3CountryStr.Equals(ISO3CountryCode.TWN.ToString()))
                {
                    table = db.GetTableByName("READINESS_ZHTW");
                }
                else if (mAppIso3CountryStr.Equals(ISO3CountryCode.CHN.ToString()))
                {
                    table = db.GetTableByName("READINESS_ZHCN");
                }
            }

            //if there is no any i18n language table, use this one.
            if (table == null)
            {
                table = db.GetTableByName("READINESS");
            }
            return table;
        }
        private void GetReadinessDmInfo()
        {
            ReadinessDatas.Clear();

            LorbefenDB.Table table;

            table = GetReadinessDmI18NTable();

            if (table == null)
            {
                throw new Exception("NO READINESS TABLE.");
            }
            string[][] rows = table.GetAll();
            DmData dmTempData = new DmData();

            uint fieldIndex;
            UInt32 uint32_placeholder = 0;
            bool bool_placeholder = false;
            double double_placeholder = 0;
            // Parses the same columns as GetLvDmInfo except Group Name, with the same 0 or false
            // results for unparsable cells and last-row-wins for duplicate IDs.
            for (int i = 0; i < rows.Length; ++i)
            {
                fieldIndex = table.GetFeildIndexByName("ID");
                UInt32.TryParse(rows[i][fieldIndex], out uint32_placeholder);
                dmTempData.ID = uint32_placeholder;

                fieldIndex = table.GetFeildIndexByName("Name");
                dmTempData.Name = rows[i][fieldIndex];

                fieldIndex = table.GetFeildIndexByName("Number of Decimals");
                UInt32.TryParse(rows[i][fieldIndex], out uint32_placeholder);
                dmTempData.NumberOfDecimals = uint32_placeholder;

                fieldIndex = table.GetFeildIndexByName("Unit");
                dmTempData.Unit = rows[i][fieldIndex];

                fieldIndex = table.GetFeildIndexByName("Pattern Display");
                if (!rows[i][fieldIndex].Equals(""))
                {
                    dmTempData.PatternDisplay = UnpackPatternDisplay(rows[i][fieldIndex]);
                }

                fieldIndex = table.GetFeildIndexByName("Support Chart");
                Boolean.TryParse(rows[i][fieldIndex], out bool_placeholder);
                dmTempData.SupportChart = bool_placeholder;

                fieldIndex = table.GetFeildIndexByName("Short Name");
                dmTempData.ShortName = rows[i][fieldIndex];

                fieldIndex = table.GetFeildIndexByName("Min");
                Double.TryParse(rows[i][fieldIndex], out double_placeholder);
                dmTempData.MinValue = double_placeholder;

                fieldIndex = table.GetFeildIndexByName("Max");
                Double.TryParse(rows[i][fieldIndex], out double_placeholder);
                dmTempData.MaxValue = double_placeholder;

                fieldIndex = table.GetFeildIndexByName("Scale Interval");
                Double.TryParse(rows[i][fieldIndex], out double_placeholder);
                dmTempData.ScaleInterval = double_placeholder;

                fieldIndex = table.GetFeildIndexByName("Chart Display Text");
                dmTempData.ChartDisplayText = rows[i][fieldIndex];

                fieldIndex = table.GetFeildIndexByName("Multiple Rate");
                Double.TryParse(rows[i][fieldIndex], out double_placeholder);
                dmTempData.MultipleRate = double_placeholder;

                if (!ReadinessDatas.ContainsKey((int)dmTempData.ID))
                {
                    ReadinessDatas.Add((int)dmTempData.ID, (DmData)dmTempData.Clone());
                }
                else
                {
                    ReadinessDatas[(int)dmTempData.ID] = (DmData)dmTempData.Clone();
                }

                // Runs after GetLvDmInfo, so a chart-capable readiness ID replaces a live-view
                // gauge entry with the same ID.
                if (dmTempData.SupportChart)
                {
                    if (!DmDatasForGauge.ContainsKey((int)dmTempData.ID))
                    {
                        DmDatasForGauge.Add((int)dmTempData.ID, ReadinessDatas[(int)dmTempData.ID]);
                    }
                    else
                    {
                        DmDatasForGauge[(int)dmTempData.ID] = ReadinessDatas[(int)dmTempData.ID];
                    }
                }
                dmTempData.Clear();
            }
            Console.WriteLine("ReadinessDatas Count : " + ReadinessDatas.Count);
        }

        /// <summary>
        /// get dtc encode type, 1: ECU32, 2: ECU16, other: error
        /// </summary>
        private void GetDtcEncodeTypeInfo()
        {
            LorbefenDB.Table table;
            table = db.GetTableByName("DTC_TYPE");

            if (table == null)
            {
                // Thrown to GetDmInfo, which discards it.
                throw new Exception("NO DM TABLE.");
            }
            string[][] rows = table.GetAll();
            DmData dmTempData = new DmData();

            uint fieldIndex;
            UInt32 empty_uint32 = 0;            
            // Every row overwrites the static DTC_EncodeType, so the last row decides, and an
            // unparsable cell gives 0.
            for (int i = 0; i < rows.Length; ++i)
            {
                fieldIndex = table.GetFeildIndexByName("DTC_TYPE");
                UInt32.TryParse(rows[i][fieldIndex], out empty_uint32);
                DmData.DTC_EncodeType = (int)(empty_uint32);
            }

            Console.WriteLine("DTC_Encode_Type : " + DmData.DTC_EncodeType);
        }
        /// <summary>
        /// Builds a code-to-text map from comma-separated hex key:text entries, stripping '$' from
        /// keys. A range upper bound is excluded: "$00~$03:Off,$0A:On" maps 0, 1 and 2 to Off and
        /// 10 to On.
        /// </summary>
        private Dictionary<int, string> UnpackPatternDisplay(string patternStr)
        {
            Dictionary<int, string> map = new Dictionary<int, string>();

            string[] pdArr = patternStr.Split(',');

            string[] temp;
            int key = 0;
            string value = "";
            foreach (string pd in pdArr)
            {
                // An entry without ':' fails on temp[1] and is skipped by the catch. A later entry
                // overwrites an earlier one for the same key.
                try
                {
                    temp = pd.Split(':');
                    temp[0] = temp[0].Replace("$", "");
                    if (temp[0].Contains("~"))
                    {
                        string[] tempVal = temp[0].Split('~');
                        int from = 0;
                        int to = 0;

                        // An unparsable bound becomes 0, and when from is not below to the range
                        // adds nothing.
                        int.TryParse(tempVal[0], System.Globalization.NumberStyles.HexNumber, null, out from);
                        int.TryParse(tempVal[1], System.Globalization.NumberStyles.HexNumber, null, out to);
                        value = temp[1];
                        for (int i = from; i < to; ++i)
                        {
                            if (!map.ContainsKey(i))
                            {
                                map.Add(i, value);
                            }
                            else
                            {
                                map[i] = value;
                            }
                        }
                        continue;
                    }
                    // An unparsable key becomes 0, so a malformed entry can land on key 0.
                    int.TryParse(temp[0], System.Globalization.NumberStyles.HexNumber, null, out key);
                    value = temp[1];
                    if (!map.ContainsKey(key))
                    {
                        map.Add(key, value);
                    }
                    else
                    {
                        map[key] = value;
                    }
                }
                catch (Exception) { }
            }

            return map;
        }

        /// <summary>
        /// Checks the live-view map only; readiness IDs are not found here.
        /// </summary>
        public bool Exist(int DataMonitorID)
        {
            return DmDatas.ContainsKey(DataMonitorID);
        }

        /// <summary>
        /// Returns the internal dictionary, so callers see and can change the loaded data.
        /// </summary>
        public Dictionary<int, DmData> DmValues
        {
            get { return DmDatas; }
        }

        public Dictionary<int, DmData> ReadinessValues
        {
            get { return ReadinessDatas; }
        }

        /// <summary>
        /// Builds a new list on each call; the DmData objects in it are the ones held in the maps.
        /// </summary>
        public List<DmData> ValuesForGauge
        {
            get { return DmDatasForGauge.Values.ToList(); }
        }

        public Dictionary<int, DmData> ValuesForGaugeDictionary
        {
            get { return DmDatasForGauge; }
        }

    } // DmLorbefenDBHelper Class
}
