using System;
using System.IO;
using Android.App;
using Android.Sim;
using MonoAndroid_MelsaZo;

namespace MelsaZo.Tests.App
{
    /// <summary>The Android stand-in set up once in the test process (it is static), with an activity to use as context.</summary>
    public static class InProcessPhone
    {
        private static readonly Lazy<Activity> sActivity = new Lazy<Activity>(() =>
        {
            string phone = Path.Combine(Path.GetTempPath(), "melsazo-inprocess-" + Guid.NewGuid().ToString("N"));
            string app = Path.Combine(HostRun.Root, "MelsaZo.App");
            Phone.Configure(typeof(Resource), Path.Combine(app, "Resources"), Path.Combine(app, "Assets"),
                            Path.Combine(phone, "data"), Path.Combine(phone, "sdcard"), new string[0], true, 28);
            return new Activity();
        });

        public static Activity Activity
        {
            get { return sActivity.Value; }
        }
    }
}
