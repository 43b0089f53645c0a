/*
 * Loads two string lookup maps, area and manufacturer, from a LorbefenDB at construction, then
 * disposes the database. Table choice follows the ISO3 country code, TWN or CHN suffix first, with
 * the unsuffixed table as fallback. Each table row is read as a flat run of key and value cell
 * pairs. GetArea and GetManufacture then answer queries for three-character codes from these maps
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace CaldaRel.Database.LorbefenDBHelper
{
    public class VinLorbefenDBHelper
    {
        private LorbefenDB db;

        /// <summary>
        /// Filled from the area table; GetArea queries it with two-character keys.
        /// </summary>
        private Dictionary<string, string> AreaMap = new Dictionary<string, string>();
        /// <summary>
        /// Queried by GetManufacture with three-, two- and one-character keys.
        /// </summary>
        private Dictionary<string, string> ManufactureMap = new Dictionary<string, string>();

        private string mAppIso3CountryStr;

        public VinLorbefenDBHelper(string dbPath, string iso3CountryCodeStr = null)
        {
            db = LorbefenDB.OpenLorbefenDB(dbPath);
            if (db == null)
            {
                throw new Exception("NO DB FILE.");
            }
            mAppIso3CountryStr = iso3CountryCodeStr;

            GetAreaInfo();
            GetManufactureInfo();
            // Reached only if both loaders succeed, since their missing-table exceptions propagate
            // out of the constructor.
            db.Dispose();
        }

        /// <summary>
        /// The database passed in is disposed once loading succeeds.
        /// </summary>
        public VinLorbefenDBHelper(LorbefenDB db, string iso3CountryCodeStr = null)
        {
            this.db = db;
            if (this.db == null)
            {
                throw new Exception("NO DB FILE.");
            }
            mAppIso3CountryStr = iso3CountryCodeStr;

            GetAreaInfo();
            GetManufactureInfo();
            db.Dispose();
        }

        public VinLorbefenDBHelper(Stream stream, string fileName, string iso3CountryCodeStr = null)
        {
            db = LorbefenDB.OpenLorbefenDB(stream, fileName);
            if (db == null)
            {
                throw new Exception("NO DB FILE.");
            }
            mAppIso3CountryStr = iso3CountryCodeStr;

            GetAreaInfo();
            GetManufactureInfo();
            db.Dispose();
        }
        /// <summary>
        /// Get Vehicle information from Database for AREA
        /// </summary>
        private LorbefenDB.Table GetAreaI18NTable()
        {
            LorbefenDB.Table table = null;
            if (mAppIso3CountryStr != null)
            {
                if (mAppIso3CountryStr.Equals(ISO3CountryCode.TWN.ToString()))
                {
                    table = db.GetTableByName("AREA_ZHTW");
                }
                else if (mAppIso3CountryStr.Equals(ISO3CountryCode.CHN.ToString()))
                {
                    table = db.GetTableByName("AREA_ZHCN");
                }
            }

            //if there is no any i18n language table, use this one.
            if (table == null)
            {
                table = db.GetTableByName("AREA");
            }
            return table;
        }
        private void GetAreaInfo()
        {
            AreaMap.Clear();

            LorbefenDB.Table table;

            table = GetAreaI18NTable();

            if (table == null)
            {
                throw new Exception("NO AREA TABLE.");
            }
            string[][] rows = table.GetAll();

            // Each row is read as key, value pairs: the j++ in the first argument moves j to the
            // value cell before the second argument is evaluated, and the loop's ++j then moves to
            // the next key. A row ["1A","X","1B","Y"] gives 1A to X and 1B to Y; a row with an odd
            // cell count reads past its end and throws IndexOutOfRangeException.
            for (int i = 0; i < rows.Length; ++i)
            {
                for (int j = 0; j < rows[i].Length; ++j)
                {
                    // A repeated key keeps the value from the last pair read.
                    if (!AreaMap.ContainsKey(rows[i][j]))
                    {
                        AreaMap.Add(rows[i][j++], rows[i][j]);
                    }
                    else
                    {
                        AreaMap[rows[i][j++]] = rows[i][j];
                    }
                }
            }
        }

        /// <summary>
        /// Get Vehicle information from Database for Manufacture
        /// </summary>
        private LorbefenDB.Table GetManufactureI18NTable()
        {
            LorbefenDB.Table table = null;
            if (mAppIso3CountryStr != null)
            {
                if (mAppIso3CountryStr.Equals(ISO3CountryCode.TWN.ToString()))
                {
                    table = db.GetTableByName("MANUFACTURE_ZHTW");
                }
                else if (mAppIso3CountryStr.Equals(ISO3CountryCode.CHN.ToString()))
                {
                    table = db.GetTableByName("MANUFACTURE_ZHCN");
                }
            }

            //if there is no any i18n language table, use this one.
            if (table == null)
            {
                table = db.GetTableByName("MANUFACTURE");
            }
            return table;
        }
        private void GetManufactureInfo()
        {
            ManufactureMap.Clear();

            LorbefenDB.Table table;

            table = GetManufactureI18NTable();

            if (table == null)
            {
                throw new Exception("NO MANUFACTURE TABLE.");
            }
            string[][] rows = table.GetAll();

            // Same pairwise row layout and last-pair-wins rule as GetAreaInfo.
            for (int i = 0; i < rows.Length; ++i)
            {
                for (int j = 0; j < rows[i].Length; ++j)
                {
                    if (!ManufactureMap.ContainsKey(rows[i][j]))
                    {
                        ManufactureMap.Add(rows[i][j++], rows[i][j]);
                    }
                    else
                    {
                        ManufactureMap[rows[i][j++]] = rows[i][j];
                    }
                }
            }
        }

        /// <summary>
        /// Both properties return the internal maps rather than copies.
        /// </summary>
        public Dictionary<string, string> AreaValues
        {
            get { return AreaMap; }
        }

        public Dictionary<string, string> ManufactureValues
        {
            get { return ManufactureMap; }
        }

        /// <summary>
        /// Returns null for a null input or any length other than 3, and an empty string when the
        /// key is absent. Only the first two characters are looked up, so "XYZ" uses "XY".
        /// </summary>
        public string GetArea(string WMI)
        {
            if (WMI == null || AreaMap == null)
            {
                return null;
            }
            if (WMI.Length != 3)
            {
                return null;
            }

            WMI = WMI.Substring(0, 2);

            string area = "";

            if (AreaMap.ContainsKey(WMI))
            {
                area = AreaMap[WMI];
            }

            return area;
        }

        /// <summary>
        /// Tries the most specific key first: all three characters, then the first two, then the
        /// second character alone, so "ABC" checks "ABC", then "AB", then "B". Null and
        /// empty-string results follow the same rules as GetArea.
        /// </summary>
        public string GetManufacture(string WMI)
        {
            if (WMI == null || ManufactureMap == null)
            {
                return null;
            }
            if (WMI.Length != 3)
            {
                return null;
            }

            string manufacture = "";

            if (ManufactureMap.ContainsKey(WMI))
            {
                manufacture = ManufactureMap[WMI];
            }
            else if (ManufactureMap.ContainsKey(WMI.Substring(0, 2)))
            {
                manufacture = ManufactureMap[WMI.Substring(0, 2)];
            }
            else if (ManufactureMap.ContainsKey(WMI.Substring(1, 1)))
            {
                manufacture = ManufactureMap[WMI.Substring(1, 1)];
            }
            return manufacture;
        }
    }
}
