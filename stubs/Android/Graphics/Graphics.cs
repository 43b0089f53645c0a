// Stand-in for Mono.Android's Android.Graphics drawing types (not the real thing): plain records, no pixels.
// A Canvas keeps the calls made on it so a view's drawing can be inspected.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(string name)
        {
            Name = name;
        }

        /// <summary>Where the bitmap came from: a resource name or a file name.</summary>
        public string Name { get; }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap(src.Name);
        }
    }

    public static class BitmapFactory
    {
        /// <summary>The picture in that file (PNG or JPEG), or null when it is none.</summary>
        public static Bitmap DecodeFile(string pathName)
        {
            if (!File.Exists(pathName))
            {
                return null;
            }
            byte[] head = new byte[4];
            using (FileStream s = File.OpenRead(pathName))
            {
                s.ReadAtLeast(head, head.Length, false);
            }
            // Nothing is decoded; only the PNG and JPEG signatures are checked. Android's
            // decodeFile also reads formats such as GIF, WebP and BMP, and returns null only when
            // decoding fails.
            bool png = head[0] == 0x89 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G';
            bool jpeg = head[0] == 0xff && head[1] == 0xd8;
            return png || jpeg ? new Bitmap(Path.GetFileName(pathName)) : null;
        }

        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            return ((Drawables.BitmapDrawable)res.GetDrawable(id)).Bitmap;
        }
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static readonly Typeface SansSerif = new Typeface("sans-serif");

        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            mgr.Open(path).Dispose();
            return new Typeface(path);
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
    }

    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            AntiAlias = flags.HasFlag(PaintFlags.AntiAlias);
        }

        public bool AntiAlias { get; set; }

        /// <summary>
        /// The default here is the zero struct, which is transparent with every channel 0. A new
        /// Android Paint starts opaque black.
        /// </summary>
        public Color Color { get; set; }

        public float TextSize { get; set; }

        public float TextSkewX { get; set; }

        public float StrokeWidth { get; set; }

        public Style PaintStyle { get; private set; }

        public Typeface Typeface { get; private set; }

        public Shader Shader { get; private set; }

        public void SetStyle(Style style)
        {
            PaintStyle = style;
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            return Typeface = typeface;
        }

        public Shader SetShader(Shader shader)
        {
            return Shader = shader;
        }

        /// <summary>What the paint paints with: its shader, else its colour.</summary>
        public override string ToString()
        {
            return Shader?.ToString() ?? Color.ToString();
        }

        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style();
            public static readonly Style FillAndStroke = new Style();
        }
    }

    public class Shader : Java.Lang.Object
    {
    }

    public class SweepGradient : Shader
    {
        public SweepGradient(float cx, float cy, int[] colors, float[] positions)
        {
            Colors = colors;
        }

        public int[] Colors { get; }

        public override string ToString()
        {
            return "SweepGradient(" + string.Join(", ", Array.ConvertAll(Colors, c => new Color(c).ToString())) + ")";
        }
    }

    public class RectF : Java.Lang.Object
    {
        public float Left, Top, Right, Bottom;

        public void Set(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RectF({0}, {1}, {2}, {3})", Left, Top, Right, Bottom);
        }
    }

    public class Canvas : Java.Lang.Object
    {
        /// <summary>The calls made on this canvas, in order.</summary>
        public List<string> Calls { get; } = new List<string>();

        private void Record(string call, params object[] args)
        {
            Calls.Add(call + "(" + string.Join(", ", Array.ConvertAll(args, a => Convert.ToString(a, CultureInfo.InvariantCulture))) + ")");
        }

        public void Translate(float dx, float dy)
        {
            Record("Translate", dx, dy);
        }

        public void Scale(float sx, float sy)
        {
            Record("Scale", sx, sy);
        }

        public void DrawRect(RectF rect, Paint paint)
        {
            Record("DrawRect", rect, paint);
        }

        public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint)
        {
            Record("DrawArc", oval, startAngle, sweepAngle, useCenter, paint);
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            Record("DrawBitmap", bitmap.Name, left, top);
        }
    }
}

namespace Android.Animation
{
    public class ArgbEvaluator : Java.Lang.Object
    {
        /// <summary>The colour between the two ARGB ints at that fraction, channel by channel.</summary>
        public object Evaluate(float fraction, object startValue, object endValue)
        {
            int start = (int)startValue, end = (int)endValue, result = 0;
            for (int shift = 0; shift < 32; shift += 8)
            {
                int a = (start >> shift) & 0xff, b = (end >> shift) & 0xff;
                // Each channel is blended on its raw 0–255 value and truncated, so 0 to 255 at 0.5
                // gives 127. Android's ArgbEvaluator from API 26 blends in linear light, so
                // midpoints differ.
                result |= ((int)(a + fraction * (b - a)) & 0xff) << shift;
            }
            return result;
        }
    }
}
