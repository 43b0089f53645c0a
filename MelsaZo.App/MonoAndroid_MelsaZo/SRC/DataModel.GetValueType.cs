/*
 * Gives UIModel its own names for the live-data ids by casting each ECU_LV_ID value, so the
 * numbers change only in ECU_LV_ID.
 */
namespace MonoAndroid_MelsaZo.SRC
{
    public partial class DataModel
    {
        /// <summary>
        /// Live-data ids UIModel reads (same id space as ECU_LV_ID).
        /// </summary>
        public enum GetValueType
        {
            FrontCompoensationOriginal = (int)ECU_LV_ID.ECU_LV_Front_Left_Com,
            /// <summary>
            /// Right ids carry whether the part is supported, hence the Is... names; Left ids carry
            /// the stored value.
            /// </summary>
            IsFrontCompressSupported = (int)ECU_LV_ID.ECU_LV_Front_Right_Com,
            FrontRebounfOriginal = (int)ECU_LV_ID.ECU_LV_Front_Left_Ext,
            IsFrontExtendSupported = (int)ECU_LV_ID.ECU_LV_Front_Right_Ext,
            CurrentAbsorberMode = (int)ECU_LV_ID.ECU_LV_FrontDampingMode,
            RearCompensationOriginal = (int)ECU_LV_ID.ECU_LV_Rear_Left_Com,
            IsRearCompressSupported = (int)ECU_LV_ID.ECU_LV_Rear_Right_Com,
            RearRebound = (int)ECU_LV_ID.ECU_LV_Rear_Left_Ext,
            IsRearExtendSupported = (int)ECU_LV_ID.ECU_LV_Rear_Right_Ext
        }
    }
}
