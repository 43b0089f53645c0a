/*
 * Edits the per-device absorber settings: manufacture year, front and rear individual mode, and
 * the single-side position. These are stored in shared preferences as a list of records keyed by
 * registered BLE device name. When the view is created or the fragment is shown,
 * getParameterSettings copies the matching record into fields, UILoad checks the radio buttons
 * from those fields, and setBackground adjusts layout visibility and highlights. When hidden,
 * UIStore reads the buttons back into the fields and the data model, setParameterSettings writes
 * the list back to preferences, setYear sends a year message to the state machine, and the home
 * screen's settings image is re-enabled. Button artwork depends on the current vehicle type, and
 * section visibility depends on a bit pattern of supported absorbers from the data model.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using CommonLib.CaldaRel.Melsazo;
using IcmCommLib.SyviTec.Utils;
using SyviTec.Utils.AndroidOS;
using MonoAndroid_MelsaZo.SRC;
using MonoAndroid_MelsaZo.SRC.Enum;
using System;
using System.Linq;
using tw.com.icm.melsazo.models;

namespace MonoAndroid_MelsaZo
{
    public class SettingsFragment : Android.App.Fragment
    {
        private Android.Views.View view;

        private Activity mActivity = null;
        private static Context mContext = null;
        private static readonly int RECOVERY_REQUEST = 1;

        //----------------------------------------------------------------
        private static SettingsFragment Instance = null;

        /// <summary>
        /// 1. 車款年份
        /// </summary>
        private MelsazoAbsorberManufactureYear yearOfManufacture;

        public MelsazoAbsorberManufactureYear YearOfManufacture => yearOfManufacture;

        /// <summary>
        /// 2. 前輪避震模式
        /// </summary>
        private MelsazoAbsorberIndividualMode frontMode;

        public MelsazoAbsorberIndividualMode FrontMode => frontMode;

        /// <summary>
        /// 2. 後輪避震模式
        /// </summary>
        private MelsazoAbsorberIndividualMode rearMode;

        public MelsazoAbsorberIndividualMode RearMode => rearMode;

        /// <summary>
        /// 3. 單輪避震模式
        /// </summary>
        private MelsazoSingleAbsorberSidePos singleMode;

        public MelsazoSingleAbsorberSidePos SingleMode => singleMode;

        // 物件建立時, 此值為 false; UI初始化結束後, 此值為 true
        private bool isInited = false;

        public bool IsInited => isInited;

        //----------------------------------------------------------------
        public delegate void UIUpdateHandler();
        public UIUpdateHandler UpdateTimerValue;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            isInited = false;
            mActivity = this.Activity;
            mContext = Activity.ApplicationContext;
            Instance = this;
        }

        /// <summary>
        /// Order matters here: InitView must find the controls before UILoad checks them, and
        /// setBackground reads btnFrontAssign.Checked, so it must follow UILoad.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitView(inflater, container);
            isInited = true;

            getParameterSettings();
            UILoad();
            setBackground();

            return view;
        }

        // 控制項
        private LinearLayout llYearOfManufacture = null;
        private LinearLayout llFrontRearAssign = null;
        private LinearLayout llAbsorberAssign = null;

        private RadioGroup rgYearOfManufacture = null;
        private RadioGroup rgFrontRearAssign = null;
        private RadioGroup rgFrontAssign = null;
        private RadioGroup rgRearAssign = null;

        private RadioButton btn2014Before = null;
        private RadioButton btn2015After = null;
        private RadioButton btnFrontAssign = null;
        private RadioButton btnRearAssign = null;
        private RadioButton btnFrontExtendAssign = null;
        private RadioButton btnFrontCompressAssign = null;
        private RadioButton btnRearExtendAssign = null;
        private RadioButton btnRearCompressAssign = null;
        private TextView tvProducerYear = null;
        private TextView tvAbsorberAssignTitle = null;

        /// <summary>
        /// The vehicle-specific relabelling block at the end of ChangeUiWithVehicleType runs only
        /// while this is true.
        /// </summary>
        private bool NoRequired = false;

        /// <summary>
        /// Loaded on first use in ChangeUiWithVehicleType and reused on later calls while non-null.
        /// </summary>
        private Android.Graphics.Drawables.Drawable drBtnFrontAssign = null;
        private Android.Graphics.Drawables.Drawable drBtnRearAssign = null;

        private void InitView(LayoutInflater inflater, ViewGroup container)
        {
            view = inflater.Inflate(Resource.Layout.fragment_settings, container, false);

            llYearOfManufacture = view.FindViewById<LinearLayout>(Resource.Id.setting_yearofmanufacture);
            llFrontRearAssign = view.FindViewById<LinearLayout>(Resource.Id.setting_front_rearassign);
            llAbsorberAssign = view.FindViewById<LinearLayout>(Resource.Id.setting_absorber_assign);
            rgYearOfManufacture = view.FindViewById<RadioGroup>(Resource.Id.rg_yearofmanufacture);
            rgFrontRearAssign = view.FindViewById<RadioGroup>(Resource.Id.rg_frontrearassign);
            rgFrontAssign = view.FindViewById<RadioGroup>(Resource.Id.rg_front_assign);
            rgRearAssign = view.FindViewById<RadioGroup>(Resource.Id.rg_rear_assign);

            btn2014Before = view.FindViewById<RadioButton>(Resource.Id.rb_2014_before);
            btn2015After = view.FindViewById<RadioButton>(Resource.Id.rb_2015_after);
            btnFrontAssign = view.FindViewById<RadioButton>(Resource.Id.rb_front_assign);
            btnRearAssign = view.FindViewById<RadioButton>(Resource.Id.rb_rear_assign);
            btnFrontExtendAssign = view.FindViewById<RadioButton>(Resource.Id.rb_front_extend_assign);
            btnFrontCompressAssign = view.FindViewById<RadioButton>(Resource.Id.rb_front_compress_assign);
            btnRearExtendAssign = view.FindViewById<RadioButton>(Resource.Id.rb_rear_extend_assign);
            btnRearCompressAssign = view.FindViewById<RadioButton>(Resource.Id.rb_rear_compress_assign);

            tvProducerYear = view.FindViewById<TextView>(Resource.Id.tv_producer_year);
            // The year-of-manufacture views start hidden. The year radio buttons are still read
            // and written by UILoad and UIStore.
            if (tvProducerYear != null)
            {
                tvProducerYear.Visibility = ViewStates.Gone;
            }
            if (llYearOfManufacture != null)
            {
                llYearOfManufacture.Visibility = ViewStates.Gone;
            }

            // Re-highlights the front and rear groups each time the single-side choice changes.
            rgFrontRearAssign.CheckedChange += RgFrontRearAssign_CheckedChange;

            tvAbsorberAssignTitle = view.FindViewById<TextView>(Resource.Id.tv_absorber_assign_title);

        }

        private void RgFrontRearAssign_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            backgroundAbsorberAssign();
        }

        /// <summary>
        /// Setting 類型的資料為遠端設定, 在剛進入 APP 時 get 一次, 離開此頁面時, 送 SET 命令.
        /// </summary>
        public void getParameterSettings()
        {
            // 當頁面當掉時, 此處會發生. 此時應退出此頁面.
            if (mActivity == null) { return; }

            // 讀取 SharedPreferences 檔案
            var settingDatas = IcmCommLib.SyviTec.Utils.Utility.GetMelsazoSharedPreferencesDatas(mActivity);
            // With no stored list, the fields keep whatever values they already had.
            if (settingDatas == null) { return; }

            // 取得要進行控制的 DeviceName. 此處使用 BLE DeviceName 進行萃取.
            var deviceName = StateMachine.DataModel.BleDeviceInfo.DeviceName;
            if (!string.IsNullOrEmpty(deviceName))
            {
                try
                {
                    // SingleOrDefault throws if two records share the name, and Equals throws on a
                    // record with a null name. Both cases land in the empty catch and leave the
                    // fields unchanged.
                    var mySettingData = settingDatas.Where(o => o.RegisterBleDeviceName.Equals(deviceName))
                                                .SingleOrDefault();
                    if (mySettingData != null)
                    {
                        // *** Settings ***
                        // 1. 車款年份
                        yearOfManufacture = mySettingData.AbsorberManufactureYear;

                        // 2.-1, 2.-2. 前輪、後輪避震模式
                        frontMode = mySettingData.FrontAbsorberIndividualMode;
                        rearMode = mySettingData.RearAbsorberIndividualMode;

                        // 3. 前輪卸力或是後輪卸力
                        singleMode = mySettingData.SingleAbsorberSidePos;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Same lookup as the parameterless overload, but reads preferences through the given
        /// activity and skips the mActivity check, so it does not rely on OnCreate having run.
        /// </summary>
        public void getParameterSettings(Activity activity)
        {
            var settingDatas = IcmCommLib.SyviTec.Utils.Utility.GetMelsazoSharedPreferencesDatas(activity);
            if (settingDatas == null) { return; }

            var deviceName = StateMachine.DataModel.BleDeviceInfo.DeviceName;
            if (!string.IsNullOrEmpty(deviceName))
            {
                try
                {
                    var mySettingData = settingDatas.Where(o => o.RegisterBleDeviceName.Equals(deviceName)).SingleOrDefault();
                    if (mySettingData != null)
                    {
                        // *** Settings ***
                        // 1. 車款年份
                        yearOfManufacture = mySettingData.AbsorberManufactureYear;

                        // 2.-1, 2.-2. 前輪、後輪避震模式
                        frontMode = mySettingData.FrontAbsorberIndividualMode;
                        rearMode = mySettingData.RearAbsorberIndividualMode;

                        // 3. 前輪卸力或是後輪卸力
                        singleMode = mySettingData.SingleAbsorberSidePos;

                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void UILoad()
        {
            // Null until InitView has run, so this returns when called before the view exists.
            if (btn2015After == null) { return; }

            // Any value other than YEAR2015_AFTER checks the 2014 button. Likewise, any
            // single-side value other than Rear checks the front button.
            if (yearOfManufacture == MelsazoAbsorberManufactureYear.YEAR2015_AFTER)
            {
                btn2015After.Checked = true;
            }
            else
            {
                btn2014Before.Checked = true;
            }

            if (singleMode == MelsazoSingleAbsorberSidePos.Rear)
            {
                btnRearAssign.Checked = true;
            }
            else
            {
                btnFrontAssign.Checked = true;
            }

            // A mode that is neither EXTEND nor COMPRESSION leaves that group's buttons as they
            // were.
            if (frontMode == MelsazoAbsorberIndividualMode.EXTEND)
            {
                btnFrontExtendAssign.Checked = true;
            }
            else if (frontMode == MelsazoAbsorberIndividualMode.COMPRESSION)
            {
                btnFrontCompressAssign.Checked = true;
            }

            if (rearMode == MelsazoAbsorberIndividualMode.EXTEND)
            {
                btnRearExtendAssign.Checked = true;
            }
            else if (rearMode == MelsazoAbsorberIndividualMode.COMPRESSION)
            {
                btnRearCompressAssign.Checked = true;
            }

            ChangeUiWithVehicleType();
        }

        /// <summary>
        /// Picks the front and rear assign button artwork for the current vehicle type. For
        /// example, KV51_R1200RS selects the 1200RS pair and KV62_F900RR the f850gs pair. A type in
        /// no case keeps both ids at -1 and returns before anything changes.
        /// </summary>
        protected void ChangeUiWithVehicleType()
        {
            var vehicleType = MelsazoVehicleManager.CurrentVehicle;
            int frontAssignResId = -1;
            int rearAssignResId = -1;

            switch (vehicleType)
            {
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KV11_R1250RS:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KV51_R1200RS:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KV61_R1200RS:
                    frontAssignResId = Resource.Drawable.btn_fort_assign_1200RS;
                    rearAssignResId = Resource.Drawable.btn_rear_assign_1200RS;
                    break;
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KV21_R1200GS:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KV31_R1250GS:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KV32_R1250GS:
                    frontAssignResId = Resource.Drawable.btn_fort_assign_gs;
                    rearAssignResId = Resource.Drawable.btn_rear_assign_gs;
                    break;
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KV12_F850GS:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KV13_F850GS:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KV62_F900RR:
                    frontAssignResId = Resource.Drawable.btn_fort_assign_f850gs;
                    rearAssignResId = Resource.Drawable.btn_rear_assign_f850gs;
                    break;
                default:
                    break;
            }
            if (frontAssignResId == -1) { return; }
            // Once cached, the drawable is reused even if a later call computes a different
            // resource id.
            if (drBtnFrontAssign == null)
            {
                drBtnFrontAssign = mContext.Resources.GetDrawable(frontAssignResId);
            }
            if (drBtnFrontAssign == null) { return; }

            // The rear drawable is only applied after the front one has been loaded, because each
            // failed step returns early.
            btnFrontAssign.Background = drBtnFrontAssign;

            if (rearAssignResId == -1) { return; }
            if (drBtnRearAssign == null)
            {
                drBtnRearAssign = mContext.Resources.GetDrawable(rearAssignResId);
            }
            if (drBtnRearAssign == null) { return; }
            btnRearAssign.Background = drBtnRearAssign;

            if (NoRequired)
            {
                // Only these three vehicle types get the relabelled rear-compress button and the
                // year views hidden again.
                if (vehicleType == tw.com.icm.melsazo.enums.MelsazoVehicleType.KV11_R1250RS
                    || vehicleType == tw.com.icm.melsazo.enums.MelsazoVehicleType.KV21_R1200GS
                    || vehicleType == tw.com.icm.melsazo.enums.MelsazoVehicleType.KV12_F850GS)
                {
                    int resId = Resource.String.setting_singleside_front_or_rear_assign_title;
                    string text = mContext.Resources.GetString(resId);
                    btnRearCompressAssign.Text = text;

                    tvProducerYear = view.FindViewById<TextView>(Resource.Id.tv_producer_year);
                    if (tvProducerYear != null)
                    {
                        tvProducerYear.Visibility = ViewStates.Gone;
                    }
                    if (llYearOfManufacture != null)
                    {
                        llYearOfManufacture.Visibility = ViewStates.Gone;
                    }
                }
            }
        }

        /// <summary>
        /// 將介面上的 RadioButton/CheckBox 轉換成 Enum 並記錄於記憶體中.
        /// </summary>
        public void UIStore()
        {
            // Returns when the view was never built, leaving fields and the data model untouched.
            if (btn2015After == null) { return; }

            // 1. 車款年份
            if (btn2015After.Checked)
            {
                yearOfManufacture = MelsazoAbsorberManufactureYear.YEAR2015_AFTER;
            }
            else
            {
                yearOfManufacture = MelsazoAbsorberManufactureYear.YEAR2014_BEFORE;
            }

            // 3. 前輪卸力或後輪卸力
            if (btnFrontAssign.Checked)
            {
                singleMode = MelsazoSingleAbsorberSidePos.Front;
            }
            else
            {
                singleMode = MelsazoSingleAbsorberSidePos.Rear;
            }

            // 2. 前輪避震模式
            // front mode
            if (btnFrontExtendAssign.Checked)
            {
                frontMode = MelsazoAbsorberIndividualMode.EXTEND;
            }
            else if (btnFrontCompressAssign.Checked)
            {
                frontMode = MelsazoAbsorberIndividualMode.COMPRESSION;
            }

            // 2. 後輪避震模式
            if (btnRearExtendAssign.Checked)
            {
                rearMode = MelsazoAbsorberIndividualMode.EXTEND;
            }
            else if (btnRearCompressAssign.Checked)
            {
                rearMode = MelsazoAbsorberIndividualMode.COMPRESSION;
            }
            // Pushes the single-side position and both individual modes into the shared data model
            // in one call.
            StateMachine.DataModel.SetAbsorberMode(singleMode, frontMode, rearMode);
        }

        /// <summary>
        /// 將記憶體中的資料 set 到 SharedPreference 檔案
        /// </summary>
        public void setParameterSettings()
        {
            // 1. 讀取 SharedPreference 檔案
            var settingDatas = IcmCommLib.SyviTec.Utils.Utility.GetMelsazoSharedPreferencesDatas(mActivity);
            // Without a stored list, nothing is saved, so the edited values live only in fields
            // and the data model.
            if (settingDatas == null) { return; }

            // 2. 取得要進行設定的 BLE 裝置名稱
            //    ** 這個值在 App 啟動之初時儲存. 若讀取失敗, 則從 檔案系統 載入 **
            var deviceName = StateMachine.DataModel.DeviceInfo_Name;
            if (string.IsNullOrEmpty(deviceName))
            {
                deviceName = new SharedPreferencesExtractor(mActivity).GetBleDeviceName();
            }

            // 3. 如果 DeviceName 不為空, 則進行設定
            if (!string.IsNullOrEmpty(deviceName))
            {
                try
                {
                    // Sets the four fields on every record whose name matches and returns each
                    // record unchanged otherwise. The saved list therefore has the same count as
                    // the loaded one, and no record is added when none matches.
                    var list = settingDatas
                        .Select(o => {
                            if (o.RegisterBleDeviceName.Equals(deviceName))
                            {
                                o.AbsorberManufactureYear = this.yearOfManufacture;
                                o.FrontAbsorberIndividualMode = this.frontMode;
                                o.RearAbsorberIndividualMode = this.rearMode;
                                o.SingleAbsorberSidePos = this.singleMode;
                            }
                            return o;
                        })
                        .ToList();

                    // An exception here, or a null record name in the lambda above, is swallowed
                    // by the empty catch and nothing is saved.
                    IcmCommLib.SyviTec.Utils.Utility.SaveMelsazoSharedPreferencesData(mActivity, list);

                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 車輛動態圖: 前/後胎避震設定模式
        /// </summary>
        public void backgroundFrontRearAssign()
        {
            if (llFrontRearAssign == null) { return; }
            // The background swap is posted to the UI thread, so the caller need not be on it.
            mActivity.RunOnUiThread(() =>
            {
                if (StateMachine.DataModel.IsSingleSideFrontOrRear)
                {
                    llFrontRearAssign.SetBackgroundResource(Resource.Drawable.bg_im_front_or_rear_rsca_04);
                }
                else
                {
                    llFrontRearAssign.SetBackgroundResource(Resource.Drawable.bg_im_front_or_rear_rsca_03);
                }
            }); ;
        }

        /// <summary>
        /// 車輛動態圖: 前胎/後胎避震模式
        /// </summary>
        public void backgroundAbsorberAssign()
        {
            if (llAbsorberAssign == null) { return; }
            var absorberType = StateMachine.DataModel.OriginAbsorberSupported;

            // 0b0011 or 0b1100 hides the absorber-assign section and shows the front/rear section.
            // 0b1111 leaves both as they are, and any other value shows both. These visibility
            // changes run on the calling thread, while the highlight below is posted to the UI
            // thread.
            if (absorberType == 0b0011 || absorberType == 0b1100)
            {
                llAbsorberAssign.Visibility = ViewStates.Gone;
                llFrontRearAssign.Visibility = ViewStates.Visible;
            }
            else if(absorberType == 0b1111)
            {
                // 都不改變
            }
            else
            {
                llAbsorberAssign.Visibility = ViewStates.Visible;
                llFrontRearAssign.Visibility = ViewStates.Visible;
            }

            mActivity.RunOnUiThread(() =>
            {
                // The group for the side picked in the front/rear radio group gets the white
                // background and the other gets gray.
                if (btnFrontAssign.Checked)
                {
                    rgFrontAssign.SetBackgroundResource(Resource.Drawable.bg_assign_white);
                    rgRearAssign.SetBackgroundResource(Resource.Drawable.bg_assign_gray);
                }
                else
                {
                    rgFrontAssign.SetBackgroundResource(Resource.Drawable.bg_assign_gray);
                    rgRearAssign.SetBackgroundResource(Resource.Drawable.bg_assign_white);
                }
            });
        }

        public void setBackground()
        {
            backgroundAbsorberAssign();
        }

        // 被遮蔽時
        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);
            Android.Util.Log.Debug("SettingsFragment", "---------onHiddenChanged");
            // On show, reload from preferences and refresh the UI, then return so the save path
            // below does not run.
            if (!hidden)
            {
                getParameterSettings();
                UILoad();
                setBackground();
                return;
            }

            // UIStore must come first because setParameterSettings and setYear both read the
            // fields it fills from the buttons.
            UIStore();
            setParameterSettings();
            setYear();

            // The null-conditional chain skips re-enabling when the UI model, home fragment or its
            // image is not available.
            if (StateMachine.UIModel?.HomeFragment?.imgSettings == null) { return; }
            StateMachine.UIModel.HomeFragment.imgSettings.Enabled = true;
        }

        private void setYear()
        {
            // Any value other than YEAR2015_AFTER sends the 2014 message.
            if (YearOfManufacture == MelsazoAbsorberManufactureYear.YEAR2015_AFTER)
            {
                StateMachine.Instance.SendMessage(StateMachineStatus.send2015After);
            }
            else
            {
                StateMachine.Instance.SendMessage(StateMachineStatus.send2014Before);
            }
        }

        // For Debugging
        private static void ShowMessage(string message)
        {
            // Uses the static application context captured in OnCreate, so it fails if called
            // before any instance's OnCreate has run.
            Android.Widget.Toast.MakeText(mContext, message, ToastLength.Long).Show();
        }
    }
}
