/*
 * Drives the home screen of the app: it inflates the home layout, shows the front and rear
 * absorber values, and routes taps to other pages through UIModel. OnCreate stores the activity,
 * the application context and the static instance. OnCreateView then builds the views, marks the
 * fragment as initialised and picks backgrounds by vehicle type. After that, outside callers
 * refresh the screen: ChangeButtonStatus restyles the two setting buttons, and ReadAbsorberMode
 * must run before ModeChangeBG() and ValueChange, because both read the AbsorberMode field it
 * fills. UpdateDB saves the Absorber that matches the current DataModel mode into the Demo object.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using CommonLib.CaldaRel.Data;
using System;
using static MonoAndroid_MelsaZo.SRC.StateMachine;
using Mono_ios_Melsazo.SRC;
using Mono_ios_Melsazo.SRC.Models;
using tw.com.icm.melsazo.models;
using tw.com.icm.melsazo.enums;
using SQLiteLib;

namespace MonoAndroid_MelsaZo
{
    public class HomeFragment : Android.App.Fragment
    {
        private MelsazoDemo demo;
        public MelsazoDemo Demo
        {
            get { return demo; }
            set { demo = value; }
        }

        private View view;

        public TextView tvText;
        public Button btnGoFrontAbsorberSetting;
        public Button btnGoRearAbsorberSetting;
        public ImageView imgFrontCircle;
        public TextView tvFrontExtendValue;
        public TextView tvFrontCompressValue;
        public ImageView imgRearCircle;
        public TextView tvRearExtendValue;
        public TextView tvRearCompressValue;

        LinearLayout ll_bg_home;

        public ImageView imgSettings;

        Activity mActivity;
        /// <summary>
        /// Static so the static ShowMessage can build toasts; it holds the application context
        /// taken in OnCreate, so it stays valid while the fragment's views are rebuilt.
        /// </summary>
        static Context mContext;

        static readonly int RECOVERY_REQUEST = 1;

        public delegate void UIUpdateHandler();
        private static HomeFragment Instance;
        public UIUpdateHandler UpdateTimerValue;

        /// <summary>
        /// False from OnCreate until OnCreateView has returned its views, so callers can test
        /// IsInited before touching the view fields below.
        /// </summary>
        bool isInited;

        Button btnChangeMode;

        public AbsorberMode AbsorberMode;

        Android.Views.View title;
        Android.Views.View value_seting;
        Android.Views.View absorber_front_setting;
        Android.Views.View absorber_rear_setting;

        /// <summary>
        /// Cache of the front and rear button states last applied by ChangeButtonStatus, so a
        /// background is only swapped when the computed state differs. They start true, so nothing
        /// changes until a side first turns out unsupported.
        /// </summary>
        bool FrontStatus = true;
        bool RearStatus = true;

        LinearLayout llFront;
        LinearLayout llRear;
        LinearLayout simChangeMode;

        public bool IsInited
        {
            get
            {
                return isInited;
            }
        }


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Reset here so that IsInited reads false until OnCreateView has built the new views.
            isInited = false;
            mActivity = Activity;
            mContext = Activity.ApplicationContext;
            Instance = this;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitView(inflater, container);
            // Set before ChangeUiWithVehicleType, which writes backgrounds into views that
            // InitView has just found.
            isInited = true;
            UIModel.CurrentPage = MonoAndroid_MelsaZo.SRC.Enum.Page.主页;
            ChangeUiWithVehicleType();
            return view;
        }

        public void ChangeUiWithVehicleType()//改變車型的 UI
        {
            // The vehicle type is captured before the reassignment below, so the switch uses the
            // value as it was read here.
            MelsazoVehicleType t = MelsazoVehicleManager.CurrentVehicle;

            if (MelsazoVehicleManager.CurrentVehicle == MelsazoVehicleType.DEFAULT)
            {
                MelsazoVehicleManager.CurrentVehicle = default(MelsazoVehicleType);
            }


            int background = -1;
            int reartired = -1;
            switch (t)//輸入 vehicle_type 之後，會有對應的圖片出來
            {
                //大車二代
                case MelsazoVehicleType.Fork:
                case MelsazoVehicleType.MassApollo:
                case MelsazoVehicleType.FatEye:
                    background = Resource.Drawable.home_bg_2nd_large;
                    reartired = Resource.Drawable.adjuster_bg_2nd_large;
                    break;

                //二代中車
                case MelsazoVehicleType.MiddleFork:
                case MelsazoVehicleType.MiddleApollo:
                case MelsazoVehicleType.I_YE:
                    background = Resource.Drawable.home_bg_2nd_middle;
                    reartired = Resource.Drawable.adjuster_bg_2nd_middle;
                    break;
                case MelsazoVehicleType.EBike:
                case MelsazoVehicleType.HardTail:
                case MelsazoVehicleType.FullSuspension:
                    background = Resource.Drawable.home_bg_2air;
                    reartired = Resource.Drawable.adjuster_bg;
                    break;
            }

            // No case matched the vehicle type, so the background that InitView set is left in
            // place and the rear rim keeps its layout drawable.
            if (background == -1)
            {
                return;
            }

            Drawable drawable_home_bg_2air2 = mContext.Resources.GetDrawable(background);
            // If the home background cannot be loaded, the method returns early and the rear rim
            // is not changed either.
            if (drawable_home_bg_2air2 == null) return;
            SetHomepageBackground(drawable_home_bg_2air2);
            Drawable drawable_adjuster_bg_2nd = mContext.Resources.GetDrawable(reartired);
            if (drawable_adjuster_bg_2nd == null) return;
            SetHomeRearAdjustmentRim(drawable_adjuster_bg_2nd);


        }

        public override void OnResume()
        {
            base.OnResume();
        }

        #region SWITCH_UI
        /// <summary>
        /// Front and rear sections come from the same child layout and share ids such as
        /// tvExtendValue and btnGoSetting. Each lookup is therefore scoped to its own section view.
        /// A search from the root view would return the first match for both sides.
        /// </summary>
        private void InitView(LayoutInflater inflater, ViewGroup container)
        {
            view = inflater.Inflate(Resource.Layout.home_layout, container, false);

            ll_bg_home = view.FindViewById<LinearLayout>(Resource.Id.ll_bg_home);
            title = view.FindViewById<View>(Resource.Id.title);
            imgSettings = title.FindViewById<ImageView>(Resource.Id.imgSettings);
            simChangeMode = view.FindViewById<LinearLayout>(Resource.Id.simChangeMode);
            btnChangeMode = view.FindViewById<Button>(Resource.Id.btnChangeMode);
            value_seting = view.FindViewById<View>(Resource.Id.value_settings);
            absorber_front_setting = value_seting.FindViewById<View>(Resource.Id.absorber_front_setting);
            absorber_rear_setting = value_seting.FindViewById<View>(Resource.Id.absorber_rear_setting);

            tvFrontExtendValue = absorber_front_setting.FindViewById<TextView>(Resource.Id.tvExtendValue);
            tvFrontCompressValue = absorber_front_setting.FindViewById<TextView>(Resource.Id.tvCompressValue);
            btnGoFrontAbsorberSetting = absorber_front_setting.FindViewById<Button>(Resource.Id.btnGoSetting);
            llFront = absorber_front_setting.FindViewById<LinearLayout>(Resource.Id.llFront);

            tvRearExtendValue = absorber_rear_setting.FindViewById<TextView>(Resource.Id.tvExtendValue);
            tvRearCompressValue = absorber_rear_setting.FindViewById<TextView>(Resource.Id.tvCompressValue);
            btnGoRearAbsorberSetting = absorber_rear_setting.FindViewById<Button>(Resource.Id.btnGoSetting);
            llRear = absorber_rear_setting.FindViewById<LinearLayout>(Resource.Id.llRear);

            tvFrontExtendValue.Typeface = UIModel.fontch;
            tvFrontCompressValue.Typeface = UIModel.fontch;
            tvRearExtendValue.Typeface = UIModel.fontch;
            tvRearCompressValue.Typeface = UIModel.fontch;

            // Values stay blank until ValueChange fills them from DataModel.
            tvFrontExtendValue.Text = "";
            tvFrontCompressValue.Text = "";
            tvRearExtendValue.Text = "";
            tvRearCompressValue.Text = "";

            // The whole section and its button are wired to the same handler, so a tap anywhere on
            // a side opens that side's page, subject to the same support check.
            absorber_front_setting.Click += BtnGoFrontAbsorberSetting_Click;
            absorber_rear_setting.Click += BtnGoRearAbsorberSetting_Click;

            btnGoFrontAbsorberSetting.Click += BtnGoFrontAbsorberSetting_Click;
            btnGoRearAbsorberSetting.Click += BtnGoRearAbsorberSetting_Click;
            simChangeMode.Click += BtnChangeMode_Click;
            btnChangeMode.Click += BtnChangeMode_Click;

            imgSettings.Visibility = ViewStates.Visible;
            imgSettings.Click += ImgSettings_Click;
            //因應尺寸差異，需要動態修改背景
            MainActivity.Instance.SetBackgroundImgFromDCIMDirectory("bg_home.png", ll_bg_home, Resource.Drawable.home_bg_2air2);

        }

        /// <summary>
        /// Each setter ignores a null drawable and also does nothing before InitView has found its
        /// layout, so an early call is silently dropped.
        /// </summary>
        public void SetHomepageBackground(Drawable background)
        {
            if (ll_bg_home == null || background == null)
            {
                return;
            }
            ll_bg_home.Background = background;
        }

        public void SetHomeFrontAdjustmentRim(Drawable frontRim)
        {
            if (llFront == null || frontRim == null)
            {
                return;
            }
            llFront.Background = frontRim;
        }

        public void SetHomeRearAdjustmentRim(Drawable rearRim)
        {
            if (llRear == null || rearRim == null)
            {
                return;
            }
            llRear.Background = rearRim;
        }

        #endregion

        private void ImgSettings_Click(object sender, EventArgs e)
        {
            imgSettings.Enabled = false;//保險措施

            // Navigation waits until all four support flags have been reported. If any flag is
            // still NotSet, a toast is shown and the tap does nothing else.
            if (DataModel.IsFrontExtendSupported == AbsorberSupportedStatus.NotSet || DataModel.IsFrontCompressSupported == AbsorberSupportedStatus.NotSet || DataModel.IsRearExtendSupported == AbsorberSupportedStatus.NotSet || DataModel.IsRearCompressSupported == AbsorberSupportedStatus.NotSet)
            {
                Toast.MakeText(mActivity, "Not Ready!!", ToastLength.Long).Show();
                return;
            }

            // With every flag known, opening settings needs at least one supported direction. For
            // example, front extend Supported with the other three flags neither NotSet nor
            // Supported still opens the page. If no flag is Supported, the tap ends without a
            // message.
            if (DataModel.IsFrontExtendSupported == AbsorberSupportedStatus.Supported || DataModel.IsFrontCompressSupported == AbsorberSupportedStatus.Supported || DataModel.IsRearExtendSupported == AbsorberSupportedStatus.Supported || DataModel.IsRearCompressSupported == AbsorberSupportedStatus.Supported)
            {
                UIModel.SwitchFragmentToSettings();
            }
        }



        /// <summary>
        /// Uses the Mode1 flags, the same rule that ChangeButtonStatus uses for the button's look,
        /// so an active-looking button is one that navigates.
        /// </summary>
        private void BtnGoFrontAbsorberSetting_Click(object sender, EventArgs e)
        {
            if (DataModel.IsFrontExtendSupportedMode1 == AbsorberSupportedStatus.Supported || DataModel.IsFrontCompressSupportedMode1 == AbsorberSupportedStatus.Supported)
            {
                GoFrontAbsorberStatusPage();
            }
        }


        private void BtnGoRearAbsorberSetting_Click(object sender, EventArgs e)
        {
            if (DataModel.IsRearExtendSupportedMode1 == AbsorberSupportedStatus.Supported || DataModel.IsRearCompressSupportedMode1 == AbsorberSupportedStatus.Supported)
            {
                GoRearAbsorberStatusPage();
            }
        }

        /// <summary>
        /// A side counts as enabled when its extend or its compress flag is Supported in Mode1. For
        /// example, if the front is unsupported in both directions, front becomes false. That
        /// differs from the cached true, so the front button gets the disabled drawable once, and
        /// later calls leave it alone until support returns.
        /// </summary>
        public void ChangeButtonStatus()
        {
            //Mode1 為基準選前後避震器的啟動開關
            bool front = (DataModel.IsFrontExtendSupportedMode1 == AbsorberSupportedStatus.Supported || DataModel.IsFrontCompressSupportedMode1 == AbsorberSupportedStatus.Supported);
            bool rear = (DataModel.IsRearExtendSupportedMode1 == AbsorberSupportedStatus.Supported || DataModel.IsRearCompressSupportedMode1 == AbsorberSupportedStatus.Supported);
            if (front != FrontStatus)
            {
                FrontStatus = front;
                if (FrontStatus)
                {
                    btnGoFrontAbsorberSetting.SetBackgroundResource(Resource.Drawable.ic_credit_card_white_36dp);
                }
                else
                {
                    btnGoFrontAbsorberSetting.SetBackgroundResource(Resource.Drawable.ic_credit_card_white_36dp_disable);
                }
            }

            if (rear != RearStatus)
            {
                RearStatus = rear;
                if (RearStatus)
                {
                    btnGoRearAbsorberSetting.SetBackgroundResource(Resource.Drawable.ic_credit_card_white_36dp);
                }
                else
                {
                    btnGoRearAbsorberSetting.SetBackgroundResource(Resource.Drawable.ic_credit_card_white_36dp_disable);
                }
            }
        }

        void BtnChangeMode_Click(object sender, EventArgs e)
        {
            UIModel.SwitchFragmentToModeChange();
        }


        private void GoFrontAbsorberStatusPage()
        {
            UIModel.SwitchFragmentToFrontAbsorberStatus();
        }


        private void GoRearAbsorberStatusPage()
        {
            UIModel.SwitchFragmentToRearAbsorberStatus();
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            Android.Util.Log.Debug("HomeFragment", "---------onHiddenChanged");
        }

        /// <summary>
        /// Copies the current mode into the field that ModeChangeBG() and ValueChange read, so it
        /// has to be called before them for fresh data.
        /// </summary>
        public void ReadAbsorberMode()
        {
            AbsorberMode = DataModel.CurrentAbsorberMode;
        }

        /// <summary>
        /// Only Comfortable, Normal and Sport have button drawables; any other mode leaves the
        /// current background unchanged.
        /// </summary>
        public void ModeChangeBG()
        {
            switch (AbsorberMode)
            {
                case AbsorberMode.Comfortable:
                    btnChangeMode.SetBackgroundResource(Resource.Drawable.btn_mode_change_com);
                    break;
                case AbsorberMode.Normal:
                    btnChangeMode.SetBackgroundResource(Resource.Drawable.btn_mode_change_nor);
                    break;
                case AbsorberMode.Sport:
                    btnChangeMode.SetBackgroundResource(Resource.Drawable.btn_mode_change_sport);
                    break;
            }
        }

        /// <summary>
        /// Same mapping as the overload above, but it takes the mode directly, so neither
        /// ReadAbsorberMode nor the AbsorberMode field is needed.
        /// </summary>
        public void ModeChangeBG(AbsorberMode mode)
        {
            switch (mode)
            {
                case AbsorberMode.Comfortable:
                    btnChangeMode.SetBackgroundResource(Resource.Drawable.btn_mode_change_com);
                    break;
                case AbsorberMode.Normal:
                    btnChangeMode.SetBackgroundResource(Resource.Drawable.btn_mode_change_nor);
                    break;
                case AbsorberMode.Sport:
                    btnChangeMode.SetBackgroundResource(Resource.Drawable.btn_mode_change_sport);
                    break;
            }
        }

        /// <summary>
        /// Fills the four value labels from the Mode1 settings of the mode in the AbsorberMode
        /// field. If either the front or the rear setting is missing, all four labels keep their
        /// previous text.
        /// </summary>
        public void ValueChange()
        {
            AbsorberSetting mode1 = DataModel.GetFrontAbsorberSettingMode1(AbsorberMode);
            AbsorberSetting rearMode1 = DataModel.GetRearAbsorberSettingMode1(AbsorberMode);
            if (mode1 == null || rearMode1 == null)
            {
                return;
            }

            // Each label is checked on its own: a supported direction shows its value padded to at
            // least two digits, and an unsupported one shows "--". For example, an ExtendValue of
            // 5 shows "05", 12 shows "12" and 123 shows "123".
            if (DataModel.IsFrontExtendSupportedMode1 == AbsorberSupportedStatus.Supported)
            {
                tvFrontExtendValue.Text = string.Format("{0:00}", mode1.ExtendValue);
            }
            else
            {
                tvFrontExtendValue.Text = "--";
            }

            if (DataModel.IsFrontCompressSupportedMode1 == AbsorberSupportedStatus.Supported)
            {
                tvFrontCompressValue.Text = string.Format("{0:00}", mode1.CompressValue);
            }
            else
            {
                tvFrontCompressValue.Text = "--";
            }

            if (DataModel.IsRearExtendSupportedMode1 == AbsorberSupportedStatus.Supported)
            {
                tvRearExtendValue.Text = string.Format("{0:00}", rearMode1.ExtendValue);
            }
            else
            {
                tvRearExtendValue.Text = "--";
            }

            if (DataModel.IsRearCompressSupportedMode1 == AbsorberSupportedStatus.Supported)
            {
                tvRearCompressValue.Text = string.Format("{0:00}", rearMode1.CompressValue);
            }
            else
            {
                tvRearCompressValue.Text = "--";
            }
        }


        #region Toast
        private static void ShowMessage(string message)
        {
            Toast.MakeText(mContext, message, ToastLength.Long).Show();
        }
        #endregion

        /// <summary>
        /// Saves the Absorber that matches DataModel.CurrentAbsorberMode, which may differ from the
        /// AbsorberMode field. Demo must be assigned first, because demo is read without a null
        /// check.
        /// </summary>
        public void UpdateDB()
        {
            demo.UpdateMelsazoDemo(GetCurrentDemoModel());
        }

        /// <summary>
        /// Maps a mode to one of the three Absorber objects held by demo. Any mode other than
        /// Comfortable, Normal or Sport falls back to Normal.
        /// </summary>
        public Absorber GetCurrentDemoModel(AbsorberMode mode)
        {
            if (mode == AbsorberMode.Comfortable)
            {
                return demo.Comfortable;
            }
            else if (mode == AbsorberMode.Normal)
            {
                return demo.Normal;
            }
            else if (mode == AbsorberMode.Sport)
            {
                return demo.Sport;
            }
            return demo.Normal;
        }

        /// <summary>
        /// Same mapping as the overload above, but the mode is read from
        /// DataModel.CurrentAbsorberMode each time it is called.
        /// </summary>
        public Absorber GetCurrentDemoModel()
        {
            if (DataModel.CurrentAbsorberMode == AbsorberMode.Comfortable)
            {
                return demo.Comfortable;
            }
            else if (DataModel.CurrentAbsorberMode == AbsorberMode.Normal)
            {
                return demo.Normal;
            }
            else if (DataModel.CurrentAbsorberMode == AbsorberMode.Sport)
            {
                return demo.Sport;
            }
            return demo.Normal;
        }
    }
}
