// Stand-in for Mono.Android's Android.Bluetooth (not the real thing): the simulated radio the host sets up.
// It holds whether the phone's Bluetooth is on and the simulated peripherals around the phone.
using System.Collections.Generic;

namespace Android.Bluetooth
{
    public static class SimRadio
    {
        private static readonly List<SimPeripheral> mPeripherals = new List<SimPeripheral>();
        private static volatile bool mAdapterEnabled = true;

        internal static readonly SimWorkThread Binder = new SimWorkThread("Binder:bluetooth");

        /// <summary>The phone's Bluetooth switch. Turning it off stops scans and drops every connection.</summary>
        public static bool AdapterEnabled
        {
            get { return mAdapterEnabled; }
            set
            {
                mAdapterEnabled = value;
                if (!value)
                {
                    foreach (SimPeripheral peripheral in Peripherals)
                    {
                        // GATT_CONN_TERMINATE_LOCAL_HOST
                        peripheral.DropLink((GattStatus)22);
                    }
                }
            }
        }

        public static IList<SimPeripheral> Peripherals
        {
            get
            {
                lock (mPeripherals)
                {
                    return new List<SimPeripheral>(mPeripherals);
                }
            }
        }

        public static void Add(SimPeripheral peripheral)
        {
            lock (mPeripherals)
            {
                mPeripherals.Add(peripheral);
            }
        }

        internal static SimPeripheral Find(string address)
        {
            foreach (SimPeripheral peripheral in Peripherals)
            {
                if (string.Equals(peripheral.Address, address, System.StringComparison.OrdinalIgnoreCase))
                {
                    return peripheral;
                }
            }
            return null;
        }
    }
}
