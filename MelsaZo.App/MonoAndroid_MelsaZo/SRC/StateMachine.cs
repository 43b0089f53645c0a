/*
 * Drives the app's Bluetooth LE link to the device through a first-in, first-out list of
 * StateMachineStatus messages. Each DoSomething call takes one message and runs its branch in
 * StateMachineProcess. A branch usually loads a command with BLEComModel.SettingCmd, runs
 * BLEComModel.ComProcess, and queues the next status (or the same one, to retry) from the result.
 * The usual path is ScanBleDevices, Connect_VelraRa_Device,
 * Detect_And_Init_VelraRa_Device_Communication, LiveDataForMelsazo, ReadAllMemorySettingData, then
 * an absorber-year setting, and finally NoStatus. BLE callbacks wired in InitModels add or clear
 * messages and drive UI dialogs. InitModels must run first, because it creates the static
 * DataModel, CommunicationModel and UIModel that almost every other method dereferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using Android.Content;
using Android.App;
using System.Text;
using SyviTec.Communication;
using SyviTec.Communication.BLE;
using SyviTec.Communication.BLE.AndroidBLE;
using SyviTec.Utils;
using static MonoAndroid_MelsaZo.SRC.UIModel;
using MonoAndroid_MelsaZo.SRC.Enum;
using System.IO;
using CommonLib.CaldaRel.Data;
using CommonLib.CaldaRel;
using CaldaRel;
using CaldaRel.Data;
using Environment = Android.OS.Environment;
using Process = Android.OS.Process;
using tw.com.icm.melsazo.models;
using tw.com.icm.melsazo.enums;
using CommonLib.CaldaRel.Melsazo;
using SyviTec.Utils.AndroidOS;
using System.Text.RegularExpressions;
using Android.Widget;
using Log = Android.Util.Log;
using JavaSystem = Java.Lang.JavaSystem;
using Utility = IcmCommLib.SyviTec.Utils.Utility;

namespace MonoAndroid_MelsaZo.SRC
{
    /// <summary>
    /// StateMachine is used to be the Controller of the interaction flow of whole system.
    /// </summary>
    public class StateMachine : MonitorModel
    {
        #region Reference
        /// <summary>
        /// Static, so every StateMachine instance and every caller of the DataModel property share
        /// one DataModel. InitModels replaces it each time it runs.
        /// </summary>
        private static DataModel mDataModel = null;
        /// <summary>
        /// Static CommunicationModel created in InitModels. It carries every SettingCmd/ComProcess
        /// exchange and raises the connect, disconnect, scan and discovery callbacks bound to this
        /// class.
        /// </summary>
        public static CommunicationModel BLEComModel = null;
        private Activity mActivity = null;
        private Context mContext;
        /// <summary>
        /// The empty dictionary created here is replaced in InitModels by the UIModel's own
        /// FragmentTable, so both refer to the same table afterwards.
        /// </summary>
        private Dictionary<string, Fragment> mFragmentTable = new Dictionary<string, Fragment>();
        /// <summary>
        /// Set in the constructor, so it points to the most recently constructed StateMachine. The
        /// BLE callbacks and AccordingPageContinueOperation route queue calls through it.
        /// </summary>
        public static StateMachine Instance = null;
        public static UIModel UIModel = null;
        private bool UseGestureMode = false;
        private bool UseGestureSimulationMode = false;
        /// <summary>
        /// While true, InitModels and SettingPreCondition go through the saved-device or
        /// device-list path. BLESwitch sets this together with UseCommunicationMode.
        /// </summary>
        private bool IsUsingChoiceMultipleDeviceMode = true;
        /// <summary>
        /// When false, DoSomething skips StateMachineProcess entirely, so queued messages are no
        /// longer consumed. Only BLESwitch changes it.
        /// </summary>
        private bool UseCommunicationMode = true;
        private int pagePos = 0;
        /// <summary>
        /// Fixed page order that GetCurrentPagePos indexes into. Reordering it changes every
        /// position that method returns.
        /// </summary>
        private static readonly Page[] pages = new Page[] {
            Page.MainPage,
            Page.Menu,
            Page.Functional_Test,
            Page.Others,
            Page.LiveData,
            Page.Readiness,
            Page.DTC92,
            Page.Vehicle_Identification_Number
            };
        /// <summary>
        /// Number of entries in pages, which is 8 with the list above.
        /// </summary>
        private static readonly int pageMaxPos = pages.Length;
        public SharedPreferencesExtractor SharedPreferencesExtractor;
        /// <summary>
        /// Interval in milliseconds passed to GestureSimulator in InitModels. It is used only when
        /// both gesture flags are true.
        /// </summary>
        private long GestureSimlationChangePageTimeInMilleSecs = 6000L;
        public string StoredBleDeviceName = "";
        /// <summary>
        /// Set to 1 by the Setting_0_100_ON branch and to 2 by the Setting_0_400_ON branch, whether
        /// or not the device accepted the setting.
        /// </summary>
        private int useLogDataName = 0;
        private string mTargetMacAddr = "";
        /// <summary>
        /// Name passed to CommunicationModel and later to FindAssignNameBleDevice in the NoStatus
        /// branch. The constructor overwrites this initial value.
        /// </summary>
        private string mTargetDeviceName = "VelraRa_";
        private Page mPage;
        /// <summary>
        /// Message queue used as FIFO: Enqueue and SendMessage append at the end, and Dequeue
        /// removes index 0.
        /// </summary>
        private List<StateMachineStatus> msgQueue = new List<StateMachineStatus>();
        /// <summary>
        /// Status that the current branch is handling. Most branches finish by queuing this value,
        /// so leaving it unchanged means the step is retried.
        /// </summary>
        private StateMachineStatus Status;
        /// <summary>
        /// Measures how long Connect_VelraRa_Device has been retrying. It starts on the first
        /// attempt and is reset on success or after connectTimeout.
        /// </summary>
        private Stopwatch connectTimer = new Stopwatch();
        private readonly long connectTimeout = 5000L;
        private Stopwatch gestureStopwatch = new Stopwatch();
        private readonly long gestureTimeout = 700L;
        private Stopwatch testPresentStopwatch = new Stopwatch();
        private readonly long testPresentTimeout = 300L;
        /// <summary>
        /// Counts consecutive -100 results in TestPresentTenTimes. It is cleared on success or once
        /// the limit is hit while connected.
        /// </summary>
        private int testPresentErrorCount = 0;
        public MelsazoSharedPreferencesData MelsazoSharedPreferencesData;
        public bool IsCommunicationInited = false;
        private bool IsDeviceInit = false;
        private bool IsHardwareOK = true;
        private bool IsAppPause = true;
        /// <summary>
        /// Registered BLE device names. InitModels fills it from shared preferences, and the
        /// ScanBleDevices branch reloads it. Null or empty means no device has been saved yet.
        /// </summary>
        public List<string> mRecordBleDevices = null;
        private static int DeviceInitCount = 0;
        private static int DeviceConnectCount = 0;
        private CaldaRel.GesturePos prevGesturePos;
        private CaldaRel.GesturePos currentGesturePos;
        /// <summary>
        /// Built lazily on the first IsNatural_Number call, then reused.
        /// </summary>
        private Regex reg1;
        #endregion

        /// <summary>
        /// Read-only access to the static mDataModel. It returns null until InitModels has run.
        /// </summary>
        public static DataModel DataModel
        {
            get
            {
                return mDataModel;
            }
        }
        /// <summary>
        /// Only replaces the stored page field. It does not notify UIModel, which received mPage by
        /// reference in InitModels.
        /// </summary>
        public void SetPage(Page page)
        {
            mPage = page;
        }

        #region Constructorss and Models
        /// <summary>
        /// The base MonitorModel receives the activity. Instance is set here, and CreateDIR makes
        /// sure the IPE_DB folder exists before any log file is written.
        /// </summary>
        public StateMachine(Activity activity, string targetDeviceMacAddr, string targetDeviceName, Page page) : base(activity)
        {
            this.SharedPreferencesExtractor = new SharedPreferencesExtractor(activity);
            Instance = this;
            this.mActivity = activity;
            this.mContext = this.mActivity.ApplicationContext;
            this.mTargetMacAddr = targetDeviceMacAddr;
            this.mTargetDeviceName = targetDeviceName;
            this.mPage = page;
            this.CreateDIR();
        }
        /// <summary>
        /// Builds the models in dependency order: DataModel, then CommunicationModel bound to it,
        /// then UIModel over both. After that it picks the first dialog to show and wires the BLE
        /// callbacks last.
        /// </summary>
        public void InitModels()
        {
            var melsazoSharedPreferencesDatas = Utility.GetMelsazoSharedPreferencesDatas(this.mActivity);
            mDataModel = new DataModel(this.mActivity);
            if (melsazoSharedPreferencesDatas != null)
            {
                // Keeps only each record's RegisterBleDeviceName. CommunicationModel receives this
                // list as the device names to look for.
                this.mRecordBleDevices = melsazoSharedPreferencesDatas.Select(o => o.RegisterBleDeviceName).ToList();
                DataModel.AlterexSharePreferencesDatas = melsazoSharedPreferencesDatas;
            }
            // Must come after mDataModel is created, because BindDataModel on the next line hands
            // the new CommunicationModel that instance.
            BLEComModel = new CommunicationModel(mActivity, this.mTargetDeviceName, this.mTargetMacAddr, this.mRecordBleDevices);
            BLEComModel.BindDataModel(mDataModel);
            // mPage is passed by reference, so UIModel works with this object's page field rather
            // than a copy of its value.
            UIModel = new UIModel(mActivity, mDataModel, ref mPage);
            UIModel.IsUIMode = true;
            this.mFragmentTable = UIModel.FragmentTable;
            // In demo mode the absorber mode comes from the demo database. BLESwitch(false) then
            // stops BLE and switches the UI to simulation, which also clears both mode flags and
            // skips the dialog steps below.
            if (AppAttribute.IsRunningDemo)
            {
                UIModel.HomeFragment.Demo = new SQLiteLib.MelsazoDemo(new FileHelper().GetLocalFilePath());
                // Converts the demo's absorber type to AbsorberMode by its text name. Enum.Parse
                // throws if that name is not an AbsorberMode member.
                mDataModel.CurrentAbsorberMode = System.Enum.Parse<AbsorberMode>(UIModel.HomeFragment.Demo.GetUserAbsorbertype().ToString());
                BLESwitch(false);
            }
            UIModel.Start();
            if (this.UseCommunicationMode)
            {
                // With at least one saved device, a "connect" progress message is shown straight
                // away, followed by the rest of the dialog logic below.
                if (this.mRecordBleDevices != null && this.mRecordBleDevices.Count > 0)
                {
                    var tempStr = this.mContext.Resources.GetString(Resource.String.str_connect) +
                        this.StoredBleDeviceName + "...";
                    UIModel.SetProgerssDialogMessage(tempStr);
                    UIModel.ShowProgressDialog();
                }
            }
            // With no saved devices, the user picks one from the device list dialog. Otherwise,
            // and in single-device mode, only the progress dialog is shown while the queue
            // connects.
            if (this.IsUsingChoiceMultipleDeviceMode)
            {
                if (this.mRecordBleDevices == null || this.mRecordBleDevices.Count == 0)
                    UIModel.Instance.ShowBleDeviceListDialog();
                else
                {
                    if (this.UseCommunicationMode)
                        UIModel.ShowProgressDialog();
                }
            }
            else
            {
                if (this.UseCommunicationMode)
                    UIModel.ShowProgressDialog();
            }
            // The simulator runs only when both gesture flags are true. Both are false here and
            // nothing in this class sets them.
            if (this.UseGestureMode && this.UseGestureSimulationMode)
            {
                GestureSimulator gestureSimulator =
                    new GestureSimulator(this.mActivity, this.GestureSimlationChangePageTimeInMilleSecs);
                gestureSimulator.Start();
            }
            // Callbacks are attached after the UI and dialogs exist, because each handler uses
            // UIModel.
            BLEComModel.BLEConnetedAction = BLEConnectedMethod;
            BLEComModel.BLEDisconnetedAction = BLEDisconnectedMethod;
            BLEComModel.BLEScanFailedAction = BLEScanFailedMethod;
            BLEComModel.BLEDiscoveredDeviceAction = BLEDiscoveredDeviceMethod;
            BLEComModel.BLENotDiscoveredDeviceMethod = BLENotDiscoveredDeviceMethod;
        }
        /// <summary>
        /// On connection it persists the device name, reloads preferences, resets the absorber mode
        /// and selects the vehicle type for that name. It then queues the communication-init step
        /// directly.
        /// </summary>
        private void BLEConnectedMethod()
        {
            var deviceName = BLEComModel.mBLECentral.DeviceName;
            if (deviceName != null && !deviceName.Equals(""))
            {
                this.SharedPreferencesExtractor.SetBleDeviceName(deviceName);
                DataModel.AlterexSharePreferencesDatas = Utility.GetMelsazoSharedPreferencesDatas(mActivity);
                mDataModel.ResetAbsorberMode(deviceName);
                MelsazoVehicleManager.CurrentVehicle = (MelsazoVehicleType)Utility.CurrentVehicle(mActivity, deviceName);
            }
            // Appended rather than replacing the queue, so any messages already waiting still run
            // before it.
            SendMessage(StateMachineStatus.Detect_And_Init_VelraRa_Device_Communication);
            UIModel.SetProgerssDialogMessage(this.mContext.Resources.GetString(Resource.String.str_dashboard_communication_init));
            UIModel.CloseReconnectAlertDialog();
            UIModel.ResetHomeBackground();
        }
        /// <summary>
        /// The Instance check makes the handler do nothing before any StateMachine has been
        /// constructed.
        /// </summary>
        private void BLEDisconnectedMethod()
        {
            if (Instance != null)
            {
                // Drops pending commands so none is sent over the lost link. LiveDataForMelsazo
                // and later steps are queued again only after a new connection.
                Instance.RemoveAllMessage();
                UIModel.SetProgerssDialogMessage(this.mContext.Resources.GetString(Resource.String.str_reconnect));
                // The rescan alert is shown only when the device list dialog is not already open,
                // so the two dialogs do not stack.
                if (!UIModel.IsBleDeviceListDialogShow())
                    UIModel.ShowRescanAlertDialog();
                else
                    UIModel.CloseReconnectAlertDialog();
                // Clears cached live data and device data so the UI does not keep showing values
                // from the previous connection.
                DataModel.ClearLvDatas();
                DataModel.ClearMelsazoDataCache();
            }
        }
        /// <summary>
        /// Stops the scan and waits 1000 ms on the calling thread before closing the dialogs and
        /// offering a rescan, or closing the reconnect alert if the device list is open.
        /// </summary>
        private void BLEScanFailedMethod()
        {
            if (Instance != null)
            {
                if (BLEComModel != null)
                    BLEComModel.StopScan();
                Thread.Sleep(1000);
                UIModel.CloseProgressDialog();
                UIModel.CloseReconnectAlertDialog();
                if (!UIModel.IsBleDeviceListDialogShow())
                    UIModel.ShowRescanAlertDialog();
                else
                    UIModel.CloseReconnectAlertDialog();
            }
        }
        /// <summary>
        /// Only adds a found device while the device list dialog is open. The rssi value is not
        /// used here.
        /// </summary>
        private void BLEDiscoveredDeviceMethod(string deviceName, string macAddress, int rssi)
        {
            if (UIModel.IsBleDeviceListDialogShow())
            {
                UIModel.bleDeviceListDialog.Add(deviceName, macAddress);
            }
        }
        /// <summary>
        /// When a scan finds nothing, it resets the open device list to empty and sets its title to
        /// the scan text, provided that resource string is not empty.
        /// </summary>
        private void BLENotDiscoveredDeviceMethod()
        {
            if (UIModel.IsBleDeviceListDialogShow())
            {
                string text = this.mActivity.Resources.GetString(Resource.String.str_scan);
                if (!string.IsNullOrEmpty(text))
                {
                    UIModel.bleDeviceListDialog.Clear();
                    UIModel.bleDeviceListDialog.SetTitle(text);
                }
            }
        }
        /// <summary>
        /// Public entry for other classes. It appends to the end, so the message runs after
        /// everything already queued.
        /// </summary>
        public void SendMessage(StateMachineStatus status)
        {
            this.msgQueue.Add(status);
        }
        /// <summary>
        /// List.Remove drops only the first matching entry. For example, with [A, B, A], removing A
        /// leaves [B, A].
        /// </summary>
        public void RemoveMessage(StateMachineStatus status)
        {
            this.msgQueue.Remove(status);
        }
        /// <summary>
        /// Removes every entry equal to status. For example, [A, B, A] becomes [B].
        /// </summary>
        public void RemoveAllSpecificMessage(StateMachineStatus status)
        {
            this.msgQueue.RemoveAll(it => it == status);
        }
        public void RemoveAllMessage()
        {
            this.msgQueue.Clear();
        }
        /// <summary>
        /// Same append as SendMessage. Branches inside StateMachineProcess use it to schedule their
        /// follow-up.
        /// </summary>
        private void Enqueue(StateMachineStatus status)
        {
            this.msgQueue.Add(status);
        }
        /// <summary>
        /// An empty queue yields NoStatus, which makes StateMachineProcess run its idle or
        /// housekeeping branch.
        /// </summary>
        private StateMachineStatus Dequeue()
        {
            if (this.msgQueue.Count <= 0)
                return StateMachineStatus.NoStatus;
            StateMachineStatus status = this.msgQueue[0];
            this.msgQueue.RemoveAt(0);
            return status;
        }
        /// <summary>
        /// Handles exactly one dequeued message per call. Each branch decides the follow-up by what
        /// it queues: the same status to retry, the next step to advance, or nothing to stop.
        /// </summary>
        private void StateMachineProcess()
        {
            int ret = -1;
            StateMachineStatus curStatus = this.Dequeue();
            switch (curStatus)
            {
                // Idle branch. While disconnected it keeps the device list title in step with the
                // scan; once connected it closes the progress and alert dialogs.
                case StateMachineStatus.NoStatus:
                    {
                        if (!BLEComModel.IsConnected)
                        {
                            // The target is not found and the open list is empty, so the list is
                            // reset to the scan title. FindAssignNameBleDevice may be called twice
                            // in one pass because the second condition calls it again.
                            if (!BLEComModel.FindAssignNameBleDevice(mTargetDeviceName) &&
                                UIModel.bleDeviceListDialog.IsShowing &&
                                UIModel.bleDeviceListDialog.GetListName().Count == 0)
                            {
                                string text = this.mActivity.Resources.GetString(Resource.String.str_scan);
                                if (!string.IsNullOrEmpty(text))
                                {
                                    UIModel.bleDeviceListDialog.Clear();
                                    UIModel.bleDeviceListDialog.SetTitle(text);
                                }
                            }
                            else if (BLEComModel.FindAssignNameBleDevice(mTargetDeviceName) &&
                                UIModel.bleDeviceListDialog.IsShowing &&
                                UIModel.bleDeviceListDialog.GetListName().Count > 0)
                            {
                                // The target is found and the list has entries, so the title is
                                // set again to its current value.
                                String text = UIModel.bleDeviceListDialog.GetCurrentTitle();
                                UIModel.bleDeviceListDialog.SetTitle(text);
                            }
                        }
                        else
                        {
                            // The progress dialog closes when the hardware reports OK or when the
                            // dialog is showing. Both alert dialogs are closed on every connected
                            // idle pass.
                            if (DataModel.HardwareStatus ||
                                UIModel.Instance.IsProgressDialogShow)
                                UIModel.Instance.CloseProgressDialog();
                            UIModel.Instance.CloseRescanAlertDialog();
                            UIModel.Instance.CloseReconnectAlertDialog();
                        }
                        break;
                    }
                // Reloads the saved devices, then scans for 10000 ms when none is saved and 5000
                // ms otherwise.
                case StateMachineStatus.ScanBleDevices:
                    {
                        ret = -1;
                        IsCommunicationInited = false;
                        Status = StateMachineStatus.ScanBleDevices;
                        // Get BLE device stored in SharedPreferences
                        this.mRecordBleDevices = Utility.GetSharedPreferences_BLEs(this.mActivity);
                        Thread.Sleep(10);
                        if(mRecordBleDevices == null || mRecordBleDevices.Count == 0)
                            BLEComModel.SetScanTimeout(10000);
                        else
                            BLEComModel.SetScanTimeout(5000);
                        ret = BLEComModel.ComProcess(CommMode.Scan_BLE_Devices);
                        // IsDeviceInit is set only when the scan returns a positive count.
                        if (ret>0)
                        {
                            IsDeviceInit = true;
                            Status = StateMachineStatus.Connect_VelraRa_Device;
                            Thread.Sleep(100);
                        }
                        // Connect_VelraRa_Device is queued whatever the scan returned. A scan that
                        // found nothing is handled by the connect timeout.
                        Status = StateMachineStatus.Connect_VelraRa_Device;
                        Enqueue(Status);
                        break;
                    }
                // Retries connecting until ComProcess succeeds or connectTimer passes
                // connectTimeout (5000 ms).
                case StateMachineStatus.Connect_VelraRa_Device:
                    {
                        if (!connectTimer.IsRunning)
                            connectTimer.Start();
                        // On timeout the queue is cleared and the timer reset. The device list
                        // then opens and a fresh scan starts after a 300 ms pause.
                        if (connectTimer.ElapsedMilliseconds > connectTimeout)
                        {
                            RemoveAllMessage();
                            connectTimer.Reset();
                            connectTimer.Stop();
                            UIModel.Instance.CloseProgressDialog();
                            BLEComModel.StopScan();
                            BLEComModel.ClearBluetoothDevices();
                            UIModel.Instance.ShowBleDeviceListDialog(true);
                            Thread.Sleep(300);
                            BLEComModel.StartScan();
                            // Returns without queuing anything, so the next calls see NoStatus
                            // until a user choice or callback queues new work.
                            return;
                        }
                        Status = StateMachineStatus.Connect_VelraRa_Device;
                        ret = BLEComModel.ComProcess(CommMode.Connect_VelraRa_Device);
                        // An already connected link counts as success even if this ComProcess call
                        // did not return a positive value.
                        if (ret > 0 || BLEComModel.IsConnected)
                        {
                            UIModel.SetProgerssDialogMessage(this.mContext.Resources.GetString(Resource.String.str_dashboard_init));
                            Status = StateMachineStatus.Detect_And_Init_VelraRa_Device_Communication;
                            connectTimer.Reset();
                            connectTimer.Stop();
                            Thread.Sleep(100);
                        }
                        else
                        {
                            // On failure it waits 500 ms before re-queuing. With the 5000 ms limit
                            // that allows roughly ten attempts, fewer when ComProcess itself takes
                            // time.
                            Thread.Sleep(500);
                        }
                        Enqueue(Status);
                        break;
                    }
                // Repeats the init exchange until it succeeds. There is no retry limit or timeout
                // in this branch.
                case StateMachineStatus.Detect_And_Init_VelraRa_Device_Communication:
                    {
                        Status = StateMachineStatus.Detect_And_Init_VelraRa_Device_Communication;
                        ret = BLEComModel.ComProcess(CommMode.Detect_And_Init_VelraRa_Device_Communication);
                        if (ret > 0)
                        {
                            IsCommunicationInited = true;
                            // Clears the queue before queuing LiveDataForMelsazo, so messages
                            // queued during connection, such as duplicates from
                            // BLEConnectedMethod, are discarded.
                            RemoveAllMessage();
                            Status = StateMachineStatus.LiveDataForMelsazo;
                        }
                        else
                        {
                            Status = StateMachineStatus.Detect_And_Init_VelraRa_Device_Communication;
                        }
                        Enqueue(Status);
                        break;
                    }
                // When ECU discovery succeeds, it skips GetVIN if InfoValue already decodes to a
                // 17-character alphanumeric string. On failure it falls back to communication
                // init.
                case StateMachineStatus.FindingVehicleOBD_ECU:
                    {
                        Status = StateMachineStatus.FindingVehicleOBD_ECU;
                        ret = BLEComModel.ComProcess(CommMode.FindingVehicleOBD_ECU);
                        if (ret > 0)
                        {
                            if (BLEComModel.InfoValue != null)
                            {
                                string sInfoValue = Encoding.Default.GetString(BLEComModel.InfoValue);
                                // For example, a 17-character string of letters and digits passes
                                // to LiveDataForMelsazo. A 16-character reply, or one with a dash,
                                // goes to GetVIN.
                                if (sInfoValue.Length == 17 && IsNatural_Number(sInfoValue))
                                    Status = StateMachineStatus.LiveDataForMelsazo;
                                else
                                    Status = StateMachineStatus.GetVIN;
                            }
                            else
                            {
                                Status = StateMachineStatus.GetVIN;
                            }
                        }
                        else
                        {
                            Status = StateMachineStatus.Detect_And_Init_VelraRa_Device_Communication;
                        }
                        Enqueue(Status);
                        break;
                    }
                // Requests the VIN with a 15-response setting command. A result of exactly 17 is
                // treated as a complete VIN reply.
                case StateMachineStatus.GetVIN:
                    {
                        Status = StateMachineStatus.GetVIN;
                        BLEComModel.SettingCmd(VdiCommand.GetVINCmd);
                        ret = BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_15);
                        // Other positive results leave Status as GetVIN, so the request is
                        // re-queued. Zero or negative results fall back to communication init.
                        if (ret == 17)
                        {
                            string vin = Encoding.Default.GetString(BLEComModel.InfoValue);
                            // DecodeVIN runs only for a 17-character alphanumeric string, but the
                            // next steps are chosen the same way either way.
                            if (vin.Length == 17 && IsNatural_Number(vin))
                            {
                                mDataModel.DecodeVIN(vin);
                            }
                            // Shows the received VIN as a toast on the UI thread, only when
                            // MainActivity.DEBUG is set.
                            mActivity.RunOnUiThread(() =>
                            {
                                if (MainActivity.DEBUG)
                                {
                                    Toast.MakeText(this.mActivity.ApplicationContext, vin, ToastLength.Short).Show();
                                }
                            });
                            // If no ECU live-data IDs are known yet, it reads them first.
                            // Otherwise it goes straight to live data.
                            if (mDataModel.AllEcuLvIds.Count <= 0)
                            {
                                Status = StateMachineStatus.ReadAllECU_LvID;
                            }
                            else
                            {
                                Status = StateMachineStatus.LiveDataForMelsazo;
                            }
                        }
                        else if (ret <= 0)
                        {
                            Status = StateMachineStatus.Detect_And_Init_VelraRa_Device_Communication;
                        }
                        Enqueue(Status);
                        break;
                    }
                // Sends GetFuelConsumptionCmd. On success it converts InfoValue to fuel
                // consumption and queues NoStatus. On zero or negative results it falls back to
                // communication init.
                case StateMachineStatus.GetTestIC_TryCount:
                    {
                        Status = StateMachineStatus.GetTestIC_TryCount;
                        BLEComModel.SettingCmd(VdiCommand.GetFuelConsumptionCmd);
                        ret = BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_15);
                        if (ret > 0 )
                        {
                            mDataModel.ConvertInfoValue2FuelConsumption();
                            Status = StateMachineStatus.NoStatus;
                        }
                        else if (ret<=0)
                        {
                            Status = StateMachineStatus.Detect_And_Init_VelraRa_Device_Communication;
                        }
                        Enqueue(Status);
                        break;
                    }
                // Reads all ECU live-data IDs. A result of -1 returns to communication init, and
                // any other non-positive result retries this step.
                case StateMachineStatus.ReadAllECU_LvID:
                    {
                        Status = StateMachineStatus.ReadAllECU_LvID;
                        ret = BLEComModel.ComProcess(CommMode.ReadAllECU_LvID);
                        if (ret > 0)
                        {
                            mActivity.RunOnUiThread(() =>
                            {
                                if (MainActivity.DEBUG)
                                {
                                    Toast.MakeText(this.mActivity.ApplicationContext, "All Ecu Lv ID Count : "
                                        + mDataModel.AllEcuLvIds.Count.ToString(), ToastLength.Short).Show();
                                }
                            });
                            // The page-specific messages from AccordingPageContinueOperation are
                            // added before ReadAllDtc is queued. On the Readiness page that call
                            // clears the queue and adds ReadAllDtc itself, so ReadAllDtc ends up
                            // queued twice.
                            Status = StateMachineStatus.ReadAllDtc;
                            AccordingPageContinueOperation();
                            UIModel.Instance.CloseProgressDialog();
                        }
                        else if (ret == -1)
                        {
                            Status = StateMachineStatus.Detect_And_Init_VelraRa_Device_Communication;
                        }
                        Enqueue(Status);
                        break;
                    }
                // Reads the gesture value once and queues nothing, so this runs only when a caller
                // sends it.
                case StateMachineStatus.ReadGesture:
                    {
                        BLEComModel.ReadGestureValue();
                        break;
                    }
                // Delegates to LiveDataForMelsazo, which queues its own follow-up.
                case StateMachineStatus.LiveDataForMelsazo:
                    {
                        LiveDataForMelsazo();
                        break;
                    }
                #region Not Used But Not Delete
                // Each of these three branches retries its status until ComProcess returns a
                // positive value, then queues NoStatus.
                case StateMachineStatus.LiveData:
                    {
                        Status = StateMachineStatus.LiveData;
                        ret = BLEComModel.ComProcess(CommMode.LiveData);
                        if (ret > 0)
                        {
                            Status = StateMachineStatus.NoStatus;
                        }
                        Enqueue(Status);
                        break;
                    }
                case StateMachineStatus.GestureTrigger:
                    {
                        Status = StateMachineStatus.GestureTrigger;
                        ret = BLEComModel.ComProcess(CommMode.Gesture_Trigger_LaserTest);
                        if (ret > 0)
                        {
                            Status = StateMachineStatus.NoStatus;
                        }
                        Enqueue(Status);
                        break;
                    }
                case StateMachineStatus.ReadAllDtc:
                    {
                        Status = StateMachineStatus.ReadAllDtc;
                        ret = BLEComModel.ComProcess(CommMode.ReadAllDtc);
                        if (ret > 0)
                        {
                            Status = StateMachineStatus.NoStatus;
                        }
                        Enqueue(Status);
                        break;
                    }
                #endregion
                #region No Need
                case StateMachineStatus.ReadMemory_FrontComfortableCompressExtend:
                    {
                        break;
                    }
                #endregion No Need End
                // Sends the clear-fuel write once. No follow-up is queued either way.
                case StateMachineStatus.WriteMemory_ClearFuel:
                    {
                        ret = -1;
                        Status = StateMachineStatus.WriteMemory_ClearFuel;
                        // Clear Fuel
                        BLEComModel.SettingCmd(VdiCommand.WriteMemory_ClearFuel);
                        ret = BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_17);
                        if (ret > 0)
                        {
                            Status = StateMachineStatus.NoStatus;
                        }
                        break;
                    }
                // This year-setting branch and the next one retry until ComProcess succeeds and
                // SettingResultValue is true, then queue NoStatus. ReadAllMemorySettingData
                // chooses between them.
                case StateMachineStatus.SettingMelsazoAbsorberYearBefore2014:
                    {
                        Status = StateMachineStatus.SettingMelsazoAbsorberYearBefore2014;
                        BLEComModel.SettingCmd(VdiCommand.SettingMelsazoAbsorberYearBefore2014);
                        if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_14) > 0)
                        {
                            if (BLEComModel.SettingResultValue == true)
                            {
                                Status = StateMachineStatus.NoStatus;
                            }
                        }
                        Enqueue(Status);
                        break;
                    }
                case StateMachineStatus.SettingMelsazoAbsorberYearAfter2015:
                    {
                        Status = StateMachineStatus.SettingMelsazoAbsorberYearAfter2015;
                        BLEComModel.SettingCmd(VdiCommand.SettingMelsazoAbsorberYearAfter2015);
                        if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_14) > 0)
                        {
                            if (BLEComModel.SettingResultValue == true)
                            {
                                Status = StateMachineStatus.NoStatus;
                            }
                        }
                        Enqueue(Status);
                        break;
                    }
                case StateMachineStatus.sendSwitchAbsorberMode:
                    {
                        BLEComModel.ComProcess(CommMode.SetAbsorberMode);
                        break;
                    }
                // On an accepted setting it moves to StartTrParamCalc. Otherwise the same setting
                // is retried. Setting_0_400_ON below follows the same pattern.
                case StateMachineStatus.Setting_0_100_ON:
                    {
                        Status = StateMachineStatus.Setting_0_100_ON;
                        BLEComModel.SettingCmd(VdiCommand.Setting0_100_ON);
                        if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_14) > 0)
                        {
                            if (BLEComModel.SettingResultValue == true)
                            {
                                Status = StateMachineStatus.StartTrParamCalc;
                            }
                        }
                        Enqueue(Status);
                        // Set after queuing and on every pass, so a retried attempt keeps the
                        // value 1.
                        useLogDataName = 1;
                        break;
                    }
                // Turning the mode off retries until the device confirms, then queues NoStatus.
                // Setting_0_400_OFF below behaves the same.
                case StateMachineStatus.Setting_0_100_OFF:
                    {
                        Status = StateMachineStatus.Setting_0_100_OFF;
                        BLEComModel.SettingCmd(VdiCommand.Setting0_100_OFF);
                        if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_14) > 0)
                        {
                            if (BLEComModel.SettingResultValue == true)
                            {
                                Status = StateMachineStatus.NoStatus;
                            }
                        }
                        Enqueue(Status);
                        break;
                    }
                case StateMachineStatus.Setting_0_400_ON:
                    {
                        Status = StateMachineStatus.Setting_0_400_ON;
                        BLEComModel.SettingCmd(VdiCommand.Setting0_400_ON);
                        if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_14) > 0)
                        {
                            if (BLEComModel.SettingResultValue == true)
                                Status = StateMachineStatus.StartTrParamCalc;
                        }
                        Enqueue(Status);
                        useLogDataName = 2;
                        break;
                    }
                case StateMachineStatus.Setting_0_400_OFF:
                    {
                        Status = StateMachineStatus.Setting_0_400_OFF;
                        BLEComModel.SettingCmd(VdiCommand.Setting0_400_OFF);
                        if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_14) > 0)
                        {
                            if (BLEComModel.SettingResultValue == true)
                                Status = StateMachineStatus.NoStatus;
                        }
                        Enqueue(Status);
                        break;
                    }
                // Sends the start command as arbitrary data. Any positive result queues NoStatus;
                // otherwise the command is retried.
                case StateMachineStatus.StartTrParamCalc:
                    {
                        Status = StateMachineStatus.StartTrParamCalc;
                        BLEComModel.SettingCmd(VdiCommand.StartSpeedTimeCalcCmd);
                        if (BLEComModel.ComProcess(CommMode.VDI_Transfer_AnyData) > 0)
                            Status = StateMachineStatus.NoStatus;
                        Enqueue(Status);
                        break;
                    }
                // Clears DTCs, retrying until ComProcess succeeds and the device confirms with
                // SettingResultValue.
                case StateMachineStatus.ClearDtc:
                    {
                        Status = StateMachineStatus.ClearDtc;
                        BLEComModel.SettingCmd(VdiCommand.ClearDtcCmd);
                        if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_14) > 0)
                        {
                            if (BLEComModel.SettingResultValue == true)
                            {
                                Status = StateMachineStatus.NoStatus;
                            }
                        }
                            Enqueue(Status);
                        break;
                    }
                // A positive result ends the branch without queuing anything and resets the error
                // count. A result of -100 while connected is retried until two errors have been
                // counted, then the branch stops. Any other result is retried without counting.
                case StateMachineStatus.TestPresentTenTimes:
                    {
                        Status = StateMachineStatus.TestPresentTenTimes;
                        ret = BLEComModel.ComProcess(CommMode.TestPresentTenTimes);
                        if (ret > 0)
                        {
                            testPresentErrorCount = 0;
                            Status = StateMachineStatus.NoStatus;
                            break;
                        }
                        else if (ret == -100)
                        {
                            // Trace while connected: a first -100 makes the count 1, a second
                            // makes it 2, and a third sees 2, resets to 0 and stops. While
                            // disconnected the count keeps rising and the step keeps retrying.
                            if (BLEComModel.IsConnected == true && testPresentErrorCount >= 2)
                            {
                                testPresentErrorCount = 0;
                                break;
                            }
                            else
                                testPresentErrorCount++;
                        }
                        Enqueue(Status);
                        break;
                    }
                // Each WriteMemory branch takes one stored front or rear absorber value for a mode
                // and writes it to its memory ID through WriteMemoryForSettingOfStateMachine. The
                // result goes only into ret, and nothing is queued.
                case StateMachineStatus.WriteMemory_FrontComfortCompress:
                    {
                        Status = StateMachineStatus.WriteMemory_FrontComfortCompress;
                        // The setting's integer value is converted to float because the write
                        // command map stores float values.
                        int writeValue = mDataModel.GetFrontAbsorberSetting(AbsorberMode.comfortable).CompressValue;
                        ret = WriteMemoryForSettingOfStateMachine(
                            Status, (int)ReadWriteMemoryID.ReadWriteMemory_FrontComfortableCompress, (float)writeValue);
                        break;
                    }
                case StateMachineStatus.WriteMemory_FrontComfortExtend:
                    {
                        Status = StateMachineStatus.WriteMemory_FrontComfortExtend;
                        int writeValue = mDataModel.GetFrontAbsorberSetting(AbsorberMode.comfortable).ExtendValue;
                        ret = WriteMemoryForSettingOfStateMachine(
                            Status, (int)ReadWriteMemoryID.ReadWriteMemory_FrontComfortableExtend, (float)writeValue);
                        break;
                    }
                case StateMachineStatus.WriteMemory_FrontNormalCompress:
                    {
                        Status = StateMachineStatus.WriteMemory_FrontNormalCompress;
                        int writeValue = mDataModel.GetFrontAbsorberSetting(AbsorberMode.normal).CompressValue;
                        ret = WriteMemoryForSettingOfStateMachine(
                            Status, (int)ReadWriteMemoryID.ReadWriteMemory_FrontNormalCompress, (float)writeValue);
                        break;
                    }
                case StateMachineStatus.WriteMemory_FrontNormalExtend:
                    {
                        writeMemoryKeyValues.Clear();
                        Status = StateMachineStatus.WriteMemory_FrontNormalExtend;
                        int writeValue = mDataModel.GetFrontAbsorberSetting(AbsorberMode.normal).ExtendValue;
                        ret = WriteMemoryForSettingOfStateMachine(
                            Status, (int)ReadWriteMemoryID.ReadWriteMemory_FrontNormalExtend, (float)writeValue);
                        break;
                    }
                case StateMachineStatus.WriteMemory_FrontSportCompress:
                    {
                        writeMemoryKeyValues.Clear();
                        Status = StateMachineStatus.WriteMemory_FrontSportCompress;
                        int writeValue = mDataModel.GetFrontAbsorberSetting(AbsorberMode.sport).CompressValue;
                        ret = WriteMemoryForSettingOfStateMachine(
                            Status, (int)ReadWriteMemoryID.ReadWriteMemory_FrontSportCompress, (float)writeValue);
                        break;
                    }
                case StateMachineStatus.WriteMemory_FrontSportExtend:
                    {
                        writeMemoryKeyValues.Clear();
                        Status = StateMachineStatus.WriteMemory_FrontSportExtend;
                        int writeValue = mDataModel.GetFrontAbsorberSetting(AbsorberMode.sport).ExtendValue;
                        ret = WriteMemoryForSettingOfStateMachine(
                            Status, (int)ReadWriteMemoryID.ReadWriteMemory_FrontSportExtend, (float)writeValue);
                        break;
                    }
                case StateMachineStatus.WriteMemory_RearComfortCompress:
                    {
                        writeMemoryKeyValues.Clear();
                        Status = StateMachineStatus.WriteMemory_RearComfortCompress;
                        int writeValue = mDataModel.GetRearAbsorberSetting(AbsorberMode.comfortable).CompressValue;
                        ret = WriteMemoryForSettingOfStateMachine(
                            Status, (int)ReadWriteMemoryID.ReadWriteMemory_RearComfortableCompress, (float)writeValue);
                        break;
                    }
                case StateMachineStatus.WriteMemory_RearComfortExtend:
                    {
                        writeMemoryKeyValues.Clear();
                        Status = StateMachineStatus.WriteMemory_RearComfortExtend;
                        int writeValue = mDataModel.GetRearAbsorberSetting(AbsorberMode.comfortable).ExtendValue;
                        ret = WriteMemoryForSettingOfStateMachine(
                            Status, (int)ReadWriteMemoryID.ReadWriteMemory_RearComfortableExtend, (float)writeValue);
                        break;
                    }
                case StateMachineStatus.WriteMemory_RearNormalCompress:
                    {
                        writeMemoryKeyValues.Clear();
                        Status = StateMachineStatus.WriteMemory_RearNormalCompress;
                        int writeValue = mDataModel.GetRearAbsorberSetting(AbsorberMode.normal).CompressValue;
                        ret = WriteMemoryForSettingOfStateMachine(
                            Status, (int)ReadWriteMemoryID.ReadWriteMemory_RearNormalCompress, (float)writeValue);
                        break;
                    }
                case StateMachineStatus.WriteMemory_RearNormalExtend:
                    {
                        writeMemoryKeyValues.Clear();
                        Status = StateMachineStatus.WriteMemory_RearNormalExtend;
                        int writeValue = mDataModel.GetRearAbsorberSetting(AbsorberMode.normal).ExtendValue;
                        ret = WriteMemoryForSettingOfStateMachine(
                            Status, (int)ReadWriteMemoryID.ReadWriteMemory_RearNormalExtend, (float)writeValue);
                        break;
                    }
                case StateMachineStatus.WriteMemory_RearSportCompress:
                    {
                        writeMemoryKeyValues.Clear();
                        Status = StateMachineStatus.WriteMemory_RearSportCompress;
                        int writeValue = mDataModel.GetRearAbsorberSetting(AbsorberMode.sport).CompressValue;
                        ret = WriteMemoryForSettingOfStateMachine(
                            Status, (int)ReadWriteMemoryID.ReadWriteMemory_RearSportCompress, (float)writeValue);
                        break;
                    }
                case StateMachineStatus.WriteMemory_RearSportExtend:
                    {
                        writeMemoryKeyValues.Clear();
                        Status = StateMachineStatus.WriteMemory_RearSportExtend;
                        int writeValue = mDataModel.GetRearAbsorberSetting(AbsorberMode.sport).ExtendValue;
                        ret = WriteMemoryForSettingOfStateMachine(
                            Status, (int)ReadWriteMemoryID.ReadWriteMemory_RearSportExtend, (float)writeValue);
                        break;
                    }
                // Runs a 16-response setting exchange. Whatever the result, nothing is queued.
                case StateMachineStatus.WRTE_LOCAL_ALL_CONFIG_DATA:
                    {
                        Status = StateMachineStatus.WRTE_LOCAL_ALL_CONFIG_DATA;
                        ret = BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_16);
                        if (ret > 0)
                            Status = StateMachineStatus.NoStatus;
                        break;
                    }
                // These ReadMemory branches only set ret to -1. The actual reads happen together
                // in Communication_ReadMemory_For_Setting_Method.
                case StateMachineStatus.ReadMemory_FrontComfortExtend:
                    {
                        ret = -1;
                        break;
                    }
                case StateMachineStatus.ReadMemory_FrontComfortCompress:
                    {
                        ret = -1;
                        break;
                    }
                case StateMachineStatus.ReadMemory_FrontNormalExtend:
                    {
                        ret = -1;
                        break;
                    }
                case StateMachineStatus.ReadMemory_FrontNormalCompress:
                    {
                        ret = -1;
                        break;
                    }
                case StateMachineStatus.ReadMemory_FrontSportExtend:
                    {
                        ret = -1;
                        break;
                    }
                case StateMachineStatus.ReadMemory_FrontSportCompress:
                    {
                        ret = -1;
                        break;
                    }
                case StateMachineStatus.ReadMemory_RearComfortExtend:
                    {
                        ret = -1;
                        break;
                    }
                case StateMachineStatus.ReadMemory_RearComfortCompress:
                    {
                        ret = -1;
                        break;
                    }
                case StateMachineStatus.ReadMemory_RearNormalExtend:
                    {
                        ret = -1;
                        break;
                    }
                case StateMachineStatus.ReadMemory_RearNormalCompress:
                    {
                        ret = -1;
                        break;
                    }
                case StateMachineStatus.ReadMemory_RearSportExtend:
                    {
                        ret = -1;
                        break;
                    }
                case StateMachineStatus.ReadMemory_RearSportCompress:
                    {
                        ret = -1;
                        break;
                    }
                #region
                // Reads all twelve absorber settings. If any read fails, Status stays
                // ReadAllMemorySettingData and the whole read is retried.
                case StateMachineStatus.ReadAllMemorySettingData:
                    {
                        Status = StateMachineStatus.ReadAllMemorySettingData;
                        if (Communication_ReadMemory_For_Setting_Method())
                        {
                            Status = StateMachineStatus.NoStatus;
                            var melsazoSharedPreferencesDatas = Utility.GetMelsazoSharedPreferencesDatas(mActivity);
                            if (melsazoSharedPreferencesDatas == null)
                            {
                                // Without saved preferences it returns before queuing anything, so
                                // the queue stays as it is.
                                return;
                            }

                            string deviceName = DataModel.BleDeviceInfo.DeviceName;
                            MelsazoSharedPreferencesData melsazoSharedPreferencesData = null;
                            if (!string.IsNullOrEmpty(deviceName))
                            {
                                // SingleOrDefault throws when two records share the device name.
                                // The catch leaves the record null, so NoStatus is queued.
                                try
                                {
                                    melsazoSharedPreferencesData = melsazoSharedPreferencesDatas
                                                                    .Where(o => deviceName.Equals(o.RegisterBleDeviceName)).SingleOrDefault();
                                }
                                catch (Exception)
                                {

                                }
                            }

                            if (melsazoSharedPreferencesData != null)
                            {
                                var melsazoVehicleType = melsazoSharedPreferencesData.RegisterVehicle;
                                // The listed vehicle types always use the before-2014 setting.
                                // Other types choose by the stored absorber manufacture year.
                                switch (melsazoVehicleType)
                                {
                                    case MelsazoVehicleType.POWER_80:
                                    case MelsazoVehicleType.SURPASS_500:
                                    case MelsazoVehicleType.SURPASS_900:
                                    case MelsazoVehicleType.MasterSE:
                                    case MelsazoVehicleType.POWER_80Plus:
                                    case MelsazoVehicleType.Surpass800VNⅡ:
                                    case MelsazoVehicleType.SUPREMEⅴ8:
                                        Status = StateMachineStatus.SettingMelsazoAbsorberYearBefore2014;
                                        break;
                                    case MelsazoVehicleType.UnknownVehicle:
                                    case MelsazoVehicleType.GenericOBDProtocol:
                                    default:
                                        // A year value matching neither case leaves Status at
                                        // NoStatus.
                                        switch (melsazoSharedPreferencesData.AbsorberManufactureYear)
                                        {
                                            case MelsazoAbsorberManufactureYear.BEFORE_2014:
                                                Status = StateMachineStatus.SettingMelsazoAbsorberYearBefore2014;
                                                break;
                                            case MelsazoAbsorberManufactureYear.FROM_2015_ON:
                                                Status = StateMachineStatus.SettingMelsazoAbsorberYearAfter2015;
                                                break;
                                        }
                                        break;
                                }
                            }
                        }
                        // Queues the chosen year setting, or NoStatus when no record or year
                        // matched, or the retry after a failed read.
                        Enqueue(Status);
                        break;
                    }
                // These statuses are accepted but do nothing, and they queue no follow-up.
                case StateMachineStatus.Read_Local_All_Config_Data:
                    {
                        break;
                    }
                #endregion
                #region Gesture Refraction Calibration
                case StateMachineStatus.Setting_Gesture_Ref_Cali:
                    {
                        break;
                    }
                case StateMachineStatus.Setting_Gesture_Ref_Cali_Readback:
                    {
                        break;
                    }
                case StateMachineStatus.Read_Gesture_NearLimitValue:
                    {
                        break;
                    }
                case StateMachineStatus.Read_Gesture_FarLimitValue:
                    {
                        break;
                    }
                #endregion
                default:
                    break;
            }
        }
        /// <summary>
        /// Subscribes the device to a fixed list of nine front and rear absorber live-data IDs. On
        /// success it moves on to reading the memory settings.
        /// </summary>
        private void LiveDataForMelsazo()
        {
            // While disconnected it clears the queue and re-queues itself, so every later call
            // checks the connection again until a reconnect succeeds.
            if (!BLEComModel.IsConnected)
            {
                RemoveAllMessage();
                Status = StateMachineStatus.LiveDataForMelsazo;
                Enqueue(Status);
                return;
            }
            Status = StateMachineStatus.LiveDataForMelsazo;
            // If the data model or its ECU ID list is missing, it re-queues itself and tries again
            // next call.
            if (mDataModel == null)
            {
                Enqueue(Status);
                return;
            }
            if (mDataModel.AllEcuLvIds == null)
            {
                Enqueue(Status);
                return;
            }
            // IDs for the front and rear compression and extension values, plus the front damping
            // mode.
            List<int> LvIds = new List<int>
            {
                (int)ECU_LV_ID.ECU_LV_Front_Left_Com,
                (int)ECU_LV_ID.ECU_LV_Front_Right_Com,
                (int)ECU_LV_ID.ECU_LV_Front_Left_Ext,
                (int)ECU_LV_ID.ECU_LV_Front_Right_Ext,
                (int)ECU_LV_ID.ECU_LV_FrontDampingMode,
                (int)ECU_LV_ID.ECU_LV_Rear_Left_Com,
                (int)ECU_LV_ID.ECU_LV_Rear_Right_Com,
                (int)ECU_LV_ID.ECU_LV_Rear_Left_Ext,
                (int)ECU_LV_ID.ECU_LV_Rear_Right_Ext
            };
            // Each List<int> group that ChunkBy(10) yields is sent as its own command.
            foreach (List<int> write2ECU in LvIds.ChunkBy(10))
            {
                int ret;
                // The stream's capacity argument is only a starting size. Each ID written as a
                // short takes two bytes, so nine IDs produce 18 bytes.
                using (var writeBytes = new MemoryStream(write2ECU.Count))
                using (var writeWriter = new ByteBufferWriter(writeBytes))
                {
                    foreach (int ecuLvId in write2ECU)
                    {
                        writeWriter.Write((short)ecuLvId);
                    }
                    BLEComModel.SettingCmd(writeBytes.ToArray());
                }
                ret = BLEComModel.ComProcess(CommMode.VDI_Transfer_AnyData);
                // A result of -1 returns to communication init. Any other non-positive result
                // keeps LiveDataForMelsazo and repeats the subscription.
                if (ret > 0)
                    Status = StateMachineStatus.ReadAllMemorySettingData;
                else if (ret == -1)
                    Status = StateMachineStatus.Detect_And_Init_VelraRa_Device_Communication;
                // Queued once per group, so several groups would queue several follow-ups.
                Enqueue(Status);
            }
        }
        /// <summary>
        /// Chooses live-data IDs by the current page. Duplicates are skipped with Contains checks,
        /// and on success NoStatus is queued rather than ReadAllMemorySettingData.
        /// </summary>
        private void LiveDataProcessForIPE()
        {
            if (!BLEComModel.IsConnected)
            {
                RemoveAllMessage();
                Status = StateMachineStatus.LiveDataForMelsazo;
                Enqueue(Status);
                return;
            }
            Status = StateMachineStatus.LiveDataForMelsazo;

            if (mDataModel == null)
            {
                Enqueue(Status);
                return;
            }
            if (mDataModel.AllEcuLvIds == null)
            {
                Enqueue(Status);
                return;
            }
            List<int> LvIds = new List<int>();
            // Pages without IDs here, such as MainPage, Menu and BeforeRun, leave LvIds empty.
            switch (UIModel.CurrentPage)
            {
                case Page.Engine:
                    if (!LvIds.Contains(2))
                        LvIds.Add(2);
                    break;
                case Page.Readiness:
                    {
                        // On the Readiness page every ID in AllReadinessIDValues is added once, in
                        // dictionary value order.
                        foreach (int value in mDataModel.AllReadinessIDValues.Values)
                        {
                            if (!LvIds.Contains(value))
                                LvIds.Add(value);
                        }
                        break;
                    }
                case Page.Others:
                    {
                        LvIds.Clear();
                        if (!LvIds.Contains(3900))
                            LvIds.Add(3900);

                        if (!LvIds.Contains(3901))
                            LvIds.Add(3901);

                        if (!LvIds.Contains(3904))
                            LvIds.Add(3904);
                        break;
                    }
                case Page.Functional_Test:
                    {
                        LvIds.Clear();
                        if (!LvIds.Contains(30))
                            LvIds.Add(30);
                        break;
                    }
                case Page.MainPage:
                    break;
                case Page.Menu:
                    break;
                case Page.BeforeRun:
                    break;
            }
            foreach (List<int> write2ECU in LvIds.ChunkBy(10))
            {
                int ret;
                using (var writeBytes = new MemoryStream(write2ECU.Count))
                using (var writeWriter = new ByteBufferWriter(writeBytes))
                {
                    foreach (int ecuLvId in write2ECU)
                    {
                        writeWriter.Write((short)ecuLvId);
                    }
                    BLEComModel.SettingCmd(writeBytes.ToArray());
                }
                ret = BLEComModel.ComProcess(CommMode.VDI_Transfer_AnyData);
                if (ret > 0)
                    Status = StateMachineStatus.NoStatus;
                else if (ret == -1)
                    Status = StateMachineStatus.Detect_And_Init_VelraRa_Device_Communication;
                Enqueue(Status);
            }
        }
        #endregion
        #region Functional testings and Before Run Settings
        /// <summary>
        /// Waits for Bluetooth to be on, then either starts a scan for the user to choose from or
        /// queues ScanBleDevices to reconnect to saved devices.
        /// </summary>
        public override void SettingPreCondition()
        {
            // enable BT
            if (!BLEComModel.IsBtEnabled)
            {
                UIModel.SetProgerssDialogMessage(
                    this.mContext.Resources.GetString(Resource.String.str_check_bt_switch_on));
                UIModel.ShowCheckBTSwitchAlertDialog();
                // Blocks the calling thread, polling every 1 ms until Bluetooth is enabled. The
                // extra 3000 ms wait follows before connecting.
                while (!BLEComModel.IsBtEnabled)
                {
                    Thread.Sleep(1);
                }
                Thread.Sleep(3000);
                var tempStr = this.mContext.Resources.GetString(Resource.String.str_connect) + this.StoredBleDeviceName + "...";
                UIModel.SetProgerssDialogMessage(tempStr);
            }

            if (this.IsUsingChoiceMultipleDeviceMode)
            {
                // With no saved devices it only starts a scan, so the user can pick from the
                // device list. Nothing is queued in that case.
                if (this.mRecordBleDevices == null || this.mRecordBleDevices.Count == 0)
                    BLEComModel.StartScan();
                else
                {
                    if (this.UseCommunicationMode)
                        UIModel.ShowProgressDialog();
                }
            }
            else
            {
                if (this.UseCommunicationMode)
                    UIModel.ShowProgressDialog();
            }
            if (this.IsUsingChoiceMultipleDeviceMode)
            {
                // With saved devices their names are bound to the communication model, and
                // ScanBleDevices is queued to find and connect one of them.
                if (this.mRecordBleDevices != null && this.mRecordBleDevices.Count >= 1)
                {
                    BLEComModel.BindDeviceNames(this.mRecordBleDevices);
                    var tempStr = this.mContext.Resources.GetString(Resource.String.str_connect) +
                        this.StoredBleDeviceName + "...";
                    UIModel.SetProgerssDialogMessage(tempStr);
                    Status = StateMachineStatus.ScanBleDevices;
                    Enqueue(Status);
                }
            }
            else
            {
                var tempStr = this.mContext.Resources.GetString(Resource.String.str_connect) +
                        this.StoredBleDeviceName + "...";
                UIModel.SetProgerssDialogMessage(tempStr);
                Status = StateMachineStatus.ScanBleDevices;
                Enqueue(Status);
            }
        }
        #endregion
        #region GestureSimulation and App Path Saver
        /// <summary>
        /// Advances the state machine by one message when communication mode is on. It then
        /// requests any device information (firmware, software, serial) that is still null. Every
        /// exception is caught and discarded, so a failing step simply runs again on a later call.
        /// </summary>
        public override void DoSomething()
        {
            try
            {
                if (UseCommunicationMode)
                    this.StateMachineProcess();
                // Each device-information read is requested only while its value is null, so
                // repeated calls stop asking once the data model has filled it.
                if (mDataModel != null)
                {
                    if (mDataModel.DeviceInfo_FirmwareRevistion == null && BLEComModel != null)
                        BLEComModel.ReadFirmwareRevision();
                    if (mDataModel.DeviceInfo_SoftwareRevision == null && BLEComModel != null)
                        BLEComModel.ReadSoftwareRevision();
                    if (mDataModel.DeviceInfo_SerialNumber == null && BLEComModel != null)
                        BLEComModel.ReadSerialNumber();
                }
            }
            catch (Exception) {}
        }
        #endregion
        private void ShowThreadInfo(Java.Lang.Thread t)
        {
        }
        /// <summary>
        /// Counts the Java threads in the RUNNABLE state, using the threads listed as keys in
        /// Thread.AllStackTraces.
        /// </summary>
        private int ThreadCounts
        {
            get
            {                            
                // Getting the collection of stack traces...
                System.Collections.Generic.ICollection<Java.Lang.Thread> traces = Java.Lang.Thread.AllStackTraces.Keys;
                int threadsCount = 0;
                // Iterate on the threads
                foreach (Java.Lang.Thread t in traces)
                {
                    if (t.GetState() == Java.Lang.Thread.State.Runnable)
                    {
                        threadsCount++;
                    }
                }
                return threadsCount;
            }
        }
        /// <summary>
        /// Returns the current page's index in pages. For example, LiveData gives 4. Both a missing
        /// UIModel and a page not in the array give 0, the same as MainPage.
        /// </summary>
        private int GetCurrentPagePos()
        {
            if (UIModel == null)
                return 0;
            int pos = 0;
            Page currentPage = UIModel.CurrentPage;
            foreach (Page page in pages)
            {
                if (page.Equals(currentPage))
                    return pos;
                pos++;
            }
            return 0;
        }
        /// <summary>
        /// Despite its name, it accepts one or more ASCII letters or digits. For example, "AB12"
        /// passes, while "AB-12" and the empty string fail.
        /// </summary>
        public bool IsNatural_Number(string str)
        {
            if (reg1 == null)
                reg1 = new Regex("^[A-Za-z0-9]+$");
            return reg1.IsMatch(str);
        }
        /// <summary>
        /// Reads twelve stored absorber settings in a fixed order: front then rear, comfortable,
        /// normal and sport, each with extend before compress. There is a 10 ms pause between
        /// reads. It returns false at the first failed read and true only after all twelve succeed.
        /// </summary>
        private bool Communication_ReadMemory_For_Setting_Method()
        {
            Status = StateMachineStatus.ReadAllMemorySettingData;
            Thread.Sleep(10);
            BLEComModel.SettingCmd(VdiCommand.ReadMemory_FrontComfortableExtend);
            if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_17) > 0)
                mDataModel.GetFrontAbsorberSetting(AbsorberMode.comfortable);
            else
                return false;
            Thread.Sleep(10);
            BLEComModel.SettingCmd(VdiCommand.ReadMemory_FrontComfortableCompress);
            if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_17) > 0)
                mDataModel.GetFrontAbsorberSetting(AbsorberMode.comfortable);
            else
                return false;
            Thread.Sleep(10);
            BLEComModel.SettingCmd(VdiCommand.ReadMemory_FrontNormalExtend);
            if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_17) > 0)
                mDataModel.GetFrontAbsorberSetting(AbsorberMode.normal);
            else
                return false;
            Thread.Sleep(10);
            BLEComModel.SettingCmd(VdiCommand.ReadMemory_FrontNormalCompress);
            if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_17) > 0)
                mDataModel.GetFrontAbsorberSetting(AbsorberMode.normal);
            else
                return false;
            Thread.Sleep(10);
            BLEComModel.SettingCmd(VdiCommand.ReadMemory_FrontSportExtend);
            if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_17) > 0)
                mDataModel.GetFrontAbsorberSetting(AbsorberMode.sport);
            else
                return false;
            Thread.Sleep(10);
            BLEComModel.SettingCmd(VdiCommand.ReadMemory_FrontSportCompress);
            if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_17) > 0)
                mDataModel.GetFrontAbsorberSetting(AbsorberMode.sport);
            else
                return false;
            Thread.Sleep(10);
            BLEComModel.SettingCmd(VdiCommand.ReadMemory_RearComfortableExtend);
            if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_17) > 0)
                mDataModel.GetRearAbsorberSetting(AbsorberMode.comfortable);
            else
                return false;
            Thread.Sleep(10);
            BLEComModel.SettingCmd(VdiCommand.ReadMemory_RearComfortableCompress);
            if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_17) > 0)
                mDataModel.GetRearAbsorberSetting(AbsorberMode.comfortable);
            else
                return false;
            Thread.Sleep(10);
            BLEComModel.SettingCmd(VdiCommand.ReadMemory_RearNormalExtend);
            if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_17) > 0)
                mDataModel.GetRearAbsorberSetting(AbsorberMode.normal);
            else
                return false;
            Thread.Sleep(10);
            BLEComModel.SettingCmd(VdiCommand.ReadMemory_RearNormalCompress);
            if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_17) > 0)
                mDataModel.GetRearAbsorberSetting(AbsorberMode.normal);
            else
                return false;
            Thread.Sleep(10);
            BLEComModel.SettingCmd(VdiCommand.ReadMemory_RearSportExtend);
            if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_17) > 0)
                mDataModel.GetRearAbsorberSetting(AbsorberMode.sport);
            else
                return false;
            Thread.Sleep(10);
            BLEComModel.SettingCmd(VdiCommand.ReadMemory_RearSportCompress);
            if (BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_17) > 0)
                mDataModel.GetRearAbsorberSetting(AbsorberMode.sport);
            else
                return false;
            Thread.Sleep(10);
            return true;
        }
        /// <summary>
        /// Queues the follow-up work for the page being shown. It routes through Instance, and only
        /// the Readiness page clears the queue first.
        /// </summary>
        public void AccordingPageContinueOperation()
        {
            switch (UIModel.CurrentPage)
            {
                case Page.MainPage:
                    break;
                case Page.Menu:
                    break;
                case Page.DTC:
                    Instance.SendMessage(StateMachineStatus.GetTestIC_TryCount);
                    break;
                case Page.LiveData:
                    Instance.SendMessage(StateMachineStatus.LiveDataForMelsazo);
                    break;
                // Readiness clears the stored DTC values and the queue, then queues ReadAllDtc
                // followed by LiveDataForMelsazo.
                case Page.Readiness:
                    DataModel.ClearDtcValues();
                    Instance.RemoveAllMessage();
                    Instance.SendMessage(StateMachineStatus.ReadAllDtc);
                    Instance.SendMessage(StateMachineStatus.LiveDataForMelsazo);
                    break;
                case Page.Engine:
                    Instance.SendMessage(StateMachineStatus.LiveDataForMelsazo);
                    break;
                case Page.DTC92:
                    break;
                case Page.Settings:
                    break;
                case Page.Others:
                    Instance.SendMessage(StateMachineStatus.ReadAllMemorySettingData);
                    break;
                case Page.Functional_Test:
                    Instance.SendMessage(StateMachineStatus.LiveDataForMelsazo);
                    break;
                case Page.Gesture:
                    break;
                case Page.BeforeRun:
                    break;
                case Page.Vehicle_Identification_Number:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Force closing the app.
        /// </summary>
        public void CloseApp()
        {
            // Kills this process by its own pid. JavaSystem.Exit(10) is the next call in the
            // sequence.
            Process.KillProcess(Process.MyPid());
            JavaSystem.Exit(10);
        }
        /// <summary>
        /// Creates the IPE_DB folder under the external storage root if it is missing. Mkdirs also
        /// creates any missing parent folders.
        /// </summary>
        public void CreateDIR()
        {
            Java.IO.File file = new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/IPE_DB/");
            if (!file.Exists())
                file.Mkdirs();
        }
        /// <summary>
        /// Writes RawValues to fileName inside IPE_DB, replacing any previous contents.
        /// </summary>
        public void WriteLogBin(string fileName, byte[] RawValues)
        {
            using (Stream s = System.IO.File.OpenWrite
                            (Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/IPE_DB/" + fileName))
            {
                // File.OpenWrite does not truncate, so without this a shorter write would leave
                // the old file's trailing bytes behind.
                s.SetLength(0);
                s.Write(RawValues, 0, RawValues.Length);
                s.Close();
            }
        }
        /// <summary>
        /// Returns the DM value table held by DataModel's DmIcmDBHelper. It requires InitModels to
        /// have created the DataModel.
        /// </summary>
        public Dictionary<int, DmData> GetDmValues()
        {
            return DataModel.DmIcmDBHelper.DmValues;
        }
        /// <summary>
        /// Clears the shared map so exactly one memory ID and value pair is encoded. It then runs a
        /// 17-response write exchange and returns that result.
        /// </summary>
        private int WriteMemoryForSettingOfStateMachine(StateMachineStatus status, int readWriteMemoryID, float writeValue)
        {
            writeMemoryKeyValues.Clear();
            writeMemoryKeyValues.Add(readWriteMemoryID, writeValue);
            BLEComModel.SettingCmd(VdiCommand.SettingWriteMemoryCommand(writeMemoryKeyValues));
            return BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_17);
        }
        /// <summary>
        /// Same single-pair write as the method above, without the status argument.
        /// </summary>
        private int WriteMemoryForSetting(int readWriteMemoryID, float writeValue)
        {
            writeMemoryKeyValues.Clear();
            writeMemoryKeyValues.Add(readWriteMemoryID, writeValue);
            BLEComModel.SettingCmd(VdiCommand.SettingWriteMemoryCommand(writeMemoryKeyValues));
            return BLEComModel.ComProcess(CommMode.VDI_SETTING_RES_COUNT_17);
        }
        /// <summary>
        /// Shared scratch map for write commands. Every writer clears it before adding its one
        /// entry, so a value never carries over between writes.
        /// </summary>
        private LinkedHashMap<int, float> writeMemoryKeyValues = new LinkedHashMap<int, float>();
        /// <summary>
        /// Passing false turns off both communication and the multiple-device mode, stops scanning
        /// and the BLE link, and switches the UI to simulation. Passing true only sets the two
        /// flags.
        /// </summary>
        public void BLESwitch(bool sw)
        {
            IsUsingChoiceMultipleDeviceMode = sw;
            UseCommunicationMode = sw;
            if (!sw)
            {
                BLEComModel.StopScan();
                BLEComModel.Stop();
                UIModel.CloseProgressDialog();
                UIModel.SimUI();
            }
        }
        /// <summary>
        /// Returns without action if there is no BLE central or if the name or MAC is null or
        /// empty. Otherwise it closes the progress dialog and opens the menu fragment for that
        /// device on the UI thread.
        /// </summary>
        public void PassBleDeviceToFragment(string bleDeviceName, string bleMacAddress)
        {
            if (BLEComModel.mBLECentral == null)
                return;
            if (string.IsNullOrEmpty(bleDeviceName) || string.IsNullOrEmpty(bleMacAddress))
                return;
#pragma warning disable
            if (mActivity != null)
            {
                mActivity.RunOnUiThread
                    (() =>
                    {
                        UIModel.CloseProgressDialog();
                        MainActivity.Instance.ShowMenuFragment(bleMacAddress, bleDeviceName);
                    });
            }
#pragma warning restore
        }
    }
}
