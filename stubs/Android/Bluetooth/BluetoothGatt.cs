// Stand-in for Mono.Android's Android.Bluetooth.BluetoothGatt (not the real thing): a GATT client joined to a
// simulated peripheral. Requests go to the peripheral's radio thread; the answers come back as callbacks on the
// binder thread, in order. As on a phone, one read/write at a time: another one before the answer returns false.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Java.Util;

namespace Android.Bluetooth
{
    /// <summary>
    /// Runs each request as a job on the peripheral's radio thread and hands the answer to the
    /// binder thread. Every read, write, descriptor-write and discovery answer in this stub reports
    /// GattStatus.Success. On Android, by contrast, the callback receives the status the remote
    /// device returned, such as ReadNotPermitted.
    /// </summary>
    public class BluetoothGatt : Java.Lang.Object
    {
        // a direct (not auto) connection gives up after 30 s with status 133, GATT_ERROR
        private const int ConnectTimeoutMs = 30000;

        private readonly object mLock = new object();
        private readonly BluetoothGattCallback mCallback;
        private readonly bool mAutoConnect;
        private readonly HashSet<string> mNotifying = new HashSet<string>();
        private List<BluetoothGattService> mServices = new List<BluetoothGattService>();
        private ProfileState mState = ProfileState.Disconnected;
        private volatile bool mClosed;
        private bool mBusy;
        private int mAttempt;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback, bool autoConnect)
        {
            Device = device;
            mCallback = callback;
            mAutoConnect = autoConnect;
        }

        public BluetoothDevice Device { get; private set; }

        public IList<BluetoothGattService> Services
        {
            get { lock (mLock) { return new List<BluetoothGattService>(mServices); } }
        }

        public bool Connect()
        {
            int attempt;
            lock (mLock)
            {
                if (mClosed)
                {
                    return false;
                }
                if (mState != ProfileState.Disconnected)
                {
                    return true;
                }
                mState = ProfileState.Connecting;
                attempt = ++mAttempt;
            }
            Thread thread = new Thread(() => WaitForPeripheral(attempt));
            thread.Name = "BluetoothGatt connect";
            thread.IsBackground = true;
            thread.Start();
            return true;
        }

        private void WaitForPeripheral(int attempt)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (true)
            {
                Thread.Sleep(100);
                lock (mLock)
                {
                    if (mAttempt != attempt || mState != ProfileState.Connecting)
                    {
                        return;
                    }
                    SimPeripheral peripheral = Device.Peripheral;
                    if (SimRadio.AdapterEnabled && peripheral != null && peripheral.Accept(this))
                    {
                        mState = ProfileState.Connected;
                        Post(callback => callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected));
                        return;
                    }
                    if (!mAutoConnect && waited.ElapsedMilliseconds > ConnectTimeoutMs)
                    {
                        mState = ProfileState.Disconnected;
                        Post(callback => callback.OnConnectionStateChange(this, (GattStatus)133, ProfileState.Disconnected));
                        return;
                    }
                }
            }
        }

        public void Disconnect()
        {
            lock (mLock)
            {
                if (mState == ProfileState.Disconnected)
                {
                    return;
                }
                mState = ProfileState.Disconnected;
                mBusy = false;
                mAttempt++;
            }
            Release();
            Post(callback => callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
        }

        /// <summary>Unregisters the client: no more callbacks; a connection still up is dropped without one.</summary>
        public void Close()
        {
            lock (mLock)
            {
                mClosed = true;
                mState = ProfileState.Disconnected;
                mAttempt++;
            }
            Release();
        }

        public bool DiscoverServices()
        {
            SimPeripheral peripheral = Device.Peripheral;
            lock (mLock)
            {
                if (mState != ProfileState.Connected)
                {
                    return false;
                }
            }
            peripheral.Radio.Post(() =>
            {
                if (!peripheral.IsLinkedTo(this))
                {
                    return;
                }
                List<BluetoothGattService> services = peripheral.CopyServices();
                Post(callback =>
                {
                    lock (mLock)
                    {
                        mServices = services;
                    }
                    callback.OnServicesDiscovered(this, GattStatus.Success);
                });
            });
            return true;
        }

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            SimPeripheral peripheral;
            if ((characteristic.Properties & GattProperty.Read) == 0 || !Begin(out peripheral))
            {
                return false;
            }
            string uuid = characteristic.Uuid.ToString();
            peripheral.Radio.Post(() =>
            {
                if (!peripheral.IsLinkedTo(this))
                {
                    return;
                }
                byte[] value = peripheral.Read(uuid);
                Complete(callback =>
                {
                    characteristic.mValue = value;
                    callback.OnCharacteristicRead(this, characteristic, GattStatus.Success);
                });
            });
            return true;
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            SimPeripheral peripheral;
            GattProperty writable = GattProperty.Write | GattProperty.WriteNoResponse;
            if ((characteristic.Properties & writable) == 0 || characteristic.mValue == null || !Begin(out peripheral))
            {
                return false;
            }
            string uuid = characteristic.Uuid.ToString();
            byte[] value = (byte[])characteristic.mValue.Clone();
            peripheral.Radio.Post(() =>
            {
                if (!peripheral.IsLinkedTo(this))
                {
                    return;
                }
                Complete(callback => callback.OnCharacteristicWrite(this, characteristic, GattStatus.Success));
                peripheral.Write(uuid, value);
            });
            return true;
        }

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            SimPeripheral peripheral;
            if (descriptor.mValue == null || !Begin(out peripheral))
            {
                return false;
            }
            byte[] value = (byte[])descriptor.mValue.Clone();
            string characteristicUuid = descriptor.Characteristic.Uuid.ToString();
            bool isConfig = descriptor.Uuid.Equals(BluetoothGattCharacteristic.ClientCharacteristicConfig);
            peripheral.Radio.Post(() =>
            {
                if (!peripheral.IsLinkedTo(this))
                {
                    return;
                }
                if (isConfig)
                {
                    // 01 00 notify, 02 00 indicate, 00 00 off
                    peripheral.Subscribe(characteristicUuid, value.Length > 0 && (value[0] & 0x03) != 0);
                }
                Complete(callback => callback.OnDescriptorWrite(this, descriptor, GattStatus.Success));
            });
            return true;
        }

        /// <summary>Lets notifications of the characteristic reach OnCharacteristicChanged (the peripheral also needs its 0x2902 written).</summary>
        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            lock (mLock)
            {
                if (enable)
                {
                    mNotifying.Add(characteristic.Uuid.ToString());
                }
                else
                {
                    mNotifying.Remove(characteristic.Uuid.ToString());
                }
            }
            return true;
        }

        public bool ReadRemoteRssi()
        {
            SimPeripheral peripheral = Device.Peripheral;
            lock (mLock)
            {
                if (mState != ProfileState.Connected)
                {
                    return false;
                }
            }
            int rssi = peripheral.Rssi;
            Post(callback => callback.OnReadRemoteRssi(this, rssi, GattStatus.Success));
            return true;
        }

        /// <summary>Android's hidden refresh(), which the app calls by reflection to drop the phone's GATT cache; the stand-in keeps none.</summary>
        public bool Refresh()
        {
            return true;
        }

        internal bool DeliverNotification(string characteristicUuid, byte[] value)
        {
            UUID uuid = UUID.FromString(characteristicUuid);
            BluetoothGattCharacteristic characteristic = null;
            lock (mLock)
            {
                if (mState != ProfileState.Connected || !mNotifying.Contains(uuid.ToString()))
                {
                    return false;
                }
                foreach (BluetoothGattService service in mServices)
                {
                    characteristic = characteristic ?? service.GetCharacteristic(uuid);
                }
            }
            if (characteristic == null)
            {
                return false;
            }
            Post(callback =>
            {
                characteristic.mValue = value;
                callback.OnCharacteristicChanged(this, characteristic);
            });
            return true;
        }

        internal void LinkLost(GattStatus status)
        {
            lock (mLock)
            {
                if (mState != ProfileState.Connected)
                {
                    return;
                }
                mState = ProfileState.Disconnected;
                mBusy = false;
            }
            Post(callback => callback.OnConnectionStateChange(this, status, ProfileState.Disconnected));
        }

        private void Release()
        {
            SimPeripheral peripheral = Device.Peripheral;
            if (peripheral != null)
            {
                peripheral.Release(this);
            }
        }

        private bool Begin(out SimPeripheral peripheral)
        {
            peripheral = Device.Peripheral;
            lock (mLock)
            {
                if (mState != ProfileState.Connected || mBusy)
                {
                    return false;
                }
                mBusy = true;
                return true;
            }
        }

        private void Post(Action<BluetoothGattCallback> call)
        {
            SimRadio.Binder.Post(() =>
            {
                if (!mClosed)
                {
                    call(mCallback);
                }
            });
        }

        // the answer to a read or write: the next one may go out from here on
        private void Complete(Action<BluetoothGattCallback> call)
        {
            SimRadio.Binder.Post(() =>
            {
                lock (mLock)
                {
                    mBusy = false;
                }
                if (!mClosed)
                {
                    call(mCallback);
                }
            });
        }
    }
}
