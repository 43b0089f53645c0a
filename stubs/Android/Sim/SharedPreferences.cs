// Stand-in for Android's SharedPreferences implementation (not the real thing): one XML file per name in the
// data folder (shared_prefs/<name>.xml, as on a phone), read once, written on Commit / Apply.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace Android.Sim
{
    internal sealed class SharedPreferences : ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> sByName = new Dictionary<string, SharedPreferences>();

        private readonly string mFile;
        private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

        private SharedPreferences(string file)
        {
            mFile = file;
            if (File.Exists(file))
            {
                foreach (XElement e in XDocument.Load(file).Root.Elements())
                {
                    string key = (string)e.Attribute("name");
                    // Only int elements keep their type here; boolean, long, float and set
                    // entries, which Android reads back as their own types, come back as the
                    // element's text.
                    mValues[key] = e.Name.LocalName switch
                    {
                        "int" => (int)e.Attribute("value"),
                        _ => e.Value,
                    };
                }
            }
        }

        public static SharedPreferences Get(string name)
        {
            lock (sByName)
            {
                if (!sByName.TryGetValue(name, out SharedPreferences prefs))
                {
                    prefs = sByName[name] = new SharedPreferences(Path.Combine(Phone.DataDir, "shared_prefs", name + ".xml"));
                }
                return prefs;
            }
        }

        private T Read<T>(string key, T defValue)
        {
            lock (mValues)
            {
                return mValues.TryGetValue(key, out object value) ? (T)value : defValue;
            }
        }

        public string GetString(string key, string defValue)
        {
            return Read(key, defValue);
        }

        public int GetInt(string key, int defValue)
        {
            return Read(key, defValue);
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        private bool Save(Dictionary<string, object> changes)
        {
            lock (mValues)
            {
                foreach (var change in changes)
                {
                    mValues[change.Key] = change.Value;
                }
                var map = new XElement("map", mValues.Select(v => v.Value switch
                {
                    int i => new XElement("int", new XAttribute("name", v.Key), new XAttribute("value", i)),
                    _ => new XElement("string", new XAttribute("name", v.Key), v.Value),
                }));
                Directory.CreateDirectory(Path.GetDirectoryName(mFile));
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(mFile);
                return true;
            }
        }

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences mPrefs;
            private readonly Dictionary<string, object> mChanges = new Dictionary<string, object>();

            public Editor(SharedPreferences prefs)
            {
                mPrefs = prefs;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                // A null value is stored and later saved as empty text, where Android's editor
                // removes the key when given null.
                mChanges[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutInt(string key, int value)
            {
                mChanges[key] = value;
                return this;
            }

            public bool Commit()
            {
                return mPrefs.Save(mChanges);
            }
        }
    }
}
