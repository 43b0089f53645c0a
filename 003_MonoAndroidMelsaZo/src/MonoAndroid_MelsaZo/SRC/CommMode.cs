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
        Scan_BLE_Devices,
        Connect_VelraRa_Device,
        Detect_And_Init_VelraRa_Device_Communication,
        VDI_SETTING_RES_COUNT_14,
        VDI_SETTING_RES_COUNT_15,
        VDI_SETTING_RES_COUNT_16,
        VDI_SETTING_RES_COUNT_17,
        VDI_Transfer_AnyData,
        TestPresentTenTimes,
        ReadAllECU_LvID,
        ReadAllDtc,
        LiveData,
        FindingVehicleOBD_ECU,
        Gesture_Trigger_LaserTest
    }
}
