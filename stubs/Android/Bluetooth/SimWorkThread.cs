// Stand-in for Mono.Android's Android.Bluetooth (not the real thing): one background thread that runs the work
// posted to it in order. It is the binder thread of the Bluetooth callbacks and the radio of each simulated peripheral.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.Bluetooth
{
    internal sealed class SimWorkThread
    {
        private readonly BlockingCollection<Action> mQueue = new BlockingCollection<Action>();

        public SimWorkThread(string name)
        {
            Thread thread = new Thread(Run);
            thread.Name = name;
            thread.IsBackground = true;
            thread.Start();
        }

        public void Post(Action work)
        {
            mQueue.Add(work);
        }

        private void Run()
        {
            foreach (Action work in mQueue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    // as a binder call on a phone: the exception is logged and the thread goes on
                    Console.Error.WriteLine(Thread.CurrentThread.Name + ": " + e);
                }
            }
        }
    }
}
