// Stand-in for Mono.Android's Android.Locations.LocationManager (not the real thing): location on or off is a host setting.
namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        internal static readonly LocationManager Instance = new LocationManager();

        public bool IsProviderEnabled(string provider)
        {
            return Sim.Phone.GpsOn;
        }
    }
}
