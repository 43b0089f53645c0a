// Stand-in for Mono.Android's Android.Content.Context (not the real thing): the app's view of the simulated phone.
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";
        public const string LocationService = "location";

        public virtual Context ApplicationContext
        {
            get { return Android.App.Application.Instance; }
        }

        public Resources Resources
        {
            get { return Resources.Instance; }
        }

        public AssetManager Assets
        {
            get { return AssetManager.Instance; }
        }

        public Resources.Theme Theme
        {
            get { return Resources.Theme.Instance; }
        }

        public Looper MainLooper
        {
            get { return Looper.MainLooper; }
        }

        public PackageManager PackageManager
        {
            get { return PackageManager.Instance; }
        }

        /// <summary>The app's private files folder: files/ in the phone's data folder (made when asked for).</summary>
        public Java.IO.File FilesDir
        {
            get
            {
                var dir = new Java.IO.File(System.IO.Path.Combine(Sim.Phone.DataDir, "files"));
                dir.Mkdirs();
                return dir;
            }
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return Sim.SharedPreferences.Get(name);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            // Only the bluetooth and location names give a service here, and any other name gives
            // null, while Android also returns its other system services.
            switch (name)
            {
                case BluetoothService:
                    return Android.Bluetooth.BluetoothManager.Instance;
                case LocationService:
                    return Android.Locations.LocationManager.Instance;
                default:
                    return null;
            }
        }
    }

    public enum FileCreationMode
    {
        Private = 0,
    }
}
