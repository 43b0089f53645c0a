// Stand-in for Mono.Android's Android.Bluetooth.BluetoothManager (not the real thing): the "bluetooth" system service.
using System.Collections.Generic;

namespace Android.Bluetooth
{
    public class BluetoothManager : Java.Lang.Object
    {
        /// <summary>What Context.GetSystemService(Context.BluetoothService) returns.</summary>
        public static BluetoothManager Instance { get; } = new BluetoothManager();

        private BluetoothManager()
        {
            Adapter = new BluetoothAdapter();
        }

        public BluetoothAdapter Adapter { get; private set; }

        /// <summary>
        /// In this stub any profile but Gatt gives Disconnected, and GetConnectedDevices gives an
        /// empty list; Android throws for profiles other than Gatt and GattServer.
        /// </summary>
        public ProfileState GetConnectionState(BluetoothDevice device, ProfileType profile)
        {
            SimPeripheral peripheral = device.Peripheral;
            return profile == ProfileType.Gatt && peripheral != null && peripheral.IsConnected ? ProfileState.Connected : ProfileState.Disconnected;
        }

        public IList<BluetoothDevice> GetConnectedDevices(ProfileType profile)
        {
            List<BluetoothDevice> devices = new List<BluetoothDevice>();
            foreach (SimPeripheral peripheral in SimRadio.Peripherals)
            {
                if (profile == ProfileType.Gatt && peripheral.IsConnected)
                {
                    devices.Add(new BluetoothDevice(peripheral.Address));
                }
            }
            return devices;
        }
    }
}
