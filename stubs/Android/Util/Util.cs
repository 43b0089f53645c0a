// Stand-in for Mono.Android's Android.Util (not the real thing): Log to stderr, attribute sets, display metrics.
using System;

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            return Write("D", tag, msg);
        }

        public static int Debug(string tag, string format, params object[] args)
        {
            return Write("D", tag, string.Format(format, args));
        }

        public static int Error(string tag, string msg)
        {
            return Write("E", tag, msg);
        }

        private static int Write(string priority, string tag, string msg)
        {
            Console.Error.WriteLine(priority + "/" + tag + ": " + msg);
            return msg.Length;
        }
    }

    /// <summary>The attributes a view is inflated with.</summary>
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }
    }
}
