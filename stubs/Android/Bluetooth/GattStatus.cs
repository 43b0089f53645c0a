// Stand-in for Mono.Android's Android.Bluetooth.GattStatus (not the real thing). Link statuses without a member
// (8 link loss, 22 local host terminated, 133 GATT error) come as numbers, as on a phone.
namespace Android.Bluetooth
{
    public enum GattStatus
    {
        Success = 0,
        ReadNotPermitted = 2,
        Failure = 257
    }
}
