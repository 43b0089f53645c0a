// Stand-in for Mono.Android's Android.Bluetooth.BluetoothAdapter (not the real thing): the phone's Bluetooth switch
// (SimRadio.AdapterEnabled) and LE scanning of the simulated peripherals.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth.LE;
using Android.OS;

namespace Android.Bluetooth
{
    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

        // how often a scan reports each advertising peripheral
        private const int ScanReportIntervalMs = 300;

        private readonly Dictionary<ILeScanCallback, object> mScans = new Dictionary<ILeScanCallback, object>();
        private readonly BluetoothLeScanner mLeScanner = new BluetoothLeScanner();

        public interface ILeScanCallback
        {
            void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
        }

        internal BluetoothAdapter()
        {
        }

        public bool IsEnabled
        {
            get { return SimRadio.AdapterEnabled; }
        }

        public BluetoothLeScanner BluetoothLeScanner
        {
            get { return IsEnabled ? mLeScanner : null; }
        }

        /// <summary>Starts turning Bluetooth on; IsEnabled follows a moment later, as on a phone.</summary>
        public bool Enable()
        {
            if (!IsEnabled)
            {
                Task.Delay(500).ContinueWith(t => SimRadio.AdapterEnabled = true);
            }
            return true;
        }

        public bool Disable()
        {
            // Takes effect at once in this stub; on Android, disabling is asynchronous and
            // IsEnabled turns false only after the adapter has shut down.
            SimRadio.AdapterEnabled = false;
            return true;
        }

        public BluetoothDevice GetRemoteDevice(string address)
        {
            // Any string is accepted in this stub; Android throws IllegalArgumentException for an
            // address that is not a valid Bluetooth hardware address.
            return new BluetoothDevice(address);
        }

        /// <summary>Reports each advertising peripheral to OnLeScan on the main looper, every 300 ms until StopLeScan.</summary>
        public bool StartLeScan(ILeScanCallback callback)
        {
            object scan = new object();
            lock (mScans)
            {
                if (!IsEnabled || mScans.ContainsKey(callback))
                {
                    return false;
                }
                mScans[callback] = scan;
            }
            Thread thread = new Thread(() => Scan(callback, scan));
            thread.Name = "BluetoothLeScan";
            thread.IsBackground = true;
            thread.Start();
            return true;
        }

        public void StopLeScan(ILeScanCallback callback)
        {
            lock (mScans)
            {
                mScans.Remove(callback);
            }
        }

        private bool IsScanning(ILeScanCallback callback, object scan)
        {
            lock (mScans)
            {
                object current;
                return mScans.TryGetValue(callback, out current) && current == scan;
            }
        }

        private void Scan(ILeScanCallback callback, object scan)
        {
            Handler handler = new Handler(Looper.MainLooper);
            int delay = ScanReportIntervalMs / 3;
            while (true)
            {
                Thread.Sleep(delay);
                delay = ScanReportIntervalMs;
                if (!IsScanning(callback, scan))
                {
                    return;
                }
                if (!IsEnabled)
                {
                    StopLeScan(callback);
                    return;
                }
                foreach (SimPeripheral peripheral in SimRadio.Peripherals)
                {
                    if (peripheral.IsAdvertising)
                    {
                        BluetoothDevice device = new BluetoothDevice(peripheral.Address);
                        int rssi = peripheral.Rssi;
                        byte[] scanRecord = peripheral.ScanRecord();
                        handler.Post(() =>
                        {
                            if (IsScanning(callback, scan))
                            {
                                callback.OnLeScan(device, rssi, scanRecord);
                            }
                        });
                    }
                }
            }
        }
    }
}
