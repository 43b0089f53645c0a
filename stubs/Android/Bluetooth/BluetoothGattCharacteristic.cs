// Stand-in for Mono.Android's Android.Bluetooth.BluetoothGattCharacteristic (not the real thing).
using System.Collections.Generic;
using Java.Util;

namespace Android.Bluetooth
{
    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        internal static readonly UUID ClientCharacteristicConfig = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        private readonly List<BluetoothGattDescriptor> mDescriptors = new List<BluetoothGattDescriptor>();
        internal byte[] mValue;

        /// <summary>
        /// Internal here, with no permissions argument, and it adds the 0x2902 descriptor itself
        /// for notify or indicate; Android's constructor is public, takes permissions and adds no
        /// descriptors.
        /// </summary>
        internal BluetoothGattCharacteristic(UUID uuid, GattProperty properties)
        {
            Uuid = uuid;
            Properties = properties;
            WriteType = (properties & GattProperty.WriteNoResponse) != 0 ? GattWriteType.NoResponse : GattWriteType.Default;
            if ((properties & (GattProperty.Notify | GattProperty.Indicate)) != 0)
            {
                mDescriptors.Add(new BluetoothGattDescriptor(ClientCharacteristicConfig, this));
            }
        }

        public UUID Uuid { get; private set; }

        public GattProperty Properties { get; private set; }

        /// <summary>Always 0 on the phone's side: a client does not learn the permissions.</summary>
        public GattPermission Permissions
        {
            get { return 0; }
        }

        public GattWriteType WriteType { get; set; }

        public bool SetValue(byte[] value)
        {
            mValue = value;
            return true;
        }

        public byte[] GetValue()
        {
            return mValue;
        }

        public BluetoothGattDescriptor GetDescriptor(UUID uuid)
        {
            return mDescriptors.Find(d => d.Uuid.Equals(uuid));
        }
    }
}
