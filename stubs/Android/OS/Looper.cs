// Stand-in for Mono.Android's Android.OS.Looper (not the real thing): the one UI looper thread of the simulated phone.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Lazy<Looper> sMain = new Lazy<Looper>(() => new Looper());

        private readonly BlockingCollection<Action> mQueue = new BlockingCollection<Action>();
        private readonly System.Threading.Thread mThread;

        private Looper()
        {
            mThread = new System.Threading.Thread(Loop) { Name = "main", IsBackground = true };
            mThread.Start();
        }

        public static Looper MainLooper
        {
            get { return sMain.Value; }
        }

        internal bool IsCurrentThread
        {
            get { return System.Threading.Thread.CurrentThread == mThread; }
        }

        internal void Post(Action action)
        {
            mQueue.Add(action);
        }

        internal void PostDelayed(Action action, long delayMillis)
        {
            Timer timer = null;
            // Each delayed action is queued by its own timer callback, so actions with equal
            // delays have no set order. Android's queue keeps them in posting order.
            timer = new Timer(_ =>
            {
                timer.Dispose();
                Post(action);
            });
            timer.Change(Math.Max(0, delayMillis), Timeout.Infinite);
        }

        private void Loop()
        {
            foreach (Action action in mQueue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Sim.Phone.Crash(e);
                }
            }
        }
    }
}
