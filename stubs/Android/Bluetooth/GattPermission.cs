// Stand-in for Mono.Android's Android.Bluetooth.GattPermission (not the real thing): the client side only ever sees 0.
namespace Android.Bluetooth
{
    public enum GattPermission
    {
    }
}
