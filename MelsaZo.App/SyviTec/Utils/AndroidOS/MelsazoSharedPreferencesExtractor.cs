/*
 * Keeps the registered vehicle type and the absorber manufacture year as ints in the same
 * preferences file the base class opens, under their own keys beside the BLE device name. Each
 * enum goes in and comes out as its number. Each setter commits at once, so a value written here
 * can be read back right after through any extractor built on the same context.
 */
using Android.Content;

using CommonLib.CaldaRel.Melsazo;

using tw.com.icm.melsazo.enums;

namespace SyviTec.Utils.AndroidOS
{
    /// <summary>
    /// The MelsaZo values kept in SharedPreferences: the registered vehicle and the absorber manufacture year.
    /// </summary>
    public class MelsazoSharedPreferencesExtractor : SharedPreferencesExtractor
    {
        private const string KEY_REGISTER_VEHICLE = "RegisterVehicle";
        private const string KEY_ABSORBER_MANUFACTURE_YEAR = "AbsorberManufactureYear";

        public MelsazoSharedPreferencesExtractor(Context context) : base(context)
        {
        }

        public MelsazoVehicleType GetRegisterVehicle()
        {
            // With nothing stored the default is NoRegister, which is None = 0. Any stored int is
            // cast back without a check that it names a member, so 160 comes back as
            // MelsazoVehicleType_MODELA_GLADIUS.
            return (MelsazoVehicleType)mSharedPreferences.GetInt(KEY_REGISTER_VEHICLE, (int)MelsazoVehicleType.NoRegister);
        }

        public void SetRegisterVehicle(MelsazoVehicleType vehicleType)
        {
            // Commit writes the change before returning, so a following GetRegisterVehicle sees
            // it.
            mSharedPreferences.Edit().PutInt(KEY_REGISTER_VEHICLE, (int)vehicleType).Commit();
        }

        public void SetAbsorberManufactureYear(MelsazoAbsorberManufactureYear year)
        {
            // Stored as the enum's number, 0 for NO up to 3 for YEAR_WITH_REVERSE_ADJUSTMENT_KNOB.
            mSharedPreferences.Edit().PutInt(KEY_ABSORBER_MANUFACTURE_YEAR, (int)year).Commit();
        }
    }
}
