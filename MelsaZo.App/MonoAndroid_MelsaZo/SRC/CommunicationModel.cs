/*
 * Drives a BLE vehicle-diagnostic link from one background task that wakes every 20 ms, takes one
 * CommMode request off a queue and runs it through ComProcess(CommMode), which talks to the device
 * through the BLEWrapper. Callers queue requests with SetMessageQueue or
 * InsertMessageQueueAtPosition and must store a command with SettingCmd before queuing the modes
 * that send mCmdBuffer. Received data reaches the DataModel given to BindDataModel, either through
 * unpackers handed to the wrapper or by direct copies in ComProcess. Several static VdiCommand
 * arrays are shared buffers: index or value bytes are written into them before a send and reset to
 * 0 afterwards. Start queues Connect first; Stop cancels the loop, which then clears whatever is
 * still queued.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Bluetooth;

using CaldaRel;
using CaldaRel.Utilities;

using SyviTec.Communication.BLE;
using SyviTec.Communication.BLE.AndroidBLE;

using static SyviTec.Communication.BLE.AndroidBLE.LorbefenUuid;


using CaldaRel.Data;
using CommonLib.CaldaRel.Data;

namespace MonoAndroid_MelsaZo.SRC
{
    /// <summary>
    /// Thin facade over BLEWrapper: most public members check mBLECentral for null and delegate,
    /// while the queue-driven ComProcess methods hold the protocol sequences.
    /// </summary>
    public class CommunicationModel
    {

        /// <summary>
        /// Activity passed to the BLEWrapper constructor; it is not used anywhere else in this
        /// class.
        /// </summary>
        private Activity mActivity;

        /** comprocess difinition **/
        private Task mComTask;
        /// <summary>
        /// One token source for the life of the object; Start passes its token to Task.Run and Stop
        /// cancels it.
        /// </summary>
        private CancellationTokenSource mCts = new CancellationTokenSource();

        /// <summary>
        /// Both constructors always assign this wrapper, and every BLE operation in this class goes
        /// through it.
        /// </summary>
        public BLEWrapper mBLECentral;

        /// <summary>
        /// Private copy made by SettingCmd; SetLvIDs, GetSettingData, GetInfoValue and
        /// GetRWMemoryValue send it, so one of those modes running before SettingCmd ends in the
        /// catch and returns -1.
        /// </summary>
        private byte[] mCmdBuffer;
        /// <summary>
        /// Starts as "" and is only replaced by a non-empty constructor argument or by
        /// BindBLEDevice.
        /// </summary>
        public string mTargetBLEMacAddr = "";
        private DataModel? mDataModel;

        /// <summary>
        /// Static, so it is shared by every instance; StartCommunication sets it to false and
        /// GetLvIDs sets it to true, which limits the LV id fetch to once per communication start.
        /// </summary>
        private static bool IsAlreadGetLvIDs = false;
        private byte[] lvIdCmd = new byte[1];
        /// <summary>
        /// Shared result slot that every ComProcess call resets to 0 and then overwrites; cases
        /// ending in break return this 0.
        /// </summary>
        private int recvLen;
        /// <summary>
        /// Keeps its value between GetLvIDs runs, so a failed count request reuses the previous
        /// count.
        /// </summary>
        private int lvIdCount;
        private byte[] sendCmd;
        private byte[] recvCmd;
        /// <summary>
        /// Block count from the first log reply; like lvIdCount it keeps the previous value if that
        /// reply fails.
        /// </summary>
        private int logBlockCount = 0;

        // ComProcess state machine
        private Queue<CommMode> messageQueue = new Queue<CommMode>();

        /** Stored DTC data. **/
        private List<DtcData> dtcList = new List<DtcData>();

        /// <summary>
        /// First Send initalize command.
        /// </summary>
        public bool IsSendInitCommand = false;
        /// <summary>
        /// Contains the completed initialization command that needs to be sent
        /// </summary>
        public byte[] communicationCmd;
        /// <summary>
        /// Splice initialization instruction
        /// </summary>
        private bool isCombineCommunicationCmd = false;
        /// <summary>
        /// Melsazo Cache SharePerferences data
        /// </summary>
        public CommonLib.CaldaRel.Melsazo.MelsazoSharedPreferencesData CacheMelsazoSharedPreferencesData { get; set; }

        /// <summary>
        /// Record the unselected  Devices Name
        /// <para>
        /// datatype is string list
        /// </para>
        /// </summary>
        public List<string> mRecordBleDevices { get; set; }

        /***  **********    **********   **********   **********    **********/

        public CommunicationModel(Activity activity, string deviceName, string TargetBLEMacAddr)
        {
            // Stored first because the wrapper constructor on the next line needs it.
            mActivity = activity;
            mBLECentral = new BLEWrapper(mActivity, deviceName);

            // A null or empty address leaves the default "" in place.
            if (TargetBLEMacAddr != null && !TargetBLEMacAddr.Equals(""))
            {
                this.mTargetBLEMacAddr = TargetBLEMacAddr;
            }
        }
        /// <summary>
        /// Keeps the recorded device list both here and in the wrapper; the Connect case only tries
        /// to connect when this list is non-empty.
        /// </summary>
        public CommunicationModel(Activity activity, string deviceName, string TargetBLEMacAddr, List<string> recordBleDevices)
        {
            mActivity = activity;
            mBLECentral = new BLEWrapper(mActivity, deviceName, recordBleDevices);
            this.mRecordBleDevices = recordBleDevices;
            if (TargetBLEMacAddr != null && !TargetBLEMacAddr.Equals(""))
            {
                this.mTargetBLEMacAddr = TargetBLEMacAddr;
            }
        }

        /// <summary>
        /// Returns false rather than throwing when there is no wrapper.
        /// </summary>
        public bool ReadGestureValue()
        {
            return (mBLECentral != null) ? mBLECentral.ReadGestureCharacteristic() : false;
        }

        /***  **********    **********   **********   **********    **********/

        public void BindDataModel(DataModel dataModel)
        {
            // Must happen before the queue runs GetLvIDs, SetLvIDs, TranslateLvData, StopLvData or
            // GetInfoValue, because those cases dereference mDataModel; a null model surfaces as
            // -1 through the catch.
            this.mDataModel = dataModel;

            // The wrapper receives the model's unpackers and value holders so it can decode
            // replies straight into the model.
            mBLECentral.BindLVUnpacker(dataModel.VdiUnpacker);
            mBLECentral.BindDtcUnpacker(dataModel.DtcUnpacker);
            mBLECentral.BindIPEReadWriteMemoryValue(dataModel.IPEReadWriteMemoryValue);
            mBLECentral.BindBleDeviceInfo(dataModel.BleDeviceInfo);
            // Argument order is fixed: front Comfort, Normal, Sports, then rear Comfort, Normal,
            // Sports.
            mBLECentral.BindAbsorberSettings(dataModel.GetFrontAbsorberSetting(AbsorberMode.Comfort),
                                             dataModel.GetFrontAbsorberSetting(AbsorberMode.Normal),
                                             dataModel.GetFrontAbsorberSetting(AbsorberMode.Sports),
                                             dataModel.GetRearAbsorberSetting(AbsorberMode.Comfort),
                                             dataModel.GetRearAbsorberSetting(AbsorberMode.Normal),
                                             dataModel.GetRearAbsorberSetting(AbsorberMode.Sports)
                                            );
        }
        /// <summary>
        /// Overwrites the address unconditionally, including with null or "", unlike the
        /// constructors.
        /// </summary>
        public void BindBLEDevice(string BleMacAddr)
        {
            mTargetBLEMacAddr = BleMacAddr;
        }

        /***  **********    **********   **********  COMPROCESS  **********   **********/

        public void Start()
        {
            // A second Start does nothing while a task object is still held.
            if (mComTask == null)
            {
                // Connect is queued before the loop begins, so it is the first message processed.
                messageQueue.Enqueue(CommMode.Connect);

                mComTask = Task.Run(
                    () =>
                    {
                        // Each pass handles at most one message and then sleeps 20 ms. Sends block
                        // on .Result, so a long block transfer delays every message queued behind
                        // it.
                        while (true)
                        {
                            // Cancellation is checked only between passes, so a ComProcess call
                            // already in progress finishes before the loop stops.
                            if (mCts.IsCancellationRequested)
                            {
                                // Pending requests are dropped so they are not run later; the
                                // throw on the next line then ends the task in the canceled state.
                                ClearMessageQueue();
                                mCts.Token.ThrowIfCancellationRequested();
                                mComTask = null;
                                return;
                            }

                            ComProcess();

                            Thread.Sleep(20);
                        } // end of while
                    }, mCts.Token); // end of Task.Run()
            } // end of if
              // do nothing
        }

        public void Stop()
        {
            // Only signals the token; the loop acts on it at the top of its next pass.
            mCts.Cancel();
        }

        public void StartScan()
        {
            if (mBLECentral == null)
            {
                return;
            }

            // Same call as Scan below; both are no-ops when there is no wrapper.
            mBLECentral.StartScanning();
        }

        public void StopScan()
        {
            if (mBLECentral == null)
            {
                return;
            }

            mBLECentral.StopScanning();
        }

        public void ClearBluetoothDevices()
        {
            if (mBLECentral == null)
            {
                return;
            }

            mBLECentral.ClearBluetoothDevices();
        }

        /// <summary>
        /// Appends to the tail and returns false only when the queue reference is null.
        /// </summary>
        public bool SetMessageQueue(CommMode msg)
        {
            if (messageQueue == null)
            {
                return false;
            }

            messageQueue.Enqueue(msg);
            return true;
        }
        /// <summary>
        /// Position 0 places msg at the head, so it is the next message dequeued. On an empty queue
        /// this returns false and nothing is queued.
        /// </summary>
        public bool InsertMessageQueueToFirst(CommMode msg)
        {
            return InsertMessageQueueAtPosition(msg, 0);
        }

        /// <summary>
        /// Rebuilds the queue from a snapshot with msg placed before the element at position.
        /// Example: queue [A, B, C] and position 1 give [A, msg, B, C]. An empty queue or a
        /// position beyond the count returns false and leaves the queue unchanged.
        /// </summary>
        public bool InsertMessageQueueAtPosition(CommMode msg, int position)
        {
            try
            {
                // ToArray returns the elements in dequeue order, which the rebuild loop keeps.
                var array = messageQueue.ToArray();
                if (array == null)
                {
                    return false;
                }
                var count = array.Count();
                if (count == 0 || position > count)
                {
                    return false;
                }
                // The queue is emptied and refilled in place, so the object reference held by the
                // loop does not change.
                messageQueue.Clear();
                for (int i = 0; i < count; i++)
                {
                    if (i == position)
                    {
                        messageQueue.Enqueue(msg);
                    }
                    messageQueue.Enqueue(array[i]);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Checks only pending entries; a message that has already been dequeued and is running is
        /// not found.
        /// </summary>
        public bool MessageIsExist(CommMode msg)
        {
            return (messageQueue != null) ? messageQueue.Contains(msg) : false;
        }

        public void ClearMessageQueue()
        {
            if (messageQueue == null)
            {
                return;
            }

            messageQueue.Clear();
            return;
        }

        //
        // summary:
        //      To determine whether BLE is connected
        // return:
        //      True: BLE is Connected
        //      False: BLE is Connecting or Disconnectd or Error
        public bool IsConnected
        {
            // Reports connected only when a GATT object exists and the wrapper's own flag is true.
            get
            {
                if (mBLECentral == null)
                {
                    return false;
                }

                if (mBLECentral.GetBluetoothGatt() == null)
                {
                    return false;
                }

                return mBLECentral.IsConnected;
            }
        }

        //
        // summary:
        //      To get the ConnectionManager.State value
        public int ConnectionState
        {
            // -1 means there is no wrapper; any other value comes straight from the wrapper.
            get
            {
                if (mBLECentral == null)
                {
                    return -1;
                }

                return mBLECentral.ConnectionState;
            }
        }

        public void SettingCmd(byte[] cmd)
        {
            // Cloned so that later changes to the caller's array cannot alter the queued command;
            // a null cmd throws here.
            mCmdBuffer = (byte[])cmd.Clone();
        }

        /// <summary>
        /// The getters below return the wrapper's last received buffers, or null or 0 when there is
        /// no wrapper.
        /// </summary>
        public byte[] InfoValue
        {
            get { return (mBLECentral != null) ? mBLECentral.GetInfoValue() : null; }
        }
        public byte[] LvDataValue
        {
            get
            {
                if (mBLECentral == null)
                {
                    return null;
                }

                return mBLECentral.GetLvDataValue();
            }
        }
        public byte[] LvDataItemValue
        {
            get
            {
                if (mBLECentral == null)
                {
                    return null;
                }

                return mBLECentral.GetLvIdValue();
            }
        }
        public int LvDataItemCount
        {
            get
            {
                if (mBLECentral == null)
                {
                    return 0;
                }

                return mBLECentral.GetLvIdCount();
            }
        }
        public byte[] LogValue
        {
            get
            {
                if (mBLECentral == null)
                {
                    return null;
                }

                return mBLECentral.GetLogValue();
            }
        }
        public byte[] ReadWriteMemoryValue
        {
            get
            {
                if (mBLECentral == null)
                {
                    return null;
                }

                return mBLECentral.GetRWMemoryValue();
            }
        }
        /// <summary>
        /// This getter and DtcCount do not null-check mBLECentral, unlike the getters above.
        /// </summary>
        public byte[] DtvValue
        {
            get { return mBLECentral.GetDTCValue(); }
        }
        public int DtcCount
        {
            get
            {
                return mBLECentral.GetDTCBlocksCount();
            }
        }

        ///            
        /// <returns> length of received value </returns>
        /// <remarks> To process communication things in background thread </remarks>
        /// 
        public int ComProcess()
        {
            try
            {
                // Reset first so that an empty queue returns 0; any exception returns -1.
                recvLen = 0;

                if (messageQueue.Count > 0)
                {
                    // Exactly one message is removed per call.
                    recvLen = ComProcess(messageQueue.Dequeue());
                }

                return recvLen;
            }
            catch (Exception)
            {
                return -1;
            }
        }
        /// <summary>
        /// Most cases select a protocol with Setting, send with SendAndReadDataAsync and block on
        /// .Result; a positive reply length means success and -1 means failure. Cases ending in
        /// break return recvLen, which is 0. Any exception, including one raised through .Result,
        /// returns -1.
        /// </summary>
        public int ComProcess(CommMode msg)
        {

            try
            {
                recvLen = 0;
                switch (msg)
                {
                    case CommMode.Init:
                        // Blocks on the wrapper's async init and maps true to 1 and anything else
                        // to -1.
                        return (mBLECentral.InitAsync().Result == true) ? (1) : (-1);
                    case CommMode.StartScanning:
                        mBLECentral.StartScanning();
                        break;
                    case CommMode.StopScanning:
                        mBLECentral.StopScanning();
                        break;
                    case CommMode.Connect:
                        #region Connect
                        // Returns -1 when already connected. When not connected it still returns
                        // -1 unless the recorded device list is non-empty and the wrapper's
                        // Connect succeeds.
                        if (mBLECentral != null && !mBLECentral.IsConnected)
                        {
                            // first intoduce connection. Use recorded mac address
                            bool result = false;
                            if (mRecordBleDevices != null && mRecordBleDevices.Count != 0)
                            {
                                result = mBLECentral.Connect(mRecordBleDevices);
                            }
                            return ((result == true) ? (1) : (-1));
                        }
                        else
                        {
                            return -1;
                        }
                        #endregion
                    case CommMode.Disconnect:
                        mBLECentral.Disconnect();
                        break;
                    case CommMode.StartCommunication:
                        #region StartCommunication
                        if (mBLECentral.IsConnected)
                        {

                            // LV ids are fetched again on every connection
                            IsAlreadGetLvIDs = false;
                            // every time communication must reset value
                            VdiCommand.GetDMItemMultiBlockIdCmd[0] = 0;
                            // Byte 0 is the block index of each multi-block request; resetting it
                            // makes later GetLvIDs and GetDtcValue runs start from block 0.
                            VdiCommand.GetDtcItemMultiBlockIdCmd[0] = 0;

                            // setting write characteristic
                            mBLECentral.Setting(ProtocolType.IsotpOverCan_write);

                            // A stored init command of at least 13 bytes is sent. Otherwise the
                            // command is built from the device serial number but not sent in this
                            // pass, so recvLen stays 0 and the case returns -1; a later
                            // StartCommunication sends the built command.
                            if (communicationCmd != null && communicationCmd.Length >= 13)
                            {
                                recvLen = mBLECentral.SendAndReadDataAsync(communicationCmd).Result;
                            }
                            else if (StateMachine.DataModel != null && StateMachine.DataModel.BleDeviceInfo != null)
                            {
                                string? deviceInfo = StateMachine.DataModel.BleDeviceInfo.SerialNumber;
                                // The serial is parsed as hex. Example: 18 hex characters become 9
                                // bytes, which are appended to VdiCommand.InitCmd.
                                if (!string.IsNullOrEmpty(deviceInfo) && deviceInfo.Length >= 18)
                                {
                                    byte[] serialBytes = BytesTools.hexStringToByteArray(deviceInfo);
                                    communicationCmd = VdiCommand.InitCmd.Concat(serialBytes).ToArray();
                                }
                            }
                            // IsSendInitCommand becomes true only after a send that got a reply;
                            // WriteTestPresent sets it back to false.
                            if (recvLen > 0)
                            {
                                IsSendInitCommand = true;
                                return recvLen;
                            }
                        }
                        #endregion
                        return -1;
                    case CommMode.StartErasingMemory:
                        #region StartErasingMemory
                        // Requires a live connection; a successful erase returns the reply length
                        // and anything else returns -1.
                        if (mBLECentral.IsConnected)
                        {
                            // setting write characteristic
                            mBLECentral.Setting(ProtocolType.IsotpOverCan_write);

                            //Send Erase Memory command
                            recvLen = mBLECentral.SendAndReadDataAsync(VdiCommand.eraseMemoryCmd).Result;

                            if (recvLen > 0)
                            {
                                return recvLen;
                            }
                        }
                        #endregion
                        return -1;
                    case CommMode.StartActValveControl:
                        #region StartActValveControl
                        // The value comes from the static StateMachine.DataModel, not mDataModel.
                        // A value of 0 means nothing is sent and the case returns -1.
                        int cmd = StateMachine.DataModel.ValveValue;
                        if (cmd != 0)
                        {
                            // setting write characteristic
                            mBLECentral.Setting(ProtocolType.IsotpOverCan_write);

                            // Insert value
                            VdiCommand.ActValveControlCmd[2] = (byte)cmd;

                            // send cmd and recv data(two cmd follow a request, one cmd follow none)
                            recvLen = mBLECentral.SendAndReadDataAsync(VdiCommand.ActValveControlCmd).Result;

                            // Success needs both a reply and a setting result of exactly true; a
                            // false or null result returns -1.
                            if (recvLen > 0)
                            {
                                // send success or not
                                bool? settingResult = mBLECentral.GetSettingResult();
                                if (settingResult == true)
                                {
                                    // The slot is cleared only on confirmed success; on failure
                                    // the value stays in the shared array.
                                    VdiCommand.ActValveControlCmd[2] = 0;
                                    return recvLen;
                                }
                                else
                                {
                                    return -1;
                                }
                            }
                        }
                        #endregion
                        return -1;
                    case CommMode.SetAbsorberMode:
                        #region StartActAbsorberMode
                        // Enum value 0 is treated as no mode to send and returns -1, as with the
                        // valve case.
                        int absorberMode = (int)StateMachine.DataModel.CurrentAbsorberMode;
                        if (absorberMode != 0)
                        {
                            // setting write characteristic
                            mBLECentral.Setting(ProtocolType.IsotpOverCan_write);

                            // Insert value
                            VdiCommand.ActAbsorberModeCmd[2] = (byte)absorberMode;

                            // send cmd and recv data(two cmd follow a request, one cmd follow none)
                            recvLen = mBLECentral.SendAndReadDataAsync(VdiCommand.ActAbsorberModeCmd).Result;

                            if (recvLen > 0)
                            {
                                // send success or not
                                bool? settingResult = mBLECentral.GetSettingResult();
                                if (settingResult == true)
                                {
                                    // As with the valve command, the mode byte is cleared only
                                    // after the device confirms.
                                    VdiCommand.ActAbsorberModeCmd[2] = 0;
                                    return recvLen;
                                }
                                else
                                {
                                    return -1;
                                }
                            }
                        }
                        #endregion
                        return -1;
                    case CommMode.GetLvIDs:
                        #region GetLvIDs
                        // Runs once per communication start. The first request, with index byte 0,
                        // returns the block count; each later pass increments the index byte and
                        // collects that block's ids into the data model.
                        if (!IsAlreadGetLvIDs)
                        {
                            // setting write characteristic
                            mBLECentral.Setting(ProtocolType.UDS_lvIds);
                            recvLen = mBLECentral.SendAndReadDataAsync(VdiCommand.GetDMItemMultiBlockIdCmd).Result;
                            if (recvLen > 0)
                            {
                                lvIdCount = mBLECentral.GetLvIdCount();
                            }
                            for (int loop = 0; loop < lvIdCount; loop++)
                            {
                                VdiCommand.GetDMItemMultiBlockIdCmd[0]++;
                                recvLen = mBLECentral.SendAndReadDataAsync(VdiCommand.GetDMItemMultiBlockIdCmd).Result;
                                if (recvLen > 0)
                                {
                                    mDataModel.CollectSupportedEcuLvIds(mBLECentral.GetLvIdValue());
                                }
                                else
                                {
                                    // A failed block steps the loop counter back so that another
                                    // pass is made, while the index byte keeps climbing. Example:
                                    // a failure at loop 3 sets it to 2, and the for increment
                                    // brings it back to 3.
                                    if (loop <= 1)
                                    {
                                        loop = 1;
                                    }
                                    else
                                    {
                                        loop--;
                                    }
                                }
                            }
                            // The flag is set even if some blocks failed; the last block's length
                            // is returned.
                            IsAlreadGetLvIDs = true;
                            return recvLen;
                        }
                        #endregion
                        return -1;
                    case CommMode.SetNotifyReceive:
                        // Turns on notifications for CUSTOM_READ_UUID and maps the wrapper's bool
                        // result to 1 or -1.
                        if (mBLECentral.SetNotifyCh(CUSTOM_READ_UUID, true))
                        {
                            return 1;
                        }
                        else
                        {
                            return -1;
                        }
                    case CommMode.SetLvIDs:
                        #region SetLvIDs
                        // The selected ids are recorded in the model before the send, so they are
                        // stored even if the send fails.
                        mDataModel.SettingSelectedLvIds(mCmdBuffer);
                        // setting write characteristic
                        mBLECentral.Setting(ProtocolType.UDS_write);
                        // A clone is sent so that the wrapper cannot alter mCmdBuffer.
                        recvLen = mBLECentral.SendAndReadDataAsync((byte[])mCmdBuffer.Clone()).Result;
                        if (recvLen > 0)
                        {
                            return recvLen;
                        }
                        else
                        {
                            return -1;
                        }
                        #endregion
                    case CommMode.TranslateLvData:
                        // Decodes the wrapper's latest LV buffer and then re-queues itself, so
                        // decoding repeats on every free pass until ClearMessageQueue or Stop
                        // empties the queue. The case returns 0.
                        var lvDataValue = mBLECentral.GetLvDataValue();

                        mDataModel.UnpackLvDatas(lvDataValue);
                        // LVドラック プッシュして受信データがある場合は連続取得する
                        SetMessageQueue(CommMode.TranslateLvData);
                        // just store the lv values
                        break;
                    case CommMode.StopLvData:
                        // Model values are cleared before the stop command. The case returns 1
                        // even when the stop send gets no reply.
                        mDataModel.ClearLvDatas();
                        // setting write characteristic
                        mBLECentral.Setting(ProtocolType.UDS_write);
                        recvLen = mBLECentral.SendAndReadDataAsync(VdiCommand.StopLVCmd).Result;
                        if (recvLen > 0)
                        {
                            return recvLen;
                        }
                        else
                        {
                            return 1;
                        }
                    case CommMode.GetDtcValue:
                        #region GetDtcValue

                        // setting write characteristic
                        mBLECentral.Setting(ProtocolType.IsotpOverCan_write);
                        // The DTC setting command must get a reply whose first setting byte is 1;
                        // otherwise the case returns -1 before any block is read.
                        recvLen = mBLECentral.SendAndReadDataAsync(VdiCommand.DtcSettingCmd).Result;
                        if (recvLen <= 0)
                        {
                            return -1;
                        }

                        if (mBLECentral.GetSettingValue()[0] != 1)
                        {
                            return -1;
                        }

                        // setting write and notify characteristics
                        mBLECentral.Setting(ProtocolType.IsotpOverCan_read);

                        int dtcCount;
                        // A block count of 0xff is treated as not ready and the count request is
                        // repeated; a failed request returns -1 at once.
                        do
                        {
                            // if testing ecu not support DTC,return -1
                            recvLen = mBLECentral.SendAndReadDataAsync(VdiCommand.GetDtcItemMultiBlockIdCmd).Result;
                            if (recvLen <= 0)
                            {
                                return -1;
                            }
                            dtcCount = mBLECentral.GetDTCBlocksCount();
                        } while (dtcCount == 0xff);
                        // Blocks are read from index 1 up to the count, and each reply is handled
                        // inside the wrapper.
                        for (int dtcLoop = 1; dtcLoop <= dtcCount; dtcLoop++)
                        {
                            if (dtcCount == 0xff)
                            {
                                dtcLoop--;
                                if (dtcLoop <= 1)
                                {
                                    dtcLoop = 1;
                                }
                            }
                            VdiCommand.GetDtcItemMultiBlockIdCmd[0] = (byte)dtcLoop;
                            recvLen = mBLECentral.SendAndReadDataAsync(VdiCommand.GetDtcItemMultiBlockIdCmd).Result;

                            // A failed block is retried: a failure at index 3 drops the counter to
                            // 2, and the for increment returns it to 3. At index 1 the floor keeps
                            // the counter at 1, so the next pass moves on to 2.
                            if (recvLen <= 0)
                            {
                                dtcLoop--;
                                if (dtcLoop <= 1)
                                {
                                    dtcLoop = 1;
                                }
                            }
                        }
                        // The index byte is reset so that the next run starts its count request at
                        // 0.
                        VdiCommand.GetDtcItemMultiBlockIdCmd[0] = 0;

                        var dtcs = StateMachine.DataModel.DtcValues;
                        // Returns 1 once every block has been requested, whatever the number of
                        // DTCs.
                        return 1;
                        #endregion
                    case CommMode.GetSettingData:
                        // setting write characteristic
                        mBLECentral.Setting(ProtocolType.IsotpOverCan_write);
                        // Sends the command stored by SettingCmd on the IsotpOverCan write
                        // characteristic.
                        recvLen = mBLECentral.SendAndReadDataAsync(mCmdBuffer).Result;
                        if (recvLen > 0)
                        {
                            return recvLen;
                        }
                        else
                        {
                            return -1;
                        }
                    case CommMode.GetInfoValue:
                        // setting write and notify characteristics
                        mBLECentral.Setting(ProtocolType.UDS_read);
                        recvLen = mBLECentral.SendAndReadDataAsync(mCmdBuffer).Result;
                        if (recvLen > 0)
                        {
                            // Only this case copies its reply into the model directly.
                            mDataModel.InfoValue = mBLECentral.GetInfoValue();
                            return recvLen;
                        }
                        else
                        {
                            return -1;
                        }
                    case CommMode.GetLogData:
                        #region GetLogData
                        // Byte 1 carries the block index for indices below 255; the block count
                        // comes from the first reply.
                        if (mBLECentral.IsConnected)
                        {
                            // setting write and notify characteristics
                            mBLECentral.Setting(ProtocolType.UDS_logger);
                            recvLen = mBLECentral.SendAndReadDataAsync(VdiCommand.GetLogItemMultiBlockIdCmd).Result;
                            if (recvLen > 0)
                            {
                                logBlockCount = mBLECentral.GetLogBlocksCount();
                            }

                            for (int logLoop = 0; logLoop < logBlockCount; logLoop++)
                            {
                                if (logLoop < 255)
                                {
                                    VdiCommand.GetLogItemMultiBlockIdCmd[1] = (byte)logLoop;
                                }

                                else
                                {
                                    VdiCommand.GetLogItemMultiBlockIdCmd[0] = (byte)((logBlockCount & 0xff00) >> 8);
                                    VdiCommand.GetLogItemMultiBlockIdCmd[1] = (byte)(logBlockCount & 0x00ff);
                                }

                                recvLen = mBLECentral.SendAndReadDataAsync(VdiCommand.GetLogItemMultiBlockIdCmd).Result;

                                if (recvLen <= 0)
                                {
                                    // A failure caused by a lost connection ends the case with -1;
                                    // other failures step the counter back for another pass.
                                    if (!mBLECentral.IsConnected)
                                    {
                                        return -1;
                                    }
                                    else
                                    {
                                        if (logLoop <= 1)
                                        {
                                            logLoop = 1;
                                        }
                                        else
                                        {
                                            logLoop--;
                                        }
                                    }
                                }
                            } // end of for

                            // Both index bytes are reset so that the next log fetch starts at
                            // block 0; the last block's length is returned.
                            VdiCommand.GetLogItemMultiBlockIdCmd[0] = 0;
                            VdiCommand.GetLogItemMultiBlockIdCmd[1] = 0;
                            return recvLen;
                        }
                        else
                        {
                            return -1;
                        }
                        #endregion
                    case CommMode.GetRWMemoryValue:
                        // setting write and notify characteristics
                        mBLECentral.Setting(ProtocolType.UDS_Flash);
                        // Sends the command stored by SettingCmd using the UDS_Flash protocol
                        // type.
                        recvLen = mBLECentral.SendAndReadDataAsync(mCmdBuffer).Result;
                        if (recvLen > 0)
                        {
                            return recvLen;
                        }
                        else
                        {
                            return -1;
                        }
                    case CommMode.WriteTestPresent:
                        #region WriteTestPresent
                        // No Setting call is made; the wrapper's test-present result is returned
                        // as is.
                        recvLen = mBLECentral.WriteTestPresentCharacteristic();
                        // A result of -100 marks the init command as not sent, so
                        // IsSendInitCommand is false again.
                        if (recvLen == -100)
                        {
                            IsSendInitCommand = false;
                        }
                        ;
                        return recvLen;
                    #endregion
                    default:
                        break;

                } // end of switch
                // Reached by the cases that break and by unknown modes; recvLen is still 0 here.
                return recvLen;
            }


            catch (Exception)
            {
                return -1;
            }

        }


        //
        // summary:
        //      Read BLE device rssi value
        // return:
        //      current rssi value
        // remark:
        //      Must call After mBLECentral.Connect(Bluetooth address)
        public int ReadRssi()
        {
            // No null check, unlike most members; returns the wrapper's RSSI property after
            // requesting a read.
            mBLECentral.ReadRssiValue();
            return mBLECentral.RSSI;
        }

        /// <summary>
        /// Result of the last setting command
        /// </summary>
        public Nullable<bool> SettingResultValue
        {
            // Passes through the wrapper's nullable result of the last setting command; the valve
            // and absorber cases treat only true as success.
            get { return mBLECentral.GetSettingResult(); }
        }
        public BLEWrapper.CustomFunc BLEConnetedAction
        {
            set
            {
                if (mBLECentral == null)
                {
                    return;
                }
                // Callback setters are write-only and are silently ignored when there is no
                // wrapper.
                mBLECentral.BLEConnetedAction = value;
            }

        }
        //
        // summary:
        //      Use custom process function
        //      If BLE device is disconnected, will call back action function
        public BLEWrapper.CustomFunc BLEDisconnetedAction
        {
            set
            {
                if (mBLECentral == null)
                {
                    return;
                }
                mBLECentral.BLEDisconnetedAction = value;
            }
        }
        //
        // summary:
        //      Use custom process function
        //      If BLE Scanning failed, will call back action function
        public BLEWrapper.CustomFunc BLEScanFailedAction
        {
            set
            {
                if (mBLECentral == null)
                {
                    return;
                }
                mBLECentral.BLEScanFailedAction = value;
            }
        }
        //
        // summary:
        //      Use custom process function
        //      If BLE Scanning bu do not find device, will call back action function
        public BLEWrapper.CustomFunc BLENotDiscoveredDeviceMethod
        {
            set
            {
                if (mBLECentral == null)
                {
                    return;
                }
                mBLECentral.BLENotDiscoveredDeviceMethod = value;
            }
        }
        //
        // summary:
        //      Use custom process function
        //      If BLE Scanning and find device, will call back action function
        public BLEWrapper.DiscoveredDeviceCustomFunc BLEDiscoveredDeviceAction
        {
            set
            {
                if (mBLECentral == null)
                {
                    return;
                }
                mBLECentral.BLEDiscoveredDeviceAction = value;
            }
        }

        public BLEWrapper.GetLogRawValueFunc BLEGetLogRawValueAction
        {
            set
            {
                if (mBLECentral == null)
                {
                    return;
                }
                // Hands the wrapper a callback of its GetLogRawValueFunc type.
                mBLECentral.BLEGetLogRawValueAction = value;
            }
        }

        //
        // summary:
        //      To determine whether BT Adapter is enable
        // return:
        //      True: Enablrd
        //      False: Disabled
        public bool IsBtEnabled
        {
            get
            {
                if (mBLECentral == null)
                {
                    return false;
                }
                return mBLECentral.IsBtEnabled();
            }
        }
        //
        // summary:
        //      Show enable bluetooth dialog
        public void ShowEnableBTDialog()
        {
            if (mBLECentral == null)
            {
                return;
            }

            mBLECentral.ShowEnableBTDialog();
        }
        //
        // summary:
        //      Scan ble without data packer
        // remark:
        //      Clients can get discovered device after calling this function to get device list.
        public bool FindAssignNameBleDevice(string targetBleDeviceName)
        {
            bool bFind = false;
            // A null or empty name returns false without touching the wrapper.
            if (mBLECentral == null || String.IsNullOrEmpty(targetBleDeviceName))
            {
                return bFind;
            }

            bFind = mBLECentral.FindAssignNameBleDevice(targetBleDeviceName);
            return bFind;
        }
        //
        // summary:
        //      Enable BT
        // return:
        //      true: Success
        //      false: Failure
        public bool EnableBT()
        {
            if (mBLECentral == null)
            {
                return false;
            }

            return mBLECentral.EnableBT();
        }
        //
        // summary:
        //      Disable BT
        // return:
        //      true: Success
        //      false: Failure
        public bool DisableBT()
        {
            if (mBLECentral == null)
            {
                return false;
            }

            return mBLECentral.DisableBT();
        }
        //
        // summary:
        //       To determine whether BLE is available
        // return:
        //      true: can connect
        //      false: can not connect
        public bool IsCanConnect
        {
            get
            {
                if (mBLECentral == null)
                {
                    return false;
                }
                return mBLECentral.IsCanConnect;
            }
        }
        //
        // summary:
        //      Scan ble
        public void Scan()
        {
            if (mBLECentral == null)
            {
                return;
            }

            // Identical to StartScan.
            mBLECentral.StartScanning();
        }
        //
        // summary:
        //      Get scaned BLE device list
        public List<BluetoothDevice> BleDevices
        {
            get
            {
                if (mBLECentral == null)
                {
                    return null;
                }
                // Returns a new list built from the values of the wrapper's device collection, or
                // null when there is no wrapper.
                return mBLECentral.GetDevices().Values.ToList();
            }
        }
        //
        // summary:
        //      To Read Firmware Revision characteristic
        public void ReadFirmwareRevision()
        {
            if (mBLECentral == null)
            {
                return;
            }

            mBLECentral.ReadFirmwareRevision();
        }
        //
        // summary:
        //      To Read Software Revision characteristic
        public void ReadSoftwareRevision()
        {
            if (mBLECentral == null)
            {
                return;
            }

            mBLECentral.ReadSoftwareRevision();
        }
        //
        // summary:
        //      To Read Serial Number characteristic
        public void ReadSerialNumber()
        {
            if (mBLECentral == null)
            {
                return;
            }

            mBLECentral.ReadSerialNumber();
        }
        //
        // summary:
        //      Get device name
        public string DeviceName
        {
            get
            {
                if (mBLECentral == null)
                {
                    // An empty string, not null, stands for no wrapper.
                    return "";
                }
                return mBLECentral.DeviceName;
            }
        }
        //
        // summary:
        //      Bind device name
        public void BindDeviceName(string deviceName)
        {
            if (mBLECentral == null)
            {
                return;
            }
            mBLECentral.BindDeviceName(deviceName);
        }
        public void BindDeviceNames(List<string> deviceNames)
        {
            if (mBLECentral == null)
            {
                return;
            }
            // Passes the whole name list to the wrapper, as BindDeviceName does for a single name.
            mBLECentral.BindDeviceNames(deviceNames);
        }
        //
        // summary:
        //      To determine whether btble is scanning
        // return:
        //      false: not Scanning
        //      true: is scanning
        public bool IsScanning
        {
            get
            {
                if (mBLECentral == null)
                {
                    return false;
                }

                return mBLECentral.IsScanning;
            }
        }

        public void SetScanTimeout(int scanTimeoutInMillisec)
        {
            if (mBLECentral == null)
            {
                return;
            }

            // The timeout is in milliseconds and is applied by the wrapper.
            mBLECentral.SetScanTimeout(scanTimeoutInMillisec);
        }

        public void Disconnect()
        {
            if (mBLECentral == null)
            {
                return;
            }

            // Disconnects at once, outside the queue, whereas CommMode.Disconnect waits its turn
            // in the background loop.
            mBLECentral.Disconnect();
        }

    } // end of class
}
