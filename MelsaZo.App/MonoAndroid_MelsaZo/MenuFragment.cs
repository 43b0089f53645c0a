/*
 * Shows the home-screen vehicle menu as four image buttons and turns a confirmed choice into a
 * saved vehicle-to-Bluetooth registration that then starts device connection. Each button click
 * opens a yes/no dialog whose yes branch calls RegisterVehicle with a fixed vehicle type and
 * absorber year. RegisterVehicle merges the new record into the saved list of registrations, keyed
 * by Bluetooth device name and capped at three, then hands the list to SaveRegistrations. That
 * persists the list, pushes the device names into the state machine's models and resets the device
 * info. ConnectRegisteredDevices then hides this fragment and moves the state machine to the
 * Bluetooth page. The target MAC address and device name come from the constructor or
 * RefreshTargetBLE, and both must be non-empty for a choice to be saved.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using SyviTec;
using SyviTec.Utils;
using CommonLib.CaldaRel.Melsazo;
using MonoAndroid_MelsaZo.SRC;
using MonoAndroid_MelsaZo.SRC.Enum;

namespace MonoAndroid_MelsaZo
{
    /// <summary>
    /// 儀錶機首頁的主選單
    /// </summary>
    public class MenuFragment : Fragment
    {
        /// <summary>
        /// Root view inflated in InitView and returned from OnCreateView.
        /// </summary>
        View view;
        Activity mActivity;
        /// <summary>
        /// Static, so this context and Instance below refer to whichever fragment ran OnCreate
        /// last.
        /// </summary>
        static Android.Content.Context mContext;

        /// <summary>
        /// False from OnCreate until OnCreateView has built the view and wired the buttons.
        /// </summary>
        bool isInited;
        static MenuFragment Instance;

        ImageButton imgBtnTmax;
        ImageButton imgBtnAK550;
        ImageButton imgBtnXciting400;

        ImageButton imgBtnGogoroS2;

        /// <summary>
        /// Shared state machine whose UI, BLE and data models the handlers below read;
        /// StartStateMachine replaces it with a new instance.
        /// </summary>
        public StateMachine StateMachine;

        Page CurrentPage;
        /// <summary>
        /// Bluetooth target for the next registration; RegisterVehicle does nothing while either
        /// this or the device name is null or empty.
        /// </summary>
        string TargetBLEMacAddr;
        string TargetBLEDeviceName;
        public SyviTec.Utils.AndroidOS.MelsazoSharedPreferencesExtractor melsazoSharedPreferenceExtractor;

        public MenuFragment(string targetBleMacAddr,string targetBleDeviceName)
        {
            this.TargetBLEMacAddr = targetBleMacAddr;
            this.TargetBLEDeviceName = targetBleDeviceName;
        }

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            isInited = false;
            mActivity = this.Activity;
            // Stores the application context rather than the activity in the static field.
            mContext = this.Activity.ApplicationContext;
            Instance = this;
            melsazoSharedPreferenceExtractor = new SyviTec.Utils.AndroidOS.MelsazoSharedPreferencesExtractor(mActivity);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitView(inflater, container);
            isInited = true;
            return view;
        }

        void InitView(LayoutInflater inflater, ViewGroup container)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            view = inflater.Inflate(Resource.Layout.fragment_menufragment, container, false);
            imgBtnTmax = view.FindViewById<ImageButton>(Resource.Id.imgBtnTmax);
            imgBtnAK550 = view.FindViewById<ImageButton>(Resource.Id.imgBtnAK550);
            imgBtnXciting400 = view.FindViewById<ImageButton>(Resource.Id.imgBtnXciting400);
            imgBtnGogoroS2 = view.FindViewById<ImageButton>(Resource.Id.imgBtnGogoroS2);
            imgBtnTmax.Click += ImgBtnTmax_Click;
            imgBtnAK550.Click += ImgBtnAK550_Click;
            imgBtnXciting400.Click += ImgBtnXciting400_Click;
            imgBtnGogoroS2.Click += ImgBtnGogoroS2_Click;
        }

        /// <summary>
        /// 自在通Runner(二代)Click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgBtnGogoroS2_Click(object sender, EventArgs e)
        {
            StateMachine.UIModel.CloseProgressDialog();
            // The vehicle is only registered when the user taps yes, and the no handler does
            // nothing. RegisterVehicle reads the target fields at tap time, so a RefreshTargetBLE
            // call while the dialog is open changes which device is saved.
            EventHandler<Android.Content.DialogClickEventArgs> okClickHandler = (o, s) => {
                RegisterVehicle(tw.com.icm.melsazo.enums.MelsazoVehicleType.GOGORO_S2, MelsazoAbsorberManufactureYear.NO);
            };
            EventHandler<Android.Content.DialogClickEventArgs> noClickHandler = (o, t) => { };
            Android.App.AlertDialog ad = IcmCommLib.SyviTec.Utils.Utility.CreateDialog(this.mActivity, "確定是否新增", "", "是", "否", okClickHandler, noClickHandler);
            // The null-conditional call skips showing when CreateDialog returns null.
            ad?.Show();
        }

        /// <summary>
        /// Xciting 400Click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgBtnXciting400_Click(object sender, EventArgs e)
        {
            StateMachine.UIModel.CloseProgressDialog();
            EventHandler<Android.Content.DialogClickEventArgs> okClickHandler = (o, s) => {
                RegisterVehicle(tw.com.icm.melsazo.enums.MelsazoVehicleType.XCITING400, MelsazoAbsorberManufactureYear.NO);
            };
            EventHandler<Android.Content.DialogClickEventArgs> noClickHandler = (o, t) => { };
            Android.App.AlertDialog ad = IcmCommLib.SyviTec.Utils.Utility.CreateDialog(this.mActivity, "確定是否新增", "", "是", "否", okClickHandler, noClickHandler);
            ad?.Show();
        }

        /// <summary>
        /// AK 550按鈕Click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgBtnAK550_Click(object sender, EventArgs e)
        {
            StateMachine.UIModel.CloseProgressDialog();
            EventHandler<Android.Content.DialogClickEventArgs> okClickHandler = (o, s) => {
                RegisterVehicle(tw.com.icm.melsazo.enums.MelsazoVehicleType.AK550, MelsazoAbsorberManufactureYear.NO);
            };
            EventHandler<Android.Content.DialogClickEventArgs> noClickHandler = (o, t) => { };
            Android.App.AlertDialog ad = IcmCommLib.SyviTec.Utils.Utility.CreateDialog(this.mActivity, "確定是否新增", "", "是", "否", okClickHandler, noClickHandler);
            ad?.Show();
        }

        /// <summary>
        /// T-Max按鈕Click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgBtnTmax_Click(object sender, EventArgs e)
        {
            StateMachine.UIModel.CloseProgressDialog();
            EventHandler<Android.Content.DialogClickEventArgs> okClickHandler = (o, s) => {
                // This is the only one of the four buttons registered with
                // YEAR_WITH_REVERSE_ADJUSTMENT_KNOB; the other three use NO.
                RegisterVehicle(tw.com.icm.melsazo.enums.MelsazoVehicleType.TMAX, MelsazoAbsorberManufactureYear.YEAR_WITH_REVERSE_ADJUSTMENT_KNOB);
            };
            EventHandler<Android.Content.DialogClickEventArgs> noClickHandler = (o, t) => { };
            Android.App.AlertDialog ad = IcmCommLib.SyviTec.Utils.Utility.CreateDialog(this.mActivity, "確定是否新增", "", "是", "否", okClickHandler, noClickHandler);
            ad?.Show();
        }

        /// <summary>
        /// Builds a record for the chosen vehicle and the current Bluetooth target, caches it on
        /// the BLE model, and merges it into the saved registrations, where the device name
        /// identifies an entry. Example: with A and B saved, choosing C adds it to make three. With
        /// A, B and C saved, choosing B again replaces B in place, while choosing D asks whether to
        /// discard all three and keep only D.
        /// </summary>
        void RegisterVehicle(tw.com.icm.melsazo.enums.MelsazoVehicleType vehicleType,MelsazoAbsorberManufactureYear year)
        {
            if (string.IsNullOrEmpty(this.TargetBLEDeviceName) || string.IsNullOrEmpty(this.TargetBLEMacAddr))
            {
                return;
    }

            // The current vehicle is set before the saved list is checked, so it changes even if
            // the user later declines the clear-and-add dialog.
            tw.com.icm.melsazo.models.MelsazoVehicleManager.CurrentVehicle = vehicleType;

            //1.把選擇車種放進快取
            //2.把車種 藍芽名稱與mac各放一份進去
            MelsazoSharedPreferencesData kspd = new MelsazoSharedPreferencesData() { RegisterVehicle = vehicleType,AbsorberManufactureYear = year, RegisterBleDeviceName = this.TargetBLEDeviceName, RegisterMacAddress = this.TargetBLEMacAddr };
            // Cached so the overflow dialog's yes handler can read the record later.
            StateMachine.BLEComModel.CacheMelsazoSharedPreferencesData = kspd;

            List<MelsazoSharedPreferencesData> list = IcmCommLib.SyviTec.Utils.Utility.GetMelsazoSharedPreferencesDatas(this.mActivity);
            // Nothing is saved yet, so the new record becomes the whole list.
            if (list == null)
            {
                list = new List<MelsazoSharedPreferencesData>
                {
                    kspd
                };
            }
            else if (list.Count < 3 && list.Count >= 1)
            {
                // SingleOrDefault throws if more than one saved entry has this device name, so the
                // list is expected to hold unique names.
                MelsazoSharedPreferencesData registedDevice = list.Where(o => o.RegisterBleDeviceName.Equals(kspd.RegisterBleDeviceName)).SingleOrDefault();
                if (registedDevice == null)
                {
                    list.Add(kspd);
                }
                else
                {
                    if (registedDevice.RegisterBleDeviceName != null)
                    {
                        // Replacing at the found index keeps the order of the saved entries.
                        var index = list.FindIndex(o => o.RegisterBleDeviceName.Equals(registedDevice.RegisterBleDeviceName));
                        if (index >= 0)
                        {
                            list[index] = kspd;
                        }
                    }
                }
            }
            else if (list.Count >= 3)
            {
                // At the limit of three, an already registered device is still updated in place,
                // which does not raise the count.
                MelsazoSharedPreferencesData registedDevice = list.Where(o => o.RegisterBleDeviceName.Equals(kspd.RegisterBleDeviceName)).SingleOrDefault();
                if (registedDevice != null)
                {
                    if (registedDevice.RegisterBleDeviceName != null)
                    {
                        var index = list.FindIndex(o => o.RegisterBleDeviceName.Equals(registedDevice.RegisterBleDeviceName));
                        if (index >= 0)
                        {
                            list[index] = kspd;
                        }
                    }
                }
                else
                {
                    //若不存在，且藍芽清單數量大於等於三筆                    
                    EventHandler<Android.Content.DialogClickEventArgs> okClickHandler = (o,e) => {
                        // Reads the cached record at the moment yes is tapped, so the newest
                        // cached choice wins; saving it alone discards every earlier registration.
                        MelsazoSharedPreferencesData tmp = StateMachine.BLEComModel.CacheMelsazoSharedPreferencesData;
                        if (tmp != null)
                        {
                            var kspds = new List<MelsazoSharedPreferencesData>() { tmp };
                            SaveRegistrations(kspds);
                        }
                        //刪掉全部的斷點資訊，只剩下新增的目前選到的藍芽              
                    };
                    EventHandler<Android.Content.DialogClickEventArgs> noClickHandler = (o, e) => { };
                    Android.App.AlertDialog ad = IcmCommLib.SyviTec.Utils.Utility.CreateDialog(this.mActivity, "已達儲存之上限(3筆", "是否清除並新增?", "是", "否", okClickHandler, noClickHandler);
                    ad?.Show();
                    // Returns without saving, so nothing is stored unless the user confirms.
                    return;
                }
            }
            // Reached for the first-record, added and replaced cases; the whole list is saved.
            SaveRegistrations(list);
        }

        /// <summary>
        /// Persists the list, then publishes its device names to both the state machine and the BLE
        /// model. It clears the pending command and binds a fresh BleDeviceInfo to the BLE central
        /// before connecting, so no data from a previous device carries over.
        /// </summary>
        void SaveRegistrations(List<MelsazoSharedPreferencesData> kspds)
        {
            IcmCommLib.SyviTec.Utils.Utility.SaveMelsazoSharedPreferencesData(this.mActivity, kspds);
            //找到有記錄過的設備            
            List<string> bleDevices = kspds.Select(o => o.RegisterBleDeviceName).ToList();
            StateMachine.Instance.mRecordBleDevices = bleDevices;
            StateMachine.BLEComModel.mRecordBleDevices = bleDevices;
            StateMachine.BLEComModel.communicationCmd = null;
            //全部斷線
            StateMachine.DataModel.BleDeviceInfo = new CommonLib.CaldaRel.Data.BleDeviceInfo();
            StateMachine.BLEComModel.mBLECentral.BindBleDeviceInfo(StateMachine.DataModel.BleDeviceInfo);
            ConnectRegisteredDevices(bleDevices);
        }

        /// <summary>
        /// Hides the menu first. The state machine is switched to the Bluetooth page and started,
        /// and a progress dialog is shown, only when at least one device name is registered.
        /// </summary>
        void ConnectRegisteredDevices(List<string> bleDevices)
        {
            CloseMenuFragment();

            if (bleDevices != null && bleDevices.Count > 0)
            {
                CurrentPage = Page.BLEPage;
                StateMachine.Instance.SetPage(CurrentPage);
                StateMachine.Instance.SendMessage(StateMachineStatus.START_MACHINE);
                StateMachine.UIModel.ShowProgressDialog();
            }
        }
        
        /// <summary>
        /// 重新更新目標ble的mac
        /// </summary>
        /// <param name="targetBLEMacAddr"></param>
        public void RefreshTargetBLE(string targetBLEMacAddr,string targetBLEDeviceName)
        {
            // Only replaces the stored target; nothing is saved until a vehicle is chosen and
            // confirmed.
            this.TargetBLEMacAddr = targetBLEMacAddr;
            this.TargetBLEDeviceName = targetBLEDeviceName;
        }

        /// <summary>
        /// Stores the vehicle and year through the shared-preferences extractor instead of the
        /// registration list, hides the menu and builds a new state machine for the current target.
        /// </summary>
        void RegisterVehicleAndStart(tw.com.icm.melsazo.enums.MelsazoVehicleType vehicleType,MelsazoAbsorberManufactureYear year)
        {
            tw.com.icm.melsazo.models.MelsazoVehicleManager.CurrentVehicle = vehicleType;
            this.melsazoSharedPreferenceExtractor.SetRegisterVehicle(tw.com.icm.melsazo.models.MelsazoVehicleManager.CurrentVehicle);
            this.melsazoSharedPreferenceExtractor?.SetAbsorberManufactureYear(year);
            CloseMenuFragment();
            StartStateMachine();         
        }

        /// <summary>
        /// Hides rather than removes the fragment, so it stays attached and can be shown again.
        /// </summary>
        void CloseMenuFragment()
        {
            try
            {
                Android.App.FragmentTransaction ft = FragmentManager.BeginTransaction();
                ft.Hide(this);
                // CommitAllowingStateLoss lets the hide go through even after the activity has
                // saved its state; any exception is only logged at debug level.
                ft.CommitAllowingStateLoss();
            }
            catch (Exception ex)
            {
                Android.Util.Log.Debug("CloseMenuFragment", ex.Message);
            }
        }

        void StartStateMachine()
        {
            CurrentPage = Page.BLEPage;
            // The new state machine targets the current MAC address and device name and opens on
            // the Bluetooth page.
            StateMachine = new StateMachine(this.mActivity, this.TargetBLEMacAddr,this.TargetBLEDeviceName,CurrentPage);
            StateMachine.InitModels();           
            StateMachine.Start();
        }
    }
}
