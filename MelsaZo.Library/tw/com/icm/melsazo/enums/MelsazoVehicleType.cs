/*
 * Vehicle types, stored as their int in preferences. Members without an initializer count up from
 * the one before: None is 0, Unknown 1, up to MelsazoCar1 at 42. The named models then run from
 * 160 to 167. Inserting a member in the counted run shifts every later number and changes what
 * stored values mean.
 */
namespace tw.com.icm.melsazo.enums
{
    /// <summary>
    /// 車輛型態 of a registered MELSAZO device (160-168: the models with the new default values)
    /// </summary>
    public enum MelsazoVehicleType
    {
        /// <summary>
        /// The only negative value.
        /// </summary>
        DEFAULT = -1,
        None = 0,
        Unknown,
        GenericOBDProtocol,

        POWER_80,
        POWER_80Plus,
        SURPASS_500,
        SURPASS_900,
        Surpass800VNⅡ,
        SUPREMEⅴ8,
        MasterSE,

        GOGORO_S2,
        XCITING400,
        AK550,
        TMAX,

        Fork,
        MassApollo,
        FatEye,
        MiddleFork,
        MiddleApollo,
        I_YE,
        EBike,
        HardTail,
        FullSuspension,

        KV11_R1250RS,
        KV12_F850GS,
        KV13_F850GS,
        KV21_R1200GS,
        KV31_R1250GS,
        KV32_R1250GS,
        KV51_R1200RS,
        KV61_R1200RS,
        KV62_F900RR,

        HyundaiKona,
        KiaNiro,
        HyundaiEve,
        KiaEV6,
        NeoLuxgen,
        NeoGeneric,
        KiaEnvelope,
        KiaSeltos,
        KiaCarnival,
        MelsazoCar0,
        MelsazoCar1,

        /// <summary>
        /// Explicit numbers keep these models stable however the counted run above changes.
        /// </summary>
        MelsazoVehicleType_MODELA_GLADIUS = 160,
        MelsazoVehicleType_MODELB_ANTERO = 161,
        MelsazoVehicleType_MODELC_SADAO = 162,
        MelsazoVehicleType_MODELD_TENGGER = 163,
        MelsazoVehicleType_MODELE_EM110 = 164,
        MelsazoVehicleType_MODELF_KEEWAY = 165,
        MelsazoVehicleType_MODELG_MAXSAM = 166,
        MelsazoVehicleType_MODELH_RAPID = 167,

        /// <summary>
        /// These aliases share their values with None and Unknown, so ToString on 0 or 1 may give
        /// either name.
        /// </summary>
        NoRegister = None,
        UnknownVehicle = Unknown,
    }
}
