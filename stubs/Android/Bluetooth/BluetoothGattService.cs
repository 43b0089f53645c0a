// Stand-in for Mono.Android's Android.Bluetooth.BluetoothGattService (not the real thing).
using System.Collections.Generic;
using Java.Util;

namespace Android.Bluetooth
{
    public class BluetoothGattService : Java.Lang.Object
    {
        private readonly List<BluetoothGattCharacteristic> mCharacteristics = new List<BluetoothGattCharacteristic>();

        /// <summary>
        /// Internal and without a service type here; Android's constructor is public and takes a
        /// UUID and a type.
        /// </summary>
        internal BluetoothGattService(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; private set; }

        public IList<BluetoothGattCharacteristic> Characteristics
        {
            get { return mCharacteristics; }
        }

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid)
        {
            return mCharacteristics.Find(c => c.Uuid.Equals(uuid));
        }

        internal void Add(BluetoothGattCharacteristic characteristic)
        {
            mCharacteristics.Add(characteristic);
        }

        internal BluetoothGattService Copy()
        {
            BluetoothGattService copy = new BluetoothGattService(Uuid);
            foreach (BluetoothGattCharacteristic characteristic in mCharacteristics)
            {
                copy.Add(new BluetoothGattCharacteristic(characteristic.Uuid, characteristic.Properties));
            }
            return copy;
        }
    }
}
