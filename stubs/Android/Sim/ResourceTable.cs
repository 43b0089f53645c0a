// Stand-in for the resource table aapt builds into an Android app (not the real thing): names and ids read by
// reflection from the app's Resource class, values and files read from its Resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Sim
{
    internal sealed class ResourceTable
    {
        private readonly Dictionary<int, (string Kind, string Name)> mById = new Dictionary<int, (string, string)>();
        private readonly Dictionary<string, int> mByKey = new Dictionary<string, int>();
        private readonly string mDir;
        private Dictionary<string, string> mStrings;
        private Dictionary<string, string> mColors;
        private int mNextId = 0x7f7f0000;

        public ResourceTable(Type resourceType, string resourcesDir)
        {
            mDir = resourcesDir;
            foreach (Type nested in resourceType.GetNestedTypes())
            {
                string kind = nested.Name == "Attribute" ? "attr" : nested.Name.ToLowerInvariant();
                foreach (FieldInfo field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    Add(kind, field.Name, (int)field.GetValue(null));
                }
            }
        }

        private void Add(string kind, string name, int id)
        {
            if (kind != "styleable")
            {
                mById.TryAdd(id, (kind, name));
                mByKey[kind + "/" + name] = id;
            }
        }

        public string Name(int id)
        {
            return mById.TryGetValue(id, out var entry) ? entry.Name : null;
        }

        public (string Kind, string Name) Entry(int id)
        {
            if (!mById.TryGetValue(id, out var entry))
            {
                throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            return entry;
        }

        /// <summary>The id of kind/name; an "@+id" unknown to the Resource class gets a new id, as aapt would give it.</summary>
        public int Id(string kind, string name, bool create)
        {
            lock (mByKey)
            {
                if (mByKey.TryGetValue(kind + "/" + name, out int id))
                {
                    return id;
                }
                if (!create)
                {
                    throw new Resources.NotFoundException("No " + kind + " resource named " + name);
                }
                Add(kind, name, ++mNextId);
                return mNextId;
            }
        }

        public string LayoutFile(int id)
        {
            var entry = Entry(id);
            return FindFile("layout", entry.Name) ?? throw new Resources.NotFoundException("Layout file for " + entry.Name);
        }

        public string GetString(int id)
        {
            var entry = Entry(id);
            mStrings ??= ReadValues("strings.xml", "string");
            if (entry.Kind != "string" || !mStrings.TryGetValue(entry.Name, out string value))
            {
                throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
            }
            return value;
        }

        public Drawable GetDrawable(int id)
        {
            var entry = Entry(id);
            if (entry.Kind == "color")
            {
                return new ColorDrawable(ResolveColor("@color/" + entry.Name)) { Name = entry.Name };
            }
            // Any file found for a drawable or mipmap becomes a BitmapDrawable named after the
            // resource, without reading the file, whereas Android decodes the image and turns XML
            // drawables such as shapes or selectors into their own Drawable types.
            if ((entry.Kind == "drawable" || entry.Kind == "mipmap") && FindFile(entry.Kind, entry.Name) != null)
            {
                return new BitmapDrawable(new Bitmap(entry.Name)) { Name = entry.Name };
            }
            throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " (" + entry.Kind + "/" + entry.Name + ") has no resource");
        }

        /// <summary>A value from XML: "@string/x" read from strings.xml, other text as it stands.</summary>
        public string ResolveText(string value)
        {
            return value != null && value.StartsWith("@string/") ? GetString(Id("string", value.Substring(8), false)) : value;
        }

        /// <summary>A drawable reference from XML ("@drawable/x", "@mipmap/x", "@color/x", "#rrggbb").</summary>
        public Drawable ResolveDrawable(string value)
        {
            if (value.StartsWith("#"))
            {
                return new ColorDrawable(Color.ParseColor(value)) { Name = value };
            }
            int slash = value.IndexOf('/');
            return GetDrawable(Id(value.Substring(1, slash - 1), value.Substring(slash + 1), false));
        }

        public Color ResolveColor(string value)
        {
            mColors ??= ReadValues("colors.xml", "color");
            if (value.StartsWith("@color/"))
            {
                if (!mColors.TryGetValue(value.Substring(7), out value))
                {
                    throw new Resources.NotFoundException("Color " + value);
                }
            }
            return Color.ParseColor(value);
        }

        private Dictionary<string, string> ReadValues(string file, string element)
        {
            string path = Path.Combine(mDir, "values", file);
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return XDocument.Load(path).Root.Elements(element).ToDictionary(e => (string)e.Attribute("name"), e => e.Value.Trim('"'));
        }

        /// <summary>Resources/&lt;kind&gt;*/&lt;name&gt;.* (e.g. drawable/x.png, mipmap-hdpi/x.png, layout/x.xml).</summary>
        private string FindFile(string kind, string name)
        {
            if (!Directory.Exists(mDir))
            {
                return null;
            }
            // The first matching file in any qualifier folder wins, in directory listing order,
            // whereas Android chooses the folder that best fits the device configuration.
            return Directory.GetDirectories(mDir)
                            .Where(d => Path.GetFileName(d) == kind || Path.GetFileName(d).StartsWith(kind + "-"))
                            .SelectMany(Directory.GetFiles)
                            .FirstOrDefault(f => string.Equals(Path.GetFileName(f).Split('.')[0], name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
