/*
 * Lets the user pick one of three absorber modes (Comfortable, Normal, Sport) with radio buttons
 * and keeps the pick in a field until a button is pressed. Set writes the pick into the shared
 * data model, sends a switch-mode message to the state machine only in normal running mode, and
 * returns to the home fragment. Cancel returns home without writing anything. The radio buttons
 * are set from the data model's current mode when the view is built and again on every
 * hidden/shown change, so the screen reflects what is stored.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using CommonLib.CaldaRel.Data;
using MonoAndroid_MelsaZo.SRC.Enum;
using System;
using tw.com.icm.melsazo.models;
using MonoAndroid_MelsaZo.SRC;

namespace MonoAndroid_MelsaZo
{
    public class ModeChangeFragment : Android.App.Fragment
    {
        private Android.Views.View view;
        public TextView tvText;
        private Activity mActivity = null;
        private static Context mContext = null;
        private static readonly int RECOVERY_REQUEST = 1;

        //----------------------------------------------------------------
        private static ModeChangeFragment Instance = null;

        // 物件建立時, 此值為 false; UI初始化結束後, 此值為 true
        private bool isInited = false;

        public bool IsInited => isInited;

        // 控制項
        private View view_mode_change;
        private TextView tvInfo = null;
        private RadioGroup rgroup = null;
        private RadioButton rbComfortable = null;
        private RadioButton rbNormal = null;
        private RadioButton rbSport = null;
        private Button btnSet = null;
        private Button btnCancel = null;

        //----------------------------------------------------------------
        public delegate void UIUpdateHandler();
        public UIUpdateHandler UpdateTimerValue;

        /// <summary>
        /// Pending selection. The radio handlers and setRadioValue write it, and it reaches the
        /// data model only when Set is pressed.
        /// </summary>
        private AbsorberMode AbsorberMode;

        /// <summary>
        /// Maps the clicked button's resource Id to a mode. An Id matching none of the three cases
        /// leaves the pending selection unchanged.
        /// </summary>
        public void radioButton_onClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.rb_comfortable:
                    {
                        AbsorberMode = AbsorberMode.Comfortable;
                        break;
                    }
                case Resource.Id.rb_normal:
                    {
                        AbsorberMode = AbsorberMode.Normal;
                        break;
                    }
                case Resource.Id.rb_sport:
                    {
                        AbsorberMode = AbsorberMode.Sport;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs before OnCreateView in the fragment lifecycle, so mContext and Instance are set
        /// before any view code or ShowMessage needs them.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            isInited = false;
            mActivity = this.Activity;
            mContext = Activity.ApplicationContext;
            Instance = this;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitView(inflater, container);
            isInited = true;
            return view;
        }

        private void InitView(LayoutInflater inflater, ViewGroup container)
        {
            // attachToRoot is false because the view is returned from OnCreateView and the
            // framework attaches it.
            view = inflater.Inflate(Resource.Layout.fragment_mode_change, container, false);
            view_mode_change = view.FindViewById<View>(Resource.Id.view_mode_change_mainlayout);
            tvInfo = view_mode_change.FindViewById<TextView>(Resource.Id.tv_absorber_dis_info);
            rgroup = view_mode_change.FindViewById<RadioGroup>(Resource.Id.rg_modeselect);
            rbComfortable = view_mode_change.FindViewById<RadioButton>(Resource.Id.rb_comfortable);
            rbNormal = view_mode_change.FindViewById<RadioButton>(Resource.Id.rb_normal);
            rbSport = view_mode_change.FindViewById<RadioButton>(Resource.Id.rb_sport);
            btnSet = view.FindViewById<Button>(Resource.Id.btn_mode_change_set);
            btnCancel = view.FindViewById<Button>(Resource.Id.btn_mode_change_cancel);
            btnCancel.Click += BtnCancel_Click;
            btnSet.Click += BtnSet_Click;

            rbComfortable.Click += raidoButton_Click;
            rbNormal.Click += raidoButton_Click;
            rbSport.Click += raidoButton_Click;

            // Comfortable is the default check. setRadioValue then overrides it, but if the stored
            // mode matches no case, Comfortable stays checked while the pending field holds the
            // stored value.
            rbComfortable.Checked = true;

            setRadioValue();
        }

        private void setRadioValue()
        {
            var mode = StateMachine.DataModel.CurrentAbsorberMode;
            // Guards calls from OnHiddenChanged made before InitView has found the buttons; in
            // that case the pending field is also left untouched.
            if (rbComfortable == null) { return; }
            AbsorberMode = mode;
            switch (mode)
            {
                case AbsorberMode.Comfortable:
                    rbComfortable.Checked = true;
                    break;
                case AbsorberMode.Normal:
                    rbNormal.Checked = true;
                    break;
                case AbsorberMode.Sport:
                    rbSport.Checked = true;
                    break;
                default:
                    break;
            }
        }

        private void raidoButton_Click(object sender, System.EventArgs e)
        {
            radioButton_onClick((View)sender);
        }

        /// <summary>
        /// The data model is updated in every running mode, but only Normal mode forwards the
        /// change through the state machine.
        /// </summary>
        private void BtnSet_Click(object sender, System.EventArgs e)
        {
            StateMachine.DataModel.CurrentAbsorberMode = AbsorberMode;
            if (AppAttribute.APP_RUNNING_MODE == AppAttribute.RunningMode.Normal)
            {
                StateMachine.Instance.SendMessage(StateMachineStatus.sendSwitchAbsorberMode);
            }

            StateMachine.UIModel.SwitchFragmentToHome();
        }

        private void BtnCancel_Click(object sender, System.EventArgs e)
        {
            StateMachine.UIModel.SwitchFragmentToHome();
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);
            Android.Util.Log.Debug("ModeChangeFragment", "---------onHiddenChanged");
            if (!hidden)
            {
                _ = StateMachine.BLEComModel.IsConnected;
            }

            // Runs on both hide and show, so a change made elsewhere while the fragment was hidden
            // is shown when it reappears.
            setRadioValue();
        }

        // For Debugging
        private static void ShowMessage(string message)
        {
            Android.Widget.Toast.MakeText(mContext, message, ToastLength.Long).Show();
        }
    }
}
