// Stand-in for Mono.Android's Java.Util / Java.Text bindings (not the real thing): UUID, Date, Locale, SimpleDateFormat.
using System;
using System.Globalization;

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly long mLeastSigBits;

        public UUID(long mostSigBits, long leastSigBits)
        {
            MostSignificantBits = mostSigBits;
            mLeastSigBits = leastSigBits;
        }

        public long MostSignificantBits { get; }

        public static UUID FromString(string name)
        {
            // Dashes are dropped wherever they are and exactly 32 hex digits are required. Java's
            // fromString splits on dashes and accepts shorter groups.
            string hex = name.Replace("-", "");
            if (hex.Length != 32)
            {
                throw new ArgumentException("Invalid UUID string: " + name);
            }
            return new UUID(Convert.ToInt64(hex.Substring(0, 16), 16), Convert.ToInt64(hex.Substring(16), 16));
        }

        public override string ToString()
        {
            string hex = MostSignificantBits.ToString("x16") + mLeastSigBits.ToString("x16");
            return hex.Substring(0, 8) + "-" + hex.Substring(8, 4) + "-" + hex.Substring(12, 4) + "-" + hex.Substring(16, 4) + "-" + hex.Substring(20);
        }

        public override bool Equals(object obj)
        {
            return obj is UUID other && other.MostSignificantBits == MostSignificantBits && other.mLeastSigBits == mLeastSigBits;
        }

        public override int GetHashCode()
        {
            return (MostSignificantBits ^ mLeastSigBits).GetHashCode();
        }
    }

    public class Date : Java.Lang.Object
    {
        public Date() : this(DateTimeOffset.Now.ToUnixTimeMilliseconds())
        {
        }

        public Date(long milliseconds)
        {
            Time = milliseconds;
        }

        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public long Time { get; }
    }

    public sealed class Locale : Java.Lang.Object
    {
        private readonly string mTag;

        internal Locale(string tag)
        {
            mTag = tag;
        }

        public string ToLanguageTag()
        {
            return mTag;
        }
    }
}

namespace Java.Text
{
    public class SimpleDateFormat : Java.Lang.Object
    {
        private readonly string mFormat;

        public SimpleDateFormat(string pattern)
        {
            // Java's S (milliseconds) is .NET's f; the other letters used here mean the same in both.
            mFormat = pattern.Replace('S', 'f');
        }

        public string Format(Java.Util.Date date)
        {
            // The invariant culture is used here. Java's SimpleDateFormat(String) uses the default
            // locale, so day and month names can differ.
            return DateTimeOffset.FromUnixTimeMilliseconds(date.Time).ToLocalTime().ToString(mFormat, CultureInfo.InvariantCulture);
        }
    }
}
