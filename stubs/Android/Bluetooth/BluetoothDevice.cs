// Stand-in for Mono.Android's Android.Bluetooth.BluetoothDevice (not the real thing): a remote device by its address.
using Android.Content;

namespace Android.Bluetooth
{
    public class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }

        /// <summary>The name the phone has seen advertised, null for a device it does not know.</summary>
        public string Name
        {
            get
            {
                SimPeripheral peripheral = Peripheral;
                return peripheral != null ? peripheral.Name : null;
            }
        }

        internal SimPeripheral Peripheral
        {
            get { return SimRadio.Find(Address); }
        }

        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            BluetoothGatt gatt = new BluetoothGatt(this, callback, autoConnect);
            gatt.Connect();
            return gatt;
        }
    }
}
