// Stand-in for Mono.Android's Android.Bluetooth.ProfileState (not the real thing).
namespace Android.Bluetooth
{
    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }
}
