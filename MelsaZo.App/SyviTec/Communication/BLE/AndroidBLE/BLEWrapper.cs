/*
 * Wraps an Android Bluetooth Low Energy central role. It scans with the adapter's legacy LE scan,
 * opens a GATT client to a device chosen by name or address, discovers its services and exchanges
 * command/notification traffic with a set of services picked by ProtocolType. The class is itself
 * the GATT callback and the scan callback, so Bluetooth binder threads fill the receive buffers
 * (the mRead...Value fields) under BLE_OP_LOCKER. Meanwhile caller threads write a command and
 * poll those same buffers every millisecond until a timeout. The usual order is Init or InitAsync,
 * a scan, Connect, then waiting for OnServicesDiscovered to set IsConnected, then
 * Setting(ProtocolType), then SendAndReadData or SendAndReadDataAsync. Decoded replies are also
 * pushed into bound helper objects, and an optional watchdog thread re-arms notifications when DM
 * data stops arriving.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using CaldaRel;
using CaldaRel.Data.Unpacker;
using CommonLib.CaldaRel.Data;
using System.Diagnostics;
using System.Threading.Tasks;
using Java.Util;
using Java.Text;
using Java.IO;
using System.Text;
using CaldaRel.Data;
using System.Timers;
using Environment = System.Environment;

namespace SyviTec.Communication.BLE.AndroidBLE
{
    public class BLEWrapper : BluetoothGattCallback, BluetoothAdapter.ILeScanCallback
    {
        /// <summary>
        /// Watchdog settings read by DmMonitorFunction under the keys "timeOut" (milliseconds),
        /// "notifyFalse", "notifyTrue" and "writeData"; each flag acts only when it equals 1. The
        /// dictionary indexer throws if a key is missing, so all four keys must be present. The
        /// field is null unless the third constructor is used, and then the watchdog loop ends at
        /// once.
        /// </summary>
        private Dictionary<string, int> bleSettingValue;
        public delegate void CustomFunc();
        /// <summary>
        /// Signature for BLEDiscoveredDeviceAction, which OnLeScan calls with the name, MAC address
        /// and RSSI of each sighting whose name contains mDeviceName.
        /// </summary>
        public delegate void DiscoveredDeviceCustomFunc(string deviceName , string macAddress ,  int rssi);
        /// <summary>
        /// Progress signature for log downloads. OnCharacteristicChanged passes the 1-based block
        /// number, the announced block count, the block just received, the concatenated log (only
        /// on the completing call, otherwise null) and whether every block has arrived.
        /// </summary>
        public delegate void GetLogRawValueFunc(int CurrentBlockIndex, int AllLogBlocks, byte[] CurrentReadLogRawValue, byte[] TotalLogRawValues, bool IsLogOperationOk);

        /// <summary>
        /// Number of lines SaveLog has buffered since the last flush. It is static, so every
        /// instance shares one counter, and SetLogCount can move it directly.
        /// </summary>
        private static long logCount = 0;
        private static readonly bool DEBUG = true;
        private static readonly int DEBUG_COUNT = 1000;
        public static readonly string CLASS_NAME = "BLEWrapper";
        /// <summary>
        /// Two-byte little-endian values written to a characteristic's configuration descriptor,
        /// following the Bluetooth Client Characteristic Configuration layout. Bit 0 enables
        /// notifications, bit 1 enables indications, and all zero turns both off.
        /// </summary>
        protected readonly byte[] notifyEnableVal = new byte[] { 0x01, 0x00 };
        protected readonly byte[] notifyDisableVal = new byte[] { 0x00, 0x00 };
        protected readonly byte[] indicateEnableVal = new byte[] { 0x02, 0x00 };
        protected readonly byte[] indicateDisableVal = new byte[] { 0x00, 0x00 };
        protected string devicesInfo = "";
        /// <summary>
        /// Every device reported by OnLeScan, keyed by MAC address, with a repeat sighting
        /// replacing the stored object. Init and ClearBluetoothDevices empty it, and the address
        /// and name-list Connect overloads choose only from what is stored here.
        /// </summary>
        protected Dictionary<string, BluetoothDevice> mBluetoothDevices = new Dictionary<string, BluetoothDevice>();
        /// <summary>
        /// Static lock shared by all instances. SaveLog's buffer and OnLeScan's device dictionary
        /// both take it, so a log flush writing to disk holds up scan callbacks until the write
        /// finishes.
        /// </summary>
        protected static readonly object LOCKER = new object();
        protected static readonly object LOCKER2 = new object();
        /// <summary>
        /// Per-instance lock. The GATT notification and read callbacks hold it while assigning
        /// receive buffers, and the polling loops hold it while testing them. A poll therefore
        /// never sees a half-updated pair such as mReadLvIdRawValue and mLvIdCount.
        /// </summary>
        protected readonly object BLE_OP_LOCKER = new object();
        protected static readonly Handler handler = new Handler();

        /// <summary>
        /// How long BeginScanningForDevices lets a scan run before stopping it on its own. With
        /// 10000 the scan lasts 10 s; SetScanTimeout changes it for scans started later.
        /// </summary>
        private int scanTimeoutInMillisec = 10000; //20000 = 20s

        /// <summary>
        /// Static stopwatch that StartScanning starts and each OnLeScan call resets and restarts.
        /// The CostTime shown in devicesInfo is therefore the gap since the previous scan result,
        /// or since the scan started for the first result.
        /// </summary>
        protected static readonly Stopwatch scanTimer = new Stopwatch();
        /// <summary>
        /// Request code handed to StartActivityForResult by ShowEnableBTDialog; the bound activity
        /// receives the user's answer under this code.
        /// </summary>
        protected static readonly int ENABLE_BT_REQUEST_ID = 1;

        protected BluetoothManager mBluetoothManager;
        protected BluetoothAdapter mBluetoothAdapter;
        protected BluetoothLeScanner mBluetoothLeScanner;
        protected BluetoothDevice mBluetoothDevice;
        protected BluetoothGatt mBluetoothGatt;
        /// <summary>
        /// Service chosen by the last InitSendAndReadData. The UUID and string SetNotifyCh
        /// overloads look characteristics up in it and return false while it is null.
        /// </summary>
        protected BluetoothGattService mBluetoothSelectedService;
        protected List<BluetoothGattService> mBluetoothGattServices;
        /// <summary>
        /// Protocol recorded by Setting. It decides which receive buffers InitRawValue clears
        /// before a command and which buffer the read loops wait on.
        /// </summary>
        protected ProtocolType mProtocolType;

        /// <summary>
        /// Becomes true only in OnServicesDiscovered and false only when OnConnectionStateChange
        /// reports a disconnect. IsConnected therefore means that services are known, not merely
        /// that the link is up.
        /// </summary>
        protected bool mConnected;
        private string mDeviceName;
        /// <summary>
        /// Exact names that OnLeScan treats as the connect target. A sighting whose name is in this
        /// list is stored in mBluetoothDevice, which Connect() and GetPeripheralAwait depend on.
        /// </summary>
        private List<string> mDeviceNames;
        private string mDeviceAddress;
        private string mDeviceRSSI;

        /// <summary>
        /// Static, like tv and dmMonitorStopwatch. Every constructor overwrites it, so all
        /// instances share the activity passed in last, and the toasts, Finish calls and
        /// GetSystemService lookups all go through that activity.
        /// </summary>
        private static Activity mParent = null;
        private static TextView tv = null;
        /// <summary>
        /// Static watchdog clock. ReadDataAwait starts it when the first DM reply arrives, each DM
        /// notification restarts it (or stops it for the 0xFF 0xFF command), and DmMonitorFunction
        /// acts once it passes the configured timeout.
        /// </summary>
        private static System.Diagnostics.Stopwatch dmMonitorStopwatch = new Stopwatch();

        private Context mContext;
        private Handler mHandler;

        /// <summary>
        /// Helpers filled by the Bind... methods; notification and read handlers push decoded data
        /// into them. lvUnpacker is used without a null check on the DM, DM item and gesture paths,
        /// so it must be bound before those protocols are used.
        /// </summary>
        private BleVdiDataUnpacker lvUnpacker;
        private DtcDataUnpacker dtcUnpakcer;
        private IPEReadWriteMemoryValue ipeReadWriteMemoryValue;
        private BleDeviceInfo bleDeviceInfo;
        /// <summary>
        /// Hooks raised from GATT callbacks, which run off the UI thread, so handlers that touch
        /// views must marshal to the UI thread themselves. BLEConnetedAction fires after a
        /// successful service discovery, BLEDisconnetedAction after a disconnect, and
        /// BLEScanFailedAction when a scan times out without an exact-name match.
        /// </summary>
        public CustomFunc BLEConnetedAction = null;
        public CustomFunc BLEDisconnetedAction = null;
        public CustomFunc BLEDiscoveredServiceAction = null;
        public DiscoveredDeviceCustomFunc BLEDiscoveredDeviceAction;
        public CustomFunc BLENotDiscoveredDeviceMethod = null;
        public CustomFunc BLEScanFailedAction = null;
        public GetLogRawValueFunc BLEGetLogRawValueAction = null;

        //For BLE Device Info Services

        private BluetoothGattCharacteristic FirmwareRevisionCh;
        /// <summary>
        /// Together with FirmwareRevisionCh, these hold the Device Information characteristics that
        /// GetSupportedServices finds by their assigned numbers 0x2A26, 0x2A28 and 0x2A25. They
        /// also hold the strings decoded when reads of them complete; FirmwareRevisionStr further
        /// chooses how read/write memory replies are decoded.
        /// </summary>
        private BluetoothGattCharacteristic SoftwareRevisionCh;
        private BluetoothGattCharacteristic SerialNumberCh;
        private string FirmwareRevisionStr;
        private string SoftwareRevisionStr;
        private string SerialNumberStr;

        /// <summary>
        /// Forgets the Device Information characteristics and strings. OnConnectionStateChange
        /// calls it on disconnect, so the Read... methods return early until a new discovery finds
        /// the characteristics again.
        /// </summary>
        private void InitGattDeviceInfoServiceCharacteristics()
        {
            FirmwareRevisionCh = null;
            SoftwareRevisionCh = null;
            FirmwareRevisionStr = null;
            SoftwareRevisionStr = null;
            SerialNumberCh = null;
            SerialNumberStr = null;
        }

        /// <summary>
        /// Product family inferred from the firmware revision string by GetCurrentProductType; it
        /// selects the decoder for multi-byte read/write memory replies.
        /// </summary>
        private enum ProjectType
        {
            IPE,
            MelsaZo
        }
        /// <summary>
        /// Bound by BindAbsorberSettings. SetRWMemoryValueForMelsazo writes into these objects and
        /// does nothing unless all six are set.
        /// </summary>
        private AbsorberSetting mFrontAbsorberComfortableSetting;
        private AbsorberSetting mFrontAbsorberNormalSetting;
        private AbsorberSetting mFrontAbsorberSportSetting;
        private AbsorberSetting mRearAbsorberComfortableSetting;
        private AbsorberSetting mRearAbsorberNormalSetting;
        private AbsorberSetting mRearAbsorberSportSetting;

        /// <summary>
        /// Extracts bits 32 to 47 of the UUID, the place where a 16-bit assigned number sits in a
        /// Bluetooth base UUID. Example: for 00002A26-0000-1000-8000-00805F9B34FB,
        /// MostSignificantBits is 0x00002A2600001000; masking with 0x0000FFFF00000000 and shifting
        /// right 32 gives 0x2A26.
        /// </summary>
        private int GetBleUuidAssignNumber(UUID uuid)
        {
            return (int)((uuid.MostSignificantBits & (0xFFFFL << 32)) >> 32);
        }

        /// <summary>
        /// Only issues an asynchronous read. The value arrives later in OnCharacteristicRead, which
        /// stores FirmwareRevisionStr. Nothing happens until GetSupportedServices has found the
        /// characteristic on the current connection.
        /// </summary>
        public void ReadFirmwareRevision()
        {
            if (FirmwareRevisionCh == null || mBluetoothGatt == null)
            {
                return;
            }

            mBluetoothGatt.ReadCharacteristic(FirmwareRevisionCh);
        }

        /// <summary>
        /// Same pattern as ReadFirmwareRevision. The completed read fills SoftwareRevisionStr and,
        /// when bound, bleDeviceInfo.SoftwareRevision.
        /// </summary>
        public void ReadSoftwareRevision()
        {
            if (SoftwareRevisionCh == null || mBluetoothGatt == null)
            {
                return;
            }

            mBluetoothGatt.ReadCharacteristic(SoftwareRevisionCh);
        }


        /// <summary>
        /// tv is static, so binding a view here changes the view written by every instance,
        /// including OnLeScan and the discovery messages.
        /// </summary>
        public void BindInfoTextView(TextView tvInfo)
        {
            tv = tvInfo;
        }

        public void BindLVUnpacker(BleVdiDataUnpacker unpacker)
        {
            lvUnpacker = unpacker;
        }

        public void BindDtcUnpacker(DtcDataUnpacker unpacker)
        {
            dtcUnpakcer = unpacker;
        }

        public void BindIPEReadWriteMemoryValue(IPEReadWriteMemoryValue value)
        {
            ipeReadWriteMemoryValue = value;
        }

        public void BindBleDeviceInfo(BleDeviceInfo value)
        {
            bleDeviceInfo = value;
        }

        /// <summary>
        /// Stores references to the caller's objects. Values decoded later by
        /// SetRWMemoryValueForMelsazo therefore appear directly in those objects without any
        /// further call.
        /// </summary>
        public void BindAbsorberSettings(AbsorberSetting FrontAbsorberComfortableSetting,
            AbsorberSetting FrontAbsorberNormalSetting,
            AbsorberSetting FrontAbsorberSportSetting,
            AbsorberSetting RearAbsorberComfortableSetting,
            AbsorberSetting RearAbsorberNormalSetting,
            AbsorberSetting RearAbsorberSportSetting)
        {
            this.mFrontAbsorberComfortableSetting = FrontAbsorberComfortableSetting;
            this.mFrontAbsorberNormalSetting = FrontAbsorberNormalSetting;
            this.mFrontAbsorberSportSetting = FrontAbsorberSportSetting;
            this.mRearAbsorberComfortableSetting = RearAbsorberComfortableSetting;
            this.mRearAbsorberNormalSetting = RearAbsorberNormalSetting;
            this.mRearAbsorberSportSetting = RearAbsorberSportSetting;
        }
        /// <param name="deviceName">篩選目標藍芽裝置名稱</param>
        public BLEWrapper(Activity parent, string deviceName)
        {
            // Shared constructor steps: keep the activity (static) and its application context,
            // create a main-looper handler, store the substring filter used by OnLeScan, prepare
            // the adapter through Init and seed the notification cache. Init's result is not kept,
            // so a device without Bluetooth shows up later as a null adapter.
            mParent = parent;
            mContext = mParent.ApplicationContext;
            mHandler = new Handler(mContext.MainLooper);
            mDeviceName = deviceName;

            Init();
            InitNotificationEnabledList();
        }

        /// <summary>
        /// Also takes the exact names that OnLeScan uses to choose mBluetoothDevice; the single
        /// deviceName remains the substring filter for BLEDiscoveredDeviceAction.
        /// </summary>
        public BLEWrapper(Activity parent, string deviceName, List<string> deviceNames)
        {
            mParent = parent;
            mContext = mParent.ApplicationContext;
            mHandler = new Handler(mContext.MainLooper);
            mDeviceName = deviceName;
            mDeviceNames = deviceNames;

            Init();
            InitNotificationEnabledList();
        }

        /// <summary>
        /// Additionally stores the watchdog settings and starts DmMonitorFunction on a new thread.
        /// That thread polls every millisecond until bleSettingValue becomes null.
        /// </summary>
        public BLEWrapper(Activity parent, string deviceName, Dictionary<string, int> bleSettingValue)
        {
            mParent = parent;
            mContext = mParent.ApplicationContext;
            mHandler = new Handler(mContext.MainLooper);
            mDeviceName = deviceName;

            Init();
            InitNotificationEnabledList();

            this.bleSettingValue = bleSettingValue;
            System.Threading.Thread thread = new System.Threading.Thread((System.Threading.ThreadStart)delegate
            {
                DmMonitorFunction();
            });
            thread.Start();
        }

        /// <summary>
        /// Watchdog loop. When no DM notification has restarted dmMonitorStopwatch for longer than
        /// bleSettingValue["timeOut"] ms, it can turn notifications on notifyCh off, turn them back
        /// on, and write testRpmCmd, showing a toast for the write result. It then restarts the
        /// clock. Example: with timeOut 3000 and the clock at 3001 ms it acts once, and the clock
        /// goes back to 0.
        /// </summary>
        void DmMonitorFunction()
        {

            while (true)
            {
                // This check is the only exit from the loop. It is evaluated on every pass, so
                // setting the field to null stops the thread within about a millisecond.
                if (bleSettingValue == null)
                {
                    break;
                }

                if (dmMonitorStopwatch.ElapsedMilliseconds > this.bleSettingValue["timeOut"])
                {
                    Android.Util.Log.Debug(CLASS_NAME, "############ DmMonitor Warning ! Dm Receive Timeout. {0}", dmMonitorStopwatch.ElapsedMilliseconds);
                    // Recovery runs only while IsConnected is true. It reuses the notifyCh and
                    // writeCh left by the last Setting call, so it acts on whatever protocol was
                    // selected last.
                    if (IsConnected)
                    {
                        
                        Android.Util.Log.Debug(CLASS_NAME, "############ DmMonitor Warning ! Is Connected.");
                        if (this.bleSettingValue["notifyFalse"] == 1)
                        {
                            if (SetNotifyCh(false))
                            {
                                Android.Util.Log.Debug(CLASS_NAME, "############ DmMonitor Warning ! SetNotifyCh Close Ok.");
                            }
                            else
                            {
                                Android.Util.Log.Debug(CLASS_NAME, "############ DmMonitor Warning ! SetNotifyCh Close Failed.");
                            }
                        }

                        if (this.bleSettingValue["notifyTrue"] == 1)
                        {
                            if (SetNotifyCh(true))
                            {
                                Android.Util.Log.Debug(CLASS_NAME, "############ DmMonitor Warning ! SetNotifyCh Open Ok.");
                            }
                            else
                            {
                                Android.Util.Log.Debug(CLASS_NAME, "############ DmMonitor Warning ! SetNotifyCh Open Failed.");
                            }
                        }

                        if (this.bleSettingValue["writeData"] == 1)
                        {
                            // Blocks this thread on Result until WriteDataAwait finishes. The
                            // value is 1 when the write was accepted and confirmed by
                            // OnCharacteristicWrite within writeTimeoutMillisec, and -100
                            // otherwise.
                            Task<int> retVal = WriteDataAsync(testRpmCmd);
                            if(retVal.Result > 0)
                            {
                                Android.Util.Log.Debug(CLASS_NAME, "############ DmMonitor Warning ! Write Succeeded.");
                                if (mParent != null)
                                {
                                    // Toasts have to be created on the UI thread, so RunOnUiThread
                                    // is used from this worker thread.
                                    mParent.RunOnUiThread(() =>
                                    {
                                        Toast.MakeText(mParent.ApplicationContext, "BLE - Write Succeeded.  time : " + dmMonitorStopwatch.ElapsedMilliseconds + " ms", ToastLength.Short).Show();
                                    });
                                }                                        
                            }
                            else
                            {
                                Android.Util.Log.Debug(CLASS_NAME, "############ DmMonitor Warning ! Write Failed.");
                                if (mParent != null)
                                {
                                    mParent.RunOnUiThread(() =>
                                    {
                                        Toast.MakeText(mParent.ApplicationContext, "BLE - Write Failed (signal weak) . time : " + dmMonitorStopwatch.ElapsedMilliseconds + " ms", ToastLength.Short).Show();
                                    });
                                }
                            }
                        }

                        
                    }
                    else
                    {
                        Android.Util.Log.Debug(CLASS_NAME, "############ DmMonitor Warning ! Not Connected.");
                    }

                    // Reached whether or not recovery succeeded, and also when not connected, so
                    // attempts repeat once per timeout period for as long as DM data stays silent.
                    dmMonitorStopwatch.Restart();
                }

                System.Threading.Thread.Sleep(1);
            }

        }

        /// <summary>
        /// Null is ignored, which keeps a usable value for OnLeScan's
        /// deviceName.Contains(mDeviceName); that call throws ArgumentNullException on a null
        /// argument.
        /// </summary>
        public void BindDeviceName(string deviceName)
        {
            if (deviceName == null)
            {
                return;
            }

            mDeviceName = deviceName;
        }

        public void BindDeviceNames(List<string> deviceNames)
        {
            if (deviceNames == null)
            {
                return;
            }
            mDeviceNames = deviceNames;
        }

        /// <summary>
        /// BLE initialization
        /// </summary>
        /// <returns>true if init OK</returns>
        public bool Init()
        {

            if (mParent == null)
            {
                return false;
            }

            // Drops the scan results, adapter, device and GATT references without closing an open
            // GATT connection. It then re-reads the adapter from the BluetoothManager, which is
            // fetched only on first use. The method returns false without an activity, a manager
            // or an adapter.
            mBluetoothDevices.Clear();
            mBluetoothAdapter = null;
            mBluetoothDevice = null;
            mBluetoothGatt = null;

            if (mBluetoothManager == null)
            {
                mBluetoothManager = (BluetoothManager)mParent.GetSystemService(Context.BluetoothService);
                if (mBluetoothManager == null)
                {
                    return false;
                }
            }


            if (mBluetoothAdapter == null)
            {
                mBluetoothAdapter = mBluetoothManager.Adapter;
            }

            if (mBluetoothAdapter == null)
            {
                return false;
            }

            if (mBluetoothAdapter == null)
            {
                mBluetoothLeScanner = mBluetoothAdapter.BluetoothLeScanner;
            }

            return true;
        }

        /// <summary>
        /// Empties the scan results, so Connect(address) and Connect(List) only consider devices
        /// found after this call.
        /// </summary>
        public void ClearBluetoothDevices()
        {
            if (mBluetoothDevices != null && mBluetoothDevices.Count > 0)
            {
                mBluetoothDevices.Clear();
            }
        }

        /// <summary>
        /// BLE initialization (Async)
        /// </summary>
        /// <returns>true if init OK</returns>
        public async Task<bool> InitAsync()
        {
            if (mParent == null)
            {
                return false;
            }

            mBluetoothDevices.Clear();
            mBluetoothAdapter = null;
            mBluetoothDevice = null;
            mBluetoothGatt = null;

            if (mBluetoothManager == null)
            {
                mBluetoothManager = (BluetoothManager)mParent.GetSystemService(Context.BluetoothService);
                if (mBluetoothManager == null)
                {
                    return false;
                }
            }


            if (mBluetoothAdapter == null)
            {
                mBluetoothAdapter = mBluetoothManager.Adapter;
            }

            if (mBluetoothAdapter == null)
            {
                return false;
            }

            if (mBluetoothAdapter == null)
            {
                mBluetoothLeScanner = mBluetoothAdapter.BluetoothLeScanner;
            }



            // After the same reset as Init, scans on a pool thread. It reports whether a device
            // named in mDeviceNames was seen within initTimeout, while the scan itself keeps
            // running for scanTimeoutInMillisec.
            return await Task.Run(() => GetPeripheralAwait());
        }

        /// <summary>
        /// Milliseconds that GetPeripheralAwait waits for OnLeScan to set mBluetoothDevice.
        /// </summary>
        long initTimeout = 200;
        /// <summary>
        /// BeginScanningForDevices is async void, so it returns at its first await after starting
        /// the scan, and this loop then checks mBluetoothDevice every millisecond. Example: a match
        /// at 150 ms returns true; no match by 201 ms returns false, though the scan continues.
        /// </summary>
        public bool GetPeripheralAwait()
        {
            BeginScanningForDevices();

            //Wait for our service to be returned            
            bool GetPeripheralReturn = false;

            long stopwatch = Environment.TickCount;
            while (true)
            {
                if (mBluetoothDevice != null)
                {
                    GetPeripheralReturn = true;
                    break;
                }

                if (Environment.TickCount - stopwatch > initTimeout)
                {
                    break;
                }

                System.Threading.Thread.Sleep(1);
            }

            return GetPeripheralReturn;
        }

        /// <summary>
        /// Starts a scan unless one is running, waits scanTimeoutInMillisec, and then stops the
        /// scan if nothing else has. BLEScanFailedAction fires only if no exact-name match set
        /// mBluetoothDevice. Callers cannot await this method, so they can observe its end only
        /// through IsScanning and the actions.
        /// </summary>
        public async void BeginScanningForDevices()
        {
            if (IsScanning)
            {
                return;
            }

            if (!IsScanning)
            {
                StartScanning();
            }
            else
            {
                return;
            }
            await Task.Delay(scanTimeoutInMillisec);

            // A scan already stopped by someone else, for example by Connect, is left alone and
            // reports no failure.
            if (IsScanning)
            {
                StopScanning();
                if (BLEScanFailedAction != null && mBluetoothDevice == null)
                {
                    BLEScanFailedAction.Invoke();
                }
            }
        }

        public void SetScanTimeout(int timeoutInMillisec)
        {
            scanTimeoutInMillisec = timeoutInMillisec;
        }
        /// <summary>
        /// Set by StartScanning only when an adapter exists, and cleared by StopScanning.
        /// BeginScanningForDevices and Connect read it to avoid a second start and to stop scanning
        /// before connecting.
        /// </summary>
        public bool IsScanning;

        LeScanCallback mDeviceFoundCallback;
        /// <summary>
        /// Clears the previous target, so GetPeripheralAwait and BLEScanFailedAction judge only
        /// this scan. The adapter reports each sighting to OnLeScan on this object, which
        /// implements the LE scan callback.
        /// </summary>
        public void StartScanning()
        {
            if (!IsScanning)
            {
                mBluetoothDevice = null;
                devicesInfo = "";
                scanTimer.Start();
                if (mBluetoothAdapter != null)
                {
                    PrintDebugWithTimestamp("***** START SCANNING *****");
                    IsScanning = true;
                    mBluetoothAdapter.StartLeScan(this);
                }
            }
        }

        public void SetLeScanCallback(LeScanCallback leScanCallback)
        {
            mDeviceFoundCallback = leScanCallback;
        }

        /// <summary>
        /// Stops the LE scan and then blocks the calling thread for 500 ms; Connect adds a further
        /// 30 ms on top. scanTimer is stopped even when there is no adapter.
        /// </summary>
        public void StopScanning()
        {
            if (mBluetoothAdapter != null)
            {
                mBluetoothAdapter.StopLeScan(this);
                IsScanning = false;
                System.Threading.Thread.Sleep(500);
            }
            scanTimer.Stop();
            PrintDebugWithTimestamp("***** STOP SCANNING *****");
        }

        /// <summary>
        /// Verify that Bluetooth and BLE are present on the device and that the BLE 
        /// protocol is supported in this release.
        /// </summary>
        /// <returns>
        /// true if device supports Bluetooth and BLE, otherwise false if either
        /// Bluetooth or BLE is not supported
        /// </returns>
        public bool CheckBleHardwareAvailable()
        {
            // Besides answering the question, this overwrites mBluetoothManager and
            // mBluetoothAdapter with fresh references. It throws if the wrapper has no activity.
            mBluetoothManager = (BluetoothManager)mParent.GetSystemService(Context.BluetoothService);
            if (mBluetoothManager == null)
            {
                return false;
            }

            mBluetoothAdapter = mBluetoothManager.Adapter;
            if (mBluetoothAdapter == null)
            {
                return false;
            }

            return mParent.PackageManager.HasSystemFeature(PackageManager.FeatureBluetoothLe);
        }

        /// <summary>
        /// Both display methods call Finish on the bound activity after the toast, so they close
        /// that screen rather than only warning the user.
        /// </summary>
        public void DisplayBtDisabled()
        {
            mParent.RunOnUiThread(() =>
            {
                Toast.MakeText(mParent, "Sorry, BT has to be turned ON for us to work!", ToastLength.Short).Show();
                mParent.Finish();
            });
        }

        public void DisplayBleMissing()
        {
            mParent.RunOnUiThread(() =>
            {
                Toast.MakeText(mParent, "BLE Hardware is required but not available!", ToastLength.Short).Show();
                mParent.Finish();
            });
        }

        /// <summary>
        /// Connects to mBluetoothDevice, which OnLeScan or Connect(List) set, after stopping a
        /// running scan. autoConnect false asks for a direct connection, and callbacks come to this
        /// object. A true result only means a BluetoothGatt object was created; the link is usable
        /// after OnConnectionStateChange reports Connected and OnServicesDiscovered sets
        /// IsConnected.
        /// </summary>
        public bool Connect()
        {
            bool connected = false;

            if (mBluetoothDevice == null)
            {
                return connected;
            }


            if (IsScanning)
            {
                StopScanning();
                System.Threading.Thread.Sleep(30);
            }
            PrintDebugWithTimestamp("***** START CONNECT *****");
            mBluetoothGatt = mBluetoothDevice.ConnectGatt(mParent, false, this);
            System.Threading.Thread.Sleep(5);


            // Clears Android's cached service table for this device through the hidden refresh
            // method, so the coming discovery reads the peer's current services.
            refreshDeviceCache(mBluetoothGatt);

            if (mBluetoothGatt != null)
            {
                connected = true;
            }
            else
            {
                connected = false;
            }

            return connected;
        }

        /// <summary>
        /// To connect to the BLE peripheral device in a platform-independent fashion
        /// </summary>
        /// <param name="deviceAddress">mac address</param>
        /// <returns></returns>
        public bool Connect(string deviceAddress)
        {
            // Accepts only addresses already collected by OnLeScan. If the current GATT object
            // belongs to the same address, it is reused through Connect() so that no second client
            // is opened. Otherwise a new GATT client is opened, and true is returned without
            // checking it.
            if (mBluetoothAdapter == null || deviceAddress == null)
            {
                return false;
            }

            mDeviceAddress = deviceAddress;

            if (mBluetoothDevices.ContainsKey(deviceAddress))
            {
                mBluetoothDevice = mBluetoothDevices[deviceAddress];
            }
            else
            {
                return false;
            }

            // Replaces the substring filter with the device's real name, so the names OnLeScan
            // reports through BLEDiscoveredDeviceAction change from this point on.
            this.mDeviceName = mBluetoothDevice.Name;


            if (mBluetoothGatt != null && mBluetoothGatt.Device.Address.Equals(deviceAddress))
            {
                PrintDebugWithTimestamp("***** START CONNECT *****");
                bool result = mBluetoothGatt.Connect();


                refreshDeviceCache(mBluetoothGatt);

                return result;
            }

            mBluetoothDevice = mBluetoothAdapter.GetRemoteDevice(mDeviceAddress);

            if (mBluetoothDevice == null)
            {
                return false;
            }
            PrintDebugWithTimestamp("***** START CONNECT *****");
            mBluetoothGatt = mBluetoothDevice.ConnectGatt(mParent, false, this);

            refreshDeviceCache(mBluetoothGatt);

            return true;
        }


        /// <summary>
        /// 連線至目標藍牙裝置 ,  如果同時存在多個目標藍牙裝置時 , 取第一個目標藍牙裝置
        /// </summary>
        /// <returns></returns>
        public virtual bool Connect(List<string> filterDeviceNameList)
        {
            // Picks a name through GetBluetoothDevicesByIntersectWithFilterNames and connects to
            // the first scanned device carrying it. It returns false when nothing was scanned or
            // no name matches.
            if (this.mBluetoothDevices == null || this.mBluetoothDevices.Count <= 0)
            {
                return false;
            }

            List<BluetoothDevice> bleDevices = this.mBluetoothDevices.Values.ToList();

            List<BluetoothDevice> willConnectDevices = GetBluetoothDevicesByIntersectWithFilterNames(bleDevices, filterDeviceNameList);

            if (willConnectDevices == null || willConnectDevices.Count <= 0)
            {
                return false;
            }

            this.mBluetoothDevice = willConnectDevices[0];
            return Connect();
        }

        /// <summary>
        /// Returns every non-null scanned device whose name equals one chosen name, or null.
        /// Intersect keeps the filter list's order and drops duplicates, so the chosen name is the
        /// earliest filter entry that was seen. Example: filter ["B", "A"] with scanned names ["A",
        /// "B", "B"] gives the intersection ["B", "A"], so both "B" devices are returned.
        /// </summary>
        public List<BluetoothDevice> GetBluetoothDevicesByIntersectWithFilterNames(List<BluetoothDevice> searchedBluetoothDeviceList, List<string> filterDeviceNameList)
        {
            if (filterDeviceNameList == null || filterDeviceNameList.Count <= 0 ||
                searchedBluetoothDeviceList == null || searchedBluetoothDeviceList.Count <= 0)
            {
                return null;
            }

            List<string> searchedBluetoothDeviceNames = searchedBluetoothDeviceList.Select(searchedDevice => searchedDevice.Name).ToList();

            List<string> filterSearchedBluetoothDeviceNames = filterDeviceNameList.Intersect(searchedBluetoothDeviceNames).ToList();

            if (filterSearchedBluetoothDeviceNames == null || filterSearchedBluetoothDeviceNames.Count <= 0)
            {
                return null;
            }

            //預設先挑第一個
            string willConnectDeviceName = filterSearchedBluetoothDeviceNames[0];

            return searchedBluetoothDeviceList.Where(searchedDevice => searchedDevice != null)
                        .Where(searchedDevice => searchedDevice.Name != null && searchedDevice.Name.Equals(willConnectDeviceName)).ToList();
        }


        /// <summary>
        /// Disconnect Gatt using the API on BluetoothGatt object, results recorded in gattCallback.
        /// </summary>
        public bool Disconnect()
        {
            // Acts only while IsConnected is true. It leaves 300 ms between the disconnect request
            // and Close, then drops the GATT and device references. mConnected is changed only by
            // OnConnectionStateChange.
            if (mConnected && mBluetoothGatt != null)
            {
                PrintDebugWithTimestamp("***** START DISCONNECT *****");
                mBluetoothGatt.Disconnect();

                refreshDeviceCache(mBluetoothGatt);

                System.Threading.Thread.Sleep(300);
                mBluetoothGatt.Close();
                mBluetoothGatt = null;
                mBluetoothDevice = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Beware to connect to a device that was found by scanning!
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, BluetoothDevice> GetDevices()
        {
            // Returns the field itself, which OnLeScan keeps changing under LOCKER while a scan
            // runs, so enumerating it during a scan races with those updates.
            return this.mBluetoothDevices;
        }

        public BluetoothGatt GetBluetoothGatt()
        {
            return mBluetoothGatt;
        }

        public bool IsConnected
        {
            get { return this.mConnected; }
        }

        /// <summary>
        /// Asks BluetoothManager for the GATT profile state of mBluetoothDevice and maps it to
        /// BluetoothProfile's integer constants. It returns -1 when the manager, the GATT object or
        /// the device is missing, or when the state is not one of the four listed.
        /// </summary>
        public int ConnectionState
        {
            get
            {
                if (mBluetoothManager == null || mBluetoothGatt == null || mBluetoothDevice == null)
                {
                    return -1;
                }

                ProfileState state = mBluetoothManager.GetConnectionState(mBluetoothDevice, ProfileType.Gatt);

                switch (state)
                {
                    case ProfileState.Connected:
                        return BluetoothProfile.StateConnected;
                    case ProfileState.Connecting:
                        return BluetoothProfile.StateConnecting;
                    case ProfileState.Disconnected:
                        return BluetoothProfile.StateDisconnected;
                    case ProfileState.Disconnecting:
                        return BluetoothProfile.StateDisconnecting;
                    default:
                        return -1;
                }
            }
        }

        /// <summary>
        /// Per-instance flag, so the enable request is shown at most once per wrapper even if the
        /// user declines it.
        /// </summary>
        bool IsAlreadyShowEnableBTDialog = false;
        public void ShowEnableBTDialog()
        {
            if (!IsBtEnabled())
            {
                if (!IsAlreadyShowEnableBTDialog)
                {
                    Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                    mParent.StartActivityForResult(enableBtIntent, ENABLE_BT_REQUEST_ID);
                    IsAlreadyShowEnableBTDialog = true;
                }
            }
        }

        /// <summary>
        /// EnableBT, DisableBT and IsBtEnabled refresh the adapter reference on every call. Enable
        /// and Disable only report whether the request was started; the adapter's switch completes
        /// later.
        /// </summary>
        public bool EnableBT()
        {
            if (mBluetoothManager == null)
            {
                mBluetoothManager = (BluetoothManager)mParent.GetSystemService(Context.BluetoothService);
                if (mBluetoothManager == null)
                {
                    return false;
                }
            }

            mBluetoothAdapter = mBluetoothManager.Adapter;
            if (mBluetoothAdapter == null)
            {
                return false;
            }

            return mBluetoothAdapter.Enable();
        }

        public bool DisableBT()
        {
            if (mBluetoothManager == null)
            {
                mBluetoothManager = (BluetoothManager)mParent.GetSystemService(Context.BluetoothService);
                if (mBluetoothManager == null)
                {
                    return false;
                }
            }

            mBluetoothAdapter = mBluetoothManager.Adapter;
            if (mBluetoothAdapter == null)
            {
                return false;
            }

            return mBluetoothAdapter.Disable();
        }

        public bool IsBtEnabled()
        {
            if (mBluetoothManager == null)
            {
                mBluetoothManager = (BluetoothManager)mParent.GetSystemService(Context.BluetoothService);
                if (mBluetoothManager == null)
                {
                    return false;
                }
            }

            mBluetoothAdapter = mBluetoothManager.Adapter;
            if (mBluetoothAdapter == null)
            {
                return false;
            }

            return mBluetoothAdapter.IsEnabled;
        }

        /*
         * WRITE_NO_RESPONSE:0x04 或 WRITE:0x08 → 這兩個都是寫屬性
         * NOTIFY:0x10 或 INDICATE:0x20 → 這兩個是訂閱屬性
         * READ:0x02 → 這個是讀某個屬性的屬性
         */
        protected string ConvertProsToString(int props)
        {
            // Tests bits 0 through 6 (values 1 to 64) one at a time and appends the matching
            // GattProperty name with a separator, then cuts the text at the last "| ". Example:
            // props 0x1A has bits 0x02, 0x08 and 0x10 set, giving "READ | WRITE | NOTIFY " with a
            // trailing space.
            string str = "";
            int temp = 0;
            int pros = 0;
            for (int i = 0; i < 7; i++)
            {
                temp = 1 << i;
                pros = props & temp;
                if (pros > 0)
                {
                    switch (pros)
                    {
                        case (int)GattProperty.Broadcast:
                            str += "BROADCAST | ";
                            break;
                        case (int)GattProperty.Read:
                            str += "READ | ";
                            break;
                        case (int)GattProperty.WriteNoResponse:
                            str += "WRITE_NO_RESPONSE | ";
                            break;
                        case (int)GattProperty.Write:
                            str += "WRITE | ";
                            break;
                        case (int)GattProperty.Notify:
                            str += "NOTIFY | ";
                            break;
                        case (int)GattProperty.Indicate:
                            str += "INDICATE | ";
                            break;
                        case (int)GattProperty.SignedWrite:
                            str += "SIGNED_WRITE | ";
                            break;
                        case (int)GattProperty.ExtendedProps:
                            str += "EXTENDED_PROPS";
                            break;
                        default: break;
                    }
                }
            }
            if (str.EndsWith("| "))
            {
                int index = str.LastIndexOf("| ");
                str = str.Substring(0, index);
            }
            return str;
        }

        /// <summary>
        /// Receive buffers, one per reply characteristic, filled by the GATT callbacks under
        /// BLE_OP_LOCKER and read by the polling loops. Null means that no reply has arrived, which
        /// is why the Init...Value methods reset them to null before each command.
        /// </summary>
        private byte[] mReadRawValue;
        private byte[] mReadSettingRawValue;
        private byte[] mReadLvIdRawValue;
        private byte[] mReadLvDataRawValue;
        private byte[] mReadInfoValue;
        private byte[] mReadLogValue;
        private byte[] mReadRWMemoryValue;
        private byte[] mReadDTCValue;
        private byte[] mReadGestureValue;
        private bool mReadHardWareValue;
        /// <summary>
        /// Block counts announced by a one-byte DTC reply or a two-byte log reply, and the DM item
        /// count taken from the first reply byte.
        /// </summary>
        private int mDTCBlocks;
        private int mLogBlocks;
        private int mLvIdCount;
        /// <summary>
        /// Null until a setting reply arrives, then whether that reply's first byte was 1.
        /// </summary>
        private bool? mSettingResult;
        private GesturePos mGesturePos;

        public void InitReadValue()
        {
            mReadRawValue = null;
        }

        public void InitSettingValue()
        {
            mReadSettingRawValue = null;
            InitSettingResult();
        }

        public void InitSettingResult()
        {
            mSettingResult = null;
        }

        public void InitLvIdValue()
        {
            mReadLvIdRawValue = null;
        }

        public void InitLvIdCount()
        {
            mLvIdCount = 0;
        }

        public void InitLvDataValue()
        {
            mReadLvDataRawValue = null;
        }

        /// <summary>
        /// Resets the gesture to 疏淡, the same value that unknown codes map to in
        /// OnCharacteristicChanged.
        /// </summary>
        public void InitGestureValue()
        {
            mGesturePos = GesturePos.疏淡;
            mReadGestureValue = null;
        }

        public void InitInfoValue()
        {
            mReadInfoValue = null;
        }

        public void InitLogValue()
        {
            mReadLogValue = null;
        }

        public void InitLogBlocksCount()
        {
            mLogBlocks = 0;
        }

        /// <summary>
        /// Clears the single result, the status flag and the address map together, so a later reply
        /// is never mixed with old results.
        /// </summary>
        public void InitRWMemoryValue()
        {
            mReadRWMemoryValue = null;
            mRWMemoryIsOK = false;
            mRWMemoryResultValue = 0;
            mRWMemoryResultValues.Clear();
        }

        private bool mRWMemoryIsOK;
        public bool IsReadWriteMemoryOK
        {
            get
            {
                return mRWMemoryIsOK;
            }
        }

        private float mRWMemoryResultValue;
        public float ReadWriteMemoryValue
        {
            get
            {
                return mRWMemoryResultValue;
            }
        }

        /// <summary>
        /// Address-to-value results that SetRWMemoryValues fills with TryAdd. An address already
        /// present keeps its first value until InitRWMemoryValue clears the map.
        /// </summary>
        private ConcurrentDictionary<int, float> mRWMemoryResultValues = new ConcurrentDictionary<int, float>();
        public ConcurrentDictionary<int, float> RWMemoryResultValues
        {
            get
            {
                return mRWMemoryResultValues;
            }
        }

        public void InitDTCValue()
        {
            mReadDTCValue = null;
        }


        public void InitDTCBlocksCount()
        {
            mDTCBlocks = 0;
        }

        public byte[] GetReadValue()
        {
            return mReadRawValue;
        }

        public byte[] GetSettingValue()
        {
            return mReadSettingRawValue;
        }

        public bool? GetSettingResult()
        {
            return mSettingResult;
        }

        public byte[] GetLvIdValue()
        {
            return mReadLvIdRawValue;
        }

        public int GetLvIdCount()
        {
            return mLvIdCount;
        }

        public byte[] GetLvDataValue()
        {
            return mReadLvDataRawValue;
        }

        public byte[] GetGetsuteValue()
        {
            return mReadGestureValue;
        }

        public bool GetHardwareValue()
        {
            return mReadHardWareValue;
        }

        public byte[] GetInfoValue()
        {
            return mReadInfoValue;
        }

        public byte[] GetLogValue()
        {
            return mReadLogValue;
        }

        public byte[] GetRWMemoryValue()
        {
            return mReadRWMemoryValue;
        }

        public byte[] GetDTCValue()
        {
            return mReadDTCValue;
        }


        public int GetDTCBlocksCount()
        {
            return this.mDTCBlocks;
        }

        public int GetLogBlocksCount()
        {
            return this.mLogBlocks;
        }

        protected static System.Text.StringBuilder sb = new System.Text.StringBuilder();
        /// <summary>
        /// Buffers debug lines in the static sb under LOCKER. Once logCount reaches DEBUG_COUNT
        /// (1000), it resets the count and writes the buffer to a file on a new thread, emptying
        /// the buffer while still holding the lock, so appends wait for the write.
        /// </summary>
        protected void SaveLog(string resultStr)
        {
            if (DEBUG)
            {
                if (logCount >= DEBUG_COUNT)
                {
                    logCount = 0;
                    System.Threading.Thread thread = new System.Threading.Thread((System.Threading.ThreadStart)delegate
                    {
                        lock (LOCKER)
                        {
                            WriteLog(sb);
                            sb.Length = 0;
                        }
                    });
                    thread.Start();
                }
                else
                {
                    lock (LOCKER)
                    {
                        sb.Append(resultStr + "\r\n");
                    }
                    logCount++;
                }
            }
        }

        /// <summary>
        /// Prevents a second DiscoverServices while one is pending. It is set only when the request
        /// is accepted and cleared in OnServicesDiscovered on success.
        /// </summary>
        private bool IsDiscoverService = false;
        public void StartServicesDiscovery()
        {
            if (mBluetoothGatt != null && !this.IsDiscoverService)
            {
                PrintDebugWithTimestamp("***** START DISCOVER SERVICE *****");
                // tv may only be changed on the UI thread, and this method runs on the GATT
                // callback thread when called from OnConnectionStateChange.
                mParent.RunOnUiThread(() =>
                {
                    if (tv != null)
                    {
                        tv.Text = "連線成功，開始探索服務 ... \r\n";
                    }
                });
                if (mBluetoothGatt.DiscoverServices())
                {
                    this.IsDiscoverService = true;
                }
            }
        }

        /// <summary>
        /// Copies the GATT services and builds a text dump of every service and characteristic
        /// (UUID, permissions, properties, write type) for the debug log and tv. Along the way it
        /// remembers the Device Information characteristics that the Read... methods need.
        /// OnServicesDiscovered calls it, so it runs on the GATT callback thread.
        /// </summary>
        public void GetSupportedServices()
        {
            if (mBluetoothGattServices != null && mBluetoothGattServices.Count > 0)
            {
                mBluetoothGattServices.Clear();
            }
            if (mBluetoothGatt != null)
            {
                mBluetoothGattServices = new List<BluetoothGattService>(mBluetoothGatt.Services);
            }

            if (mBluetoothGattServices == null)
            {
                return;
            }

            string ret = "";
            BluetoothGattService gattService = null;
            List<BluetoothGattCharacteristic> gattCharacteristics = new List<BluetoothGattCharacteristic>();
            for (int i = 0; i < mBluetoothGattServices.Count; i++)
            {
                gattService = mBluetoothGattServices[i];
                ret += "SERVICES " + (i + 1) + ": \r\n";
                ret += "UUID : " + gattService.Uuid;
                ret += "\r\n";
                gattCharacteristics = new List<BluetoothGattCharacteristic>(gattService.Characteristics);
                ret += "CHAR COUNTS : " + gattCharacteristics.Count;
                ret += "\r\n";
                int j = 0;
                foreach (BluetoothGattCharacteristic characteristic in gattCharacteristics)
                {
                    // Only the first characteristic per assigned number is kept; later matches are
                    // ignored until InitGattDeviceInfoServiceCharacteristics clears the fields on
                    // disconnect.
                    if (FirmwareRevisionCh == null && GetBleUuidAssignNumber(characteristic.Uuid) == 0x2A26)
                    {
                        FirmwareRevisionCh = characteristic;
                    }
                    if (SoftwareRevisionCh == null && GetBleUuidAssignNumber(characteristic.Uuid) == 0x2A28)
                    {
                        SoftwareRevisionCh = characteristic;
                    }
                    if (SerialNumberCh == null && GetBleUuidAssignNumber(characteristic.Uuid) == 0x2A25)
                    {
                        SerialNumberCh = characteristic;
                    }

                    ret += "CHAR" + (j + 1) + "\r\nUUID : " + characteristic.Uuid;
                    ret += "\r\n";
                    ret += "PERMISSION : " + characteristic.Permissions;
                    ret += "\r\n";
                    ret += "PROPS : " + characteristic.Properties;
                    ret += "\r\n";
                    ret += "WRITE_TYPE : " + characteristic.WriteType;
                    ret += "\r\n";
                    j++;
                }
                ret += "\r\n";
            }

            Android.Util.Log.Debug(CLASS_NAME, ret);
            var result = ret;
            if (tv != null)
            {
                mParent.RunOnUiThread(() =>
                {
                    tv.Text = result;
                });
            }
            PrintDebugWithTimestamp("***** STOP DISCOVER SERVICE *****");

        }


        public void ReadSerialNumber()
        {
            if (SerialNumberCh == null || mBluetoothGatt == null)
            {
                return;
            }

            mBluetoothGatt.ReadCharacteristic(SerialNumberCh);
        }

        public List<BluetoothGattService> GetServices()
        {
            return mBluetoothGattServices;
        }

        /// <summary>
        /// Appends the text to a file under the external storage directory and creates the folder
        /// first if needed. The file name carries the current time to the second, so calls within
        /// the same second append to one file. Encoding.Default decides the bytes written, and I/O
        /// failures only print a stack trace.
        /// </summary>
        protected void WriteLog(string datas)
        {
            SimpleDateFormat sdf = new SimpleDateFormat("yyyy-MM-dd HH-mm-ss");
            var logCacheDir = Android.OS.Environment.ExternalStorageDirectory + "" + File.Separator + "LORBEFEN_BLE_Log";
            File destDir = new File(logCacheDir);
            if (!destDir.Exists())
            {
                destDir.Mkdirs();
            }
            var logInnerDir = logCacheDir + File.Separator + "LorbefenBle_" + sdf.Format(new Date()) + ".xls";
            File gpxfile = new File(logInnerDir);

            try
            {
                FileOutputStream writer = new FileOutputStream(gpxfile, true);
                writer.Write(Encoding.Default.GetBytes(datas));
                writer.Flush();
                writer.Close();
            }
            catch (FileNotFoundException e)
            {
                e.PrintStackTrace();
            }
            catch (IOException e)
            {
                e.PrintStackTrace();
            }
        }

        /// <summary>
        /// Same as the string overload, but takes the StringBuilder filled by SaveLog; null writes
        /// nothing.
        /// </summary>
        protected void WriteLog(StringBuilder sb)
        {
            if (sb == null)
            {
                return;
            }
            SimpleDateFormat sdf = new SimpleDateFormat("yyyy-MM-dd HH-mm-ss");
            var logCacheDir = Android.OS.Environment.ExternalStorageDirectory + "" + File.Separator + "LORBEFEN_BLE_Log";
            File destDir = new File(logCacheDir);
            if (!destDir.Exists())
            {
                destDir.Mkdirs();
            }
            var logInnerDir = logCacheDir + File.Separator + "LorbefenBle_" + sdf.Format(new Date()) + ".xls";
            File gpxfile = new File(logInnerDir);
            try
            {
                FileOutputStream writer = new FileOutputStream(gpxfile, true);
                writer.Write(Encoding.Default.GetBytes(sb.ToString()));
                writer.Flush();
                writer.Close();
            }
            catch (FileNotFoundException e)
            {
                e.PrintStackTrace();
            }
            catch (IOException e)
            {
                e.PrintStackTrace();
            }
        }

        /// <summary>
        /// Lets callers move the shared counter. For example, setting it to DEBUG_COUNT makes the
        /// next SaveLog call flush the buffer.
        /// </summary>
        public void SetLogCount(int count)
        {
            logCount = count;
        }

        /// <summary>
        /// Characteristics in use: every command goes to writeCh, and notifyCh is the one whose
        /// notifications are switched. InitSendAndReadData replaces both, and
        /// WriteTestPresentCharacteristic also replaces writeCh.
        /// </summary>
        protected BluetoothGattCharacteristic writeCh;
        protected BluetoothGattCharacteristic notifyCh;
        /// <summary>
        /// True after a string or UUID InitSendAndReadData completes. While it is true, the
        /// string-UUID WriteData overloads skip their own setup and ignore their service arguments.
        /// </summary>
        protected bool isSendAndReadDataInit;
        protected bool readOk;
        /// <summary>
        /// Last command sent by a SendAndRead method. Notification handlers read it to learn which
        /// block or address a reply belongs to. OnCharacteristicChanged clones it on every call, so
        /// a command must have been sent before notifications arrive.
        /// </summary>
        private byte[] mCurrentCmd;
        /// <summary>
        /// Length of the last matched reply, shared by the read loops. On a timeout they return
        /// whatever value it holds, which the callers set to 0 before polling.
        /// </summary>
        private int recvLen;
        /// <summary>
        /// Timeouts in milliseconds, measured with Environment.TickCount: 300 ms each for a write
        /// to be accepted, a reply to appear and a descriptor write to complete, and 1000 ms for
        /// the test-present write.
        /// </summary>
        private readonly long writeTimeoutMillisec = 300;
        private readonly long readTimeoutMillisec = 300;
        private long DescriptorWriteTimeoutMilliSec = 300;
        private long writeTestPresentTimeout = 1000;
        /// <summary>
        /// Log blocks and DTC blocks collected in arrival order; LogRawValues and DtcRawValues
        /// concatenate them into one array.
        /// </summary>
        private List<byte[]> storedLogValues = new List<byte[]>();
        private List<byte[]> dtcs = new List<byte[]>();

        /// <summary>
        /// Switches local delivery for notifyCh and writes the indicate value to its configuration
        /// descriptor. Unlike SetNotifyCh, it returns true even when WriteDescriptor is refused.
        /// </summary>
        protected bool SetIndicateCh(bool enableIndicate)
        {
            if (mBluetoothGatt == null || notifyCh == null)
            {
                return false;
            }

            mBluetoothGatt.SetCharacteristicNotification(notifyCh, enableIndicate);
            BluetoothGattDescriptor descriptor = notifyCh.GetDescriptor(LorbefenUuid.CHARACTERISTIC_UPDATE_NOTIFICATION_DESCRIPTOR_UUID);
            descriptor.SetValue(enableIndicate ? indicateEnableVal : indicateDisableVal);
            mBluetoothGatt.WriteDescriptor(descriptor);
            return true;
        }

        /// <summary>
        /// Replaces notifyCh before switching it, so later users of notifyCh, including the
        /// watchdog, act on this characteristic.
        /// </summary>
        public bool SetNotifyCh(BluetoothGattCharacteristic customNotifyCh, bool enableNotify)
        {
            notifyCh = customNotifyCh;
            return SetNotifyCh(enableNotify);
        }

        public bool SetNotifyCh(Java.Util.UUID uuid, bool enableNotify)
        {
            if (mBluetoothSelectedService == null)
            {
                return false;
            }
            notifyCh = mBluetoothSelectedService.GetCharacteristic(uuid);

            return SetNotifyCh(enableNotify);
        }

        public bool SetNotifyCh(string uuidStr, bool enableNotify)
        {
            if (mBluetoothSelectedService == null)
            {
                return false;
            }
            notifyCh = mBluetoothSelectedService.GetCharacteristic(Java.Util.UUID.FromString(uuidStr));

            return SetNotifyCh(enableNotify);
        }

        /// <summary>
        /// Both steps are needed. SetCharacteristicNotification makes Android deliver changes to
        /// OnCharacteristicChanged, and the descriptor write tells the peripheral to send them. The
        /// result is WriteDescriptor's, which is false while another GATT operation is pending;
        /// confirmation comes later in OnDescriptorWrite.
        /// </summary>
        protected bool SetNotifyCh(bool enableNotify)
        {
            if (mBluetoothGatt == null || notifyCh == null)
            {
                return false;
            }

            mBluetoothGatt.SetCharacteristicNotification(notifyCh, enableNotify);
            BluetoothGattDescriptor descriptor = notifyCh.GetDescriptor(LorbefenUuid.CHARACTERISTIC_UPDATE_NOTIFICATION_DESCRIPTOR_UUID);
            descriptor.SetValue(enableNotify ? notifyEnableVal : notifyDisableVal);

            return mBluetoothGatt.WriteDescriptor(descriptor);
        }

        private BluetoothGattService customService;
        private BluetoothGattCharacteristic readGestureCh;

        /// <summary>
        /// Finds the custom service by UUID and its read characteristic, caching both after the
        /// first lookup, then starts an asynchronous read. True means the read was issued;
        /// OnCharacteristicRead decodes the result into mGesturePos and the hardware flag.
        /// </summary>
        public bool ReadGestureCharacteristic()
        {
            if (customService == null)
            {
                if (mBluetoothGatt == null || mBluetoothGattServices == null)
                {
                    isSendAndReadDataInit = false;
                    return false;
                }

                foreach (BluetoothGattService service in mBluetoothGattServices)
                {
                    if (service.Uuid.Equals(LorbefenUuid.CUSTOM_SERVICE_UUID))
                    {
                        customService = service;
                        break;
                    }
                }
            }

            if (customService == null)
            {
                return false;
            }

            if (readGestureCh == null)
            {
                readGestureCh = customService.GetCharacteristic(LorbefenUuid.CUSTOM_READ_UUID);
            }

            if (readGestureCh == null)
            {
                return false;
            }

            if (mBluetoothGatt == null)
            {
                return false;
            }

            return this.mBluetoothGatt.ReadCharacteristic(readGestureCh);
        }

        private BluetoothGattCharacteristic writeTestPresentCh;
        /// <summary>
        /// Command bytes: CustomTestPresentCmd goes to the test-present characteristic, and
        /// testRpmCmd is what the DM watchdog writes through writeCh.
        /// </summary>
        private byte[] CustomTestPresentCmd = new byte[] { 0x01 };
        private readonly byte[] testRpmCmd = new byte[] { 0x00, 0x02};

        /// <summary>
        /// 寫入Test_Present特徵碼
        /// </summary>
        /// <returns>
        /// -100 : 異常
        /// 1 : 寫入成功
        /// </returns>
        public int WriteTestPresentCharacteristic()
        {
            // Returns -100 when the service or characteristic cannot be found, and otherwise
            // WriteDataByTestPresent's result: 1 once the write is accepted within 1000 ms, -100
            // if it is not.
            int successCode = -100;
            if (customService == null)
            {
                if (mBluetoothGatt == null || mBluetoothGattServices == null)
                {
                    isSendAndReadDataInit = false;
                    return successCode;
                }

                foreach (BluetoothGattService service in mBluetoothGattServices)
                {
                    if (service.Uuid.Equals(LorbefenUuid.CUSTOM_SERVICE_UUID))
                    {
                        customService = service;
                        break;
                    }
                }
            }

            if (customService == null)
            {
                return successCode;
            }

            if (writeTestPresentCh == null)
            {
                writeTestPresentCh = customService.GetCharacteristic(LorbefenUuid.CUSTOM_WRITE_UUID);
            }

            if (writeTestPresentCh == null)
            {
                return successCode;
            }

            // From here on writeCh is the test-present characteristic with no-response writes, so
            // later WriteData and SendAndRead calls go there until Setting selects another
            // protocol.
            writeCh = writeTestPresentCh;


            writeCh.WriteType = GattWriteType.NoResponse;
            return WriteDataByTestPresent(CustomTestPresentCmd);
        }

        /// <summary>
        /// Selects the service whose UUID text equals serviceUUID. The comparison is an exact
        /// string compare against Java's lowercase UUID form, so an uppercase argument never
        /// matches. It then takes the two characteristics, sets no-response writes and enables
        /// notifications without waiting for the descriptor confirmation. A missing characteristic
        /// returns false but leaves isSendAndReadDataInit as it was.
        /// </summary>
        protected bool InitSendAndReadData(string serviceUUID, string writeChUUID, string notifyChUUID)
        {
            mBluetoothSelectedService = null;

            if (serviceUUID.Equals("") || writeChUUID.Equals("") || notifyChUUID.Equals("") || mBluetoothGatt == null || mBluetoothGattServices == null)
            {
                isSendAndReadDataInit = false;
                return false;
            }

            foreach (BluetoothGattService service in mBluetoothGattServices)
            {
                if (service.Uuid.ToString().Equals(serviceUUID))
                {
                    mBluetoothSelectedService = service;
                    break;
                }
            }

            if (mBluetoothSelectedService == null)
            {
                isSendAndReadDataInit = false;
                return false;
            }

            writeCh = mBluetoothSelectedService.GetCharacteristic(Java.Util.UUID.FromString(writeChUUID));
            notifyCh = mBluetoothSelectedService.GetCharacteristic(Java.Util.UUID.FromString(notifyChUUID));

            if (writeCh == null || notifyCh == null)
            {
                return false;
            }

            writeCh.WriteType = GattWriteType.NoResponse;

            SetNotifyCh(true);

            isSendAndReadDataInit = true;

            return true;
        }


        //For multi wait sec to listen notify command
        private ConcurrentDictionary<string, bool> notificationEnabledList = new ConcurrentDictionary<string, bool> { };

        /// <summary>
        /// notificationEnabledList records which tracked notify characteristics have been enabled
        /// on the current connection, keyed by UUID text. TryAdd keeps existing entries, so calling
        /// this again leaves current flags untouched.
        /// </summary>
        public void InitNotificationEnabledList()
        {
            notificationEnabledList.TryAdd(LorbefenUuid.DM_ITEM_MULTIPLE_BLOCK_RECV.ToString(), false);
            notificationEnabledList.TryAdd(LorbefenUuid.DM_RECV_UUID.ToString(), false);
            notificationEnabledList.TryAdd(LorbefenUuid.DTC_MULTIPLE_BLOCK_RECV_UUID.ToString(), false);
            notificationEnabledList.TryAdd(LorbefenUuid.INFO_RECV_UUID.ToString(), false);
            notificationEnabledList.TryAdd(LorbefenUuid.LOG_MULTIPLE_BLOCK_RECV_UUID.ToString(), false);
            notificationEnabledList.TryAdd(LorbefenUuid.RW_RECV_UUID.ToString(), false);
            notificationEnabledList.TryAdd(LorbefenUuid.SETTING_RECV_UUID.ToString(), false);
        }

        /// <summary>
        /// Changing values while looping over Keys is allowed because ConcurrentDictionary.Keys
        /// returns a snapshot. Clearing the flags on disconnect makes the next InitSendAndReadData
        /// write the descriptor again.
        /// </summary>
        private void ResetNotificationEnabledList()
        {
            foreach (string key in notificationEnabledList.Keys)
            {
                notificationEnabledList[key] = false;
            }
        }


        /// <summary>
        /// Like the string overload, but for notify UUIDs tracked in notificationEnabledList it
        /// enables notifications once per connection. It then busy-waits up to
        /// DescriptorWriteTimeoutMilliSec (300 ms) for OnDescriptorWrite. Null write or notify
        /// UUIDs, as the ReadGetsture and WriteTestPresent settings pass, end at the first check
        /// with false.
        /// </summary>
        protected bool InitSendAndReadData(Java.Util.UUID serviceUUID, Java.Util.UUID writeChUUID, Java.Util.UUID notifyChUUID)
        {
            mBluetoothSelectedService = null;
            IsDescriptorWriteOk = false;
            if (serviceUUID == null || writeChUUID == null || notifyChUUID == null || mBluetoothGatt == null || mBluetoothGattServices == null)
            {
                isSendAndReadDataInit = false;
                return false;
            }

            foreach (BluetoothGattService service in mBluetoothGattServices)
            {
                if (service.Uuid.Equals(serviceUUID))
                {
                    mBluetoothSelectedService = service;
                    break;
                }
            }

            if (mBluetoothSelectedService == null)
            {
                isSendAndReadDataInit = false;
                return false;
            }

            writeCh = mBluetoothSelectedService.GetCharacteristic(writeChUUID);
            notifyCh = mBluetoothSelectedService.GetCharacteristic(notifyChUUID);

            if (writeCh == null || notifyCh == null)
            {
                return false;
            }

            writeCh.WriteType = GattWriteType.NoResponse;


            // A notify UUID outside the list returns true without touching notifications or
            // isSendAndReadDataInit.
            if (!notificationEnabledList.ContainsKey(notifyChUUID.ToString()))
            {
                return true;
            }

            if (notificationEnabledList[notifyChUUID.ToString()])
            {
                return true;
            }

            SetNotifyCh(true);

            // The wait spins without sleeping. Any descriptor write that completes sets the flag,
            // whatever its status.
            long stopwatch = Environment.TickCount;
            while (!IsDescriptorWriteOk)
            {
                if (Environment.TickCount - stopwatch > DescriptorWriteTimeoutMilliSec)
                {
                    return false;
                }
            }

            // The flag is marked only after confirmation, so an attempt that timed out is repeated
            // on the next Setting call.
            if (notificationEnabledList.ContainsKey(notifyChUUID.ToString()))
            {
                notificationEnabledList[notifyChUUID.ToString()] = true;
            }

            isSendAndReadDataInit = true;

            return true;
        }
        /// <summary>
        /// Reset at the start of the UUID InitSendAndReadData and set by OnDescriptorWrite, which
        /// does not look at the status or at which descriptor completed.
        /// </summary>
        private bool IsDescriptorWriteOk = false;
        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            base.OnDescriptorWrite(gatt, descriptor, status);

            IsDescriptorWriteOk = true;
        }

        /// <summary>
        /// Performs setup on first use, then writes cmd once. A refused write is retried every
        /// millisecond until writeTimeoutMillisec after the start, after which the method returns
        /// silently. Nothing is returned and no reply is awaited.
        /// </summary>
        public void WriteData(string serviceUUID, string writeChUUID, string notifyChUUID, byte[] cmd)
        {
            if (!isSendAndReadDataInit)
            {
                if (!InitSendAndReadData(serviceUUID, writeChUUID, notifyChUUID))
                {
                    return;
                }
                else
                {
                    readOk = true;
                }
            }

            writeCh.SetValue(cmd);
            long stopwatch = Environment.TickCount;

            int currentWriteTimes = 0;
            while (currentWriteTimes < 1)
            {
                if (!mBluetoothGatt.WriteCharacteristic(writeCh))
                {
                    try
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    catch (Java.Lang.InterruptedException e)
                    {
                        e.PrintStackTrace();
                    }
                    if ((Environment.TickCount - stopwatch) <= writeTimeoutMillisec)
                    {
                        continue;
                    }
                    return;
                }

                currentWriteTimes++;
            }
        }

        /// <summary>
        /// Writes the same value writeTimes times, and one 300 ms budget covers all attempts
        /// together. Example: with writeTimes 3, if the first two writes are accepted and the third
        /// is refused past 300 ms, the method returns after two writes; writeTimes 0 writes
        /// nothing.
        /// </summary>
        public void WriteData(string serviceUUID, string writeChUUID, string notifyChUUID, byte[] cmd, int writeTimes)
        {
            if (!isSendAndReadDataInit)
            {
                if (!InitSendAndReadData(serviceUUID, writeChUUID, notifyChUUID))
                {
                    return;
                }
                else
                {
                    readOk = true;
                }
            }
            writeCh.SetValue(cmd);
            long stopwatch = Environment.TickCount;


            int currentWriteTimes = 0;
            while(currentWriteTimes < writeTimes)
            {
                if (!mBluetoothGatt.WriteCharacteristic(writeCh))
                {
                    try
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    catch (Java.Lang.InterruptedException e)
                    {
                        e.PrintStackTrace();
                    }

                    if ((Environment.TickCount - stopwatch) <= writeTimeoutMillisec)
                    {
                        continue;
                    }
                    return;
                }

                currentWriteTimes++;
            }
        }

        /// <summary>
        /// Writes to whichever characteristic the last setup left in writeCh; a refused write is
        /// retried until 300 ms after the start. mBluetoothGatt must be non-null whenever writeCh
        /// is set.
        /// </summary>
        public void WriteData(byte[] cmd)
        {
            if (writeCh == null)
            {
                return;
            }

            writeCh.SetValue(cmd);
            long stopwatch = Environment.TickCount;

            int writeTimes = 1;

            int i = 0;
            while (i < writeTimes)
            {
                if (!mBluetoothGatt.WriteCharacteristic(writeCh))
                {
                    try
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    catch (Java.Lang.InterruptedException e)
                    {
                        e.PrintStackTrace();
                    }
                    if ((Environment.TickCount - stopwatch) <= writeTimeoutMillisec)
                    {
                        continue;
                    }
                    return;
                }
                i++;
            }
        }

        public void WriteData(byte[] cmd, int writeTimes)
        {
            if (writeCh == null)
            {
                return;
            }

            writeCh.SetValue(cmd);
            long stopwatch = Environment.TickCount;

            int currentTimes = 0;
            while(currentTimes < writeTimes)
            {
                if (!mBluetoothGatt.WriteCharacteristic(writeCh))
                {
                    try
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    catch (Java.Lang.InterruptedException e)
                    {
                        e.PrintStackTrace();
                    }

                    if ((Environment.TickCount - stopwatch) <= writeTimeoutMillisec)
                    {
                        continue;
                    }
                    return;
                }
                currentTimes++;
            }
        }

        /// <summary>
        /// Records the protocol, which steers InitRawValue and the read loops, then binds the
        /// matching service, send characteristic and receive characteristic. Unknown values return
        /// false and keep the new mProtocolType.
        /// </summary>
        public bool Setting(ProtocolType protocolType)
        {
            mProtocolType = protocolType;
            switch (protocolType)
            {
                case ProtocolType.DmItem:
                    return SettingUuid(LorbefenUuid.DM_ITEM_SERVICE_UUID, LorbefenUuid.DM_ITEM_MULTIPLE_BLOCK_SEND, LorbefenUuid.DM_ITEM_MULTIPLE_BLOCK_RECV);
                case ProtocolType.Dm:
                    return SettingUuid(LorbefenUuid.DM_SERVICE_UUID, LorbefenUuid.DM_SEND_UUID, LorbefenUuid.DM_RECV_UUID);
                case ProtocolType.Info:
                    return SettingUuid(LorbefenUuid.INFO_SERVICE_UUID, LorbefenUuid.INFO_SEND_UUID, LorbefenUuid.INFO_RECV_UUID);
                case ProtocolType.Dtc:
                    return SettingUuid(LorbefenUuid.DTC_SERVICE_UUID, LorbefenUuid.DTC_MULTIPLE_BLOCK_SEND_UUID, LorbefenUuid.DTC_MULTIPLE_BLOCK_RECV_UUID);
                case ProtocolType.Setting:
                    return SettingUuid(LorbefenUuid.SETTING_SERVICE_UUID, LorbefenUuid.SETTING_SEND_UUID, LorbefenUuid.SETTING_RECV_UUID);
                case ProtocolType.Log:
                    return SettingUuid(LorbefenUuid.LOG_SERVICE_UUID, LorbefenUuid.LOG_MULTIPLE_BLOCK_SEND_UUID, LorbefenUuid.LOG_MULTIPLE_BLOCK_RECV_UUID);
                case ProtocolType.ReadWriteMemory:
                    return SettingUuid(LorbefenUuid.RW_SERVICE_UUID, LorbefenUuid.RW_SEND_UUID, LorbefenUuid.RW_RECV_UUID);
                case ProtocolType.ReadGetsture:
                    return SettingUuid(LorbefenUuid.CUSTOM_SERVICE_UUID, null, LorbefenUuid.CUSTOM_READ_UUID);
                case ProtocolType.WriteTestPresent:
                    return SettingUuid(LorbefenUuid.CUSTOM_SERVICE_UUID, LorbefenUuid.CUSTOM_WRITE_UUID, null);
                default:
                    return false;
            }
        }

        protected bool SettingUuid(string serviceUUID, string writeChUUID, string notifyChUUID)
        {
            return InitSendAndReadData(serviceUUID, writeChUUID, notifyChUUID);
        }

        protected bool SettingUuid(Java.Util.UUID serviceUUID, Java.Util.UUID writeChUUID, Java.Util.UUID notifyChUUID)
        {
            return InitSendAndReadData(serviceUUID, writeChUUID, notifyChUUID);
        }

        /// <summary>
        /// Clears only the buffers of the current protocol, so the next poll waits for a fresh
        /// reply. ReadGetsture and WriteTestPresent clear nothing, and the Setting case also resets
        /// mSettingResult.
        /// </summary>
        protected void InitRawValue()
        {
            if (mProtocolType == ProtocolType.Setting)
            {
                InitSettingValue();
                return;
            }
            if (mProtocolType == ProtocolType.DmItem)
            {
                InitLvIdValue();
                InitLvIdCount();
                return;
            }
            if (mProtocolType == ProtocolType.Dm)
            {
                InitLvDataValue();
                return;
            }
            if (mProtocolType == ProtocolType.Info)
            {
                InitInfoValue();
                return;
            }
            if (mProtocolType == ProtocolType.Log)
            {
                InitLogValue();
                return;
            }
            if (mProtocolType == ProtocolType.ReadWriteMemory)
            {
                InitRWMemoryValue();
                return;
            }
            if (mProtocolType == ProtocolType.Dtc)
            {
                InitDTCValue();
            }
        }

        /// <summary>
        /// Synchronous request and reply on the calling thread. It returns -1 if writeCh or cmd is
        /// null or the write is not accepted within 300 ms. Otherwise it returns the length of a
        /// reply that appears within another 300 ms, or 0 if none does. Log and ReadWriteMemory
        /// have no case here, so for them it waits out the read timeout and returns 0.
        /// </summary>
        public int SendAndReadData(byte[] cmd)
        {
            if (writeCh == null || cmd == null)
            {
                return -1;
            }
            InitRawValue();
            writeCh.SetValue(cmd);
            mCurrentCmd = cmd;
            long stopwatch = Environment.TickCount;
            bool isWritten = false;
            do
            {
                // WriteCharacteristic returns false while another GATT operation is outstanding,
                // so the loop retries every millisecond until the write budget runs out.
                if (mBluetoothGatt.WriteCharacteristic(writeCh))
                {
                    isWritten = true;
                    break;
                }

                try
                {
                    System.Threading.Thread.Sleep(1);
                }
                catch (Java.Lang.InterruptedException e)
                {
                    e.PrintStackTrace();
                }
            } while ((Environment.TickCount - stopwatch) <= writeTimeoutMillisec);

            if (!isWritten)
            {
                return -1;
            }

            recvLen = 0;
            stopwatch = Environment.TickCount;
            do
            {
                lock (BLE_OP_LOCKER)
                {
                    if (mProtocolType == ProtocolType.Setting)
                    {
                        // A setting reply counts only if its first byte is 0x01: {0x01} returns 1,
                        // while {0x00} keeps the loop waiting until the timeout. This case tests
                        // mReadRawValue, the last notification of any kind.
                        if (GetReadValue() != null && GetReadValue().Length > 0 && GetReadValue()[0] == 0x01)
                        {
                            recvLen = GetReadValue().Length;
                            return recvLen;
                        }
                    }
                    else if (mProtocolType == ProtocolType.DmItem)
                    {
                        if (GetLvIdValue() != null && GetLvIdValue().Length > 0)
                        {

                            // The first byte of a DM item reply is taken as the item count,
                            // matching what OnCharacteristicChanged does for one-byte replies.
                            mLvIdCount = GetLvIdValue()[0];
                            recvLen = GetLvIdValue().Length;
                            return recvLen;
                        }
                    }
                    else if (mProtocolType == ProtocolType.Dm)
                    {
                        // lvUnpacker.Setting(cmd) is called on every 1 ms pass until data appears,
                        // so lvUnpacker must be bound before the Dm protocol is used.
                        lvUnpacker.Setting(cmd);
                        if (GetLvDataValue() != null)
                        {

                            recvLen = GetLvDataValue().Length;
                            return recvLen;
                        }
                    }
                    else if (mProtocolType == ProtocolType.Info)
                    {
                        if (GetInfoValue() != null)
                        {

                            recvLen = GetInfoValue().Length;
                            return recvLen;
                        }
                    }
                    else if (mProtocolType == ProtocolType.Dtc)
                    {
                        if (GetDTCValue() != null)
                        {

                            recvLen = GetDTCValue().Length;
                            return recvLen;
                        }
                    }
                    else if (mProtocolType == ProtocolType.ReadGetsture)
                    {
                        if (GetGetsuteValue() != null)
                        {

                            recvLen = GetGetsuteValue().Length;
                            return recvLen;
                        }
                    }
                }

                try
                {
                    System.Threading.Thread.Sleep(1);
                }
                catch (Java.Lang.InterruptedException e)
                {
                    e.PrintStackTrace();
                }
            } while ((Environment.TickCount - stopwatch) <= readTimeoutMillisec);

            try
            {
                System.Threading.Thread.Sleep(1);
            }
            catch (Java.Lang.InterruptedException e)
            {
                e.PrintStackTrace();
            }
            return recvLen;
        }

        /// <summary>
        /// Pool-thread version. It writes with WriteDataAwait, which also waits for
        /// OnCharacteristicWrite, and returns that method's -100 on failure. Otherwise it returns
        /// ReadDataAwait's reply length, or 0 when nothing arrives within 300 ms. Unlike
        /// SendAndReadData, it also covers Log and ReadWriteMemory replies.
        /// </summary>
        public Task<int> SendAndReadDataAsync(byte[] cmd)
        {
            return Task.Run(() =>
            {
                if (writeCh == null || cmd == null)
                {
                    return -1;
                }

                InitRawValue();
                mCurrentCmd = cmd;

                long stopwatch = Environment.TickCount - 1;


                recvLen = WriteDataAwait(cmd);

                if(recvLen < 0)
                {
                    return recvLen;
                }

                // Reset so that a read timeout reports 0 rather than the 1 left by a successful
                // write.
                recvLen = 0;
                stopwatch = Environment.TickCount;


                recvLen = ReadDataAwait(cmd);
                try
                {
                    System.Threading.Thread.Sleep(1);
                }
                catch (Java.Lang.InterruptedException e)
                {
                    e.PrintStackTrace();
                }

                return recvLen;
            });
        }

        private async Task<int> WriteDataAsync(byte[] cmd)
        {
            return await Task.Run(() =>
            {
                return WriteDataAwait(cmd);
            });
        }

        /// <summary>
        /// Does not wait for a confirmation: it returns 1 as soon as WriteCharacteristic accepts
        /// the value, and -100 after writeTestPresentTimeout (1000 ms) of refusals. writeCh must
        /// already be set.
        /// </summary>
        private int WriteDataByTestPresent(byte[] cmd)
        {
            long stopwatch = Environment.TickCount;
            writeCh.SetValue(cmd);

            do
            {
                if (mBluetoothGatt.WriteCharacteristic(writeCh))
                {
                    return 1;
                }

                try
                {
                    System.Threading.Thread.Sleep(1);
                }
                catch (Java.Lang.InterruptedException e)
                {
                    e.PrintStackTrace();
                }

            } while ((Environment.TickCount - stopwatch) <= writeTestPresentTimeout);

            return -100;
        }

        /// <summary>
        /// Two phases with separate 300 ms budgets: retry WriteCharacteristic until it is accepted,
        /// then wait for OnCharacteristicWrite to report success through isWriteOk. It returns 1 or
        /// -100, so a failing call takes at most about 600 ms.
        /// </summary>
        private int WriteDataAwait(byte[] cmd)
        {
            long stopwatch = Environment.TickCount;
            // Cleared before writing, so a confirmation left from an earlier write cannot satisfy
            // this wait.
            isWriteOk = false;
            writeCh.SetValue(cmd);
            while (true)
            {
                if (mBluetoothGatt.WriteCharacteristic(writeCh))
                {
                    break;
                }

                if ((Environment.TickCount - stopwatch) > writeTimeoutMillisec)
                {
                    return -100;
                }

                try
                {
                    System.Threading.Thread.Sleep(1);
                }
                catch (Java.Lang.InterruptedException e)
                {
                    e.PrintStackTrace();
                }

                continue;

            }

            stopwatch = Environment.TickCount;
            do
            {
                if (this.isWriteOk)
                {
                    return 1;
                }
                try
                {
                    System.Threading.Thread.Sleep(1);
                }
                catch (Java.Lang.InterruptedException e)
                {
                    e.PrintStackTrace();
                }

            } while ((Environment.TickCount - stopwatch) <= writeTimeoutMillisec);
            return -100;

        }

        private async Task<int> ReadDataAsync(byte[] cmd)
        {
            return await Task.Run(() =>
            {
                return ReadDataAwait(cmd);
            });
        }

        /// <summary>
        /// Polls the current protocol's buffer every millisecond for up to 300 ms and returns its
        /// length. On a timeout it returns recvLen unchanged. A buffer is non-null only when a
        /// reply has arrived, because InitRawValue nulled it before the write.
        /// </summary>
        private int ReadDataAwait(byte[] cmd)
        {
            long stopwatch = Environment.TickCount;
            do
            {
                lock (BLE_OP_LOCKER)
                {
                    if (mProtocolType == ProtocolType.Setting)
                    {
                        if (GetSettingValue() != null && GetSettingValue().Length > 0 && GetSettingValue()[0] == 0x01)
                        {
                            recvLen = GetSettingValue().Length;
                            return recvLen;
                        }
                    }
                    else if (mProtocolType == ProtocolType.DmItem)
                    {
                        if (GetLvIdValue() != null && GetLvIdValue().Length > 0)
                        {
                            mLvIdCount = GetLvIdValue()[0];
                            recvLen = GetLvIdValue().Length;
                            return recvLen;
                        }
                    }
                    else if (mProtocolType == ProtocolType.Dm)
                    {
                        lvUnpacker.Setting(cmd);
                        if (GetLvDataValue() != null)
                        {
                            recvLen = GetLvDataValue().Length;

                            // The first DM reply starts the watchdog clock, and DmMonitorFunction
                            // measures silence from here. Calling Start on a stopwatch that is
                            // already running has no effect.
                            dmMonitorStopwatch.Start();
                            Android.Util.Log.Debug(CLASS_NAME, "############ DmMonitorStopwatch Start");

                            return recvLen;
                        }
                    }
                    else if (mProtocolType == ProtocolType.Info)
                    {
                        if (GetInfoValue() != null)
                        {

                            recvLen = GetInfoValue().Length;
                            return recvLen;
                        }
                    }
                    else if (mProtocolType == ProtocolType.Dtc)
                    {
                        if (GetDTCValue() != null)
                        {

                            recvLen = GetDTCValue().Length;
                            return recvLen;
                        }
                    }
                    else if (mProtocolType == ProtocolType.ReadGetsture)
                    {
                        if (GetGetsuteValue() != null)
                        {
                            recvLen = GetGetsuteValue().Length;
                            return recvLen;
                        }
                    }
                    else if (mProtocolType == ProtocolType.ReadWriteMemory)
                    {
                        if (GetRWMemoryValue() != null)
                        {
                            recvLen = GetRWMemoryValue().Length;
                            return recvLen;
                        }
                    }
                    else if (mProtocolType == ProtocolType.Log)
                    {
                        if (GetLogValue() != null)
                        {
                            recvLen = GetLogValue().Length;
                            return recvLen;
                        }
                    }
                }


                try
                {
                    System.Threading.Thread.Sleep(1);
                }
                catch (Java.Lang.InterruptedException e)
                {
                    e.PrintStackTrace();
                }


            } while ((Environment.TickCount - stopwatch) <= readTimeoutMillisec);

            return recvLen;

        }

        /// <summary>
        /// 讀取Setting資料
        /// </summary>
        /// <returns></returns>
        private int SendAndReadData(string serviceUUID, string writeChUUID, string notifyChUUID, byte[] cmd)
        {
            // Matches a reply in mReadRawValue whose third byte equals the command's third byte
            // plus 0x40; both arrays need more than 3 bytes. Example: cmd[2] = 0x22 expects
            // reply[2] = 0x62. The sum is an int, so a cmd[2] of 0xC0 or more never matches and
            // the call ends with 0. The UUID strings are only checked for being non-empty, and
            // writeCh must already be set.
            if (serviceUUID.Equals("") || writeChUUID.Equals("") || notifyChUUID.Equals("") || mBluetoothGatt == null || mBluetoothGattServices == null)
            {
                return -1;
            }
            writeCh.SetValue(cmd);
            mCurrentCmd = cmd;
            long stopwatch = Environment.TickCount;
            bool isWritten = false;
            do
            {
                if (mBluetoothGatt.WriteCharacteristic(writeCh))
                {
                    isWritten = true;
                    break;
                }

                try
                {
                    System.Threading.Thread.Sleep(1);
                }
                catch (Java.Lang.InterruptedException e)
                {
                    e.PrintStackTrace();
                }
            } while ((Environment.TickCount - stopwatch) <= writeTimeoutMillisec);

            if (!isWritten)
            {
                return -1;
            }

            recvLen = 0;
            stopwatch = Environment.TickCount;
            do
            {
                lock (BLE_OP_LOCKER)
                {

                    if (mReadRawValue != null && cmd != null &&
                        mReadRawValue.Length > 3 && cmd.Length > 3 &&
                        mReadRawValue[2] == cmd[2] + 0x40)
                    {
                        recvLen = mReadRawValue.Length;
                        return recvLen;
                    }
                }

                try
                {
                    System.Threading.Thread.Sleep(1);
                }
                catch (Java.Lang.InterruptedException e)
                {
                    e.PrintStackTrace();
                }
            } while ((Environment.TickCount - stopwatch) <= readTimeoutMillisec);

            try
            {
                System.Threading.Thread.Sleep(1);
            }
            catch (Java.Lang.InterruptedException e)
            {
                e.PrintStackTrace();
            }
            return recvLen;
        }

        /// <summary>
        /// Notification handler, running on a Bluetooth binder thread. Under BLE_OP_LOCKER it keeps
        /// every value in mReadRawValue, then dispatches by characteristic UUID. Each branch fills
        /// the protocol buffer that a waiting poll loop watches and pushes decoded data into the
        /// bound helpers; most branches return once they have handled the value.
        /// </summary>
        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {

            long currentTimestampLong = Android.OS.SystemClock.ElapsedRealtime();
            Date oldDate = new Date(currentTimestampLong);
            Android.Util.Log.Debug(CLASS_NAME, "Notify Callback Time : " + dateFormat.Format(oldDate) + " ,Timestamp:"+ currentTimestampLong);

            lock (BLE_OP_LOCKER)
            {
                // Copies the command first, so the decoders below use the command as it was when
                // this reply arrived. This needs mCurrentCmd to be non-null, that is, a
                // SendAndRead call must have set it.
                byte[] cmdTmp = (mCurrentCmd.Clone() as byte[]);

                mReadRawValue = (characteristic.GetValue().Clone() as byte[]);

                if (characteristic.Uuid.Equals(LorbefenUuid.SETTING_RECV_UUID))
                {

                    mReadSettingRawValue = (characteristic.GetValue().Clone() as byte[]);

                    if (mReadSettingRawValue != null)
                    {

                        // mSettingResult becomes true only for a first byte of 1; an empty reply
                        // leaves it null.
                        if (mReadSettingRawValue.Length >= 1)
                        {
                            mSettingResult = mReadSettingRawValue[0] == 1;
                        }

                        Android.Util.Log.Debug(CLASS_NAME, "CMD : {0} , SETTING RESULT : {1}", BitConverter.ToString(cmdTmp), mSettingResult);
                    }
                    return;
                }

                if (characteristic.Uuid.Equals(LorbefenUuid.DM_ITEM_MULTIPLE_BLOCK_RECV))
                {
                    mReadLvIdRawValue = (characteristic.GetValue().Clone() as byte[]);

                    // A one-byte reply carries the item count, and longer replies are item data
                    // fed to lvUnpacker. A one-byte reply falls through to the later UUID tests,
                    // none of which match it.
                    if (mReadLvIdRawValue.Length == 1)
                    {
                        mLvIdCount = mReadLvIdRawValue[0];
                    }

                    if (mReadLvIdRawValue != null && mReadLvIdRawValue.Length > 1)
                    {
                        lvUnpacker.Add(mReadLvIdRawValue);

                        Android.Util.Log.Debug(CLASS_NAME, "mReadLvIdRawValue = " + BitConverter.ToString(mReadLvIdRawValue));


                        return;
                    }
                }

                if (characteristic.Uuid.Equals(LorbefenUuid.DM_RECV_UUID))
                {
                    // The 0xFF 0xFF command stops the watchdog clock; any other DM reply restarts
                    // it from 0, which is what keeps DmMonitorFunction quiet while data flows.
                    if(mCurrentCmd != null && mCurrentCmd.Length == 2 && mCurrentCmd[0] == 0xFF && mCurrentCmd[1] == 0xFF)
                    {
                        dmMonitorStopwatch.Stop();
                        Android.Util.Log.Debug(CLASS_NAME, "############ DmMonitorStopwatch Stop");
                    }
                    else
                    {
                        dmMonitorStopwatch.Restart();
                        Android.Util.Log.Debug(CLASS_NAME, "############ DmMonitorStopwatch Restart");
                    }

                    mReadLvDataRawValue = (characteristic.GetValue().Clone() as byte[]);

                    if (mReadLvDataRawValue != null)
                    {
                        lvUnpacker.Unpack(mReadLvDataRawValue);
                        string ret;
                        if (gatt != null)
                        {
                            // The connection state is only logged here; it changes nothing.
                            ProfileState state = mBluetoothManager.GetConnectionState(mBluetoothDevice, ProfileType.Gatt);
                            string tmpMsg = "";
                            switch (state)
                            {
                                case ProfileState.Connected:
                                    tmpMsg = "ProfileState.Connected";
                                    break;
                                case ProfileState.Connecting:
                                    tmpMsg = "ProfileState.Connecting";
                                    break;
                                case ProfileState.Disconnected:
                                    tmpMsg = "ProfileState.Disconnected";
                                    break;
                                case ProfileState.Disconnecting:
                                    tmpMsg = "ProfileState.Disconnecting";
                                    break;
                            }
                            Android.Util.Log.Debug(CLASS_NAME, "Gatt OnCharacteristicChanged State : " + tmpMsg);
                        }

                        ret = lvUnpacker.ShowData();

                        if(this.mReadLvDataRawValue != null)
                        {
                            Android.Util.Log.Debug(CLASS_NAME, "mReadLvDataRawValue = " + BitConverter.ToString(mReadLvDataRawValue));
                        }

                        Android.Util.Log.Debug(CLASS_NAME, "Output : " + ret);
                        return;
                    }
                }

                if (characteristic.Uuid.Equals(LorbefenUuid.CUSTOM_READ_UUID))
                {
                    mReadGestureValue = characteristic.GetValue().Clone() as byte[];
                    // Only a one-byte reply is decoded: 0 gives 疏淡, 1 gives 浪教, 2 gives Off, and
                    // any other value falls back to 疏淡. Longer replies are stored but continue to
                    // the later UUID tests.
                    if (mReadGestureValue != null && mReadGestureValue.Length == 1)
                    {
                        var value = mReadGestureValue[0];
                        switch (value)
                        {
                            case 0:
                                mGesturePos = GesturePos.疏淡;
                                break;
                            case 1:
                                mGesturePos = GesturePos.浪教;
                                break;
                            case 2:
                                mGesturePos = GesturePos.Off;
                                break;
                            default:
                                mGesturePos = GesturePos.疏淡;
                                break;
                        }
                        lvUnpacker.GesturePosValue = mGesturePos;

                        return;
                    }
                }

                if (characteristic.Uuid.Equals(LorbefenUuid.INFO_RECV_UUID))
                {
                    mReadInfoValue = characteristic.GetValue().Clone() as byte[];

                    if (mReadInfoValue != null)
                    {
                        // Info replies are logged and shown in tv both as hex and as ASCII text.
                        var value = System.Text.Encoding.ASCII.GetString(mReadInfoValue);


                        Android.Util.Log.Debug(CLASS_NAME,"mReadLvDataRawValue = " + BitConverter.ToString(mReadInfoValue));
                        Android.Util.Log.Debug(CLASS_NAME, "Output : " + value);

                        if (mParent != null && tv != null)
                        {
                            mParent.RunOnUiThread(() =>
                            {
                                tv.Text = BitConverter.ToString(mReadInfoValue) + "\r\n" + value;
                            });
                        }
                        return;
                    }
                }

                if (characteristic.Uuid.Equals(LorbefenUuid.LOG_MULTIPLE_BLOCK_RECV_UUID))
                {
                    mReadLogValue = characteristic.GetValue().Clone() as byte[];

                    if (mReadLogValue != null)
                    {
                        int mReadLogValueLength = mReadLogValue.Length;

                        int blockIndex = 0;

                        // The block index is the sum of the two command bytes. A two-byte reply
                        // announces the block count as the sum of its two bytes and clears the
                        // collected blocks when the index is 0; any longer reply is a data block.
                        // Example: announcement {0x00, 0x05} gives 5 blocks, and the data reply to
                        // command {0x00, 0x04} has index 4 ≥ 4, so the action receives block 5 of
                        // 5 with the whole log.
                        if (mCurrentCmd != null && mCurrentCmd.Length == 2)
                        {
                            blockIndex = mCurrentCmd[0] + mCurrentCmd[1];
                        }

                        if (mReadLogValueLength == 2)
                        {
                            this.mLogBlocks = mReadLogValue[0] + mReadLogValue[1];

                            if(blockIndex <= 0)
                            {
                                storedLogValues.Clear();
                                isLogOperationOk = false;
                            }
                        }
                        else
                        {
                            storedLogValues.Add(mReadLogValue);

                            // Completion resets mLogBlocks to 0, so the progress call just below
                            // reports a total of 0 for that final block.
                            if(blockIndex >= (mLogBlocks - 1))
                            {                                
                                isLogOperationOk = true;
                                this.BLEGetLogRawValueAction.Invoke(blockIndex + 1, mLogBlocks, mReadLogValue, LogRawValues, isLogOperationOk);
                                InitLogBlocksCount();
                            }
                        }


                        // This progress call is made for every log reply, including the count
                        // announcement. It is invoked without a null check, so
                        // BLEGetLogRawValueAction must be set before a log download starts.
                        this.BLEGetLogRawValueAction.Invoke(blockIndex + 1, mLogBlocks,  mReadLogValue, null, isLogOperationOk);

                        return;
                    }
                }

                if (characteristic.Uuid.Equals(LorbefenUuid.RW_RECV_UUID))
                {
                    mReadRWMemoryValue = characteristic.GetValue().Clone() as byte[];

                    if (mReadRWMemoryValue != null)
                    {
                        // A one-byte reply is a status: 0x7B sets the OK flag, any other value
                        // clears it, and the flag is copied to ipeReadWriteMemoryValue when bound.
                        if (mReadRWMemoryValue.Length == 1)
                        {
                            if (mReadRWMemoryValue[0] == 0x7B)
                            {
                                mRWMemoryIsOK = true;
                            }
                            else
                            {
                                mRWMemoryIsOK = false;
                            }

                            if (ipeReadWriteMemoryValue != null)
                            {
                                ipeReadWriteMemoryValue.IsReadWriteOK = mRWMemoryIsOK;
                            }

                            return;
                        }
                        else
                        {
                            // Longer replies carry values. The decoder depends on the firmware
                            // revision read earlier; before ReadFirmwareRevision completes the
                            // string is null, which GetCurrentProductType maps to IPE.
                            ProjectType currentProjectType = GetCurrentProductType(this.FirmwareRevisionStr);

                            switch (currentProjectType)
                            {
                                case ProjectType.IPE:
                                    SetRWMemoryValueForIPE(cmdTmp);
                                    break;
                                case ProjectType.MelsaZo:
                                    SetRWMemoryValueForMelsazo(cmdTmp);
                                    break;
                            }

                            return;
                        }

                    }
                }

                if (characteristic.Uuid.Equals(LorbefenUuid.DTC_MULTIPLE_BLOCK_RECV_UUID))
                {
                    mReadDTCValue = characteristic.GetValue().Clone() as byte[];

                    if (mReadDTCValue != null)
                    {
                        // A one-byte reply announces mDTCBlocks; for command {0} with a count
                        // other than 255, the collected blocks are cleared for a new download.
                        // Longer replies are stored only while dtcUnpakcer is bound. When the
                        // command byte equals the announced count, the blocks are concatenated and
                        // unpacked. Example: count 3, then commands {1}, {2}, {3}; the reply to
                        // {3} completes the set.
                        if (mReadDTCValue.Length == 1)
                        {
                            this.mDTCBlocks = mReadDTCValue[0];

                            if (mCurrentCmd != null && mCurrentCmd.Length == 1 && mCurrentCmd[0] == 0 && mDTCBlocks != 255)
                            {
                                this.dtcs.Clear();
                                this.isDtcOperationOk = false;
                                return;
                            }

                        }
                        else
                        {
                            if (this.dtcUnpakcer != null)
                            {
                                this.dtcs.Add(mReadDTCValue);

                                if(mCurrentCmd != null && mCurrentCmd.Length == 1 && mCurrentCmd[0] == mDTCBlocks)
                                {
                                    this.InitDTCBlocksCount();

                                    dtcUnpakcer.Unpack(dtcs.SelectMany(a=>a).ToArray());
                                    this.isDtcOperationOk = true;
                                }

                                
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Anything other than a three-character string means IPE. Otherwise the last two
        /// characters are parsed as a number, and values below 20 mean MelsaZo. Example: "A15"
        /// gives 15, so MelsaZo; "A25" gives IPE; "Axy" fails to parse, TryParse leaves 0, so
        /// MelsaZo.
        /// </summary>
        private ProjectType GetCurrentProductType(string firmwareStr)
        {
            ProjectType ret = ProjectType.IPE;
            if (firmwareStr == null || firmwareStr.Length != 3)
            {
                return ret;
            }
            string tmp = firmwareStr.Substring(1);
            int oriBuildVersionNumber = -1;
            int.TryParse(tmp, out oriBuildVersionNumber);
            if (oriBuildVersionNumber < 20)
            {
                ret = ProjectType.MelsaZo;
            }
            return ret;
        }

        /// <summary>
        /// Same dispatch as the one in OnCharacteristicChanged, but taking the product type as a
        /// parameter instead of deriving it.
        /// </summary>
        private void SetRWMemoryValue(ProjectType protocolType,byte[] currentCmd)
        {
            switch (protocolType)
            {
                case ProjectType.IPE:
                    SetRWMemoryValueForIPE(currentCmd);
                    break;
                case ProjectType.MelsaZo:
                    SetRWMemoryValueForMelsazo(currentCmd);
                    break;
            }
        }

        /// <summary>
        /// Accepts a reply of at least 5 bytes starting with 0x62: byte 0 is skipped and bytes 1 to
        /// 4 form a big-endian float kept in mRWMemoryResultValue. The command's second byte picks
        /// the ipeReadWriteMemoryValue property; TPS properties keep the float and the others
        /// truncate it to int. Example: reply 62 42 C8 00 00 gives 100.0f.
        /// </summary>
        private void SetRWMemoryValueForIPE(byte[] currentCmd)
        {
            if (mReadRWMemoryValue != null && mReadRWMemoryValue.Length >= 5 && mReadRWMemoryValue[0] == 0x62)
            {
                System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(mReadRWMemoryValue);
                ByteBufferReader reader = new ByteBufferReader(memoryStream, ByteOrder.BigEndian);

                byte headerByte = reader.ReadByte();

                mRWMemoryResultValue = reader.ReadSingle();

                var singleRet = mRWMemoryResultValue;


                if (ipeReadWriteMemoryValue != null)
                {
                    switch (currentCmd[1])
                    {
                        case 0xC8:
                            this.ipeReadWriteMemoryValue.SunModeBrightnessValue = (int)singleRet;
                            break;
                        case 0xC9:
                            this.ipeReadWriteMemoryValue.NightModeBrightnessValue = (int)singleRet;
                            break;
                        case 0xCA:
                            this.ipeReadWriteMemoryValue.ValveNormalOpenCloseMode = (int)singleRet;
                            break;
                        case 0x01:
                            this.ipeReadWriteMemoryValue.AutoMode1RPM = (int)singleRet;
                            break;
                        case 0x02:
                            this.ipeReadWriteMemoryValue.AutoMode1TPS = singleRet;
                            break;
                        case 0x03:
                            this.ipeReadWriteMemoryValue.AutoMode1DelayTime = (int)singleRet;
                            break;
                        case 0x04:
                            this.ipeReadWriteMemoryValue.AutoMode2RPM = (int)singleRet;
                            break;
                        case 0x05:
                            this.ipeReadWriteMemoryValue.AutoMode2TPS = singleRet;
                            break;
                        case 0x06:
                            this.ipeReadWriteMemoryValue.AutoMode2DelayTime = (int)singleRet;
                            break;
                        case 0x07:
                            this.ipeReadWriteMemoryValue.AutoMode3RPM = (int)singleRet;
                            break;
                        case 0x08:
                            this.ipeReadWriteMemoryValue.AutoMode3TPS = singleRet;
                            break;
                        case 0x09:
                            this.ipeReadWriteMemoryValue.AutoMode3DelayTime = (int)singleRet;
                            break;
                    }
                }
                memoryStream.Close();
            }
        }

        /// <summary>
        /// Uses the same reply layout as the IPE decoder. The command's second byte selects which
        /// front or rear absorber mode receives the value as CompressValue or ExtendValue,
        /// truncated to int. Nothing happens unless all six settings are bound.
        /// </summary>
        private void SetRWMemoryValueForMelsazo(byte[] currentCmd)
        {
            if (this.mFrontAbsorberComfortableSetting == null ||
                this.mFrontAbsorberNormalSetting == null ||
                this.mFrontAbsorberSportSetting == null ||
                this.mRearAbsorberComfortableSetting == null ||
                this.mRearAbsorberNormalSetting == null ||
                this.mRearAbsorberSportSetting == null)
            {
                return;
            }

            if (mReadRWMemoryValue != null && mReadRWMemoryValue.Length >= 5 && mReadRWMemoryValue[0] == 0x62)
            {
                System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(mReadRWMemoryValue);
                ByteBufferReader reader = new ByteBufferReader(memoryStream, ByteOrder.BigEndian);

                byte headerByte = reader.ReadByte();

                mRWMemoryResultValue = reader.ReadSingle();

                var singleRet = mRWMemoryResultValue;


                switch (currentCmd[1])
                {
                    case 0x65:
                        this.mFrontAbsorberComfortableSetting.CompressValue = (int)singleRet;
                        break;
                    case 0x64:
                        this.mFrontAbsorberComfortableSetting.ExtendValue = (int)singleRet;
                        break;
                    case 0x69:
                        this.mFrontAbsorberNormalSetting.CompressValue = (int)singleRet;
                        break;
                    case 0x68:
                        this.mFrontAbsorberNormalSetting.ExtendValue = (int)singleRet;
                        break;
                    case 0x6D:
                        this.mFrontAbsorberSportSetting.CompressValue = (int)singleRet;
                        break;
                    case 0x6C:
                        this.mFrontAbsorberSportSetting.ExtendValue = (int)singleRet;
                        break;
                    case 0x67:
                        this.mRearAbsorberComfortableSetting.CompressValue = (int)singleRet;
                        break;
                    case 0x66:
                        this.mRearAbsorberComfortableSetting.ExtendValue = (int)singleRet;
                        break;
                    case 0x6B:
                        this.mRearAbsorberNormalSetting.CompressValue = (int)singleRet;
                        break;
                    case 0x6A:
                        this.mRearAbsorberNormalSetting.ExtendValue = (int)singleRet;
                        break;
                    case 0x6F:
                        this.mRearAbsorberSportSetting.CompressValue = (int)singleRet;
                        break;
                    case 0x6E:
                        this.mRearAbsorberSportSetting.ExtendValue = (int)singleRet;
                        break;
                }

                memoryStream.Close();
            }
        }


        /// <summary>
        /// Pairs the command's big-endian 16-bit addresses with the reply's big-endian floats,
        /// after skipping the header byte of each, for as many pairs as both arrays hold. Example:
        /// a 5-byte command and a 9-byte reply give min((9-1)/4, (5-1)/2) = min(2, 2) = 2 entries.
        /// </summary>
        private void SetRWMemoryValues()
        {
            if (mReadRWMemoryValue != null && mReadRWMemoryValue.Length > 0 && mCurrentCmd != null && mCurrentCmd.Length > 0 && mReadRWMemoryValue[0] == 0x62)
            {
                System.IO.MemoryStream memoryStream1 = new System.IO.MemoryStream(mCurrentCmd);
                System.IO.MemoryStream memoryStream2 = new System.IO.MemoryStream(mReadRWMemoryValue);
                ByteBufferReader reader1 = new ByteBufferReader(memoryStream1, ByteOrder.BigEndian);
                ByteBufferReader reader2 = new ByteBufferReader(memoryStream2, ByteOrder.BigEndian);
                int byteCount = Math.Min((mReadRWMemoryValue.Length - 1) / 4, (mCurrentCmd.Length - 1) / 2);

                byte headerByte1 = reader1.ReadByte();
                byte headerByte2 = reader2.ReadByte();

                for (int i = 0; i < byteCount; i++)
                {
                    int address = reader1.ReadInt16();
                    float result = reader2.ReadSingle();
                    mRWMemoryResultValues.TryAdd(address, result);
                }

                memoryStream1.Close();
                memoryStream2.Close();
            }
        }

        /// <summary>
        /// GattCallback
        /// </summary>
        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            // Completion of the ReadCharacteristic calls. Only successful reads are stored;
            // ReadNotPermitted and Failure are just logged. The gesture characteristic and the
            // three Device Information strings are decoded, and each result is also copied into
            // the bound helper object.
            if (status == GattStatus.Success)
            {
                lock (BLE_OP_LOCKER)
                {
                    if (readGestureCh != null && characteristic.ToString().Equals(readGestureCh.ToString()))
                    {
                        mReadGestureValue = characteristic.GetValue().Clone() as byte[];
                        if (mReadGestureValue != null && mReadGestureValue.Length > 0)
                        {
                            var value = mReadGestureValue[0];

                            switch (value)
                            {
                                case 0:
                                    // The low nibble is cast to the gesture position and a
                                    // non-zero high nibble sets the hardware flag. Example: 0x12
                                    // gives (GesturePos)2 and HardwareStatus true. Unlike the
                                    // notification path, unknown codes are cast directly rather
                                    // than mapped to 疏淡.
                                    mGesturePos = (GesturePos)(int)(value & 0x0f);
                                    break;
                                case 1:
                                    mGesturePos = (GesturePos)(int)(value & 0x0f);
                                    break;
                                case 2:
                                    mGesturePos = (GesturePos)(int)(value & 0x0f);
                                    break;
                                default:
                                    mGesturePos = (GesturePos)(int)(value & 0x0f);
                                    break;
                            }

                            mReadHardWareValue = (value >> 4) > 0;

                            lvUnpacker.HardwareStatus = mReadHardWareValue;

                            lvUnpacker.GesturePosValue = mGesturePos;

                            Android.Util.Log.Debug(CLASS_NAME, "mReadGestureValue : " + BitConverter.ToString(mReadGestureValue));
                            Android.Util.Log.Debug(CLASS_NAME, "mGesturePos : " + mGesturePos.ToString());
                        }
                    }

                    if (GetBleUuidAssignNumber(characteristic.Uuid) == 0x2A26)
                    {
                        var raw = (characteristic.GetValue().Clone() as byte[]);
                        // Decoded as UTF-8; FirmwareRevisionStr later selects the read/write
                        // memory decoder in OnCharacteristicChanged.
                        FirmwareRevisionStr = System.Text.Encoding.UTF8.GetString(raw);
                        if(bleDeviceInfo != null)
                        {
                            bleDeviceInfo.FirmwareRevision = FirmwareRevisionStr;
                        }

                        return;
                    }

                    if (GetBleUuidAssignNumber(characteristic.Uuid) == 0x2A28)
                    {
                        var raw = (characteristic.GetValue().Clone() as byte[]);
                        SoftwareRevisionStr = System.Text.Encoding.UTF8.GetString(raw);
                        if (bleDeviceInfo != null)
                        {
                            bleDeviceInfo.SoftwareRevision = SoftwareRevisionStr;
                        }

                        return;
                    }

                    if (GetBleUuidAssignNumber(characteristic.Uuid) == 0x2A25)
                    {
                        var raw = (characteristic.GetValue().Clone() as byte[]);
                        SerialNumberStr = System.Text.Encoding.UTF8.GetString(raw);
                        if (bleDeviceInfo != null)
                        {
                            bleDeviceInfo.SerialNumber = SerialNumberStr;
                        }
                    }

                }
            }
            else if (status == GattStatus.ReadNotPermitted)
            {
                Android.Util.Log.Debug(CLASS_NAME, "READ NOT PERMITTED");
            }
            else if (status == GattStatus.Failure)
            {
                Android.Util.Log.Debug(CLASS_NAME, characteristic.Uuid.ToString() + " , Read failed.");
            }
        }


        private bool isWriteOk = false;
        /// <summary>
        /// Only a successful write sets the flag that WriteDataAwait waits for; failures leave it
        /// false, so that wait times out with -100.
        /// </summary>
        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            if (status == GattStatus.Success)
            {
                isWriteOk = true;
            }
        }


        /// <summary>
        /// The RSSI to fetch at some point.
        /// </summary>
        private int _Rssi;

        /// <summary>
        /// OnReadRemoteRssi
        /// </summary>
        /// <param name="gatt"></param>
        /// <param name="rssi"></param>
        /// <param name="status"></param>
        public override void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, GattStatus status)
        {
            base.OnReadRemoteRssi(gatt, rssi, status);
            // The value is stored whatever status is reported; RSSI returns 0 until the first
            // callback.
            _Rssi = rssi;
        }

        /// <summary>
        /// Access the RSSI.
        /// </summary>
        public int RSSI
        {
            get
            {
                return (_Rssi);
            }
        }

        /// <summary>
        /// Read the RSSI. When the value is available 'OnReadRemoteRssi' is called.
        /// </summary>
        public void ReadRssiValue()
        {
            if (mBluetoothGatt != null)
            {
                mBluetoothGatt.ReadRemoteRssi();
            }
        }
        /// <summary>
        /// GattCallback
        /// </summary>
        public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            // Only success is handled. BLEConnetedAction runs before mConnected becomes true, so
            // IsConnected still reads false inside that action. Clearing IsDiscoverService allows
            // a later StartServicesDiscovery.
            if (status == GattStatus.Success)
            {
                GetSupportedServices();

                if (BLEConnetedAction != null)
                {
                    this.BLEConnetedAction();
                }

                IsDiscoverService = false;
                mConnected = true;
                mParent.RunOnUiThread(() =>
                {
                    if (tv != null)
                    {
                        tv.Text = "連線成功，探索完畢. \r\n";
                    }
                });
                return;
            }
        }

        //Error code 133 means "GATT_ERROR", 
        /// <summary>
        /// GattCallback
        /// </summary>
        public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
        {
            // Status 8 and 19 only show a toast and then continue to the state handling. Status
            // 133 shows a toast, asks the existing GATT object to reconnect and returns without
            // handling newState. On Connected, it sleeps on the callback thread, requests RSSI and
            // starts discovery. On Disconnected, it clears IsConnected, closes the callback's GATT
            // object and then raises BLEDisconnetedAction.
            switch ((int)status)
            {
                case 8:
                    mParent.RunOnUiThread(() =>
                    {
                        Toast.MakeText(mParent.ApplicationContext, "Error code 8 , Connection LINK_LOSS.(GATT CONN TIMEOUT)", ToastLength.Short).Show();
                    });
                    break;
                case 19:
                    mParent.RunOnUiThread(() =>
                    {
                        Toast.MakeText(mParent.ApplicationContext, "Error code 19 , Disconnect by remote device.(GATT CONN TERMINATE PEER USERT)", ToastLength.Short).Show();
                    });
                    break;
                case 133:
                    mParent.RunOnUiThread(() =>
                    {
                        Toast.MakeText(mParent.ApplicationContext, "Bluetooth signal strength  is weak.", ToastLength.Short).Show();
                    });

                    if (mBluetoothGatt != null)
                    {
                        this.mBluetoothGatt.Connect();
                        return;
                    }
                    break;
                default:
                    break;
            }
            if (newState == ProfileState.Connected)
            {
                Thread.Sleep(2000); //Give the device two seconds to connect

                if(mBluetoothGatt != null)
                {
                    mBluetoothGatt.ReadRemoteRssi();
                }
                StartServicesDiscovery();
            }
            else if (newState == ProfileState.Disconnected)
            {
                mConnected = false;
                if (gatt != null)
                {
                    gatt.Close();
                }
                gatt = null;

                // Forgetting the device-info characteristics and notification flags makes the next
                // connection rediscover them and re-enable notifications in InitSendAndReadData.
                InitGattDeviceInfoServiceCharacteristics();

                ResetNotificationEnabledList();


                if(BLEDisconnetedAction!= null)
                {
                    this.BLEDisconnetedAction();
                }
            }
        }

        /// <summary>
        /// Scan callback. Under LOCKER it records the device by address and shows a summary. A name
        /// exactly in mDeviceNames makes that device the connect target, and the latest such
        /// sighting wins. A name containing mDeviceName raises BLEDiscoveredDeviceAction, so the
        /// two filters work independently. Devices without a name are stored but never selected.
        /// </summary>
        public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
        {
            lock (LOCKER)
            {
                if (!mBluetoothDevices.ContainsKey(device.Address))
                {
                    mBluetoothDevices.Add(device.Address, device);
                }
                else
                {
                    mBluetoothDevices[device.Address] = device;
                }

                devicesInfo = string.Format("CostTime: {0}, Address : {1} , Name : {2} , Rssi : {3}", scanTimer.ElapsedMilliseconds, device.Address, device.Name, rssi);

                if (tv != null)
                {
                    tv.Text = devicesInfo;
                }

                // mDeviceName must not be null here, since string.Contains throws on a null
                // argument; BindDeviceName refuses null for that reason.
                if (device.Name != null)
                {
                    string deviceName = device.Name;
                    if (this.mDeviceNames != null && this.mDeviceNames.Contains(deviceName))
                    {
                        mBluetoothDevice = device;
                        mDeviceAddress = device.Address;

                        if (bleDeviceInfo != null)
                        {
                            bleDeviceInfo.DeviceName = deviceName;
                        }
                    }

                    if (deviceName.Contains(this.mDeviceName) && BLEDiscoveredDeviceAction != null)
                    {
                        this.BLEDiscoveredDeviceAction(device.Name, device.Address, rssi);
                    }
                }
            }
            // Restarting here makes CostTime the gap between consecutive scan results.
            scanTimer.Reset();
            scanTimer.Start();
        }
        /// <summary>
        /// Has a specific BLE device been found (and filtered within the LeScanCallback). This is a way to ensure that only our
        /// BLE device is managed by this application.
        /// </summary>
        public bool IsCanConnect
        {
            get
            {
                return isCanConnect;
            }
        }
        bool isCanConnect;

        /// <summary>
        /// Name of the current target, or "" when there is none; a device without a known name
        /// still yields null.
        /// </summary>
        public string DeviceName
        {
            get
            {
                if (mBluetoothDevice == null)
                {
                    return "";
                }
                else
                {
                    return mBluetoothDevice.Name;
                }
            }
        }

        /// <summary>
        /// 尋找一個包含目標名稱的藍牙裝置清單 , 便於每次啟動都能自動掃描出多個 (前提Device Address 會變動)
        /// </summary>
        /// <param name="targetBleDeviceName">目標字串</param>
        /// <returns></returns>
        public bool FindAssignNameBleDevice(string targetBleDeviceName)
        {
            // True when any scanned device name starts with the target, using the default
            // culture-sensitive, case-sensitive StartsWith. It only reports a match and selects no
            // device.
            bool ret = false;

            if (this.mBluetoothDevices == null)
            {
                return ret;
            }

            var searchedDevices = (from o in this.mBluetoothDevices.Values.ToList()
                                   where (o.Name != null && o.Name.StartsWith(targetBleDeviceName))
                                   select o).ToList();

            var searchedDeviceNames = searchedDevices.Select(searchedDevice => searchedDevice.Name).ToList();
            if (searchedDeviceNames == null || searchedDeviceNames.Count == 0)
            {
                ret = false;
            }
            else
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Millisecond-precision format used for the notification timestamps logged in
        /// OnCharacteristicChanged.
        /// </summary>
        protected readonly Java.Text.SimpleDateFormat dateFormat = new Java.Text.SimpleDateFormat("yyyy-MM-dd HH:mm:ss.SSS");

        /// <summary>
        /// All stored log blocks concatenated in arrival order into a new array on each call, or
        /// null when no block has been stored; DtcRawValues does the same for DTC blocks.
        /// </summary>
        public byte[] LogRawValues
        {
            get
            {
                if (storedLogValues.Count > 0)
                {
                    return storedLogValues.SelectMany(a => a).ToArray();
                }

                return null;
            }
        }

        public byte[] DtcRawValues
        {
            get
            {
                if (dtcs.Count > 0)
                {
                    return dtcs.SelectMany(a => a).ToArray();
                }

                return null;
            }
        }

        public bool IsLogOperationOk
        {
            get
            {
                return isLogOperationOk;
            }
        }
        private bool isLogOperationOk = false;



        public bool IsDtcOperationOk
        {
            get
            {
                return isDtcOperationOk;
            }
        }
        private bool isDtcOperationOk = false;

        /** 
       * 清空蓝牙缓存数据 
       * 在刷新数据的时候调用此方法会先把原数据remove掉
       * 每次都刷新原数据非常占用资源 
       * 因此专门写个方法 用来清空数据,只有在确定添加数据前调用 
       */
        private bool refreshDeviceCache(BluetoothGatt gatt)
        {
            // Calls BluetoothGatt's hidden refresh() through Java reflection and returns its
            // result. It returns false when the method is missing, the gatt is null or the call
            // throws, and every exception is logged.
            try
            {
                BluetoothGatt localBluetoothGatt = gatt;
                Java.Lang.Reflect.Method localMethod = localBluetoothGatt.Class.GetMethod("refresh", new Java.Lang.Class[0]);
                if (localMethod != null)
                {
                    return ((Java.Lang.Boolean)localMethod.Invoke(localBluetoothGatt, new Java.Lang.Object[0])).BooleanValue();
                }
            }
            catch (Exception)
            {
                Log.Error(CLASS_NAME, "An exception occured while refreshing device");
            }
            return false;
        }

        /// <summary>
        /// Extends the message with DateTime.Now ticks and an invariant-culture timestamp with
        /// microseconds; the result stays in the local parameter.
        /// </summary>
        private void PrintDebugWithTimestamp(string ret)
        {
            DateTime now = DateTime.Now;
            ret += $" - {now.Ticks} - {now.ToString("yyyy-MM-dd HH:mm:ss.ffffff", System.Globalization.CultureInfo.InvariantCulture)}";
        }

        #region Connect multiple devices
        /// <summary>
        /// Gets all connected Bluetooth devices currently connected as GATT clients to this phone.
        /// </summary>
        public IList<BluetoothDevice> ConnectedGattDevices
        {
            get { return GetConnectedBluetoothDevices(ProfileType.Gatt); }
        }

        /// <summary>
        /// Gets all connected Bluetooth devices currently connected as A2DP clients to this phone.
        /// </summary>
        public IList<BluetoothDevice> ConnectedA2dpDevices
        {
            get { return GetConnectedBluetoothDevices(ProfileType.A2dp); }
        }

        /// <summary>
        /// Gets all connected Bluetooth devices currently connected as GATT clients to this phone.
        /// </summary>
        public IList<BluetoothDevice> ConnectedGattServerDevices
        {
            get { return GetConnectedBluetoothDevices(ProfileType.GattServer); }
        }

        /// <summary>
        /// Gets all connected Bluetooth devices currently connected as Headset clients to this phone.
        /// </summary>
        public IList<BluetoothDevice> ConnectedHeadsetDevices
        {
            get { return GetConnectedBluetoothDevices(ProfileType.Headset); }
        }

        /// <summary>
        /// Gets all connected Bluetooth devices currently connected as health device clients to this phone.
        /// </summary>
        public IList<BluetoothDevice> ConnectedHealthDevices
        {
            get { return GetConnectedBluetoothDevices(ProfileType.Health); }
        }

        /// <summary>
        /// Gets all connected Bluetooth devices currently connected as SAP clients to this phone.
        /// </summary>
        public IList<BluetoothDevice> ConnectedSapDevices
        {
            get { return GetConnectedBluetoothDevices(ProfileType.Sap); }
        }
        /// <summary>
        /// Fetches the BluetoothManager lazily and returns null only when there is no activity.
        /// Each Connected... property above is this call with one profile type.
        /// </summary>
        public IList<BluetoothDevice> GetConnectedBluetoothDevices(ProfileType profileType)
        {
            if (mParent == null) return null;

            if (mBluetoothManager == null)
            {
                mBluetoothManager = (BluetoothManager)mParent.GetSystemService(Context.BluetoothService);
            }

            return mBluetoothManager.GetConnectedDevices(profileType);
        }
        #endregion
    }
}
