// LorbefenDB file format (.dat): UTF-8 text, one table after another.
//   # comment line (ignored, as are empty lines)
//   [TABLE NAME]
//   Field 1<TAB>Field 2<TAB>...      <- first line after the name: the field names
//   value 1<TAB>value 2<TAB>...      <- each further line: one row, one value per field (all strings)
// A new [NAME] line starts the next table. Table and field names may hold spaces; values may not hold tabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CaldaRel.Database
{
    /// <summary>
    /// Reads a .dat database of named tables of named string fields (format above).
    /// </summary>
    public class LorbefenDB : IDisposable
    {
        public enum SearchMode
        {
            Match,
        }

        private Dictionary<string, Table> mTables = new Dictionary<string, Table>();

        public static LorbefenDB OpenLorbefenDB(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            return OpenLorbefenDB(File.OpenRead(path), path);
        }

        public static LorbefenDB OpenLorbefenDB(Stream stream, string fileName)
        {
            LorbefenDB db = new LorbefenDB();
            Table table = null;
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        table = new Table();
                        db.mTables[line.Substring(1, line.Length - 2)] = table;
                    }
                    else if (table.mFields == null)
                    {
                        table.mFields = line.Split('\t');
                    }
                    else
                    {
                        table.mRows.Add(line.Split('\t'));
                    }
                }
            }
            return db;
        }

        public Table GetTableByName(string name)
        {
            Table table;
            mTables.TryGetValue(name, out table);
            return table;
        }

        public void Dispose()
        {
            mTables.Clear();
        }

        public class Table
        {
            internal string[] mFields;
            internal List<string[]> mRows = new List<string[]>();

            public string[][] GetAll()
            {
                return mRows.ToArray();
            }

            public uint GetFeildIndexByName(string name)
            {
                int index = Array.IndexOf(mFields, name);
                if (index < 0)
                {
                    throw new Exception("NO FIELD " + name);
                }
                return (uint)index;
            }

            public string GetItemAt(uint row, uint field)
            {
                return mRows[(int)row][field];
            }

            /// <summary>
            /// Rows whose field equals the key, or null when none does. The key comes as the bytes of the
            /// value in the given encoding, one char per byte.
            /// </summary>
            public IEnumerable<uint> SearchField(string key, uint field, SearchMode mode, Encoding encoding)
            {
                string value = encoding.GetString(key.Select(c => (byte)c).ToArray());
                List<uint> rows = new List<uint>();
                for (int i = 0; i < mRows.Count; ++i)
                {
                    if (mRows[i][field].Equals(value))
                    {
                        rows.Add((uint)i);
                    }
                }
                return rows.Count == 0 ? null : rows;
            }
        }
    }
}
