using tw.com.icm.melsazo.enums;

namespace tw.com.icm.melsazo.models
{
    /// <summary>
    /// The vehicle the app is working with.
    /// </summary>
    public static class MelsazoVehicleManager
    {
        public static MelsazoVehicleType CurrentVehicle { get; set; }
    }
}
