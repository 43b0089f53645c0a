/*
 * Lists the communication steps. The later members are aliases that share the value of an earlier
 * step, so both names compare equal, and a switch may hold only one case of each pair.
 */
namespace MonoAndroid_MelsaZo.SRC
{
    /// <summary>
    /// The communication steps CommunicationModel.ComProcess runs.
    /// </summary>
    public enum CommMode
    {
        Init,
        StartScanning,
        StopScanning,
        Connect,
        Disconnect,
        StartCommunication,
        StartErasingMemory,
        StartActValveControl,
        SetAbsorberMode,
        GetLvIDs,
        SetNotifyReceive,
        SetLvIDs,
        TranslateLvData,
        StopLvData,
        GetDtcValue,
        GetSettingData,
        GetInfoValue,
        GetLogData,
        GetRWMemoryValue,
        WriteTestPresent,
        VDI_SETTING_RES_COUNT_16,
        FindingVehicleOBD_ECU,
        Gesture_Trigger_LaserTest,
        // the names StateMachine uses for the steps above
        Scan_BLE_Devices = StartScanning,
        Connect_VelraRa_Device = Connect,
        Detect_And_Init_VelraRa_Device_Communication = StartCommunication,
        VDI_SETTING_RES_COUNT_14 = GetSettingData,
        VDI_SETTING_RES_COUNT_15 = GetInfoValue,
        VDI_SETTING_RES_COUNT_17 = GetRWMemoryValue,
        VDI_Transfer_AnyData = SetLvIDs,
        TestPresentTenTimes = WriteTestPresent,
        ReadAllECU_LvID = GetLvIDs,
        ReadAllDtc = GetDtcValue,
        LiveData = TranslateLvData
    }
}
