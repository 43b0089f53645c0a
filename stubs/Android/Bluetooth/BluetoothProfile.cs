// Stand-in for Mono.Android's Android.Bluetooth.BluetoothProfile constants (not the real thing).
namespace Android.Bluetooth
{
    public static class BluetoothProfile
    {
        public const int StateDisconnected = 0;
        public const int StateConnecting = 1;
        public const int StateConnected = 2;
        public const int StateDisconnecting = 3;
    }
}
