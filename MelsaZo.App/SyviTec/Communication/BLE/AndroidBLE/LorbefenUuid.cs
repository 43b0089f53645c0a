/*
 * Holds the controller's GATT UUIDs as Java UUID objects, parsed once when the class is first
 * used. Seven services are numbered ff10 to ff70 in the first group of the UUID, and each pairs a
 * send characteristic one above the service number with a receive characteristic two above it. The
 * custom service ff80 pairs a write and a read characteristic instead. All but the notification
 * descriptor share one base UUID, so only that short number tells them apart.
 */
using Java.Util;

namespace SyviTec.Communication.BLE.AndroidBLE
{
    /// <summary>
    /// GATT services and characteristics of the MelsaZo controller. Each service has a SEND characteristic the app
    /// writes commands to and a RECV characteristic that notifies the answers (see VdiCommand).
    /// </summary>
    public static class LorbefenUuid
    {
        /// <summary>
        /// Client Characteristic Configuration descriptor (enables notifications).
        /// </summary>
        public static readonly UUID CHARACTERISTIC_UPDATE_NOTIFICATION_DESCRIPTOR_UUID = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// A service UUID only locates the service; writes and notifications go through its
        /// characteristics below.
        /// </summary>
        public static readonly UUID SETTING_SERVICE_UUID = UUID.FromString("0000ff10-4c42-4d5a-8000-00805f9b34fb");
        public static readonly UUID SETTING_SEND_UUID = UUID.FromString("0000ff11-4c42-4d5a-8000-00805f9b34fb");
        public static readonly UUID SETTING_RECV_UUID = UUID.FromString("0000ff12-4c42-4d5a-8000-00805f9b34fb");

        public static readonly UUID DM_ITEM_SERVICE_UUID = UUID.FromString("0000ff20-4c42-4d5a-8000-00805f9b34fb");
        public static readonly UUID DM_ITEM_MULTIPLE_BLOCK_SEND = UUID.FromString("0000ff21-4c42-4d5a-8000-00805f9b34fb");
        public static readonly UUID DM_ITEM_MULTIPLE_BLOCK_RECV = UUID.FromString("0000ff22-4c42-4d5a-8000-00805f9b34fb");

        public static readonly UUID DM_SERVICE_UUID = UUID.FromString("0000ff30-4c42-4d5a-8000-00805f9b34fb");
        public static readonly UUID DM_SEND_UUID = UUID.FromString("0000ff31-4c42-4d5a-8000-00805f9b34fb");
        /// <summary>
        /// Once ids are written to DM_SEND, DM_RECV keeps notifying live-data frames, unlike the
        /// receive characteristics that answer one command each.
        /// </summary>
        public static readonly UUID DM_RECV_UUID = UUID.FromString("0000ff32-4c42-4d5a-8000-00805f9b34fb");

        public static readonly UUID INFO_SERVICE_UUID = UUID.FromString("0000ff40-4c42-4d5a-8000-00805f9b34fb");
        public static readonly UUID INFO_SEND_UUID = UUID.FromString("0000ff41-4c42-4d5a-8000-00805f9b34fb");
        public static readonly UUID INFO_RECV_UUID = UUID.FromString("0000ff42-4c42-4d5a-8000-00805f9b34fb");

        public static readonly UUID DTC_SERVICE_UUID = UUID.FromString("0000ff50-4c42-4d5a-8000-00805f9b34fb");
        /// <summary>
        /// The DTC, LOG and DM ITEM services answer in blocks: block 0 gives the count, and each
        /// numbered block carries the data.
        /// </summary>
        public static readonly UUID DTC_MULTIPLE_BLOCK_SEND_UUID = UUID.FromString("0000ff51-4c42-4d5a-8000-00805f9b34fb");
        public static readonly UUID DTC_MULTIPLE_BLOCK_RECV_UUID = UUID.FromString("0000ff52-4c42-4d5a-8000-00805f9b34fb");

        public static readonly UUID LOG_SERVICE_UUID = UUID.FromString("0000ff60-4c42-4d5a-8000-00805f9b34fb");
        public static readonly UUID LOG_MULTIPLE_BLOCK_SEND_UUID = UUID.FromString("0000ff61-4c42-4d5a-8000-00805f9b34fb");
        public static readonly UUID LOG_MULTIPLE_BLOCK_RECV_UUID = UUID.FromString("0000ff62-4c42-4d5a-8000-00805f9b34fb");

        public static readonly UUID RW_SERVICE_UUID = UUID.FromString("0000ff70-4c42-4d5a-8000-00805f9b34fb");
        public static readonly UUID RW_SEND_UUID = UUID.FromString("0000ff71-4c42-4d5a-8000-00805f9b34fb");
        public static readonly UUID RW_RECV_UUID = UUID.FromString("0000ff72-4c42-4d5a-8000-00805f9b34fb");

        /// <summary>
        /// Test present (write 01) and gesture position (read).
        /// </summary>
        public static readonly UUID CUSTOM_SERVICE_UUID = UUID.FromString("0000ff80-4c42-4d5a-8000-00805f9b34fb");
        public static readonly UUID CUSTOM_WRITE_UUID = UUID.FromString("0000ff81-4c42-4d5a-8000-00805f9b34fb");
        public static readonly UUID CUSTOM_READ_UUID = UUID.FromString("0000ff82-4c42-4d5a-8000-00805f9b34fb");
    }
}
