/*
 * Drives the app's single-activity UI: it builds a fixed set of fragments and swaps them inside
 * one container, owns the alert and progress dialogs that steer the Bluetooth state machine, and
 * copies live values from the shared data model onto the home screen. The constructor stores
 * itself in the static Instance and creates the fragments before the dialogs and before it
 * subscribes the home refresh handler. Each DoSomething call posts that handler to the UI thread
 * while CurrentPage is Page.主页. The show and close helpers read a dialog's state on the calling
 * thread and post the actual change with RunOnUiThread.
 */
using System;
using Android.Util;
using Android.Widget;
using Mono_ios_Melsazo.SRC.Models;
using MonoAndroid_MelsaZo.SRC.Enum;
using System.Threading.Tasks;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using System.IO;
using System.Timers;
using SyviTec.Utils.AndroidOS;
using CommonLib.CaldaRel.Data;
using System.Threading;
using System.Runtime.CompilerServices;
using Timer = System.Timers.Timer;
using Page = MonoAndroid_MelsaZo.SRC.Enum.Page;
using System.Collections.Concurrent;

namespace MonoAndroid_MelsaZo.SRC
{
    public partial class UIModel : MonitorModel
    {
        /// <summary>
        /// Every dialog, the fragment manager and every RunOnUiThread post go through this
        /// activity. mContext is its application context and is used only for resource strings and
        /// the toast.
        /// </summary>
        private readonly Activity mActivity;
        private readonly Context mContext;
        private HomeFragment homeFragment;
        private FrontAbsorberSettingFragment frontAbsorberSettingFragment;
        private RearAbsorberSettingFragment rearAbsorberSettingFragment;
        private FrontAbsorberStatusFragment frontAbsorberStatusFragment;
        private RearAbsorberStatusFragment rearAbsorberStatusFragment;
        private ModeChangeFragment modeChangeFragment;
        public SettingsFragment settingsFragment;



        public BleDeviceListDialog bleDeviceListDialog;


        /// <summary>
        /// Preference store. In this class it is written only when ForgotTheBleDevice resets the
        /// stored BLE device name.
        /// </summary>
        private readonly SharedPreferencesExtractor spf;

        private ValveMode valveMode;
        public Typeface fontch;
        /// <summary>
        /// Fragment last committed by SwitchFragment. It must be non-null before the first switch,
        /// because SwitchFragment calls Equals on it. SwitchFragmentGoBack reads it to choose the
        /// parent screen.
        /// </summary>
        private Fragment mCurrentFragment;
        public Dictionary<string, Fragment> FragmentTable { get { return fragmentTable; } }
        /// <summary>
        /// Maps each transaction tag to its fragment instance. SwitchFragment hides every value in
        /// this table except the destination, so a fragment that is not registered here would never
        /// be hidden. Dictionary.Add throws on a repeated key, so InitFragments can run only once
        /// per instance.
        /// </summary>
        private Dictionary<string, Fragment> fragmentTable = new Dictionary<string, Fragment>();
        public Page CurrentPage;
        /// <summary>
        /// Assigned in every constructor call, so it always refers to the most recently built
        /// UIModel.
        /// </summary>
        public static UIModel Instance;
        private readonly DataModel mDataModel;

        /// <summary>
        /// While this is false, the refresh handler still latches the support flags but does not
        /// push the original values through SetFrontAbsorber or SetRearAbsorber.
        /// SwitchFragmentToHome clears it for one second in normal running mode.
        /// </summary>
        public bool updateValueToDataModel = true;

        /// <summary>
        /// Last absorber mode code read from LvValues, with -1 meaning none yet. If the data model
        /// already knows its mode, the first refresh therefore always counts as a change and
        /// repaints the background.
        /// </summary>
        private int preAbsorberModeValue = -1;

        private AlertDialog reconnectAlertDialog;
        private AlertDialog checkBTSwitchAlertDialog;
        private AlertDialog rescanAlertDialog;
        private ProgressDialog progressDialog;
        private AlertDialog doActAlertDialog;
        private AlertDialog forgotDeviceNameDialog;
        private AlertDialog ExitAPPDialog;

        private Toast rightGestureShowToast;

        public HomeFragment HomeFragment { get => homeFragment; }

        public int SettingAbsorberComponent = 0;

        /// <summary>
        /// page is passed by ref, but only its current value is copied into CurrentPage. Later
        /// changes to the caller's variable are not seen here, and assigning CurrentPage does not
        /// write back to it.
        /// </summary>
        public UIModel(Activity activity, DataModel dataModel, ref Page page) : base(activity)
        {
            Instance = this;
            CurrentPage = page;
            mActivity = activity;
            mContext = mActivity.ApplicationContext;
            mDataModel = dataModel;
            fontch = Typeface.CreateFromAsset(mActivity.Assets, "fonts/digital-7_mono.ttf");
            
            spf = new SharedPreferencesExtractor(mActivity);

            // InitFragments must run before SettingFragmentUIEvent and SwitchFragment, because
            // both dereference homeFragment. The dialog buttons use progressDialog only inside
            // click lambdas, so creating it after the reconnect dialog is harmless.
            InitComponent();
            InitFragments();
            InitDialog();
            SetComponentListener();
            SettingFragmentUIEvent();
            // Seeding mCurrentFragment with homeFragment sends the first SwitchFragment into the
            // same-fragment branch. That branch adds and shows the home fragment and issues no
            // Hide calls.
            mCurrentFragment = homeFragment;
            SwitchFragment(homeFragment, "homeFragment");
            // Must come after InitFragments, because settingsFragment is only created there.
            settingsFragment.getParameterSettings(activity);

            // The toast is built once and reused, so ShowGestureRightPosToast restarts this same
            // instance instead of creating new ones.
            rightGestureShowToast = Toast.MakeText(mContext, "GET RIGHT POS.", ToastLength.Short);
        }

        /// <summary>
        /// Shows the cached toast on the UI thread. If it is still visible it is cancelled first
        /// and then shown again, which restarts its short display period.
        /// </summary>
        public void ShowGestureRightPosToast()
        {
            mActivity.RunOnUiThread(() =>
            {
                if(rightGestureShowToast.View.IsShown)
                {
                    rightGestureShowToast.Cancel();
                }
                rightGestureShowToast.Show();
            });
        }

        /// <summary>
        /// Each Init method creates its dialog only while the field is still null and an activity
        /// exists. Calling InitDialog again therefore leaves the existing dialogs untouched.
        /// </summary>
        private void InitDialog()
        {
            InitReconnectAlertDialog();
            InitCheckBTSwitchAlertDialog();
            InitRescanAlertDialog();
            InitProgressDialog();
            InitForgotDeviceNameDialog();
            InitExitAPPDialog();
        }

        /// <summary>
        /// Lost-connection prompt whose single confirm button starts a reconnect. Touches outside
        /// the dialog do not dismiss it.
        /// </summary>
        private void InitReconnectAlertDialog()
        {
            if (reconnectAlertDialog == null && mActivity != null)
            {
                reconnectAlertDialog = new AlertDialog.Builder(mActivity).Create();
                reconnectAlertDialog.SetTitle(Resource.String.tips);
                reconnectAlertDialog.SetMessage(mContext.Resources.GetString(Resource.String.lost_connect));
                reconnectAlertDialog.SetIcon(Resource.Drawable.alert_icon);
                reconnectAlertDialog.SetCanceledOnTouchOutside(false);

                reconnectAlertDialog.SetButton(mContext.Resources.GetString(Resource.String.confirm), (sender, args) =>
                {
                    reconnectAlertDialog.Dismiss();
                    // The shared progress dialog is reused here; its message is replaced with the
                    // reconnect text before it is shown.
                    progressDialog.SetMessage(mContext.Resources.GetString(Resource.String.reconnect));
                    progressDialog.Show();
                    // Queued state-machine messages are cleared before the connect request is
                    // sent. Reversing these two calls would let RemoveAllMessage drop the new
                    // request as well.
                    StateMachine.Instance.RemoveAllMessage();
                    StateMachine.Instance.SendMessage(StateMachineStatus.开始_连接已知地址);
                });
            }
        }

        /// <summary>
        /// Carries the same lost-connection message as the reconnect dialog, but its confirm button
        /// starts a fresh scan instead of reconnecting.
        /// </summary>
        private void InitRescanAlertDialog()
        {
            if (rescanAlertDialog == null && mActivity != null)
            {
                rescanAlertDialog = new AlertDialog.Builder(mActivity).Create();
                rescanAlertDialog.SetTitle(Resource.String.rescan);
                rescanAlertDialog.SetMessage(mContext.Resources.GetString(Resource.String.lost_connect));
                rescanAlertDialog.SetIcon(Resource.Drawable.alert_icon);
                rescanAlertDialog.SetCanceledOnTouchOutside(false);

                rescanAlertDialog.SetButton(mContext.Resources.GetString(Resource.String.confirm), (sender, args) =>
                {
                    rescanAlertDialog.Dismiss();
                    progressDialog.SetMessage(mContext.Resources.GetString(Resource.String.scanning));
                    progressDialog.Show();
                    StateMachine.Instance.RemoveAllMessage();
                    // Before the scan message goes out, the pending command is dropped and a new
                    // empty BleDeviceInfo replaces the old one in the data model. Binding that
                    // same object to mBLECentral keeps the central and the data model pointing at
                    // one shared record.
                    StateMachine.BLEComModel.communicationCmd = null;
                    StateMachine.DataModel.BleDeviceInfo = new BleDeviceInfo();
                    StateMachine.BLEComModel.mBLECentral.BindBleDeviceInfo(StateMachine.DataModel.BleDeviceInfo);

                    // Sent after RemoveAllMessage and after the device record is replaced, so
                    // messages queued before the click cannot run ahead of the scan.
                    StateMachine.Instance.SendMessage(StateMachineStatus.开始_扫描BLE设备);
                });
            }
        }

        /// <summary>
        /// Returns without doing anything if the dialog was never built. IsShowing is read on the
        /// calling thread and Show is posted, so the dialog appears only when the UI thread handles
        /// the post.
        /// </summary>
        public void ShowReconnectAlertDialog()
        {
            if (reconnectAlertDialog == null || mActivity == null) return;
            
            if (!reconnectAlertDialog.IsShowing)
            {
                mActivity.RunOnUiThread(() =>
                {
                    reconnectAlertDialog.Show();
                });
            }
        }
        /// <summary>
        /// Counterpart of ShowReconnectAlertDialog: it posts a Dismiss only when the dialog reports
        /// that it is showing.
        /// </summary>
        public void CloseReconnectAlertDialog()
        {
            if (reconnectAlertDialog == null || mActivity == null) return;

            if (reconnectAlertDialog.IsShowing)
            {
                mActivity.RunOnUiThread(() =>
                {
                    reconnectAlertDialog.Dismiss();
                });
            }
        }
        /// <summary>
        /// A dialog that was never created counts as not showing.
        /// </summary>
        public bool IsReconnectAlertDialogShow()
        {
            if (reconnectAlertDialog == null) return false;
            return reconnectAlertDialog.IsShowing;
        }

        public void ShowRescanAlertDialog()
        {
            if (rescanAlertDialog == null || mActivity == null) return;
            
            if (!rescanAlertDialog.IsShowing)
            {
                mActivity.RunOnUiThread(() =>
                {
                    rescanAlertDialog.Show();
                });
            }
        }
        public void CloseRescanAlertDialog()
        {
            if (rescanAlertDialog == null || mActivity == null) return;

            if (rescanAlertDialog.IsShowing)
            {
                mActivity.RunOnUiThread(() =>
                {
                    rescanAlertDialog.Dismiss();
                });
            }
        }

        /// <summary>
        /// Lets callers query the device list dialog without reaching into the field. Returns false
        /// when the dialog was never created.
        /// </summary>
        public bool IsBleDeviceListDialogShow()
        {
            if (bleDeviceListDialog == null) return false;
            return bleDeviceListDialog.IsShowing;
        }

        public bool IsRescanAlertDialogShow()
        {
            if (rescanAlertDialog == null) return false;
            return rescanAlertDialog.IsShowing;
        }

        /// <summary>
        /// Confirm kills the process through CloseApp. Cancel only dismisses the dialog and leaves
        /// the current fragment as it was.
        /// </summary>
        private void InitExitAPPDialog()
        {
            if (ExitAPPDialog == null && mActivity != null)
            {
                ExitAPPDialog = new AlertDialog.Builder(mActivity).Create();
                ExitAPPDialog.SetTitle(Resource.String.exit);
                ExitAPPDialog.SetMessage(mContext.Resources.GetString(Resource.String.wanna_exit));
                ExitAPPDialog.SetIcon(Resource.Drawable.alert_icon);
                ExitAPPDialog.SetCanceledOnTouchOutside(false);

                ExitAPPDialog.SetButton(mContext.Resources.GetString(Resource.String.confirm), (sender, args) =>
                {
                    ExitAPPDialog.Dismiss();
                    CloseApp();
                });

                ExitAPPDialog.SetButton2(mContext.Resources.GetString(Resource.String.cancel), (sender, args) =>
                {
                    ExitAPPDialog.Dismiss();
                });
            }
        }
        /// <summary>
        /// Reached from SwitchFragmentGoBack when the home fragment is current.
        /// </summary>
        public void ShowExitAPPDialogDialog()
        {
            if (ExitAPPDialog == null || mActivity == null) return;

            if (!ExitAPPDialog.IsShowing)
            {
                mActivity.RunOnUiThread(() =>
                {
                    ExitAPPDialog.Show();
                });
            }
        }

        /// <summary>
        /// Confirm shows the progress dialog without setting its text, so it displays whatever
        /// title and message were set last. If nothing changed them, those are the scanning title
        /// and reconnect message from InitProgressDialog. It then asks BLEComModel to enable
        /// Bluetooth. Cancel terminates the app.
        /// </summary>
        private void InitCheckBTSwitchAlertDialog()
        {
            if (checkBTSwitchAlertDialog == null && mActivity != null)
            {
                checkBTSwitchAlertDialog = new AlertDialog.Builder(mActivity).Create();
                checkBTSwitchAlertDialog.SetTitle(Resource.String.bluetooth);
                checkBTSwitchAlertDialog.SetMessage(mContext.Resources.GetString(Resource.String.bluetooth_turn_on));
                checkBTSwitchAlertDialog.SetIcon(Resource.Drawable.alert_icon);
                checkBTSwitchAlertDialog.SetCanceledOnTouchOutside(false);

                checkBTSwitchAlertDialog.SetButton(mContext.Resources.GetString(Resource.String.confirm), (sender, args) =>
                {
                    checkBTSwitchAlertDialog.Dismiss();
                    progressDialog.Show();
                    StateMachine.BLEComModel.EnableBT();
                });

                checkBTSwitchAlertDialog.SetButton2(mContext.Resources.GetString(Resource.String.cancel), (sender, args) =>
                {
                    checkBTSwitchAlertDialog.Dismiss();
                    CloseApp();
                });
            }
        }
        /// <summary>
        /// Uses the same guard-and-post pattern as the other show helpers. A second call made
        /// before the first post runs still sees IsShowing as false.
        /// </summary>
        public void ShowCheckBTSwitchAlertDialog()
        {
            if (checkBTSwitchAlertDialog == null || mActivity == null) return;
            if (!checkBTSwitchAlertDialog.IsShowing)
            {
                mActivity.RunOnUiThread(() =>
                {
                    checkBTSwitchAlertDialog.Show();
                });
            }
        }
        public void CloseCheckBTSwitchAlertDialog()
        {
            if (checkBTSwitchAlertDialog == null || mActivity == null) return;
            if (checkBTSwitchAlertDialog.IsShowing)
            {
                mActivity.RunOnUiThread(() =>
                {
                    checkBTSwitchAlertDialog.Dismiss();
                });
            }
        }

        /// <summary>
        /// Confirm wipes the stored device name and ends the process. Cancel only dismisses the
        /// dialog.
        /// </summary>
        private void InitForgotDeviceNameDialog()
        {
            if (forgotDeviceNameDialog == null && mActivity != null)
            {
                forgotDeviceNameDialog = new AlertDialog.Builder(mActivity).Create();
                forgotDeviceNameDialog.SetTitle(Resource.String.reset);
                forgotDeviceNameDialog.SetMessage(mContext.Resources.GetString(Resource.String.scan_no_found));
                forgotDeviceNameDialog.SetIcon(Resource.Drawable.alert_icon);
                forgotDeviceNameDialog.SetCanceledOnTouchOutside(false);

                forgotDeviceNameDialog.SetButton(mContext.Resources.GetString(Resource.String.confirm), (sender, args) =>
                {
                    forgotDeviceNameDialog.Dismiss();
                    ForgotTheBleDevice();
                });

                forgotDeviceNameDialog.SetButton2(mContext.Resources.GetString(Resource.String.cancel), (sender, args) =>
                {
                    forgotDeviceNameDialog.Dismiss();
                });
            }
        }

        /// <summary>
        /// Writes an empty name through spf, then blocks the calling thread for 300 ms before
        /// killing the process. When reached from the dialog button this runs on the UI thread, so
        /// the screen does not respond during the pause.
        /// </summary>
        private void ForgotTheBleDevice()
        {
            if (spf != null)
            {
                spf.SetBleDeviceName("");
            }
            Thread.Sleep(300);
            CloseApp();
        }

        public void ShowForgotDeviceNameDialog()
        {
            if (forgotDeviceNameDialog == null || mActivity == null) return;
            if (!forgotDeviceNameDialog.IsShowing)
            {
                mActivity.RunOnUiThread(() =>
                {
                    forgotDeviceNameDialog.Show();
                });
            }
        }
        public void CloseForgotDeviceNameDialog()
        {
            if (forgotDeviceNameDialog == null || mActivity == null) return;
            if (forgotDeviceNameDialog.IsShowing)
            {
                mActivity.RunOnUiThread(() =>
                {
                    forgotDeviceNameDialog.Dismiss();
                });
            }
        }

        public bool IsForgotDeviceNameDialogShow()
        {
            if (forgotDeviceNameDialog == null) return false;
            return forgotDeviceNameDialog.IsShowing;
        }

        /// <summary>
        /// One indeterminate ProgressDialog is shared by the reconnect, rescan and Bluetooth-enable
        /// flows. The reconnect and rescan flows overwrite its message before showing it. The title
        /// stays the scanning string unless SetProgerssDialogTitle changes it.
        /// </summary>
        private void InitProgressDialog()
        {
            if (progressDialog == null && mActivity != null)
            {
                progressDialog = new ProgressDialog(mActivity);
                progressDialog.SetTitle(Resource.String.scanning);
                progressDialog.SetMessage(mContext.Resources.GetString(Resource.String.reconnect));
                progressDialog.Indeterminate = true;
                progressDialog.SetCanceledOnTouchOutside(false);
            }
        }

        /// <summary>
        /// Both setters post the change to the UI thread, so a caller on any thread leaves the
        /// widget update to that thread. The text changes when the post runs, even if the dialog is
        /// hidden at that time.
        /// </summary>
        public void SetProgerssDialogTitle(string tilte)
        {
            if (progressDialog != null)
            {
                mActivity.RunOnUiThread(() =>
                {
                    progressDialog.SetTitle(tilte);
                });
            }
        }

        public void SetProgerssDialogMessage(string message)
        {
            if (progressDialog != null)
            {
                mActivity.RunOnUiThread(() =>
                {
                    progressDialog.SetMessage(message);
                });
            }
        }

        /// <summary>
        /// Reads IsShowing on whichever thread asks. Returns false before InitProgressDialog has
        /// run.
        /// </summary>
        public bool IsProgressDialogShow
        {
            get
            {
                if (progressDialog == null) return false;
                return progressDialog.IsShowing;
            }
        }

        public void ShowProgressDialog()
        {
            if (progressDialog == null || mActivity == null) return;
            if (!progressDialog.IsShowing)
            {
                mActivity.RunOnUiThread(() =>
                {
                    progressDialog.Show();
                });
            }
        }
        /// <summary>
        /// The IsShowing check runs before the post. If a Show has been posted but has not run yet,
        /// this call returns without dismissing anything.
        /// </summary>
        public void CloseProgressDialog()
        {
            if (progressDialog == null || mActivity == null) return;
            if (progressDialog.IsShowing)
            {
                mActivity.RunOnUiThread(() =>
                {
                    progressDialog.Dismiss();
                });
            }
        }




        /// <summary>
        /// Only the BLE device list dialog is created here. It must exist before the show and add
        /// helpers are used, because they return early while it is null.
        /// </summary>
        private void InitComponent()
        {
            bleDeviceListDialog = new BleDeviceListDialog(mActivity);
        }

        private void SetComponentListener()
        {
        }

        /// <summary>
        /// Creates all seven fragments once and registers each under the tag string that its
        /// SwitchFragmentTo method later passes to SwitchFragment. This keeps the FragmentManager
        /// tag and the table key identical.
        /// </summary>
        private void InitFragments()
        {
            homeFragment = new HomeFragment();
            frontAbsorberSettingFragment = new FrontAbsorberSettingFragment();
            rearAbsorberSettingFragment = new RearAbsorberSettingFragment();
            frontAbsorberStatusFragment = new FrontAbsorberStatusFragment();
            rearAbsorberStatusFragment = new RearAbsorberStatusFragment();
            modeChangeFragment = new ModeChangeFragment();
            settingsFragment = new SettingsFragment();

            fragmentTable.Add("homeFragment", homeFragment);
            fragmentTable.Add("frontAbsorberSettingFragment", frontAbsorberSettingFragment);
            fragmentTable.Add("rearAbsorberSettingFragment", rearAbsorberSettingFragment);
            fragmentTable.Add("frontAbsorberStatusFragment", frontAbsorberStatusFragment);
            fragmentTable.Add("rearAbsorberStatusFragment", rearAbsorberStatusFragment);
            fragmentTable.Add("modeChangeFragment", modeChangeFragment);
            fragmentTable.Add("settingsFragment", settingsFragment);
        }

        /// <summary>
        /// Builds one transaction per call. If the destination is already current, the only work is
        /// a first-time add and show, which happens on the constructor's call. Otherwise the
        /// destination is added if needed, Hide is issued for every other registered fragment, and
        /// the destination is shown if hidden. For example, going from home to settings adds
        /// settings on its first visit and leaves home attached but hidden. Returning later then
        /// only flips visibility instead of recreating views.
        /// </summary>
        public void SwitchFragment(Fragment destination, string fragmentTag)
        {
            FragmentTransaction transaction = mActivity.FragmentManager.BeginTransaction();

            string btnName = FindCurrentBtnName(fragmentTag);
            //同一个fragment时的处理

            if (mCurrentFragment.Equals(destination))
            {
                if (!destination.IsAdded)
                {
                    transaction.Add(Resource.Id.container, destination, fragmentTag);
                    transaction.Show(destination);
                    transaction.CommitAllowingStateLoss();
                }

                // This branch issues no Hide calls, and mCurrentFragment already equals the
                // destination.
                return;
            }

            if (!destination.IsAdded)
            {
                transaction.Add(Resource.Id.container, destination, fragmentTag);
            }

            foreach (var item in fragmentTable.Values)
            {
                if (!item.Equals(destination))
                {
                    transaction.Hide(item);
                }
            }

            if (destination.IsHidden)
            {
                transaction.Show(destination);
            }

            // CommitAllowingStateLoss does not throw if the activity has already saved its state,
            // but such a commit can be lost when the activity is restored. mCurrentFragment is
            // updated as soon as the commit is scheduled, not when the transaction executes.
            transaction.CommitAllowingStateLoss();
            mCurrentFragment = destination;
        }


        /// <summary>
        /// Maps a fragment tag to a button name by exact ordinal comparison, and currentFragment
        /// must not be null because Equals is called on it. Of the tags registered in
        /// fragmentTable, only homeFragment has an entry, so the other six return null. Some
        /// branches accept two tags for one name; for example, zero2HundredSubFragment also yields
        /// btn0_100.
        /// </summary>
        string FindCurrentBtnName(string currentFragment)
        {
            if (currentFragment.Equals("homeFragment"))
            {
                return "btnHome";
            }
            else if (currentFragment.Equals("logFragment"))
            {
                return "btnLog";
            }
            else if (currentFragment.Equals("zero2HundredFragment") || currentFragment.Equals("zero2HundredSubFragment"))
            {
                return "btn0_100";
            }
            else if (currentFragment.Equals("zero24HundredFragment") || currentFragment.Equals("zero24HundredSubFragment"))
            {
                return "btn0_400";
            }
            else if (currentFragment.Equals("liveDataFragment"))
            {
                return "btnLiveData";
            }
            else if (currentFragment.Equals("shiftFragment"))
            {
                return "btnShift";
            }
            else if (currentFragment.Equals("dtcFragment"))
            {
                return "btnDTC";
            }
            else if (currentFragment.Equals("valveFragment"))
            {
                return "btnValve";
            }
            else if (currentFragment.Equals("lVIconFragment"))
            {
                return "btnLVIcon";
            }

            return null;
        }

        private float GetNeededChageOilValue(float currentVal, float defaultVal)
        {
          return currentVal - defaultVal;
        }

        /// <summary>
        /// Each call adds another subscription to homeFragment.UpdateTimerValue, so the handler
        /// would run once per subscription on each tick. The handler runs on the UI thread when
        /// DoSomething posts it, and it branches on APP_RUNNING_MODE. Normal mode reads device
        /// values from StateMachine.DataModel.LvValues; any other mode shows the fragment's current
        /// demo model.
        /// </summary>
        public void SettingFragmentUIEvent()
        {
            homeFragment.UpdateTimerValue += new HomeFragment.UIUpdateHandler(
                                         () =>
                                         {
                                             if (MonoAndroid_MelsaZo.SRC.Enum.AppAttribute.APP_RUNNING_MODE == MonoAndroid_MelsaZo.SRC.Enum.AppAttribute.RunningMode.Normal)
                                             {
                                                 // LvValues is keyed by integer value codes. Each
                                                 // block below first checks ContainsKey on its own
                                                 // code, so a code that has not arrived yet leaves
                                                 // its view or flag untouched.
                                                 ConcurrentDictionary<int, float> dicLvValues = StateMachine.DataModel.LvValues;

                                                 if (dicLvValues.ContainsKey((int)DataModel.GetValueType.CurrentAbsorberMode))
                                                 {
                                                     var mode = dicLvValues[(int)DataModel.GetValueType.CurrentAbsorberMode];
                                                     // While the data model's mode is Unknown, the first
                                                     // mode received is adopted and also recorded in
                                                     // preAbsorberModeValue, so the change branch below
                                                     // does not fire for it. The background for that
                                                     // first mode is painted later by the
                                                     // homeFragment.AbsorberMode comparison. Example: a
                                                     // first tick with mode 2 sets both values to 2 and
                                                     // skips the branch; a later tick with mode 3 updates
                                                     // the model and calls ModeChangeBG with mode 3.
                                                     if (StateMachine.DataModel.CurrentAbsorberMode == AbsorberMode.Unknown)
                                                     {
                                                         StateMachine.DataModel.CurrentAbsorberMode = (AbsorberMode)(int)mode;
                                                         preAbsorberModeValue = (int)mode;
                                                     }
                                                     if (preAbsorberModeValue != (int)mode)
                                                     {
                                                         preAbsorberModeValue = (int)mode;
                                                         var modeEnum = (AbsorberMode)(int)mode;
                                                         StateMachine.DataModel.CurrentAbsorberMode = (AbsorberMode)(int)mode;
                                                         homeFragment.ModeChangeBG(modeEnum);
                                                     }
                                                 }

                                                 // These four keys come from mDataModel instance
                                                 // members rather than fixed GetValueType codes, so
                                                 // mDataModel decides which LvValues entry feeds each
                                                 // view.
                                                 if (dicLvValues.ContainsKey((int)mDataModel.CompressFrontValue))
                                                 {
                                                     var val = dicLvValues[(int)mDataModel.CompressFrontValue];

                                                     // The raw value is truncated to int, passed through
                                                     // ValueOffset95, truncated again and shown with the
                                                     // 00 format, which pads to two digits. For example,
                                                     // 7 becomes "07", 12 stays "12" and -3 becomes
                                                     // "-03". If the matching Mode1 support flag is
                                                     // anything other than Supported, the view is blanked
                                                     // instead; the next three blocks follow the same
                                                     // pattern.
                                                     val = mDataModel.ValueOffset95((int)val);

                                                     if (StateMachine.DataModel.IsFrontCompressSupportedMode1 == AbsorberSupportedStatus.Supported)
                                                     {
                                                         homeFragment.tvFrontCompressValue.Text = $"{(int)val:00}";
                                                     }
                                                     else {homeFragment.tvFrontCompressValue.Text = ""; }
                                                 }
                                                 if (dicLvValues.ContainsKey((int)mDataModel.ExtendFrontValue))
                                                 {
                                                     var val = dicLvValues[(int)mDataModel.ExtendFrontValue];

                                                     val = mDataModel.ValueOffset95((int)val);

                                                     if (StateMachine.DataModel.IsFrontExtendSupportedMode1 == AbsorberSupportedStatus.Supported)
                                                     {
                                                         homeFragment.tvFrontExtendValue.Text = $"{(int)val:00}";
                                                     }
                                                     else { homeFragment.tvFrontExtendValue.Text = ""; }
                                                 }
                                                 if (dicLvValues.ContainsKey((int)mDataModel.CompressRearValue))
                                                 {
                                                     var val = dicLvValues[(int)mDataModel.CompressRearValue];

                                                     val = mDataModel.ValueOffset95((int)val);

                                                     if (StateMachine.DataModel.IsRearCompressSupportedMode1 == AbsorberSupportedStatus.Supported)
                                                     {
                                                         homeFragment.tvRearCompressValue.Text = $"{(int)val:00}";
                                                     }
                                                     else { homeFragment.tvRearCompressValue.Text = ""; }
                                                 }
                                                 if (dicLvValues.ContainsKey((int)mDataModel.ExtendRearValue))
                                                 {
                                                     var val = dicLvValues[(int)mDataModel.ExtendRearValue];

                                                     val = mDataModel.ValueOffset95((int)val);

                                                     if (StateMachine.DataModel.IsRearExtendSupportedMode1 == AbsorberSupportedStatus.Supported)
                                                     {
                                                         homeFragment.tvRearExtendValue.Text = $"{(int)val:00}";
                                                     }
                                                     else { homeFragment.tvRearExtendValue.Text = ""; }
                                                 }
                                                 // Support flags latch: a reading is copied into the
                                                 // data model only while the flag is still 未设定, so
                                                 // later readings never change it. The push to
                                                 // SetFrontAbsorber compares the raw reading, not the
                                                 // latched flag, and runs on every tick where that
                                                 // reading equals Supported and
                                                 // updateValueToDataModel is true. It reads the
                                                 // matching original-value code without ContainsKey,
                                                 // so that code must already be in LvValues, or the
                                                 // indexer throws KeyNotFoundException.
                                                 if (dicLvValues.ContainsKey((int)DataModel.GetValueType.IsFrontCompressSupported))
                                                 {
                                                     var val = dicLvValues[(int)DataModel.GetValueType.IsFrontCompressSupported];

                                                     if (StateMachine.DataModel.IsFrontCompressSupported == AbsorberSupportedStatus.未设定)
                                                     {
                                                         StateMachine.DataModel.IsFrontCompressSupported = (AbsorberSupportedStatus)(int)val;
                                                     }

                                                     if (updateValueToDataModel)
                                                     {
                                                         if (val == (float)AbsorberSupportedStatus.Supported)
                                                         {
                                                             // false is passed for the compress reading and true
                                                             // for the extend reading below. The rear calls use
                                                             // the same split.
                                                             StateMachine.DataModel.SetFrontAbsorber(false, (int)dicLvValues[(int)DataModel.GetValueType.FrontCompoensationOriginal]);
                                                         }
                                                     }
                                                 }
                                                 if (dicLvValues.ContainsKey((int)DataModel.GetValueType.IsFrontExtendSupported))
                                                 {
                                                     var val = dicLvValues[(int)DataModel.GetValueType.IsFrontExtendSupported];

                                                     if (StateMachine.DataModel.IsFrontExtendSupported == AbsorberSupportedStatus.未设定)
                                                     {
                                                         StateMachine.DataModel.IsFrontExtendSupported = (AbsorberSupportedStatus)(int)val;
                                                     }

                                                     if (updateValueToDataModel)
                                                     {
                                                         if (val == (float)AbsorberSupportedStatus.Supported)
                                                         {
                                                             StateMachine.DataModel.SetFrontAbsorber(true, (int)dicLvValues[(int)DataModel.GetValueType.FrontRebounfOriginal]);
                                                         }
                                                     }
                                                 }
                                                 if (dicLvValues.ContainsKey((int)DataModel.GetValueType.IsRearCompressSupported))
                                                 {
                                                     var val = dicLvValues[(int)DataModel.GetValueType.IsRearCompressSupported];

                                                     if (StateMachine.DataModel.IsRearCompressSupported == AbsorberSupportedStatus.未设定)
                                                     {
                                                         StateMachine.DataModel.IsRearCompressSupported = (AbsorberSupportedStatus)(int)val;
                                                     }

                                                     if (updateValueToDataModel)
                                                     {
                                                         if (val == (float)AbsorberSupportedStatus.Supported)
                                                         {
                                                             StateMachine.DataModel.SetRearAbsorber(false, (int)dicLvValues[(int)DataModel.GetValueType.RearCompensationOriginal]);
                                                         }
                                                     }
                                                 }
                                                 if (dicLvValues.ContainsKey((int)DataModel.GetValueType.IsRearExtendSupported))
                                                 {
                                                     var val = dicLvValues[(int)DataModel.GetValueType.IsRearExtendSupported];

                                                     if (StateMachine.DataModel.IsRearExtendSupported == AbsorberSupportedStatus.未设定)
                                                     {
                                                         StateMachine.DataModel.IsRearExtendSupported = (AbsorberSupportedStatus)(int)val;
                                                     }

                                                     if (updateValueToDataModel)
                                                     {
                                                         if (val == (float)AbsorberSupportedStatus.Supported)
                                                         {
                                                             StateMachine.DataModel.SetRearAbsorber(true, (int)dicLvValues[(int)DataModel.GetValueType.RearRebound]);
                                                         }
                                                     }
                                                 }

                                                 // Runs after all value blocks. It repaints the
                                                 // background whenever the fragment's own mode
                                                 // differs from the data model, which covers the
                                                 // first mode adopted above. The fragment's copy is
                                                 // then synced, so the next tick does not repaint
                                                 // again for the same mode.
                                                 if (homeFragment.AbsorberMode != StateMachine.DataModel.CurrentAbsorberMode)
                                                 {
                                                     homeFragment.ModeChangeBG(StateMachine.DataModel.CurrentAbsorberMode);
                                                 }

                                                 homeFragment.AbsorberMode = StateMachine.DataModel.CurrentAbsorberMode;

                                                 // Button states are refreshed on every normal-mode
                                                 // tick after the mode is synced. AbsorberReMapping
                                                 // runs last, after all LvValues reads for this tick.
                                                 homeFragment.ChangeButtonStatus();

                                                 mDataModel.AbsorberReMapping();
                                             }
                                             else
                                             {
                                                 // Demo path: the values come from the fragment's
                                                 // current demo model, and when that model is null
                                                 // the views keep their previous text. The background
                                                 // uses the data model's current mode, not a field of
                                                 // the demo model.
                                                 var model = homeFragment.GetCurrentDemoModel();
                                                 if (model != null)
                                                 {
                                                     homeFragment.tvFrontCompressValue.Text = $"{model.FrontCompress:00}";
                                                     homeFragment.tvFrontExtendValue.Text = $"{model.FrontExtend:00}";
                                                     homeFragment.tvRearCompressValue.Text = $"{model.RearCompress:00}";
                                                     homeFragment.tvRearExtendValue.Text = $"{model.RearExtend:00}";

                                                     homeFragment.ModeChangeBG(StateMachine.DataModel.CurrentAbsorberMode);
                                                 }
                                             }
                                         });
        }


        /// <summary>
        /// Synchronized locks on this instance, so overlapping calls are serialized. The lock
        /// covers only the post; the handler itself runs later on the UI thread. On any page other
        /// than Page.主页 nothing is refreshed, and the home views keep their last values.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void DoSomething()
        {
            if (CurrentPage == Page.主页)
            {
                mActivity.RunOnUiThread(() => homeFragment.UpdateTimerValue());
            }
        }

        /// <summary>
        /// Kills the app's own process immediately; no fragment or activity lifecycle callbacks run
        /// after it.
        /// </summary>
        private void CloseApp()
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        private bool IsSlideToEnd;

        /// <summary>
        /// This property and IsScrollInStartPos are complements derived from IsSlideToEnd, so
        /// exactly one of them is true at any time.
        /// </summary>
        public bool IsScrollInEndPos
        {
            get
            {
                return IsSlideToEnd;
            }
        }

        public bool IsScrollInStartPos
        {
            get
            {
                return !IsSlideToEnd;
            }
        }

        #region BleDeviceListDialog
        /// <summary>
        /// With isClearList set, the list is cleared on the calling thread before Show is posted.
        /// The clear happens even if the dialog is already showing.
        /// </summary>
        public void ShowBleDeviceListDialog(bool isClearList)
        {
            if (mActivity == null || bleDeviceListDialog == null) return;
            if (isClearList)
            {
                bleDeviceListDialog.Clear();
            }
            if (!bleDeviceListDialog.IsShowing)
            {
                mActivity.RunOnUiThread(() =>
                {
                    bleDeviceListDialog.Show();
                });
            }
        }

        /// <summary>
        /// Behaves like the overload called with false: existing entries are kept.
        /// </summary>
        public void ShowBleDeviceListDialog()
        {
            if (bleDeviceListDialog == null || mActivity == null) return;
            if (!bleDeviceListDialog.IsShowing)
            {
                mActivity.RunOnUiThread(() =>
                {
                    bleDeviceListDialog.Show();
                });
            }
        }

        /// <summary>
        /// Add is called directly on the caller's thread, unlike the show helpers, which post to
        /// the UI thread.
        /// </summary>
        public void AddDeviceInfoToBleDeviceListDialog(string deviceName, string macAddress)
        {
            if (bleDeviceListDialog == null || mActivity == null) return;
            bleDeviceListDialog.Add(deviceName, macAddress);
        }
        #endregion



        /// <summary>
        /// Back navigation follows a fixed tree. A front or rear setting screen returns to the
        /// status screen of the same side; the status, mode-change and settings screens return
        /// home; home opens the exit dialog. Every move goes through the guarded SwitchFragmentTo
        /// methods, so while CurrentAbsorberMode is Unknown nothing happens, except the move from
        /// settings to home.
        /// </summary>
        public void SwitchFragmentGoBack()
        {
            if (mCurrentFragment == frontAbsorberSettingFragment)
            {
                SwitchFragmentToFrontAbsorberStatus();
                return;
            }
            if (mCurrentFragment == rearAbsorberSettingFragment)
            {
                SwitchFragmentToRearAbsorberStatus();
                return;
            }
            if (mCurrentFragment == frontAbsorberStatusFragment || mCurrentFragment == rearAbsorberStatusFragment)
            {
                SwitchFragmentToHome();
                return;
            }
            if (mCurrentFragment == modeChangeFragment)
            {
                SwitchFragmentToHome();
                return;
            }
            if (mCurrentFragment == homeFragment)
            {
                ShowExitAPPDialogDialog();
                return;
            }
            if (mCurrentFragment == settingsFragment)
            {
                SwitchFragmentToHome();
                return;
            }
        }

        private void ExitAPP()
        {
        }

        /// <summary>
        /// The four side screens and the mode-change screen can be reached only after the data
        /// model knows the absorber mode. Until then these calls do nothing.
        /// </summary>
        public void SwitchFragmentToFrontAbsorberSetting()
        {
            if (frontAbsorberSettingFragment == null || mDataModel.CurrentAbsorberMode == AbsorberMode.Unknown) return;
            SwitchFragment(frontAbsorberSettingFragment, "frontAbsorberSettingFragment");
        }

        public void SwitchFragmentToRearAbsorberSetting()
        {
            if (rearAbsorberSettingFragment == null || mDataModel.CurrentAbsorberMode == AbsorberMode.Unknown) return;
            SwitchFragment(rearAbsorberSettingFragment, "rearAbsorberSettingFragment");
        }

        public void SwitchFragmentToFrontAbsorberStatus()
        {
            if (frontAbsorberStatusFragment == null || mDataModel.CurrentAbsorberMode == AbsorberMode.Unknown) return;
            SwitchFragment(frontAbsorberStatusFragment, "frontAbsorberStatusFragment");
        }

        public void SwitchFragmentToRearAbsorberStatus()
        {
            if (rearAbsorberStatusFragment == null || mDataModel.CurrentAbsorberMode == AbsorberMode.Unknown) return;
            SwitchFragment(rearAbsorberStatusFragment, "rearAbsorberStatusFragment");
        }

        public void SwitchFragmentToModeChange()
        {
            if (modeChangeFragment == null || mDataModel.CurrentAbsorberMode == AbsorberMode.Unknown) return;
            SwitchFragment(modeChangeFragment, "modeChangeFragment");
        }

        /// <summary>
        /// The Unknown-mode guard is skipped when the current screen is settings, so settings can
        /// always return home. In normal mode, updateValueToDataModel is cleared and a one-shot
        /// 1000 ms timer sets it back on a thread-pool thread. Each call starts an independent
        /// timer. With two calls half a second apart, the first timer restores the flag at one
        /// second, which is half a second after the second call.
        /// </summary>
        public void SwitchFragmentToHome()
        {
            if (mCurrentFragment != settingsFragment)
            {
                if (homeFragment == null || mDataModel.CurrentAbsorberMode == AbsorberMode.Unknown) return;
            }

            if (MonoAndroid_MelsaZo.SRC.Enum.AppAttribute.APP_RUNNING_MODE == MonoAndroid_MelsaZo.SRC.Enum.AppAttribute.RunningMode.Normal)
            {
                updateValueToDataModel = false;
                var t = new Timer()
                {
                    Interval = 1000,
                    AutoReset = false
                };
                t.Elapsed += (object s, ElapsedEventArgs args) => {
                    updateValueToDataModel = true;
                };
                t.Start();
            }
            SwitchFragment(homeFragment, "homeFragment");
        }

        /// <summary>
        /// Unlike the other targets, settings has no Unknown-mode guard.
        /// </summary>
        public void SwitchFragmentToSettings()
        {
            if (settingsFragment == null)
            {
                return;
            }
            SwitchFragment(settingsFragment, "settingsFragment");
        }

        /// <summary>
        /// Schedules the home fragment's vehicle-type UI update on a pool thread 1.5 seconds from
        /// now. The caller then blocks in Wait until the delay ends and the update has been posted;
        /// the update itself runs later on the UI thread. If this is called on the UI thread, that
        /// thread is blocked for the 1.5 s. A failure inside the task surfaces as an
        /// AggregateException and is caught here.
        /// </summary>
        public void ResetHomeBackground()
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            Task<int> t1 = Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(1.5), cts.Token);
                mActivity.RunOnUiThread(() =>
                {
                    // HomeFragment is checked when the post runs, not when the task is scheduled.
                    if (HomeFragment != null)
                    {
                        HomeFragment.ChangeUiWithVehicleType();
                    }
                });
                return 1;
            });
            try
            {
                t1.Wait();
            }
            catch (AggregateException ae)
            {
                foreach (var inner in ae.InnerExceptions)
                {
                }
            }
        }


        /// <summary>
        /// Forces all four Mode1 support flags to Supported. These are the flags the refresh
        /// handler checks before showing each value, so on the next normal-mode tick every value
        /// view shows numbers instead of blank text. ChangeButtonStatus then refreshes the buttons
        /// at once on the caller's thread.
        /// </summary>
        public void SimUI()
        {
            StateMachine.DataModel.IsFrontExtendSupportedMode1 = AbsorberSupportedStatus.Supported;
            StateMachine.DataModel.IsFrontCompressSupportedMode1 = AbsorberSupportedStatus.Supported;
            StateMachine.DataModel.IsRearCompressSupportedMode1 = AbsorberSupportedStatus.Supported;
            StateMachine.DataModel.IsRearExtendSupportedMode1 = AbsorberSupportedStatus.Supported;
            homeFragment.ChangeButtonStatus();
        }
    }
}
