// Stand-in for Mono.Android's Android.Content.Res.Resources (not the real thing): strings, drawables and colours
// read from the app's Resources folder by the ids of its Resource class.
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public Configuration Configuration
        {
            get { return new Configuration(); }
        }

        public string GetString(int id)
        {
            return Sim.Phone.Res.GetString(id);
        }

        /// <summary>The drawable, mipmap or colour with that id; fails when its resource file or entry is missing.</summary>
        public Drawable GetDrawable(int id)
        {
            return Sim.Phone.Res.GetDrawable(id);
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        public class Theme : Java.Lang.Object
        {
            internal static readonly Theme Instance = new Theme();

            /// <summary>The styleable's attributes as given in the layout XML.</summary>
            public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
            {
                // In this stub, defStyleAttr and defStyleRes are ignored, and a set that is not
                // Sim.XmlAttributes gives only nulls; Android also falls back to the style and
                // theme.
                var values = new string[attrs.Length];
                for (int i = 0; i < attrs.Length; i++)
                {
                    values[i] = (set as Sim.XmlAttributes)?.Get(Sim.Phone.Res.Name(attrs[i]));
                }
                return new TypedArray(values);
            }
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale
        {
            get { return new Java.Util.Locale(Sim.Phone.Language); }
        }
    }

    public class TypedArray : Java.Lang.Object
    {
        private readonly string[] mValues;

        internal TypedArray(string[] values)
        {
            mValues = values;
        }

        public int GetInteger(int index, int defValue)
        {
            return mValues[index] == null ? defValue : int.Parse(mValues[index], System.Globalization.CultureInfo.InvariantCulture);
        }

        public float GetFloat(int index, float defValue)
        {
            return mValues[index] == null ? defValue : float.Parse(mValues[index], System.Globalization.CultureInfo.InvariantCulture);
        }

        public Color GetColor(int index, int defValue)
        {
            return mValues[index] == null ? new Color(defValue) : Sim.Phone.Res.ResolveColor(mValues[index]);
        }

        /// <summary>
        /// Does nothing here; on Android the array goes back to a pool and must not be touched
        /// afterwards.
        /// </summary>
        public void Recycle()
        {
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        /// <summary>Opens a file under the app's Assets folder.</summary>
        public System.IO.Stream Open(string fileName)
        {
            string path = System.IO.Path.Combine(Sim.Phone.AssetsDir, fileName);
            if (!System.IO.File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }
            return System.IO.File.OpenRead(path);
        }
    }
}
