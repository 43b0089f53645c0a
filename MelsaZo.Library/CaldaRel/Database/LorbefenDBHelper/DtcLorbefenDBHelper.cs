/*
 * Looks up diagnostic trouble code descriptions in a LorbefenDB table on demand. A constructor
 * opens or adopts the database and picks the code table, which is localized for TWN or CHN when
 * that table exists. Init swallows its failures and leaves the table null, and a null table turns
 * later lookups into no-ops. GetInfoFromLorbefenDB matches each requested numeric code against the
 * code column and stores name, display code and image name in a dictionary that persists across
 * calls until Clear. A 'No Trouble Code.' entry under key 0 is stored in two cases: when code 0
 * itself has no search result, or when a lookup ends with nothing stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using CaldaRel.Data;

namespace CaldaRel.Database.LorbefenDBHelper
{
    public class DtcLorbefenDBHelper
    {

        /// <summary>
        /// Set only by a successful Init, and each Init overload that checks it returns at once
        /// when it is true; nothing else reads it.
        /// </summary>
        private bool initOK = false;

        /// <summary>
        /// Never disposed here, because every lookup reads dtcTable from it.
        /// </summary>
        private LorbefenDB db;

        private LorbefenDB.Table dtcTable;

        private Dictionary<int, DtcData> dtcDatas = new Dictionary<int, DtcData>();

        /// <summary>
        /// Read only by the parameterless Init.
        /// </summary>
        private string dtcDbPath = "";

        /// <summary>
        /// default table name for DTC table.
        /// </summary>
        private string dtcTableName = "Diagnostic Code";

        /// <summary>
        /// dtc code field name.
        /// </summary>
        private readonly string dtcCodeFieldStr = "Diagnosis codes";

        /// <summary>
        /// dtc name field name.
        /// </summary>
        private readonly string dtcNameFieldStr = "DTC name";

        /// <summary>
        /// dtc code for display field name.
        /// </summary>
        private readonly string dtcCodeDisplayFieldStr = "DTC code for display";

        /// <summary>
        /// dtc img field name.
        /// </summary>
        private readonly string dtcImgName = "ImgName";
        private List<int> DtcIds = new List<int>();

        private string mAppIso3CountryStr;

        public DtcLorbefenDBHelper(Stream stream, string fileName, string iso3CountryCodeStr = null)
        {
            mAppIso3CountryStr = iso3CountryCodeStr;
            Init(stream, fileName);
        }

        public DtcLorbefenDBHelper(string dtcLorbefenDbPath, string iso3CountryCodeStr = null)
        {
            mAppIso3CountryStr = iso3CountryCodeStr;
            this.dtcDbPath = dtcLorbefenDbPath;
            Init();
        }

        /// <summary>
        /// Adopts dtcDB without disposing it. A null dtcDB makes the db call in GetDtcI18NTable
        /// throw; the catch leaves dtcTable null, so lookups do nothing.
        /// </summary>
        public DtcLorbefenDBHelper(LorbefenDB dtcDB, string iso3CountryCodeStr = null)
        {
            mAppIso3CountryStr = iso3CountryCodeStr;
            Init(dtcDB);
        }

        private LorbefenDB.Table GetDtcI18NTable()
        {
            LorbefenDB.Table table = null;
            // For a code other than TWN or CHN, the name already in dtcTableName is tried,
            // initially "Diagnostic Code".
            if (mAppIso3CountryStr != null)
            {
                if (mAppIso3CountryStr.Equals(ISO3CountryCode.TWN.ToString()))
                {
                    dtcTableName = "Diagnostic Code_ZHTW";
                }
                else if (mAppIso3CountryStr.Equals(ISO3CountryCode.CHN.ToString()))
                {
                    dtcTableName = "Diagnostic Code_ZHCN";
                }
                table = db.GetTableByName(this.dtcTableName);
            }


            //if there is no any i18n language table, use this one.
            if (table == null)
            {
                // Falls back to the unsuffixed table and resets the name so the field matches the
                // table returned.
                this.dtcTableName = "Diagnostic Code";
                table = db.GetTableByName(this.dtcTableName);
            }
            return table;
        }


        private void Init()
        {
            if (initOK)
            {
                return;
            }

            try
            {
                // Any exception below, including the missing-table one, is caught, leaving initOK
                // false and dtcTable null.
                dtcDatas.Clear();
                db = LorbefenDB.OpenLorbefenDB(this.dtcDbPath);
                dtcTable = GetDtcI18NTable();

                if (dtcTable == null)
                {
                    throw new Exception("NO DTC TABLE.");
                }

                initOK = true;
            }
            catch (Exception)
            {
                this.initOK = false;
            }
        }

        private void Init(Stream stream, string fileName)
        {
            if (initOK)
            {
                return;
            }
            try
            {
                dtcDatas.Clear();
                db = LorbefenDB.OpenLorbefenDB(stream, fileName);
                // Unlike the path overload, a missing table does not throw here; initOK becomes
                // true with dtcTable null, which lookups treat as nothing to search.
                dtcTable = GetDtcI18NTable();

                initOK = true;
            }
            catch (Exception)
            {
                this.initOK = false;
            }
        }

        private void Init(LorbefenDB dtcDB)
        {
            if (dtcDB == null)
            {
                this.initOK = false;
            }

            try
            {
                this.db = dtcDB;
                this.dtcTable = GetDtcI18NTable();
                this.initOK = true;
            }
            catch (Exception)
            {
                this.initOK = false;
            }
        }

        /// <summary>
        /// Results accumulate in dtcDatas across calls until Clear; dtcIds is only read.
        /// </summary>
        public void GetInfoFromLorbefenDB(ref List<int> dtcIds)
        {
            if (dtcTable == null)
            {
                return;
            }
            string tempStr = "";
            string keyStr = "";
            
            DtcData tempData = new DtcData();

            uint[] queryFieldValue;

            uint fieldIndex = 0;

            uint result;

            foreach (int key in dtcIds)
            {
                tempData.Clear();

                // Uppercase hex padded to four digits, so 0x1A2 gives "01A2"; larger values give
                // more digits.
                tempStr = string.Intern(key.ToString("X04").ToUpper());

                // Converting the ASCII bytes to UTF-16 and reading them back as ASCII puts a NUL
                // character after each digit, so "01A2" becomes an eight-character key, which is
                // the value SearchField matches with Encoding.Unicode.
                byte[] bASCII = Encoding.ASCII.GetBytes(tempStr);
                byte[] bUni = Encoding.Convert(Encoding.ASCII, Encoding.Unicode, bASCII);
                keyStr = string.Intern(new string(Encoding.ASCII.GetString(bUni).ToCharArray()));

                tempData.DtcHexNumber = key;
                fieldIndex = dtcTable.GetFeildIndexByName(dtcCodeFieldStr);
                IEnumerable<uint> queryResult = dtcTable.SearchField(keyStr, fieldIndex, LorbefenDB.SearchMode.Match, Encoding.Unicode);

                // With no search result, only code 0 gets the 'No Trouble Code.' entry; any other
                // code is left out.
                if (queryResult == null)
                {
                    if (key == 0)
                    {
                        tempData.DtcHexNumber = 0;
                        tempData.DtcName = "No Trouble Code.";
                        tempData.DtcCodeForDisplay = "No DTC";
                        tempData.ImgName = "img_p0000";

                        if (!dtcDatas.ContainsKey(key))
                        {
                            dtcDatas.Add(key, tempData.Clone() as DtcData);
                        }
                        else
                        {
                            dtcDatas[key] = tempData.Clone() as DtcData;
                        }
                    }
                    continue;
                }

                queryFieldValue = queryResult.ToArray();

                // An empty match set is skipped too, and with several matches only the first row
                // is used.
                if (queryFieldValue != null && queryFieldValue.Length != 0)
                {
                    result = queryFieldValue[0];
                    fieldIndex = dtcTable.GetFeildIndexByName(dtcNameFieldStr);
                    tempData.DtcName = dtcTable.GetItemAt(result, fieldIndex);

                    fieldIndex = dtcTable.GetFeildIndexByName(dtcCodeDisplayFieldStr);
                    tempData.DtcCodeForDisplay = dtcTable.GetItemAt(result, fieldIndex);

                    fieldIndex = dtcTable.GetFeildIndexByName(dtcImgName);
                    tempData.ImgName = dtcTable.GetItemAt(result, fieldIndex);

                    if (!dtcDatas.ContainsKey(key))
                    {
                        dtcDatas.Add(key, tempData.Clone() as DtcData);
                    }
                    else
                    {
                        dtcDatas[key] = tempData.Clone() as DtcData;
                    }
                }
            }

            // If nothing has been stored by this or earlier calls, the 'No Trouble Code.' entry
            // goes in under key 0, so the map is not empty after a lookup that gets past the table
            // check.
            if (dtcDatas.Count == 0)
            {
                tempData.DtcHexNumber = 0;
                tempData.DtcName = "No Trouble Code.";
                tempData.DtcCodeForDisplay = "No DTC";
                tempData.ImgName = "img_p0000";

                if (!dtcDatas.ContainsKey(0))
                {
                    dtcDatas.Add(0, tempData.Clone() as DtcData);
                }
                else
                {
                    dtcDatas[0] = tempData.Clone() as DtcData;
                }
            }
        }

        /// <summary>
        /// Returns null rather than an empty array when nothing is stored, otherwise a new array on
        /// each call.
        /// </summary>
        public DtcData[] Values
        {
            get
            {
                if (dtcDatas == null)
                {
                    return null;
                }
                if (dtcDatas.Count <= 0)
                {
                    return null;
                }
                return this.dtcDatas.Values.ToArray();
            }
        }

        /// <summary>
        /// The internal dictionary itself, not a copy.
        /// </summary>
        public Dictionary<int, DtcData> ValuesMap
        {
            get { return dtcDatas; }
        }

        public void Clear()
        {
            if (dtcDatas != null)
            {
                dtcDatas.Clear();
            }
        }

    }
}
