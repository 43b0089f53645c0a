using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Provider;

namespace IcmCommLib.SyviTec.Utils
{
    /// <summary>
    /// BLE scanning needs the location (GPS) switched on from Android 6.0 on: checks it and asks the user to switch it on.
    /// </summary>
    public class BLEGPSChecker
    {
        private readonly Activity mActivity;
        private readonly int mIconResId;
        private readonly bool mIsChinese;
        private AlertDialog mGpsAlertDialog;

        public BLEGPSChecker(Activity activity, int iconResId, string languageTag)
        {
            mActivity = activity;
            mIconResId = iconResId;
            mIsChinese = languageTag != null && languageTag.StartsWith("zh");
        }

        /// <summary>
        /// True when the Android version needs the location switched on for BLE scanning.
        /// </summary>
        public bool CheckVersion()
        {
            return Build.VERSION.SdkInt >= BuildVersionCodes.M;
        }

        public bool IsGpsEnable()
        {
            LocationManager locationManager = (LocationManager)mActivity.GetSystemService(Context.LocationService);
            return locationManager.IsProviderEnabled(LocationManager.GpsProvider);
        }

        /// <summary>
        /// Shows the dialog that leads to the location settings.
        /// </summary>
        public void ShowGpsAlertDialog()
        {
            if (mGpsAlertDialog == null)
            {
                mGpsAlertDialog = new AlertDialog.Builder(mActivity)
                    .SetIcon(mIconResId)
                    .SetTitle(mIsChinese ? "定位服務" : "Location")
                    .SetMessage(mIsChinese ? "搜尋藍牙裝置需要開啟定位服務 (GPS)" : "Scanning for Bluetooth devices needs the location (GPS) switched on")
                    .SetCancelable(false)
                    .SetPositiveButton(mIsChinese ? "設定" : "Settings", (sender, args) =>
                    {
                        mActivity.StartActivity(new Intent(Settings.ActionLocationSourceSettings));
                    })
                    .Create();
            }

            if (!mGpsAlertDialog.IsShowing)
            {
                mGpsAlertDialog.Show();
            }
        }

        /// <summary>
        /// Asks again while the location is still off.
        /// </summary>
        public void GpsStatusCheck()
        {
            if (!IsGpsEnable())
            {
                ShowGpsAlertDialog();
            }
        }
    }
}
