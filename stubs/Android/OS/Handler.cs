// Stand-in for Mono.Android's Android.OS.Handler and Message (not the real thing): posts work to the UI looper.
using System;

namespace Android.OS
{
    public class Handler : Java.Lang.Object
    {
        private readonly Looper mLooper;

        public Handler() : this(Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            mLooper = looper;
        }

        public bool Post(Action action)
        {
            mLooper.Post(action);
            return true;
        }

        public bool SendMessage(Message msg)
        {
            mLooper.Post(() => HandleMessage(msg));
            return true;
        }

        public virtual void HandleMessage(Message msg)
        {
        }
    }

    public sealed class Message : Java.Lang.Object
    {
        public int What;
    }
}
