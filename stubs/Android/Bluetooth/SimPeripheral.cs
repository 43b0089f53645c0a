// Stand-in for Mono.Android's Android.Bluetooth (not the real thing): a simulated BLE peripheral around the phone.
// It advertises its name while in range and not connected, takes the phone's connection (which the phone's GATT
// clients share), serves its GATT characteristics (OnRead / OnWrite, run on its own radio thread) and notifies the phone.
using System.Collections.Generic;
using Java.Util;

namespace Android.Bluetooth
{
    public class SimPeripheral
    {
        private readonly object mLock = new object();
        private readonly List<BluetoothGattService> mServices = new List<BluetoothGattService>();
        private readonly HashSet<string> mSubscribed = new HashSet<string>();
        private readonly List<BluetoothGatt> mLinks = new List<BluetoothGatt>();
        private bool mInRange = true;

        internal readonly SimWorkThread Radio;

        public SimPeripheral(string name, string address)
        {
            Name = name;
            Address = address;
            Radio = new SimWorkThread("Radio:" + name);
        }

        public string Name { get; private set; }

        /// <summary>MAC address, as "00:11:22:AA:BB:CC".</summary>
        public string Address { get; private set; }

        public int Rssi { get; set; } = -60;

        public bool InRange
        {
            get { lock (mLock) { return mInRange; } }
        }

        public bool IsConnected
        {
            get { lock (mLock) { return mLinks.Count > 0; } }
        }

        internal bool IsAdvertising
        {
            get { lock (mLock) { return mInRange && mLinks.Count == 0; } }
        }

        /// <summary>Adds a characteristic (and its service, the first time); notify/indicate ones get the 0x2902 descriptor.</summary>
        public void AddCharacteristic(string serviceUuid, string characteristicUuid, GattProperty properties)
        {
            lock (mLock)
            {
                UUID uuid = UUID.FromString(serviceUuid);
                BluetoothGattService service = mServices.Find(s => s.Uuid.Equals(uuid));
                if (service == null)
                {
                    service = new BluetoothGattService(uuid);
                    mServices.Add(service);
                }
                service.Add(new BluetoothGattCharacteristic(UUID.FromString(characteristicUuid), properties));
            }
        }

        /// <summary>The phone wrote value to the characteristic (called on the radio thread, after OnCharacteristicWrite is sent).</summary>
        protected virtual void OnWrite(string characteristicUuid, byte[] value)
        {
        }

        /// <summary>The phone reads the characteristic (called on the radio thread); the answer goes to OnCharacteristicRead.</summary>
        protected virtual byte[] OnRead(string characteristicUuid)
        {
            return new byte[0];
        }

        /// <summary>Sends a notification; false when no phone is connected or it has not enabled notifications there.</summary>
        public bool Notify(string characteristicUuid, byte[] value)
        {
            List<BluetoothGatt> links;
            lock (mLock)
            {
                if (!mSubscribed.Contains(characteristicUuid.ToLowerInvariant()))
                {
                    return false;
                }
                links = new List<BluetoothGatt>(mLinks);
            }
            bool delivered = false;
            foreach (BluetoothGatt link in links)
            {
                delivered |= link.DeliverNotification(characteristicUuid, (byte[])value.Clone());
            }
            return delivered;
        }

        /// <summary>Goes out of range: a connection is lost (status 8, link loss) and advertising stops.</summary>
        public void TakeAway()
        {
            lock (mLock)
            {
                mInRange = false;
            }
            DropLink((GattStatus)8);
        }

        /// <summary>Comes back in range and advertises again.</summary>
        public void BringBack()
        {
            lock (mLock)
            {
                mInRange = true;
            }
        }

        internal void DropLink(GattStatus status)
        {
            List<BluetoothGatt> links;
            lock (mLock)
            {
                links = new List<BluetoothGatt>(mLinks);
                mLinks.Clear();
                mSubscribed.Clear();
            }
            foreach (BluetoothGatt link in links)
            {
                link.LinkLost(status);
            }
        }

        internal bool Accept(BluetoothGatt gatt)
        {
            lock (mLock)
            {
                if (!mInRange)
                {
                    return false;
                }
                mLinks.Add(gatt);
                return true;
            }
        }

        internal void Release(BluetoothGatt gatt)
        {
            lock (mLock)
            {
                // the connection ends with the phone's last client on it
                if (mLinks.Remove(gatt) && mLinks.Count == 0)
                {
                    mSubscribed.Clear();
                }
            }
        }

        internal bool IsLinkedTo(BluetoothGatt gatt)
        {
            lock (mLock) { return mLinks.Contains(gatt); }
        }

        internal void Subscribe(string characteristicUuid, bool on)
        {
            lock (mLock)
            {
                if (on)
                {
                    mSubscribed.Add(characteristicUuid.ToLowerInvariant());
                }
                else
                {
                    mSubscribed.Remove(characteristicUuid.ToLowerInvariant());
                }
            }
        }

        internal byte[] Read(string characteristicUuid)
        {
            return OnRead(characteristicUuid);
        }

        internal void Write(string characteristicUuid, byte[] value)
        {
            OnWrite(characteristicUuid, value);
        }

        /// <summary>The phone's own copy of the GATT table, made when it discovers services.</summary>
        internal List<BluetoothGattService> CopyServices()
        {
            lock (mLock)
            {
                return mServices.ConvertAll(s => s.Copy());
            }
        }

        /// <summary>Advertising data: flags, then the complete local name.</summary>
        internal byte[] ScanRecord()
        {
            byte[] name = System.Text.Encoding.UTF8.GetBytes(Name);
            List<byte> record = new List<byte> { 0x02, 0x01, 0x06, (byte)(name.Length + 1), 0x09 };
            record.AddRange(name);
            return record.ToArray();
        }
    }
}
