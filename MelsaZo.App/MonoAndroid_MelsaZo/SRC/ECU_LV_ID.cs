namespace MonoAndroid_MelsaZo.SRC
{
    /// <summary>
    /// Live-data (DM) ids of the controller. Each absorber part comes as a pair:
    /// the Left id carries the part's stored value, the Right id whether the part is supported (1) or not (0).
    /// </summary>
    public enum ECU_LV_ID
    {
        ECU_LV_Front_Left_Com = 1,
        ECU_LV_Front_Right_Com = 2,
        ECU_LV_Front_Left_Ext = 3,
        ECU_LV_Front_Right_Ext = 4,
        ECU_LV_FrontDampingMode = 5,
        ECU_LV_Rear_Left_Com = 6,
        ECU_LV_Rear_Right_Com = 7,
        ECU_LV_Rear_Left_Ext = 8,
        ECU_LV_Rear_Right_Ext = 9
    }
}
