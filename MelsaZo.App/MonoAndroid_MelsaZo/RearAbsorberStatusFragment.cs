/*
 * Shows the rear absorber's extend and compress values as two tappable panels, each with a
 * two-digit number and a vertically clipped progress bar, over a background chosen by absorber
 * mode and then by vehicle type. OnCreate caches the activity and OnCreateView builds the view
 * through InitView, which makes the first updateUI call; hiding or showing the fragment calls
 * updateUI again. updateUI runs updateBackground and then UpdateValue in one UI-thread action:
 * updateBackground sets the supported flags, panel colours and bar drawables, and calls
 * ChangeUiWithVehicleType, which for some vehicle types recolours the compress panel. UpdateValue
 * then writes numbers and bar levels, and the click handlers open the rear setting screen only for
 * supported components.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.Percent;
using Android.Util;
using Android.Widget;
using Android.Views;
using Android.Graphics.Drawables;
using tw.com.icm.melsazo.enums;
using tw.com.icm.melsazo.models;
using CommonLib.CaldaRel.Data;
using MonoAndroid_MelsaZo.SRC.Enum;
using static MonoAndroid_MelsaZo.SRC.StateMachine;

namespace MonoAndroid_MelsaZo
{
    /// <summary>
    /// 後避震器狀態Fragment
    /// </summary>
    public class RearAbsorberStatusFragment : Android.App.Fragment
    {
        /// <summary>
        /// Root view inflated in InitView; null until OnCreateView has run.
        /// </summary>
        View view;
        LinearLayout pad_rear;
        private View viewExtend, viewCompress;
        public TextView tvText;
        Activity mActivity;
        /// <summary>
        /// Static so the static ShowMessage can toast without an instance; each OnCreate overwrites
        /// it with the application context.
        /// </summary>
        static Context mContext;
        /// <summary>
        /// Static, so it holds whichever instance ran OnCreate most recently.
        /// </summary>
        static private RearAbsorberStatusFragment Instance;
        public UIUpdateHandler UpdateTimerValue;
        /// <summary>
        /// False from OnCreate until OnCreateView has built the view, and read through IsInited.
        /// </summary>
        bool isInited;
        private static readonly int RECOVERY_REQUEST = 1;
        private AutoResizeTextView tvDigits_Extend, tvDigits_Compress;
        /// <summary>
        /// Bar images loaded once in InitView; mode changes wrap one of them in a new ClipDrawable
        /// rather than changing these.
        /// </summary>
        private Drawable red_Bar;
        private Drawable green_Bar;
        private Drawable blue_Bar;
        private ProgressBar gbar_Extend, gbar_Compress;
        /// <summary>
        /// The progress drawables currently on the two bars; replaced by updateBackground on each
        /// refresh with a known mode.
        /// </summary>
        private ClipDrawable drawable_Extend, drawable_Compress;
        /// <summary>
        /// Written by updateBackground and, for some vehicles, again by ChangeUiWithVehicleType;
        /// read by UpdateValue and the click handlers.
        /// </summary>
        private bool CompressSupported, ExtendSupported;

        public bool IsInited { get => isInited; }


        private PercentRelativeLayout prlExtend, prlCompress;

        public delegate void UIUpdateHandler();

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.isInited = false;
            mActivity = this.Activity;
            mContext = this.Activity.ApplicationContext;
            Instance = this;

        }

        /// <summary>
        /// isInited turns true only after InitView returns, so it is still false during the first
        /// updateUI call that InitView makes.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);
            InitView(inflater,container);
            isInited = true;

            return view;
        }

        /// <summary>
        /// 初始化ＵＩ介面
        /// </summary>
        private void InitView(LayoutInflater inflater, ViewGroup container)
        {


            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            view = inflater.Inflate(Resource.Layout.fragment_rear_main, container, false);

            red_Bar = Resources.GetDrawable(Resource.Drawable.loginprogressdrawable_red);
            green_Bar = Resources.GetDrawable(Resource.Drawable.loginprogressdrawable_blue);
            blue_Bar = Resources.GetDrawable(Resource.Drawable.loginprogressdrawable_darkblue);


            pad_rear = view.FindViewById<LinearLayout>(Resource.Id.pad_font_and_rear);
            pad_rear.SetBackgroundResource(Resource.Drawable.bg_font_sport);

            // Both panels use the same child ids (pad_main, tvDigits, gbar), so each lookup is
            // scoped to its own panel view rather than to the root.
            viewExtend = view.FindViewById<View>(Resource.Id.viewExtend);
            prlExtend = viewExtend.FindViewById<PercentRelativeLayout>(Resource.Id.pad_main);
            viewExtend.Click += ViewExtend_Click;
            prlExtend.SetBackgroundResource(Resource.Color.darkbluecolor);
            

            tvDigits_Extend = viewExtend.FindViewById<AutoResizeTextView>(Resource.Id.tvDigits);
            gbar_Extend = viewExtend.FindViewById<ProgressBar>(Resource.Id.gbar);

            tvDigits_Extend.Typeface = UIModel.fontch;//設定字型

            // The ProgressBar turns Progress into the drawable's level and the ClipDrawable shows
            // only that fraction of the bar along its vertical axis; Progress 0 leaves the bar
            // empty until UpdateValue fills it.
            drawable_Extend = new ClipDrawable(this.green_Bar, GravityFlags.Left, ClipDrawableOrientation.Vertical);
            gbar_Extend.ProgressDrawable = drawable_Extend;
            gbar_Extend.Progress = 0;


            viewCompress = view.FindViewById<View>(Resource.Id.viewCompress);
            prlCompress = viewCompress.FindViewById<PercentRelativeLayout>(Resource.Id.pad_main);
            viewCompress.Click += ViewCompress_Click;

            tvDigits_Compress = viewCompress.FindViewById<AutoResizeTextView>(Resource.Id.tvDigits);
            tvDigits_Compress.Typeface = UIModel.fontch;//設定字型

            gbar_Compress = viewCompress.FindViewById<ProgressBar>(Resource.Id.gbar);


            drawable_Compress = new ClipDrawable(this.red_Bar, GravityFlags.Left, ClipDrawableOrientation.Vertical);
            gbar_Compress.ProgressDrawable = drawable_Compress;
            gbar_Compress.Progress = 0;

            // mActivity is already set by OnCreate here, so this first call posts the first
            // background and value refresh.
            updateUI();
        }



        /// <summary>
        /// Picks the rear background by vehicle group and mode, then for three listed vehicle types
        /// re-reads the rear compress flag and repaints the compress panel. Example: for one of
        /// those three with rear compress unsupported, updateBackground first paints the panel idle
        /// and this method then paints it darkgraycolor; when supported it goes from actboxcolor to
        /// darkbluecolor.
        /// </summary>
        protected void ChangeUiWithVehicleType()
        {

            MelsazoVehicleType vehicletype = MelsazoVehicleManager.CurrentVehicle;//目前選項
            AbsorberMode mode = DataModel.CurrentAbsorberMode;//目前模式


            // Stays -1 for a vehicle outside the three groups or a mode other than the three
            // listed, and then the background set by updateBackground is kept.
            int resID = -1;//共用預設值





            switch (vehicletype)
            {
                case MelsazoVehicleType.MelsazoVehicleType_MODELA_GLADIUS:
                case MelsazoVehicleType.MelsazoVehicleType_MODELG_MAXSAM:
                case MelsazoVehicleType.MelsazoVehicleType_MODELH_RAPID:
                    if (mode == AbsorberMode.ModeComfortable)
                    {
                        resID = Resource.Drawable.bg_rear_idle_galdius_modea;
                    }
                    else if (mode == AbsorberMode.ModeNormal)
                    {
                        resID = Resource.Drawable.bg_rear_normal_galdius_modea;
                    }
                    else if (mode == AbsorberMode.ModeSport)
                    {
                        resID = Resource.Drawable.bg_rear_sport_galdius_modea;
                    }

                    break;
                //--------------------------------------------------//
                case MelsazoVehicleType.MelsazoVehicleType_MODELB_ANTERO:
                case MelsazoVehicleType.MelsazoVehicleType_MODELD_TENGGER:
                case MelsazoVehicleType.MelsazoVehicleType_MODELE_EM110:

                    if (mode == AbsorberMode.ModeComfortable)
                    {
                        resID = Resource.Drawable.bg_rear_idle_antero_ecob;
                    }
                    else if (mode == AbsorberMode.ModeNormal)
                    {
                        resID = Resource.Drawable.bg_rear_normal_antero_ecob;
                    }
                    else if (mode == AbsorberMode.ModeSport)
                    {
                        resID = Resource.Drawable.bg_rear_sport_antero_ecob;
                    }
                    break;
                case MelsazoVehicleType.MelsazoVehicleType_MODELC_SADAO:
                case MelsazoVehicleType.MelsazoVehicleType_MODELF_KEEWAY:
                    if (mode == AbsorberMode.ModeComfortable)
                    {
                        resID = Resource.Drawable.bg_rear_idle_sadao_ecoc;
                    }
                    else if (mode == AbsorberMode.ModeNormal)
                    {
                        resID = Resource.Drawable.bg_rear_normal_sadao_ecoc;
                    }
                    else if (mode == AbsorberMode.ModeSport)
                    {
                        resID = Resource.Drawable.bg_rear_sport_sadao_ecoc;
                    }

                    break;
            }

            // A matched drawable replaces the mode background just set by updateBackground.
            if (resID != -1)
            {
                pad_rear.SetBackgroundResource(resID);
            }

            //選擇壓縮阻尼圖的方式----------------//

            int resid = Resource.Color.actboxcolor;
            // This switch lists a different set of vehicles than the background switch above; only
            // these three reach the compress repaint.
            switch (vehicletype)
            {
                case MelsazoVehicleType.MelsazoVehicleType_MODELA_GLADIUS:
                case MelsazoVehicleType.MelsazoVehicleType_MODELB_ANTERO:
                case MelsazoVehicleType.MelsazoVehicleType_MODELC_SADAO:
                    // Same flag updateBackground read, so CompressSupported ends with the same
                    // value; only the panel colour differs.
                    if (DataModel.IsRearCompressSupportedMode1 == AbsorberSupportedStatus.SupportedStatus_SUPPORTED)
                    {
                        CompressSupported = true;
                        resid = Resource.Color.darkbluecolor;

                    }
                    else
                    {
                        CompressSupported = false;
                        resid = Resource.Color.darkgraycolor;

                    }
                    break;

                // Any other vehicle returns here, leaving CompressSupported and the compress panel
                // colour as updateBackground set them.
                default:                 
                    return;
            }
            // updateBackground's panel colours were applied before this runs, so this colour is
            // the one that stays.
            prlCompress.SetBackgroundResource(resid);


        }




        /// <summary>
        /// 供後避震fragment呼叫，更新本頁的內容以及背景
        /// </summary>
        public void updateUI()
        {
            // A null activity means OnCreate hasn't run, so there is nothing to post to.
            if (mActivity == null)
            {
                return;
            }
            // Order matters: updateBackground sets the supported flags and bar drawables that
            // UpdateValue then fills with numbers and levels.
            mActivity.RunOnUiThread(() =>
            {
                updateBackground();
                this.UpdateValue();
            });
        }


        /// <summary>
        /// 依照CurrentAbsorberMode的模式，設定後避震背景
        /// </summary>
        private void updateBackground()
        {
            // pad_rear is null until InitView has run, so nothing can be painted yet.
            if (pad_rear == null)
            {
                return;
            }

            // Supported panels get actboxcolor (compress) and darkbluecolor (extend); an
            // unsupported compress panel turns idle and an unsupported extend panel darkgraycolor,
            // unless ChangeUiWithVehicleType repaints compress.
            int CompressBackground = Resource.Color.actboxcolor;
            int ExtendBackground = Resource.Color.darkbluecolor;
            if (DataModel.IsRearCompressSupportedMode1 == AbsorberSupportedStatus.SupportedStatus_SUPPORTED)
            {
                CompressSupported = true;
            }
            else
            {
                CompressSupported = false;
                CompressBackground = Resource.Color.idle;

            }
            if (DataModel.IsRearExtendSupportedMode1 == AbsorberSupportedStatus.SupportedStatus_SUPPORTED)
            {
                ExtendSupported = true;
            }
            else
            {
                ExtendSupported = false;
                ExtendBackground = Resource.Color.darkgraycolor;
            }

            // updateBackground only runs inside updateUI's UI-thread action, so this RunOnUiThread
            // executes at once, before ChangeUiWithVehicleType below can repaint the compress
            // panel.
            mActivity.RunOnUiThread(() =>
            {
                prlCompress.SetBackgroundResource(CompressBackground);
                prlExtend.SetBackgroundResource(ExtendBackground);

            });

            // Bars are zeroed before their drawables are swapped; UpdateValue sets the real levels
            // afterwards.
            if (gbar_Extend != null)
            {
                gbar_Extend.Progress = 0;
            }
            if (gbar_Compress != null)
            {
                gbar_Compress.Progress = 0;
            }

            // Each mode hands MainActivity a file name and a drawable resource for the background
            // and gives both bars one colour: comfortable blue_Bar, normal green_Bar, sport
            // red_Bar. Any other mode leaves background and bar drawables unchanged.
            switch (DataModel.CurrentAbsorberMode)
            {
                case AbsorberMode.ModeComfortable:


                    //先載檔案系統的圖片
                    MainActivity.Instance.SetBackgroundImgFromDCIMDirectory("bg_rear_comfortable.png", pad_rear, Resource.Drawable.bg_rear_idle);


                    // Each bar gets its own ClipDrawable because a drawable keeps one level, and
                    // the two bars show different values.
                    drawable_Extend = new ClipDrawable(this.blue_Bar, GravityFlags.Left, ClipDrawableOrientation.Vertical);
                    gbar_Extend.ProgressDrawable = drawable_Extend;

                    drawable_Compress = new ClipDrawable(this.blue_Bar, GravityFlags.Left, ClipDrawableOrientation.Vertical);
                    gbar_Compress.ProgressDrawable = drawable_Compress;
                    break;
                case AbsorberMode.ModeNormal:


                    //先載檔案系統的圖片
                    MainActivity.Instance.SetBackgroundImgFromDCIMDirectory("bg_rear_normal.png", pad_rear, Resource.Drawable.bg_rear_normal);


                    drawable_Extend = new ClipDrawable(this.green_Bar, GravityFlags.Left, ClipDrawableOrientation.Vertical);
                    gbar_Extend.ProgressDrawable = drawable_Extend;

                    drawable_Compress = new ClipDrawable(this.green_Bar, GravityFlags.Left, ClipDrawableOrientation.Vertical);
                    gbar_Compress.ProgressDrawable = drawable_Compress;

                    break;
                case AbsorberMode.ModeSport:


                    //先載檔案系統的圖片
                    MainActivity.Instance.SetBackgroundImgFromDCIMDirectory("bg_rear_sport.png", pad_rear, Resource.Drawable.bg_rear_sport);


                    drawable_Extend = new ClipDrawable(this.red_Bar, GravityFlags.Left, ClipDrawableOrientation.Vertical);
                    gbar_Extend.ProgressDrawable = drawable_Extend;

                    drawable_Compress = new ClipDrawable(this.red_Bar, GravityFlags.Left, ClipDrawableOrientation.Vertical);
                    gbar_Compress.ProgressDrawable = drawable_Compress;

                    break;
            }



            // Runs last so its vehicle background and compress colour override what this method
            // just set.
            this.ChangeUiWithVehicleType();



        }




        /// <summary>
        /// 點壓縮阻尼欄位，進入設定畫面
        /// </summary>
        private void ViewCompress_Click(object sender, EventArgs e)
        {
            // An unsupported panel ignores taps; a supported one stores 1 for compress (extend
            // stores 0) in UIModel.SettingAbsorberComponent before switching to the rear setting
            // screen.
            if (this.CompressSupported)
            {
                UIModel.SettingAbsorberComponent = 1;
                UIModel.SwitchFragmentToRearAbsorberSetting(); //瀏覽後避震設定畫面
            }

        }

        /// <summary>
        /// 點伸展阻尼欄位，進入設定畫面
        /// </summary>
        private void ViewExtend_Click(object sender, EventArgs e)
        {
            if (this.ExtendSupported)
            {
                UIModel.SettingAbsorberComponent = 0;
                UIModel.SwitchFragmentToRearAbsorberSetting(); //瀏覽後避震設定畫面
            }

        }





        public void UpdateValue()
        {
            // Live values come from DataModel for the current mode; demo values come from the home
            // fragment's demo model, and that branch ignores the supported flags.
            AbsorberSetting curSetting = new AbsorberSetting();

            if (!AppAttribute.IsRunningDemo)
            {
                curSetting = DataModel.GetRearAbsorberSettingMode1(DataModel.CurrentAbsorberMode);

                // With no setting for the mode, returns with the bars at the 0 updateBackground
                // just set and the digits unchanged.
                if (curSetting == null)
                {
                    return;
                }

                // A null tvDigits_Extend means InitView hasn't run; the other controls are not
                // checked separately.
                if (tvDigits_Extend != null)
                {
        

                        if (this.ExtendSupported)
                        {
                            // "{0:00}" pads to at least two digits: 7 shows "07", 12 shows "12",
                            // 105 shows "105".
                            tvDigits_Extend.Text = string.Format("{0:00}", curSetting.ExtendValue);
                            // Dropping to 0 first makes the next assignment a change even when the
                            // value equals the current Progress.
                            gbar_Extend.Progress = 0;
                            gbar_Extend.Progress = curSetting.ExtendValue;
                        }
                        else
                        {
                            // An unsupported component shows no number and an empty bar.
                            tvDigits_Extend.Text = "";
                            gbar_Extend.Progress = 0;
                        }
                        if (this.CompressSupported)
                        {
                            tvDigits_Compress.Text = string.Format("{0:00}", curSetting.CompressValue);
                            gbar_Compress.Progress = 0;
                            gbar_Compress.Progress = curSetting.CompressValue;

                        }
                        else
                        {
                            tvDigits_Compress.Text = "";
                            gbar_Compress.Progress = 0;
                        }
                }
            }
            else
            {
                if (tvDigits_Extend == null)
                {
                    return;
                }

                AbsorberMode modeType = DataModel.CurrentAbsorberMode;//目前狀態
                // GetCurrentDemoModel is called once per value, both times with the same mode.
                int RearExtend = UIModel.HomeFragment.GetCurrentDemoModel(modeType).RearExtend;
                int RearCompress = UIModel.HomeFragment.GetCurrentDemoModel(modeType).RearCompress;//目前後避震扭力值
                tvDigits_Extend.Text = string.Format("{0:00}", RearExtend);
                gbar_Extend.Progress = 0;
                gbar_Extend.Progress = RearExtend;

                tvDigits_Compress.Text = string.Format("{0:00}", RearCompress);
                gbar_Compress.Progress = 0;
                gbar_Compress.Progress = RearCompress;
            }
        }




        /// <summary>
        /// Runs on both hiding and showing, so the panels refresh whenever visibility toggles.
        /// </summary>
        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);
            Log.Debug("RearAbsorberStatusFragment", "---------onHiddenChanged");

            updateUI();



        }



        /// <summary>
        /// Works without an instance but needs some instance's OnCreate to have set mContext first.
        /// </summary>
        private static void ShowMessage(string message)
        {
            Toast.MakeText(mContext, message, ToastLength.Long).Show();
        }







    }
}
