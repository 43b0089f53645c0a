namespace MonoAndroid_MelsaZo.SRC
{
    /// <summary>
    /// Live-data ids of the absorber values (same id space as ECU_LV_ID).
    /// </summary>
    public enum LiveDataItemsSNForMelsaZo
    {
        FRONT_ABSORBER_COMP = (int)ECU_LV_ID.ECU_LV_Front_Left_Com,
        FRONT_ABSORBER_EXTEND = (int)ECU_LV_ID.ECU_LV_Front_Left_Ext,
        REAR_ABSORBER_COMP = (int)ECU_LV_ID.ECU_LV_Rear_Left_Com,
        REAR_ABSORBER_EXTEND = (int)ECU_LV_ID.ECU_LV_Rear_Left_Ext
    }
}
