/*
 * Opens the app's private "MelsaZo" preferences file once per instance and reads and writes the
 * BLE device name there. Subclasses add their own keys to the same file through the protected
 * handle.
 */
using Android.Content;

namespace SyviTec.Utils.AndroidOS
{
    /// <summary>
    /// Reads and writes the app's values kept in SharedPreferences.
    /// </summary>
    public class SharedPreferencesExtractor
    {
        public const string PREFERENCES_NAME = "MelsaZo";
        private const string KEY_BLE_DEVICE_NAME = "BleDeviceName";

        protected readonly ISharedPreferences mSharedPreferences;

        public SharedPreferencesExtractor(Context context)
        {
            // Private mode keeps the file readable by this app only.
            mSharedPreferences = context.GetSharedPreferences(PREFERENCES_NAME, FileCreationMode.Private);
        }

        public string GetBleDeviceName()
        {
            // Returns an empty string, not null, when no name was ever stored.
            return mSharedPreferences.GetString(KEY_BLE_DEVICE_NAME, "");
        }

        public void SetBleDeviceName(string bleDeviceName)
        {
            mSharedPreferences.Edit().PutString(KEY_BLE_DEVICE_NAME, bleDeviceName).Commit();
        }
    }
}
