/*
 * Plain mutable holder for a BLE device's revision strings, name, MAC address and serial number.
 */
namespace CommonLib.CaldaRel.Data
{
    public class BleDeviceInfo
    {
        public string FirmwareRevision;
        public string SoftwareRevision;
        public string DeviceName;
        public string DeviceMacAddress;
        public string SerialNumber;
    }
}
