/*
 * Shows a wheel picker for one rear absorber value (extend or compress) of the current absorber
 * mode, and writes the picked value or a mode default back. OnCreate chooses the per-vehicle
 * default table, and OnCreateView inflates the layout and wires the two buttons. updateBackground
 * runs at the end of view setup, on every show/hide change and through updateUI; it reads
 * StateMachine state to set the background, the wheel contents, the selection and the label. Done
 * and Default merge the new value with the other stored component, then either store it and send
 * an ECU command or, in demo mode, update the home fragment's demo model; both return to the home
 * fragment. The mode and component are read from StateMachine on each refresh rather than kept as
 * local copies.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Percent;
using Android.Views;
using Android.Widget;

using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Content.Res;
using CommonLib.CaldaRel.Data;
using CommonLib.CaldaRel.Melsazo;
using MonoAndroid_MelsaZo.SRC;

namespace MonoAndroid_MelsaZo
{
	public class RearAbsorberSettingFragment : Fragment
	{
        private static readonly int RECOVERY_REQUEST = 1;

        private View view;
        public TextView tvText;
        private Activity mActivity;
        /// <summary>
        /// Static, so every instance shares the application context stored by the most recent
        /// OnCreate; updateBackground and ShowMessage use it to look up strings and show toasts.
        /// </summary>
        private static Context mContext;
        /// <summary>
        /// Static and overwritten by each OnCreate, so it points at the most recently created
        /// instance.
        /// </summary>
        private static RearAbsorberSettingFragment Instance;

        public delegate void UIUpdateHandler();
        public UIUpdateHandler UpdateTimerValue;

        /// <summary>
        /// Reset to false in OnCreate and set to true only after OnCreateView has inflated and
        /// wired the view, so IsInited tells callers whether the controls exist yet.
        /// </summary>
        private bool isInited = false;
        public bool IsInited { get { return isInited; } }

        //2019/09/16 修改LinearLayout __bg
        LinearLayout bg;
        View view_set_value;
        TextView tvPart;
        Button btnDefault;
        Button btnDone;

        //滾輪選數 Trial1 2019/09/16
        Com.Aigestudio.Wheelpicker.WheelPicker main_wheel;
        /// <summary>
        /// One list is reused for every range change: it is cleared and refilled, then handed to
        /// the wheel again.
        /// </summary>
        private List<string> listValues;
        /// <summary>
        /// Chosen once in OnCreate from the vehicle current at that moment; it is not chosen again
        /// if the vehicle changes while this instance lives.
        /// </summary>
        private AbsorberDefaultValue absorberDefaultValue;
        /// <summary>
        /// The value shown at wheel position 0. updateBackground turns a stored value into a
        /// position by subtracting it.
        /// </summary>
        private int ModeReferenceValue = 0;
        /// <summary>
        /// The default that updateBackground picks for the current mode and component, and that
        /// BtnDefault_Click writes.
        /// </summary>
        private int ModeDefaultVaule = 0;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            isInited = false;
            mActivity = Activity;
            mContext = Activity.ApplicationContext;
            // The default table must exist before the view is built, because InitView calls
            // updateBackground, and that reads absorberDefaultValue for the three listed modes.
            Instance = this;

            InitDefaultValues();
        }

        protected void InitDefaultValues()
        {
            var NowVehicle = tw.com.icm.melsazo.models.MelsazoVehicleManager.CurrentVehicle;

            // The nine listed vehicle types share the NewAbsorberDefaultValue table. MelsazoCar0,
            // MelsazoCar1 and any other value fall through to the base AbsorberDefaultValue.
            switch (NowVehicle)
            {
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.HyundaiKona:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KiaNiro:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.HyundaiEve:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KiaEV6:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.NeoLuxgen:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.NeoGeneric:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KiaEnvelope:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KiaSeltos:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KiaCarnival:
                    absorberDefaultValue = new Mono_ios_Melsazo.SRC.Models.NewAbsorberDefaultValue();
                    break;

                case tw.com.icm.melsazo.enums.MelsazoVehicleType.MelsazoCar0:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.MelsazoCar1:
                default:
                    absorberDefaultValue = new AbsorberDefaultValue();
                    break;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // InitView finishes by calling updateBackground, so the wheel and background already
            // match the current mode when the view is returned.
            InitView(inflater, container);

            //isInited 之初始化放置位置
            isInited = true;

            return view;
        }

        private void InitView(LayoutInflater inflater, ViewGroup container)
        {
            // The layout is named AbsorberSettingPage, not a rear-specific name. Whether it shows
            // rear values comes from the labels and StateMachine calls in this class.
            view = inflater.Inflate(MonoAndroid_MelsaZo.Resource.Layout.AbsorberSettingPage, container, false);
            //加入bg來改變背景
            bg = view.FindViewById<LinearLayout>(Resource.Id.llBg);
            view_set_value = view.FindViewById<View>(Resource.Id.view_set_value);
            btnDefault = view_set_value.FindViewById<Button>(Resource.Id.btnDefault);
            btnDone = view_set_value.FindViewById<Button>(Resource.Id.btnDone);
            tvPart = view_set_value.FindViewById<TextView>(Resource.Id.tvPart);


            //滾輪選數 Trial1 2019/09/16
            main_wheel = view_set_value.FindViewById<Com.Aigestudio.Wheelpicker.WheelPicker>(MonoAndroid_MelsaZo.Resource.Id.main_wheel);


            // A first fill of the wheel with 00 to 95, so it has data before updateBackground sets
            // a selection.
            SetWheelValueRange(0,96);



            // The handlers are attached each time InitView runs. Every OnCreateView call inflates
            // a new view with new buttons.
            btnDefault.Click += BtnDefault_Click;
            btnDone.Click += BtnDone_Click;


            updateBackground();
        }

        //update UI
        public void updateUI()
        {
            // Returns without effect when OnCreate has not yet run; otherwise it moves the refresh
            // onto the UI thread, because updateBackground changes views.
            if (mActivity == null)
                return;
            mActivity.RunOnUiThread(() => {
                updateBackground();
            });
        }


        //更新背景
        private void updateBackground()
        {
            // bg is null until InitView has run. main_wheel and tvPart are set in the same method,
            // so this one check also guards the view lookups below.
            if (bg == null)
                return;
            // For each of the three modes, this picks the mode background and, by component (0 for
            // extend, anything else for compress), a wheel range, a reference value and a default.
            // A mode outside these three leaves all of them as they were.
            switch (StateMachine.DataModel.CurrentAbsorberMode)
            {
                case AbsorberMode.Comfortable:
                    bg.SetBackgroundResource(Resource.Drawable.setting_absorber_page_bg_mode1);

                    if (StateMachine.UIModel.SettingAbsorberComponent == 0)
                    {
                        SetWheelValueRange(absorberDefaultValue.ComfortableRearExtendRangeValue.Min, absorberDefaultValue.ComfortableRearExtendRangeValue.Max + 1);
                        ModeReferenceValue = absorberDefaultValue.ComfortableRearExtendRangeValue.Min;
                        ModeDefaultVaule = absorberDefaultValue.ComfortableRearExtendDefaultValue;
                    }
                    else
                    {
                        SetWheelValueRange(absorberDefaultValue.ComfortableRearCompressRangeValue.Min, absorberDefaultValue.ComfortableRearExtendRangeValue.Max + 1);
                        ModeReferenceValue = absorberDefaultValue.ComfortableRearCompressRangeValue.Min;
                        ModeDefaultVaule = absorberDefaultValue.ComfortableRearCompressDefaultValue;
                    }

                    break;

                case AbsorberMode.Normal:
                    bg.SetBackgroundResource(Resource.Drawable.setting_absorber_page_bg_mode2);

                    if (StateMachine.UIModel.SettingAbsorberComponent == 0)
                    {
                        SetWheelValueRange(absorberDefaultValue.NormalRearExtendRangeValue.Min, absorberDefaultValue.NormalRearExtendRangeValue.Max + 1);
                        ModeReferenceValue = absorberDefaultValue.NormalRearExtendRangeValue.Min;
                        ModeDefaultVaule = absorberDefaultValue.NormalRearExtendDefaultValue;
                    }
                    else
                    {
                        SetWheelValueRange(absorberDefaultValue.NormalRearCompressRangeValue.Min, absorberDefaultValue.NormalRearExtendRangeValue.Max + 1);
                        ModeReferenceValue = absorberDefaultValue.NormalRearCompressRangeValue.Min;
                        ModeDefaultVaule = absorberDefaultValue.NormalRearCompressDefaultValue;
                    }

                    break;

                case AbsorberMode.Sport:
                    bg.SetBackgroundResource(Resource.Drawable.setting_absorber_page_bg_mode3);

                    if (StateMachine.UIModel.SettingAbsorberComponent == 0)
                    {
                        SetWheelValueRange(absorberDefaultValue.SportRearExtendRangeValue.Min, absorberDefaultValue.SportRearExtendRangeValue.Max + 1);
                        ModeReferenceValue = absorberDefaultValue.SportRearExtendRangeValue.Min;
                        ModeDefaultVaule = absorberDefaultValue.SportRearExtendDefaultValue;
                    }
                    else
                    {
                        SetWheelValueRange(absorberDefaultValue.SportRearCompressRangeValue.Min, absorberDefaultValue.SportRearExtendRangeValue.Max + 1);
                        ModeReferenceValue = absorberDefaultValue.SportRearCompressRangeValue.Min;
                        ModeDefaultVaule = absorberDefaultValue.SportRearCompressDefaultValue;
                    }

                    break;
            }
            // Runs after the switch in every case. The wheel again holds 00 to 95 and the
            // reference is 0, so of the switch's work only the background and ModeDefaultVaule
            // remain, and a wheel position equals the value it shows.
            SetWheelValueRange(0, 96);
            ModeReferenceValue = 0;

            // The rear settings of the current mode. When this is null, the method returns before
            // it sets the selection, the label or the vehicle-specific background.
            AbsorberSetting settings = StateMachine.DataModel.GetRearAbsorberSettingMode1(StateMachine.DataModel.CurrentAbsorberMode);
            if (settings == null)
                return;
            if (!MonoAndroid_MelsaZo.SRC.Enum.AppAttribute.IsRunningDemo)
            {
                // Turns the stored value into a wheel position: with the reference at 0, a stored
                // extend value of 40 selects position 40, which shows "40".
                main_wheel.SelectedItemPosition = StateMachine.UIModel.SettingAbsorberComponent == 0 ? settings.ExtendValue - ModeReferenceValue : settings.CompressValue - ModeReferenceValue;
            }
            else
            {
                // Demo mode reads the home fragment's demo model instead of stored settings and
                // uses that value as the position directly. A component other than 0 or 1 leaves
                // the selection at 0.
                int current = 0;
                CommonLib.CaldaRel.Data.AbsorberMode mode = StateMachine.DataModel.CurrentAbsorberMode;
                switch (StateMachine.UIModel.SettingAbsorberComponent)
                {
                    case 0:
                        current = StateMachine.UIModel.HomeFragment.GetCurrentDemoModel(mode).RearExtend;
                        break;
                    case 1:
                        current = StateMachine.UIModel.HomeFragment.GetCurrentDemoModel(mode).RearCompress;
                        break;
                }
                main_wheel.SelectedItemPosition = current;
            }
            // Component 0 gets the rear-extend label and any other value gets the rear-compress
            // label.
            tvPart.Text = mContext.Resources.GetString(StateMachine.UIModel.SettingAbsorberComponent == 0 ? MonoAndroid_MelsaZo.Resource.String.text_rearextend : MonoAndroid_MelsaZo.Resource.String.text_rearcompress);

            //For Different Vehicle Different Background Drawble
            ChangeUiWithVehicleType();
        }

        //For Different Vehicle Different Background Drawble
        protected void ChangeUiWithVehicleType()
        {
            // Both the vehicle and the absorber mode are read again here, not passed in from
            // updateBackground.
            var NowVehicle = tw.com.icm.melsazo.models.MelsazoVehicleManager.CurrentVehicle;
            var absrobModeNow = StateMachine.DataModel.CurrentAbsorberMode;

            //背景預設值，如果沒改變到代表可能車種不對
            int Change_bg = -1;

            // Vehicles fall into three groups of three, and each group has its own background per
            // mode. Change_bg stays -1 for any vehicle not listed or any mode outside the three,
            // and then the mode background from updateBackground stays in place.
            switch (NowVehicle)
            {
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KiaEV6:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.HyundaiKona:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.HyundaiEve:
                    if (absrobModeNow == CommonLib.CaldaRel.Data.AbsorberMode.Comfortable)
                        Change_bg = Resource.Drawable.setting_absorber_page_bg_mode1_byvehicle_type1;
                    else if (absrobModeNow == CommonLib.CaldaRel.Data.AbsorberMode.Normal)
                        Change_bg = Resource.Drawable.setting_absorber_page_bg_mode2_byvehicle_type1;
                    else if (absrobModeNow == CommonLib.CaldaRel.Data.AbsorberMode.Sport)
                        Change_bg = Resource.Drawable.setting_absorber_page_bg_mode3_byvehicle_type1;
                    break;
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.NeoLuxgen:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.NeoGeneric:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KiaSeltos:
                    if (absrobModeNow == CommonLib.CaldaRel.Data.AbsorberMode.Comfortable)
                        Change_bg = Resource.Drawable.setting_absorber_page_bg_mode1_byvehicle_type2;
                    else if (absrobModeNow == CommonLib.CaldaRel.Data.AbsorberMode.Normal)
                        Change_bg = Resource.Drawable.setting_absorber_page_bg_mode2_byvehicle_type2;
                    else if (absrobModeNow == CommonLib.CaldaRel.Data.AbsorberMode.Sport)
                        Change_bg = Resource.Drawable.setting_absorber_page_bg_mode3_byvehicle_type2;
                    break;
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KiaNiro:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KiaEnvelope:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KiaCarnival:
                    if (absrobModeNow == CommonLib.CaldaRel.Data.AbsorberMode.Comfortable)
                        Change_bg = Resource.Drawable.setting_absorber_page_bg_mode1_byvehicle_type3;
                    else if (absrobModeNow == CommonLib.CaldaRel.Data.AbsorberMode.Normal)
                        Change_bg = Resource.Drawable.setting_absorber_page_bg_mode2_byvehicle_type3;
                    else if (absrobModeNow == CommonLib.CaldaRel.Data.AbsorberMode.Sport)
                        Change_bg = Resource.Drawable.setting_absorber_page_bg_mode3_byvehicle_type3;
                    break;

            }

            //如果有設定背景就放置新的背景
            if (Change_bg != -1)
            {
                bg.SetBackgroundResource(Change_bg);
            }


            //值調整的文字
            switch (NowVehicle)
            {
                // Only these three vehicle types get their label rewritten here. For the rest, the
                // label set in updateBackground stays.
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KiaEV6:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KiaSeltos:
                case tw.com.icm.melsazo.enums.MelsazoVehicleType.KiaEnvelope:

                    tvPart.Text = mContext.Resources.GetString(StateMachine.UIModel.SettingAbsorberComponent == 0 ? MonoAndroid_MelsaZo.Resource.String.text_rearextend : MonoAndroid_MelsaZo.Resource.String.text_rearextend);

                    break;
            }

        }

        /// <summary>
        /// Applies the picked wheel value to the current mode and component, then returns to the
        /// home fragment.
        /// </summary>
        private void BtnDone_Click(object sender, EventArgs e)
        {
            int pos = main_wheel.CurrentItemPosition;

            // The value comes from the item text and not from the position, so it stays right
            // whatever range the wheel holds: the item "07" parses to 7.
            int value = Int32.Parse((String)main_wheel.Data[pos]);
            AbsorberMode mode = StateMachine.DataModel.CurrentAbsorberMode;
            AbsorberSetting settings = StateMachine.DataModel.GetRearAbsorberSettingMode1(mode);
            // Only the component being edited takes the new value, and the other keeps its stored
            // value. For example, compress edited to 25 with a stored extend of 40 gives extVal 40
            // and comVal 25. settings is used without a null check here.
            int extVal = StateMachine.UIModel.SettingAbsorberComponent == 0 ? value : settings.ExtendValue;
            int comVal = StateMachine.UIModel.SettingAbsorberComponent == 1 ? value : settings.CompressValue;
            // Outside demo mode, the pair is stored first and then an ECU command is built from
            // it, so the command carries the new values. The flag passed tells GetEcuSettingCmd
            // whether extend (component 0) was edited.
            if (!MonoAndroid_MelsaZo.SRC.Enum.AppAttribute.IsRunningDemo)
            {
                StateMachine.DataModel.SetRearAbsorberMode1(mode, extVal, comVal);
                SettingECU(StateMachine.DataModel.GetEcuSettingCmd(false, StateMachine.UIModel.SettingAbsorberComponent == 0));
            }
            else
            {
                // Demo mode changes only the edited field of the home fragment's demo model, then
                // calls UpdateDB. Component values other than 0 and 1 change nothing.
                switch (StateMachine.UIModel.SettingAbsorberComponent)
                {
                    case 0:
                        Android.Util.Log.Debug("Choice", " Extend");
                        StateMachine.UIModel.HomeFragment.GetCurrentDemoModel(mode).RearExtend = value;
                        StateMachine.UIModel.HomeFragment.UpdateDB();
                        break;
                    case 1:
                        Android.Util.Log.Debug("Choice", " Compress");
                        StateMachine.UIModel.HomeFragment.GetCurrentDemoModel(mode).RearCompress = value;
                        StateMachine.UIModel.HomeFragment.UpdateDB();
                        break;

                }
            }
            // Reached in both modes, so the screen always returns home after a save.
            StateMachine.UIModel.SwitchFragmentToHome();
        }

        /// <summary>
        /// Works like BtnDone_Click, but writes the mode default instead of the wheel value.
        /// </summary>
        private void BtnDefault_Click(object sender, EventArgs e)
        {
            int value = 0;
            AbsorberMode mode = StateMachine.DataModel.CurrentAbsorberMode;
            switch (mode)
            {
                case AbsorberMode.Comfortable:
                    value = 10;
                    break;
                case AbsorberMode.Normal:
                    value = 40;
                    break;
                case AbsorberMode.Sport:
                    value = 80;
                    break;
            }

            // This assignment decides what is written: ModeDefaultVaule as updateBackground last
            // set it for the current mode and component. When that mode was none of the three,
            // ModeDefaultVaule is whatever it was before, 0 at first.
            value = ModeDefaultVaule;

            // The merge and the demo branch below follow the same rules as in BtnDone_Click.
            AbsorberSetting settings = StateMachine.DataModel.GetRearAbsorberSettingMode1(mode);
            int extVal = StateMachine.UIModel.SettingAbsorberComponent == 0 ? value : settings.ExtendValue;
            int comVal = StateMachine.UIModel.SettingAbsorberComponent == 1 ? value : settings.CompressValue;
            if (!MonoAndroid_MelsaZo.SRC.Enum.AppAttribute.IsRunningDemo)
            {
                StateMachine.DataModel.SetRearAbsorberMode1(mode, extVal, comVal);
                SettingECU(StateMachine.DataModel.GetEcuSettingCmd(false, StateMachine.UIModel.SettingAbsorberComponent == 0));
            }
            else
            {
                switch (StateMachine.UIModel.SettingAbsorberComponent)
                {
                    case 0:
                        Android.Util.Log.Debug("Choice", " Default");
                        StateMachine.UIModel.HomeFragment.GetCurrentDemoModel(mode).RearExtend = value;
                        StateMachine.UIModel.HomeFragment.UpdateDB();
                        break;
                    case 1:
                        Android.Util.Log.Debug("Choice", " Default");
                        StateMachine.UIModel.HomeFragment.GetCurrentDemoModel(mode).RearCompress = value;
                        StateMachine.UIModel.HomeFragment.UpdateDB();
                        break;

                }
            }

            StateMachine.UIModel.SwitchFragmentToHome();
        }

        /// <summary>
        /// Sends a command that is already built to the state machine.
        /// </summary>
        private void SettingECU(StateMachineStatus cmd)
        {
            StateMachine.Instance.SendMessage(cmd);
        }

        /// <summary>
        /// Picks one of six enable commands from the mode and component (0 for extend, 1 for
        /// compress). Any other mode or component sends nothing.
        /// </summary>
        private void SettingECU()
        {
            AbsorberMode absorberMode = StateMachine.DataModel.CurrentAbsorberMode;
            int position = StateMachine.UIModel.SettingAbsorberComponent;

            if (absorberMode == AbsorberMode.Comfortable && position == 0)
            {
                StateMachine.Instance.SendMessage(StateMachineStatus.CarMode1ButtonExtendEnable);
            }
            else if (absorberMode == AbsorberMode.Comfortable && position == 1)
            {
                StateMachine.Instance.SendMessage(StateMachineStatus.CarMode1ButtonCompressEnable);
            }
            else if (absorberMode == AbsorberMode.Normal && position == 0)
            {
                StateMachine.Instance.SendMessage(StateMachineStatus.CarMode2ButtonExtendEnable);
            }
            else if (absorberMode == AbsorberMode.Normal && position == 1)
            {
                StateMachine.Instance.SendMessage(StateMachineStatus.CarMode2ButtonCompressEnable);
            }
            else if (absorberMode == AbsorberMode.Sport && position == 0)
            {
                StateMachine.Instance.SendMessage(StateMachineStatus.CarMode3ButtonExtendEnable);
            }
            else if (absorberMode == AbsorberMode.Sport && position == 1)
            {
                StateMachine.Instance.SendMessage(StateMachineStatus.CarMode3ButtonCompressEnable);
            }
        }

        /// <summary>
        /// Fills the wheel with every integer from start up to end, with end left out: (0, 96)
        /// gives 96 items, "00" to "95".
        /// </summary>
        public void SetWheelValueRange(int start,int end)
        {
            if (listValues == null)
            {
                listValues = new List<string>();
            }
            listValues.Clear();

            for (int i = start; i < end; i++)
            {
                // Pads to at least two digits, so 5 becomes "05" and 100 stays "100".
                // BtnDone_Click parses these strings back into integers.
                listValues.Add(String.Format("{0:00}", i));
            }
            // main_wheel must already be set; InitView does that before any call here.
            main_wheel.Data = listValues;
        }


        //2020/06/23 注意。當此paga被開啟會啟動此事件
        public override void OnHiddenChanged(bool hidden)
        {

            // Runs on both hide and show. updateBackground is called in either case, so the page
            // picks up a mode or component changed elsewhere before it is seen.
            base.OnHiddenChanged(hidden);

            Android.Util.Log.Debug("RearAbsorberSettingFragment", "---------onHiddenChanged");


            if (!hidden)
            {
                _ = StateMachine.BLEComModel.IsConnected;
            }
            updateBackground();

        }

        /// <summary>
        /// Shows a long toast through the shared application context, so OnCreate must have run
        /// first.
        /// </summary>
        private static void ShowMessage(string message)
        {
            Android.Widget.Toast.MakeText(mContext, message, ToastLength.Long).Show();
        }
    }
}
