// Stand-in for Mono.Android's Android.Graphics.Color (not the real thing): an ARGB value.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int mArgb;

        public Color(int argb)
        {
            mArgb = argb;
        }

        public static Color White
        {
            get { return new Color(unchecked((int)0xffffffff)); }
        }

        public byte A
        {
            get { return (byte)(mArgb >> 24); }
        }

        public byte R
        {
            get { return (byte)(mArgb >> 16); }
        }

        public byte G
        {
            get { return (byte)(mArgb >> 8); }
        }

        public byte B
        {
            get { return (byte)mArgb; }
        }

        public static explicit operator int(Color color)
        {
            return color.mArgb;
        }

        /// <summary>"#rrggbb" or "#aarrggbb".</summary>
        public static Color ParseColor(string colorString)
        {
            string hex = colorString.TrimStart('#');
            // Only hex forms are read here, and anything without a leading "#" throws
            // ArgumentException. Android's parseColor also accepts colour names such as "red" or
            // "gray".
            if (colorString[0] != '#' || (hex.Length != 6 && hex.Length != 8))
            {
                throw new ArgumentException("Unknown color " + colorString);
            }
            uint value = uint.Parse(hex, NumberStyles.HexNumber);
            return new Color(unchecked((int)(hex.Length == 6 ? 0xff000000 | value : value)));
        }

        public static void ColorToHSV(Color color, float[] hsv)
        {
            float r = color.R / 255f, g = color.G / 255f, b = color.B / 255f;
            float max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), d = max - min;
            float h = d == 0 ? 0 : max == r ? 60 * (((g - b) / d) % 6) : max == g ? 60 * ((b - r) / d + 2) : 60 * ((r - g) / d + 4);
            hsv[0] = h < 0 ? h + 360 : h;
            hsv[1] = max == 0 ? 0 : d / max;
            hsv[2] = max;
        }

        public static Color HSVToColor(float[] hsv)
        {
            float c = hsv[2] * hsv[1], x = c * (1 - Math.Abs(hsv[0] / 60 % 2 - 1)), m = hsv[2] - c;
            int sector = (int)(hsv[0] / 60) % 6;
            float[] rgb = sector switch
            {
                0 => new[] { c, x, 0f },
                1 => new[] { x, c, 0f },
                2 => new[] { 0f, c, x },
                3 => new[] { 0f, x, c },
                4 => new[] { x, 0f, c },
                _ => new[] { c, 0f, x },
            };
            return new Color(unchecked((int)0xff000000) | (int)Math.Round((rgb[0] + m) * 255) << 16 | (int)Math.Round((rgb[1] + m) * 255) << 8 | (int)Math.Round((rgb[2] + m) * 255));
        }

        public override string ToString()
        {
            return "#" + mArgb.ToString("x8");
        }
    }
}
