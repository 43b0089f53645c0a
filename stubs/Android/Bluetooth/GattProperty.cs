// Stand-in for Mono.Android's Android.Bluetooth characteristic property flags (not the real thing).
using System;

namespace Android.Bluetooth
{
    [Flags]
    public enum GattProperty
    {
        Broadcast = 1,
        Read = 2,
        WriteNoResponse = 4,
        Write = 8,
        Notify = 16,
        Indicate = 32,
        SignedWrite = 64,
        ExtendedProps = 128
    }
}
