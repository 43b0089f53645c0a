/*
 * Keeps the registered MelsaZo devices as one JSON string under a single key in the app's private
 * SharedPreferences, and answers lookups by device name from it. Every read deserializes the whole
 * list again and every save replaces it, so a caller changes the list by reading it, editing it
 * and saving it back. Also builds a two-button AlertDialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

using Android.App;
using Android.Content;

using CommonLib.CaldaRel.Melsazo;
using SyviTec.Utils.AndroidOS;
using tw.com.icm.melsazo.enums;

namespace IcmCommLib.SyviTec.Utils
{
    /// <summary>
    /// Helpers of the app: the registered MelsaZo devices kept in SharedPreferences, and dialogs.
    /// </summary>
    public static class Utility
    {
        private const string KEY_MELSAZO_SHARED_PREFERENCES_DATAS = "MelsazoSharedPreferencesDatas";

        private static ISharedPreferences GetSharedPreferences(Context context)
        {
            return context.GetSharedPreferences(SharedPreferencesExtractor.PREFERENCES_NAME, FileCreationMode.Private);
        }

        /// <summary>
        /// The registered devices, or null when none was saved.
        /// </summary>
        public static List<MelsazoSharedPreferencesData> GetMelsazoSharedPreferencesDatas(Context context)
        {
            string json = GetSharedPreferences(context).GetString(KEY_MELSAZO_SHARED_PREFERENCES_DATAS, null);
            // A missing key and an empty stored string both count as nothing saved.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            // Throws JsonException if the stored text is not a JSON array of these objects; a
            // stored "null" gives null.
            return JsonSerializer.Deserialize<List<MelsazoSharedPreferencesData>>(json);
        }

        public static void SaveMelsazoSharedPreferencesData(Context context, List<MelsazoSharedPreferencesData> datas)
        {
            string json = JsonSerializer.Serialize(datas);
            // Commit writes synchronously, blocking the calling thread until the preferences file
            // is written.
            GetSharedPreferences(context).Edit().PutString(KEY_MELSAZO_SHARED_PREFERENCES_DATAS, json).Commit();
        }

        /// <summary>
        /// Names of the registered BLE devices, or null when none was saved.
        /// </summary>
        public static List<string> GetSharedPreferences_BLEs(Context context)
        {
            // Null stays null through the ?. chain instead of becoming an empty list.
            return GetMelsazoSharedPreferencesDatas(context)?.Select(o => o.RegisterBleDeviceName).ToList();
        }

        /// <summary>
        /// The vehicle registered with the device, NoRegister when the device is not registered.
        /// </summary>
        public static int CurrentVehicle(Context context, string bleDeviceName)
        {
            // When names repeat, the first saved entry with that exact, case-sensitive name wins.
            MelsazoSharedPreferencesData data = GetMelsazoSharedPreferencesDatas(context)?
                .FirstOrDefault(o => bleDeviceName.Equals(o.RegisterBleDeviceName));
            if (data == null)
            {
                return (int)MelsazoVehicleType.NoRegister;
            }
            return (int)data.RegisterVehicle;
        }

        public static AlertDialog CreateDialog(Activity activity, string title, string message, string positiveText, string negativeText,
            EventHandler<DialogClickEventArgs> positiveClickHandler, EventHandler<DialogClickEventArgs> negativeClickHandler)
        {
            return new AlertDialog.Builder(activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(positiveText, positiveClickHandler)
                .SetNegativeButton(negativeText, negativeClickHandler)
                .Create();
        }
    }
}
