// Stand-in for Mono.Android's Android.Graphics.Drawables (not the real thing): drawables as records of what they show.
using Android.Views;

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        /// <summary>What the drawable shows (a resource name, a file name, a colour), for the screen dump.</summary>
        internal string Name { get; set; }
    }

    public class BitmapDrawable : Drawable
    {
        internal BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
            Name = bitmap.Name;
        }

        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) : this(bitmap)
        {
        }

        public Bitmap Bitmap { get; }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
            Name = color.ToString();
        }

        public Color Color { get; }
    }

    public enum ClipDrawableOrientation
    {
        Vertical = 2,
    }

    public class ClipDrawable : Drawable
    {
        public ClipDrawable(Drawable drawable, GravityFlags gravity, ClipDrawableOrientation orientation)
        {
            Name = drawable?.Name;
        }
    }
}
