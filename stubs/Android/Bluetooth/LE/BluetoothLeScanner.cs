// Stand-in for Mono.Android's Android.Bluetooth.LE.BluetoothLeScanner (not the real thing): the app only holds one;
// scans go through BluetoothAdapter.StartLeScan.
namespace Android.Bluetooth.LE
{
    public class BluetoothLeScanner : Java.Lang.Object
    {
        internal BluetoothLeScanner()
        {
        }
    }
}
