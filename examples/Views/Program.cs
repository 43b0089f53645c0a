// Example: on the Android stand-in, draws a PngGauge made from attributes and a LiveDataRPMGaugeView, prints the
// calls each canvas recorded, then sends IcmHandler its messages and prints the toasts.
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Sim;
using Android.Util;
using Android.Views;
using MonoAndroid_MelsaZo;

namespace MelsaZo.Examples.Views
{
    public static class Program
    {
        /// <summary>
        /// Draws two gauges onto recording canvases and prints their calls, then sends every
        /// IcmHandler message and prints the resulting toasts.
        /// </summary>
        public static void Main()
        {
            string dir = AppContext.BaseDirectory, phone = Path.Combine(Path.GetTempPath(), "melsazo-views");
            Phone.Configure(typeof(Resource), Path.Combine(dir, "Resources"), Path.Combine(dir, "Assets"),
                            Path.Combine(phone, "data"), Path.Combine(phone, "sdcard"), new string[0], true, 23);
            var context = new Activity();

            string xml = "<PngGauge xmlns:app=\"http://schemas.android.com/apk/res-auto\""
                         + " app:gauge_minValue=\"10\" app:gauge_maxValue=\"90\" app:gauge_currentValue=\"30\" />";
            // The gauge takes its min 10, max 90 and current 30 from attributes parsed out of the
            // XML string.
            var gauge = new PngGauge(context, Xml.AsAttributeSet(XmlReader.Create(new StringReader(xml))));
            // Layout gives the view a 200x200 size before it is drawn.
            gauge.Layout(0, 0, 200, 200);
            Draw("PngGauge " + xml + ", progress " + gauge.GetProgress(), gauge);
            gauge.SetProgress(75);
            Draw("PngGauge SetProgress(75): progress " + gauge.GetProgress() + ", ratio " + gauge.GetRatio(), gauge);

            var rpm = new LiveDataRPMGaugeView(context);
            rpm.Layout(0, 0, 480, 480);
            rpm.SetValue(3000);
            Draw("LiveDataRPMGaugeView 480x480, SetValue(3000)", rpm);

            var handler = new IcmHandler(context);
            Console.WriteLine("IcmHandler, each of its messages sent:");
            // Enum.GetValues sends one message for each IcmMessage member, in declaration order.
            foreach (IcmHandler.IcmMessage what in Enum.GetValues<IcmHandler.IcmMessage>())
            {
                handler.SendMessage(new Message { What = (int)what });
            }
            // Only screen lines that begin with "toast" are printed.
            foreach (string toast in Phone.Screen(true).Split('\n').Where(l => l.StartsWith("toast")))
            {
                Console.WriteLine("  " + toast);
            }
        }

        private static void Draw(string title, View view)
        {
            // Each view gets a fresh canvas, so the printed calls belong to that view's Draw
            // alone.
            var canvas = new Canvas();
            view.Draw(canvas);
            Console.WriteLine(title + ":");
            canvas.Calls.ForEach(call => Console.WriteLine("  " + call));
        }
    }
}
