using System.Threading;

using Android.App;

namespace MonoAndroid_MelsaZo.SRC
{
    /// <summary>
    /// Base of the models that watch and drive the app on a thread of their own:
    /// Start() runs SettingPreCondition() once, then DoSomething() over and over.
    /// </summary>
    public class MonitorModel
    {
        private const int LOOP_INTERVAL_MILLISEC = 20;

        private Thread mMonitorThread;

        public MonitorModel(Activity activity)
        {
        }

        public void Start()
        {
            if (mMonitorThread != null)
            {
                return;
            }

            mMonitorThread = new Thread(Monitor);
            mMonitorThread.IsBackground = true;
            mMonitorThread.Start();
        }

        private void Monitor()
        {
            SettingPreCondition();

            while (true)
            {
                DoSomething();

                Thread.Sleep(LOOP_INTERVAL_MILLISEC);
            }
        }

        public virtual void SettingPreCondition()
        {
        }

        public virtual void DoSomething()
        {
        }
    }
}
