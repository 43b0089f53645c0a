// Stand-in for Mono.Android's Android.Bluetooth.GattWriteType (not the real thing).
namespace Android.Bluetooth
{
    public enum GattWriteType
    {
        NoResponse = 1,
        Default = 2
    }
}
