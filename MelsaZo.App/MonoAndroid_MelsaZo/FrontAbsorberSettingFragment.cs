/*
 * Lets the user pick one front shock-absorber value, either extend or compress as chosen in the
 * shared UI model, for the current absorber mode, using a wheel picker laid over a background for
 * that mode and vehicle. OnCreate picks the table of ranges and defaults by vehicle type, and
 * OnCreateView builds the view and fills the wheel. updateBackground runs at view creation,
 * through updateUI and on every hidden-state change, and reloads the wheel, its selected position,
 * the label and the background from StateMachine state. Done stores the picked value and Default
 * stores the mode default; outside demo mode both write the data model and send an ECU command, in
 * demo mode both write the home fragment's demo model, and both then switch back to the home
 * fragment. The Default button reads ModeDefaultVaule, which only updateBackground sets, so it
 * relies on updateBackground having run for the current mode and component.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;

using static Android.App.ActionBar;
using Android.Views;
using System.Text;
using Android.Widget;

using SQLite;
using static Android.Views.View;
using CommonLib.CaldaRel.Data;
using System.Threading;
using MonoAndroid_MelsaZo.SRC;
using Android.Graphics;
using MonoAndroid_MelsaZo.SRC.Enum;
using Com.Aigestudio.Wheelpicker;
using CommonLib.CaldaRel.Melsazo;
using Mono_ios_Melsazo.SRC.Models;
using tw.com.icm.melsazo;
using tw.com.icm.melsazo.models;
using tw.com.icm.melsazo.enums;

namespace MonoAndroid_MelsaZo
{
    public class FrontAbsorberSettingFragment : Fragment
    {
        private static readonly int RECOVERY_REQUEST = 1;

        public delegate void UIUpdateHandler();

        private View view;
        private Activity mActivity;
        /// <summary>
        /// Static, so every instance shares it; each OnCreate replaces it with the newest
        /// fragment's application context, which updateBackground uses to look up the label string.
        /// </summary>
        private static Context mContext;
        /// <summary>
        /// Set to the most recently created fragment in OnCreate.
        /// </summary>
        private static FrontAbsorberSettingFragment Instance;

        public UIUpdateHandler UpdateTimerValue;
        /// <summary>
        /// False from OnCreate until OnCreateView has built the view, so IsInited tells callers
        /// whether the widgets exist yet.
        /// </summary>
        private bool isInited;

        public bool IsInited { get => isInited; }

        private LinearLayout bg;
        private View view_set_value;
        private TextView tvPart;
        private Button btnDefault;
        private Button btnDone;
        private WheelPicker main_wheel;

        /// <summary>
        /// Reused list behind the wheel: SetWheelValueRange clears and refills the same instance
        /// each time.
        /// </summary>
        private List<string> listValues;

        /// <summary>
        /// Range and default table for the current vehicle, chosen once per fragment in
        /// InitDefaultValues.
        /// </summary>
        private AbsorberDefaultValue absorberDefaultValue;

        //不同模式取得數值時 會有的差異 需要修正
        private int ModeReferenceValue;
        /// <summary>
        /// Default for the current mode and component, set only when updateBackground matches a
        /// mode; it stays 0 (the field default) until then, and the Default button writes whatever
        /// it holds.
        /// </summary>
        private int ModeDefaultVaule;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Cleared here and set true only at the end of OnCreateView.
            isInited = false;

            mActivity = Activity;
            mContext = Activity.ApplicationContext;

            Instance = this;
            // Must run before OnCreateView, because updateBackground dereferences
            // absorberDefaultValue when it reads ranges and defaults.
            InitDefaultValues();
        }

        protected void InitDefaultValues()
        {
            var curVehicle = MelsazoVehicleManager.CurrentVehicle;

            // Only vehicle types whose numeric value lies in 160 to 168 inclusive get
            // NewAbsorberDefaultValue; for example 165 takes it, while 159, 169, None or Unknown
            // fall back to AbsorberDefaultValue.
            if ((curVehicle == MelsazoVehicleType.None || curVehicle == MelsazoVehicleType.Unknown || (int)curVehicle < 160 || (int)curVehicle > 168))
            {
                absorberDefaultValue = new AbsorberDefaultValue();
            }
            else
            {
                absorberDefaultValue = new NewAbsorberDefaultValue();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitView(inflater, container);
            // Set only after InitView has assigned bg, main_wheel and tvPart.
            isInited = true;
            return view;
        }
        private void InitView(LayoutInflater inflater, ViewGroup container)
        {
            // attachToRoot is false because the fragment returns the view and the fragment manager
            // adds it to the container.
            view = inflater.Inflate(Resource.Layout.fragment_front_absorber, container, false);

            bg = view.FindViewById<LinearLayout>(Resource.Id.frontAbsorberLayout);

            view_set_value = view.FindViewById<View>(Resource.Id.front_absorber_setting);

            btnDefault = view_set_value.FindViewById<Button>(Resource.Id.setting_default);
            btnDone = view_set_value.FindViewById<Button>(Resource.Id.setting_done);

            tvPart = view_set_value.FindViewById<TextView>(Resource.Id.set_part);

            main_wheel = view_set_value.FindViewById<WheelPicker>(Resource.Id.main_wheel);

            // Fills the wheel with "00" to "95" so it has data at once; updateBackground below
            // reloads it for the current mode.
            SetWheelValueRange(0, 96);

            btnDefault.Click += BtnDefault_Click;
            btnDone.Click += BtnDone_Click;

            // Called last, because it needs bg, main_wheel and tvPart to be assigned.
            updateBackground();
        }

        /// <summary>
        /// Can be called from any thread: the refresh is posted to the UI thread, since Android
        /// views may only be touched there.
        /// </summary>
        public void updateUI()
        {
            // mActivity stays null until OnCreate, and then nothing can be drawn.
            if (mActivity == null)
            {
                return;
            }

            mActivity.RunOnUiThread(() =>
            {
                updateBackground();
            });
        }

        private void updateBackground()
        {
            // bg is null until InitView has run, which covers calls through updateUI or
            // OnHiddenChanged before the view exists.
            if (bg == null)
            {
                return;
            }

            // Picks the generic background for the mode, and for the edited component the wheel
            // range, the reference value subtracted to get a position, and the default; a mode
            // with no case leaves all of these unchanged.
            switch (StateMachine.DataModel.CurrentAbsorberMode)
            {
                case AbsorberMode.Comfortable:

                    bg.SetBackgroundResource(Resource.Mipmap.bg_body_front_shock_comfortable_cn_2);
                    if (StateMachine.UIModel.SettingAbsorberComponent == UIModel.AbsorberComponent.Extend)
                    {
                        // SetWheelValueRange treats end as exclusive, so Max + 1 keeps Max itself
                        // on the wheel.
                        SetWheelValueRange(absorberDefaultValue.ComfortableFrontExtendRangeValue.Min, absorberDefaultValue.ComfortableFrontExtendRangeValue.Max + 1);
                        ModeReferenceValue = absorberDefaultValue.ComfortableFrontExtendRangeValue.Min;
                        ModeDefaultVaule = absorberDefaultValue.ComfortableFrontExtendDefaultValue;

                    }
                    else
                    {
                        SetWheelValueRange(absorberDefaultValue.ComfortableFrontCompressRangeValue.Min, absorberDefaultValue.ComfortableFrontExtendRangeValue.Max + 1);
                        ModeReferenceValue = absorberDefaultValue.ComfortableFrontCompressRangeValue.Min;
                        ModeDefaultVaule = absorberDefaultValue.ComfortableFrontCompressDefaultValue;
                    }
                    break;
                case AbsorberMode.Regular:

                    bg.SetBackgroundResource(Resource.Mipmap.bg_body_front_shock_normal_cn_2);
                    if (StateMachine.UIModel.SettingAbsorberComponent == UIModel.AbsorberComponent.Extend)
                    {
                        SetWheelValueRange(absorberDefaultValue.NormalFrontExtendRangeValue.Min, absorberDefaultValue.NormalFrontExtendRangeValue.Max + 1);
                        ModeReferenceValue = absorberDefaultValue.NormalFrontExtendRangeValue.Min;
                        ModeDefaultVaule = absorberDefaultValue.NormalFrontExtendDefaultValue;

                    }
                    else
                    {
                        SetWheelValueRange(absorberDefaultValue.NormalFrontCompressRangeValue.Min, absorberDefaultValue.NormalFrontExtendRangeValue.Max + 1);
                        ModeReferenceValue = absorberDefaultValue.NormalFrontCompressRangeValue.Min;
                        ModeDefaultVaule = absorberDefaultValue.NormalFrontCompressDefaultValue;
                    }
                    break;
                case AbsorberMode.Sport:

                    bg.SetBackgroundResource(Resource.Mipmap.bg_body_front_shock_sports_cn_2);
                    if (StateMachine.UIModel.SettingAbsorberComponent == UIModel.AbsorberComponent.Extend)
                    {
                        SetWheelValueRange(absorberDefaultValue.SportFrontExtendRangeValue.Min, absorberDefaultValue.SportFrontExtendRangeValue.Max + 1);
                        ModeReferenceValue = absorberDefaultValue.SportFrontExtendRangeValue.Min;
                        ModeDefaultVaule = absorberDefaultValue.SportFrontExtendDefaultValue;
                    }
                    else
                    {
                        SetWheelValueRange(absorberDefaultValue.SportFrontCompressRangeValue.Min, absorberDefaultValue.SportFrontExtendRangeValue.Max + 1);
                        ModeReferenceValue = absorberDefaultValue.SportFrontCompressRangeValue.Min;
                        ModeDefaultVaule = absorberDefaultValue.SportFrontCompressDefaultValue;
                    }
                    break;
            }

            // Whatever the switch chose, the wheel ends up holding "00" to "95" with reference 0,
            // so the wheel position equals the stored value; only the background and
            // ModeDefaultVaule keep the mode-specific result.
            SetWheelValueRange(0, 96);
            ModeReferenceValue = 0;

            // With no stored setting for the mode, the method returns here, leaving the wheel
            // without a new selection and the label and vehicle background not updated.
            AbsorberSetting mode = StateMachine.DataModel.GetFrontAbsorberSettingMode1(StateMachine.DataModel.CurrentAbsorberMode);
            if (mode == null)
            {
                return;
            }

            if (!AppAttribute.IsRunningDemo)
            {
                // Position is the stored value minus the reference; for example a stored compress
                // value of 12 minus 0 gives position 12, which shows "12".
                main_wheel.SelectedItemPosition = (StateMachine.UIModel.SettingAbsorberComponent == UIModel.AbsorberComponent.Extend) ? (mode.ExtendValue - ModeReferenceValue) : (mode.CompressValue - ModeReferenceValue);
            }
            else
            {
                // In demo mode the home fragment's demo model value is used directly as the
                // position, and any other component leaves it at 0.
                int index = 0;
                AbsorberMode currentMode = StateMachine.DataModel.CurrentAbsorberMode;
                switch (StateMachine.UIModel.SettingAbsorberComponent)
                {
                    case UIModel.AbsorberComponent.Extend:
                        index = StateMachine.UIModel.HomeFragment.GetCurrentDemoModel(currentMode).FrontExtend;
                        break;
                    case UIModel.AbsorberComponent.Compress:
                        index = StateMachine.UIModel.HomeFragment.GetCurrentDemoModel(currentMode).FrontCompress;
                        break;
                    default:
                        break;
                }
                main_wheel.SelectedItemPosition = index;
            }

            // Label follows the component being edited.
            tvPart.Text = mContext.Resources.GetString((StateMachine.UIModel.SettingAbsorberComponent == UIModel.AbsorberComponent.Extend) ? Resource.String.rear_extend : Resource.String.rear_compress);

            // Runs last so a vehicle-specific background replaces the generic one set in the
            // switch.
            ChangeUiWithVehicleType();
        }

        /// <summary>
        /// Chooses the background by vehicle group and absorber mode, and falls back to the generic
        /// images when no vehicle is known.
        /// </summary>
        protected void ChangeUiWithVehicleType()
        {
            MelsazoVehicleType currentVehicleType = MelsazoVehicleManager.CurrentVehicle;
            AbsorberMode currentMode = StateMachine.DataModel.CurrentAbsorberMode;
            // -1 marks "no background chosen"; a known vehicle type outside these groups, or an
            // unmatched mode, keeps it.
            int backSrc = -1;
            if (currentVehicleType != MelsazoVehicleType.None && currentVehicleType != MelsazoVehicleType.Unknown)
            {
                switch (currentVehicleType)
                {
                    case MelsazoVehicleType.MelsazoVehicleType_MODELA_GLADIUS:
                    case MelsazoVehicleType.MelsazoVehicleType_MODELG_MAXSAM:
                    case MelsazoVehicleType.MelsazoVehicleType_MODELH_RAPID:
                        {
                            switch (currentMode)
                            {
                                case AbsorberMode.Comfortable:
                                    backSrc = Resource.Mipmap.bg_body_front_shock_comfortable_zh_tw_mazda_cx5;
                                    break;
                                case AbsorberMode.Regular:
                                    backSrc = Resource.Mipmap.bg_body_front_shock_normal_zh_tw_mazda_cx5;
                                    break;
                                case AbsorberMode.Sport:
                                    backSrc = Resource.Mipmap.bg_body_front_shock_sports_zh_tw_mazda_cx5;
                                    break;
                            }
                        }
                    break;

                    case MelsazoVehicleType.MelsazoVehicleType_MODELB_ANTERO:
                    case MelsazoVehicleType.MelsazoVehicleType_MODELD_TENGGER:
                    case MelsazoVehicleType.MelsazoVehicleType_MODELE_EM110:
                        {
                            switch (currentMode)
                            {
                                case AbsorberMode.Comfortable:
                                    backSrc = Resource.Mipmap.bg_body_front_shock_comfortable_zh_tw_suzuki_brg_ready;
                                    break;
                                case AbsorberMode.Regular:
                                    backSrc = Resource.Mipmap.bg_body_front_shock_normal_zh_tw_suzuki_brg_ready;
                                    break;
                                case AbsorberMode.Sport:
                                    backSrc = Resource.Mipmap.bg_body_front_shock_sports_zh_tw_suzuki_brg_ready;
                                    break;
                            }
                        }
                    break;

                    case MelsazoVehicleType.MelsazoVehicleType_MODELC_SADAO:
                    case MelsazoVehicleType.MelsazoVehicleType_MODELF_KEEWAY:
                    // The vehicle type with numeric value 168 shares this group's background
                    // images.
                    case (MelsazoVehicleType)168:
                        {
                            switch (currentMode)
                            {
                                case AbsorberMode.Comfortable:
                                    backSrc = Resource.Mipmap.bg_body_front_shock_comfortable_zh_tw_infiniti_fx;
                                    break;
                                case AbsorberMode.Regular:
                                    backSrc = Resource.Mipmap.bg_body_front_shock_normal_zh_tw_infiniti_fx;
                                    break;
                                case AbsorberMode.Sport:
                                    backSrc = Resource.Mipmap.bg_body_front_shock_sports_zh_tw_infiniti_fx;
                                    break;
                            }


                        }
                    break;
                }
            }

            else
            {
                // None and Unknown vehicles get the same generic images as updateBackground.
                if (currentMode == AbsorberMode.Comfortable)
                {
                    backSrc = Resource.Mipmap.bg_body_front_shock_comfortable_cn_2;
                }
                else if (currentMode == AbsorberMode.Regular)
                {
                    backSrc = Resource.Mipmap.bg_body_front_shock_normal_cn_2;
                }
                else if (currentMode == AbsorberMode.Sport)
                {
                    backSrc = Resource.Mipmap.bg_body_front_shock_sports_cn_2;
                }
            }

            // With no choice made, the background set earlier in updateBackground stays.
            if (backSrc != -1)
            {
                bg.SetBackgroundResource(backSrc);
            }
        }


        /// <summary>
        /// Saves the wheel's current value for the edited component, keeps the other component's
        /// stored value, then returns to the home fragment.
        /// </summary>
        private void BtnDone_Click(object sender, EventArgs e)
        {
            int index = main_wheel.CurrentItemPosition;
            // The item text is parsed back to a number, so "07" gives 7; because the wheel starts
            // at "00", the value equals the index.
            int value = int.Parse((string)main_wheel.Data[index]);

            AbsorberMode absorberMode = StateMachine.DataModel.CurrentAbsorberMode;
            AbsorberSetting mode = StateMachine.DataModel.GetFrontAbsorberSettingMode1(absorberMode);

            // Only the component being edited takes the wheel value; the other one is copied from
            // the stored setting so it is written back unchanged.
            int extend = StateMachine.UIModel.SettingAbsorberComponent == UIModel.AbsorberComponent.Extend ? value : mode.ExtendValue;
            int compress = StateMachine.UIModel.SettingAbsorberComponent == UIModel.AbsorberComponent.Compress ? value : mode.CompressValue;

            if (!AppAttribute.IsRunningDemo)
            {
                // The data model is updated before the ECU command is built and sent through
                // SettingECU.
                StateMachine.DataModel.SetFrontAbsorberMode1(absorberMode, extend, compress);

                SettingECU(StateMachine.DataModel.GetEcuSettingCmd(true, StateMachine.UIModel.SettingAbsorberComponent == UIModel.AbsorberComponent.Extend));
            }
            else
            {
                // Demo mode sends no ECU command and writes only the demo model, which UpdateDB
                // then persists.
                switch (StateMachine.UIModel.SettingAbsorberComponent)
                {
                    case UIModel.AbsorberComponent.Extend:
                        Android.Util.Log.Debug("Choice", " Extend");
                        StateMachine.UIModel.HomeFragment.GetCurrentDemoModel(absorberMode).FrontExtend = value;
                        StateMachine.UIModel.HomeFragment.UpdateDB();
                        break;
                    case UIModel.AbsorberComponent.Compress:
                        Android.Util.Log.Debug("Choice", " Compress");
                        StateMachine.UIModel.HomeFragment.GetCurrentDemoModel(absorberMode).FrontCompress = value;
                        StateMachine.UIModel.HomeFragment.UpdateDB();
                        break;
                }
            }

            // Runs on both paths, so the user always returns to the home fragment after saving.
            StateMachine.UIModel.SwitchFragmentToHome();
        }

        /// <summary>
        /// Same flow as Done, but writes ModeDefaultVaule instead of the wheel value, so it relies
        /// on updateBackground having run for this mode and component.
        /// </summary>
        private void BtnDefault_Click(object sender, EventArgs e)
        {
            AbsorberMode absorberMode = StateMachine.DataModel.CurrentAbsorberMode;

            int value = ModeDefaultVaule;

            AbsorberSetting mode = StateMachine.DataModel.GetFrontAbsorberSettingMode1(absorberMode);

            // As in Done, only the edited component takes the default; the other keeps its stored
            // value.
            int extend = StateMachine.UIModel.SettingAbsorberComponent == UIModel.AbsorberComponent.Extend ? value : mode.ExtendValue;
            int compress = StateMachine.UIModel.SettingAbsorberComponent == UIModel.AbsorberComponent.Compress ? value : mode.CompressValue;

            if (!AppAttribute.IsRunningDemo)
            {
                StateMachine.DataModel.SetFrontAbsorberMode1(absorberMode, extend, compress);

                SettingECU(StateMachine.DataModel.GetEcuSettingCmd(true, StateMachine.UIModel.SettingAbsorberComponent == UIModel.AbsorberComponent.Extend));
            }
            else
            {
                switch (StateMachine.UIModel.SettingAbsorberComponent)
                {
                    case UIModel.AbsorberComponent.Extend:
                        Android.Util.Log.Debug("Choice", " Default Extend");
                        StateMachine.UIModel.HomeFragment.GetCurrentDemoModel(absorberMode).FrontExtend = value;
                        StateMachine.UIModel.HomeFragment.UpdateDB();
                        break;
                    case UIModel.AbsorberComponent.Compress:
                        Android.Util.Log.Debug("Choice", " Default Compress");
                        StateMachine.UIModel.HomeFragment.GetCurrentDemoModel(absorberMode).FrontCompress = value;
                        StateMachine.UIModel.HomeFragment.UpdateDB();
                        break;
                }
            }

            StateMachine.UIModel.SwitchFragmentToHome();
        }

        /// <summary>
        /// Forwards the command built by the data model to the shared state machine.
        /// </summary>
        private void SettingECU(StateMachineStatus cmd)
        {
            StateMachine.Instance.SendMessage(cmd);
            
        }

        private void SettingECU()
        {
            var mode = StateMachine.DataModel.CurrentAbsorberMode;
            var action = StateMachine.UIModel.SettingAbsorberComponent;

            if (mode == AbsorberMode.Comfortable && action == UIModel.AbsorberComponent.Extend)
            {
                StateMachine.Instance.SendMessage(StateMachineStatus.Set_Comfort_Front_Extend);
            }
            else if (mode == AbsorberMode.Comfortable && action == UIModel.AbsorberComponent.Compress)
            {
                StateMachine.Instance.SendMessage(StateMachineStatus.Set_Comfort_Front_Compress);
            }
            else if (mode == AbsorberMode.Regular && action == UIModel.AbsorberComponent.Extend)
            {
                StateMachine.Instance.SendMessage(StateMachineStatus.Set_Normal_Front_Extend);
            }
            else if (mode == AbsorberMode.Regular && action == UIModel.AbsorberComponent.Compress)
            {
                StateMachine.Instance.SendMessage(StateMachineStatus.Set_Normal_Front_Compress);
            }
            else if (mode == AbsorberMode.Sport && action == UIModel.AbsorberComponent.Extend)
            {
                StateMachine.Instance.SendMessage(StateMachineStatus.Set_Sport_Front_Extend);
            }
            else if (mode == AbsorberMode.Sport && action == UIModel.AbsorberComponent.Compress)
            {
                StateMachine.Instance.SendMessage(StateMachineStatus.Set_Sport_Front_Compress);
            }
        }

        /// <summary>
        /// Replaces the wheel items with two-digit strings from start up to but not including end;
        /// if start is not below end the wheel gets an empty list.
        /// </summary>
        public void SetWheelValueRange(int start, int end)
        {
            if (listValues == null)
            {
                listValues = new List<string>();
            }

            listValues.Clear();
            // For example, (0, 96) adds 96 items, "00" through "95".
            for (int i = start; i < end; i++)
            {
                // "{0:00}" pads to at least two digits: 7 becomes "07" and 120 stays "120";
                // BtnDone_Click parses these strings back into numbers.
                listValues.Add(string.Format("{0:00}", i));
            }

            // main_wheel must already be assigned, so this works only after InitView has found it.
            main_wheel.Data = listValues;
        }

        /// <summary>
        /// Refreshes the wheel, label and background on every hidden-state change, so the page
        /// shows the current mode and component each time it is shown.
        /// </summary>
        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);
            Android.Util.Log.Debug("FrontAbsorberSettingFragment", "---------onHiddenChanged");

            if(!hidden)
            {
                _ = StateMachine.BLEComModel.IsConnected;
            }

            updateBackground();
        }

        private static void ShowMessage(string message)
        {
            Toast.MakeText(mContext, message, ToastLength.Long).Show();
        }
    }
}
