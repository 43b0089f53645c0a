// Stand-in for Mono.Android's small Android.OS types (not the real thing): Bundle, Build, Environment, Process, SystemClock.
using System;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        M = 23,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The simulated phone's SDK level (a host setting).</summary>
            public static BuildVersionCodes SdkInt
            {
                get { return (BuildVersionCodes)Sim.Phone.SdkLevel; }
            }
        }
    }

    public static class Environment
    {
        public const string DirectoryDcim = "DCIM";

        /// <summary>The host's sdcard folder.</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get { return new Java.IO.File(Sim.Phone.SdcardDir); }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(ExternalStorageDirectory, type);
        }
    }

    public static class Process
    {
        public static int MyPid()
        {
            return System.Environment.ProcessId;
        }

        public static void KillProcess(int pid)
        {
            Sim.Phone.Exit("Process.KillProcess");
        }
    }

    public static class SystemClock
    {
        /// <summary>Milliseconds since boot (here: since the machine started).</summary>
        public static long ElapsedRealtime()
        {
            return System.Environment.TickCount64;
        }
    }
}
