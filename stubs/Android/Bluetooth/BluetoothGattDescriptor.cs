// Stand-in for Mono.Android's Android.Bluetooth.BluetoothGattDescriptor (not the real thing).
using Java.Util;

namespace Android.Bluetooth
{
    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        internal byte[] mValue;

        /// <summary>
        /// Internal here; Android's public constructor takes a UUID and permissions.
        /// </summary>
        internal BluetoothGattDescriptor(UUID uuid, BluetoothGattCharacteristic characteristic)
        {
            Uuid = uuid;
            Characteristic = characteristic;
        }

        public UUID Uuid { get; private set; }

        public BluetoothGattCharacteristic Characteristic { get; private set; }

        public bool SetValue(byte[] value)
        {
            mValue = value;
            return true;
        }
    }
}
