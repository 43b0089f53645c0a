/*
 * Draws the gauge views and runs IcmHandler in this process, checking the canvas calls and toasts
 * they produce. The Draw helper returns every call a view made on a fresh Canvas as text, so the
 * asserts compare exact coordinates, angles and colours. PngGauge clamps its progress to its XML
 * limits and picks its gradient from the ratio. LiveDataRPMGaugeView draws a background arc, a
 * bitmap and a needle for its value. IcmHandler gets one message per IcmMessage value.
 */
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
using Xunit;

namespace MelsaZo.Tests.Views
{
    /// <summary>V1-V3: the gauge views and IcmHandler on the Android stand-in, in this process.</summary>
    public class ViewsTests
    {
        /// <summary>
        /// Every test shares this one activity as the view and handler context.
        /// </summary>
        private static readonly Activity Context = MelsaZo.Tests.App.InProcessPhone.Activity;

        /// <summary>
        /// Uses a new Canvas per call, so each result holds only that draw's calls.
        /// </summary>
        private static string[] Draw(View view)
        {
            var canvas = new Canvas();
            view.Draw(canvas);
            return canvas.Calls.ToArray();
        }

        [Fact]
        public void PngGaugeKeepsProgressWithinMinAndMaxAndItsGradientFollowsIt()
        {
            string xml = "<PngGauge gauge_minValue=\"10\" gauge_maxValue=\"90\" gauge_currentValue=\"30\" />";
            // The limits and the start value come from XML attributes read through an attribute
            // set.
            var gauge = new PngGauge(Context, Xml.AsAttributeSet(XmlReader.Create(new StringReader(xml))));
            // Layout gives the size the drawing uses. The translate to (100, 50) below is the
            // centre of this 200 by 100 box.
            gauge.Layout(0, 0, 200, 100);
            Assert.Equal(30, gauge.GetProgress());

            // 200 is above the maximum of 90, so progress clamps to 90 and the ratio becomes 1.
            gauge.SetProgress(200);
            Assert.Equal(90, gauge.GetProgress());
            Assert.Equal(1f, gauge.GetRatio());
            Assert.Equal(new[] { "Translate(100, 50)", "DrawArc(RectF(0, -50, 100, 50), 0, 360, True, SweepGradient(#ffff00ff, #ffcc33ff, #ffff00ff))" }, Draw(gauge));

            // -5 is below the minimum of 10, so progress clamps to 10 and the ratio becomes 0.
            gauge.SetProgress(-5);
            Assert.Equal(10, gauge.GetProgress());
            Assert.Equal(0f, gauge.GetRatio());
            // At ratio 0 the gradient colours differ from those at ratio 1, while the arc
            // rectangle stays the same.
            Assert.Equal("DrawArc(RectF(0, -50, 100, 50), 0, 360, True, SweepGradient(#ff33ccff, #ff00ffff, #ff33ccff))", Draw(gauge)[1]);
        }

        [Fact]
        public void LiveDataRpmGaugeDrawsBackgroundBitmapAndNeedleForItsValue()
        {
            var rpm = new LiveDataRPMGaugeView(Context);
            rpm.Layout(0, 0, 480, 480);
            rpm.SetValue(4000);
            // The background arc sweeps 270 degrees from 135. The needle is drawn after scaling to
            // unit size and spans 269 to 271, centred on 270, which is halfway along that sweep.
            Assert.Equal(new[]
            {
                "DrawArc(RectF(0, 0, 480, 480), 135, 270, True, #ff404040)",
                "DrawBitmap(RPM0x1000, 280, 270)",
                "Scale(480, 480)",
                "Translate(0, 0)",
                "DrawArc(RectF(0.1, 0.1, 0.9, 0.9), 269, 2, True, #ffffffff)",
            }, Draw(rpm));
        }

        [Fact]
        public void IcmHandlerToastsOnlyForHomeAndLog()
        {
            var handler = new IcmHandler(Context);
            // Sends one message for each IcmMessage value, so the assert covers every case.
            foreach (IcmHandler.IcmMessage what in Enum.GetValues<IcmHandler.IcmMessage>())
            {
                handler.SendMessage(new Message { What = (int)what });
            }
            // Only lines starting with "toast" count. The result shows that just the HOME and LOG
            // messages toast, in that order.
            string[] toasts = Phone.Screen(true).Split('\n').Where(l => l.StartsWith("toast")).ToArray();
            Assert.Equal(new[] { "toast \"HOME Pressed.\"", "toast \"LOG Pressed.\"" }, toasts);
        }
    }
}
