// Stand-in for Mono.Android's Android.Content.PM (not the real thing): permission states, the package manager, manifest enums.
using System;

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";

        internal static readonly PackageManager Instance = new PackageManager();

        /// <summary>The simulated phone has Bluetooth LE.</summary>
        public bool HasSystemFeature(string name)
        {
            return name == FeatureBluetoothLe;
        }
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    [Flags]
    public enum ConfigChanges
    {
        Locale = 4,
        Orientation = 128,
        ScreenSize = 1024,
    }
}
