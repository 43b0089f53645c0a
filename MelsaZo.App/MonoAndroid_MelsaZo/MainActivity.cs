/*
 * Starts the app's launcher screen and sequences its start-up: a GPS check, optional BLE target
 * overrides read from text files on external storage, storage and location permission requests,
 * and then either the state machine or the menu fragment. OnCreate calls MainInit, which either
 * runs Main at once or leaves it to OnResume once GPS is on. Main drives PermissionRequestProcess,
 * whose requests come back through OnRequestPermissionsResult and re-enter the same branches. The
 * static Instance, the target MAC address and device name, and a cache of background bitmaps from
 * a public storage folder are shared through this activity, while back presses and teardown go to
 * the state machine.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using tw.com.icm.melsazo.enums;
using tw.com.icm.melsazo.models;
using System.Collections.Generic;
using Android.Graphics;
using Android.Graphics.Drawables;

using Android.Widget;
using MonoAndroid_MelsaZo.SRC;
using MonoAndroid_MelsaZo.SRC.Enum;
using SyviTec.Communication.BLE.AndroidBLE;
using SyviTec.Utils.AndroidOS;
using SyviTec.Utils;
using CaldaRel.Database.LorbefenDBHelper;
using Android.Util;
using System.Text.RegularExpressions;

namespace MonoAndroid_MelsaZo
{
    /// <summary>
    /// Android does not recreate the activity for locale, orientation or screen size changes
    /// because it handles them itself. So OnCreate and MainInit run once, and the language tag read
    /// there is not refreshed after a locale change.
    /// </summary>
    [Activity(Label = "@string/app_name",                   //Name             
              Icon = "@drawable/melsazo_logo",
              Theme = "@style/AppTheme",                    //Theme             
              MainLauncher = true,                          //MainLauncher              
              ScreenOrientation = ScreenOrientation.Portrait, //Force Portrait mode
              ConfigurationChanges = ConfigChanges.Locale | ConfigChanges.Orientation |
              ConfigChanges.ScreenSize)]                //keep BLE connection when screen rotation
    public class MainActivity : Activity
    {
        /// <summary>
        /// Assigned in OnCreate before MainInit runs; the BLEGPSChecker construction and
        /// SetBackgroundImgFromDCIMDirectory both reach the activity through it.
        /// </summary>
        public static MainActivity Instance;

        /// <summary>
        /// Backing field for CmdBuffer; read and written only through the synchronized accessors.
        /// </summary>
        private byte[] cmdBuffer;

        public static bool DEBUG = false;

        public DataModel DataModel;

        private Page CurrentPage;

        // thread kill
        private static bool killAllUIThread = false;
        private static bool killAllCommThread = false;

        public DmLorbefenDBHelper DmIcmDBHelper;
        public VinLorbefenDBHelper VinIcmDBHelper;

        public BLEWrapper BLECentral;
        public MelsazoSharedPreferencesExtractor melsazoSharedPreferenceExtractor;
        private CommMode mode;
        private MelsazoSharedPreferencesExtractor userPrefs;
        public bool isRunStateMachineWithoutRegisterVeicle = true;

        private global::icm.com.tw.Util.CrashHandler crashHandler;

        public StateMachine StateMachine;

        private IcmCommLib.SyviTec.Utils.BLEGPSChecker bleGpsChecker;
        
        //宣告語系
        private Java.Util.Locale appLang;
        private string appLangStr;

        public GridView gridView;
             
        public Button btnOK;
        public Button btnNO;

        private List<Thread> UIThreadList = new List<Thread>();
        private List<Thread> CommThreadList = new List<Thread>();

        private bool IsMainFunctionStart = false;

        /// <summary>
        /// Replaced only when BleMac.txt holds a line in MAC format. The menu fragment and state
        /// machine copy it at construction, so it must be set before either is built.
        /// </summary>
        private string TargetBLEMacAddr = "";
        /// <summary>
        /// Default name match, replaced by the first line of BleName.txt when that file exists and
        /// has at least one line.
        /// </summary>
        private string TargetBLEDeviceName = "ASTronic_";

        
        /// <summary>
        /// Both accessors are marked Synchronized, so each call takes a lock on this activity
        /// instance and reads and writes from different threads run one at a time.
        /// </summary>
        public CommMode Mode
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return mode; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { mode = value; }
        }

        private const int PERMISSION_LOCATION_REQUEST_CODE = 1;
        private const int PERMISSION_READ_WRITE_EXTERNAL_STORAGE_REQUEST_CODE = 2;

        private MenuFragment menuFragment;

        /// <summary>
        /// Root of external storage; both override files are looked up directly under it, not in a
        /// subfolder.
        /// </summary>
        private Java.IO.File SDCard = Android.OS.Environment.ExternalStorageDirectory;
        /// <summary>
        /// Text file scanned for its first line in MAC format, which becomes the target address.
        /// </summary>
        private string BleMacAddrSettingFileName = "BleMac.txt";
        // MAC 位址格式
        private Regex macRegex = new Regex(@"^([0-9A-Fa-f]{2}[:-]){5}([0-9A-Fa-f]{2})$");
        private string BleDeviceNameSettingFileName = "BleName.txt";

        private Handler handler = new Handler();

        // 檢查MAC位址格式
        private bool CheckMacAddrFormat(string macAddrStr)
        {
            // The pattern is anchored at both ends and needs six two-digit hex groups joined by
            // colon or hyphen. "AA:BB:CC:DD:EE:FF" matches, while a line with trailing spaces or
            // only five groups does not; colons and hyphens may be mixed.
            return macRegex.IsMatch(macAddrStr);
        }

        // 取得指定儲存裝置目錄下的OBD2位址設定檔案
        private string GetSDCardMacAddrFromSettingFile()
        {
            // Stays null when no line matches, which the caller reads as "keep the default
            // address".
            string macAddrStr = null;
            List<string> lines = new List<string>();

            // A missing file returns null before any reading is attempted.
            Java.IO.File file = new Java.IO.File(SDCard, BleMacAddrSettingFileName);
            if (!file.Exists())
            {
                return null;
            }

            try
            {
                Java.IO.BufferedReader reader = new Java.IO.BufferedReader(new Java.IO.FileReader(file));
                string line = null;
                // All lines are read and the reader closed before any line is tested, so matching
                // works on the in-memory list.
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                reader.Close();

                foreach (string l in lines)
                {
                    // Only the first matching line is used. Hyphens become colons, so
                    // "aa-bb-cc-dd-ee-ff" is returned as "aa:bb:cc:dd:ee:ff", with letter case
                    // left as written.
                    if (CheckMacAddrFormat(l))
                    {
                        macAddrStr = l;

                        // 有使用"-"需轉換成":"
                        if (macAddrStr.Contains("-"))
                        {
                            macAddrStr = macAddrStr.Replace("-", ":");
                        }

                        break;
                    }
                }

            }
            catch (Java.IO.IOException e)
            {
                // A read failure returns null just like a missing file, so the default address
                // stays in place.
                return null;
            }

            return macAddrStr;
        }

        // 取得指定儲存裝置目錄下的BLE設備名稱匹配設定檔案
        private string GetSDCardBleDeviceNameFromSettingFile()
        {
            // ReadLine ends the loop at end of file, so no stored line is null and the test below
            // passes on the first one. The name is the file's first line exactly as written, and a
            // file with no lines returns null.
            string bleDeviceNameStr = null;
            List<string> lines = new List<string>();

            Java.IO.File file = new Java.IO.File(SDCard, BleDeviceNameSettingFileName);
            if (!file.Exists())
            {
                return null;
            }

            try
            {
                Java.IO.BufferedReader reader = new Java.IO.BufferedReader(new Java.IO.FileReader(file));
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                reader.Close();

                foreach (string l in lines)
                {
                    if (l != null)
                    {
                        bleDeviceNameStr = l;

                        break;
                    }
                }

            }
            catch (Java.IO.IOException e)
            {
                return null;
            }

            return bleDeviceNameStr;
        }


        //cmdBuffer property
        public byte[] CmdBuffer
        {
            // Uses the same instance lock as Mode's accessors, so swapping the array reference is
            // serialized. The contents of the array are not covered by the lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return cmdBuffer; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { cmdBuffer = value; }
        }

        /// <summary>
        /// The base method is not called, so back never finishes the activity here. It asks the
        /// state machine's UI model to step back a fragment, and when neither state machine
        /// reference is set the press is ignored.
        /// </summary>
        public override void OnBackPressed()
        {
            if (menuFragment?.StateMachine != null || StateMachine != null)
            {
                StateMachine.UIModel.SwitchFragmentGoBack();
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // 保持螢幕常亮
            Window.SetFlags(Android.Views.WindowManagerFlags.KeepScreenOn, Android.Views.WindowManagerFlags.KeepScreenOn);

            SetContentView(Resource.Layout.WelcomGridViewActivity);// Load the UI of this activity

            // 實例本身
            Instance = this;
            // Instance is assigned just above, before MainInit, because MainInit hands
            // MainActivity.Instance to the GPS checker.
            melsazoSharedPreferenceExtractor = new MelsazoSharedPreferencesExtractor(this);

            appLang = Resources.Configuration.Locale;
            // Captured once here and passed to the GPS checker in MainInit.
            appLangStr = appLang.ToLanguageTag();//zh-TW en-US

            MainInit();
        }

        public void MainInit()
        {
            // When CheckVersion is true and GPS is already on, nothing starts here. OnResume,
            // which Android runs after OnCreate, finds IsMainFunctionStart still false and calls
            // Main. When GPS is off, a dialog is shown and Main waits for a later resume with GPS
            // on.
            bleGpsChecker = new IcmCommLib.SyviTec.Utils.BLEGPSChecker(MainActivity.Instance, Resource.Drawable.logo_2, appLangStr);
            if (bleGpsChecker.CheckVersion())
            {
                // 檢查手機的GPS是否有開啟
                if (!bleGpsChecker.IsGpsEnable())
                {
                    bleGpsChecker.ShowGpsAlertDialog();

                    return;
                }
            }
            else
            {
                // When CheckVersion is false, no GPS check is made and Main runs at once. The flag
                // then keeps OnResume from running it a second time.
                Main();

                IsMainFunctionStart = true;
            }
        }

        private void Main()
        {
            // CrashHandler catch Exception
            crashHandler = global::icm.com.tw.Util.CrashHandler.Instance;
            // The crash handler is set up before any file or permission work, so exceptions from
            // the later steps can reach it.
            crashHandler.Init(ApplicationContext);

            // 從指定於外部儲存空間(SD Card)讀取OBD2 MAC位址
            var bleMacAddr = GetSDCardMacAddrFromSettingFile();
            if (bleMacAddr != null)
            {
                TargetBLEMacAddr = bleMacAddr;
            }

            // 從指定於外部儲存空間(SD Card)讀取BLE設備名稱匹配
            var bleDeviceName = GetSDCardBleDeviceNameFromSettingFile();
            if (bleDeviceName != null)
            {
                TargetBLEDeviceName = bleDeviceName;
            }

            #region 權限檢查
            PermissionRequestProcess();

            #endregion


        }

        private void PermissionRequestProcess()
        {
            // Storage is checked first. With it granted, the DCIM images are cached and location
            // is checked next. Without it, only the storage request is made, and location waits
            // until OnRequestPermissionsResult re-enters this method.
            if (CheckReadWriteFilePermission(ApplicationContext))
            {
                ReadFilesInExternalStorageDirectory(Android.OS.Environment.DirectoryDcim);

                Console.WriteLine("Has the ReadWriteExternalStorage Permission");

                if (CheckGPSPermission(ApplicationContext))
                {
                    // The field's initializer sets this true, so the registered-vehicle lookup and
                    // the menu path below run only if other code clears it first.
                    if (isRunStateMachineWithoutRegisterVeicle)
                    {
                        StartStateMachine();
                    }
                    else
                    {
                        MelsazoVehicleType registerVeicle = melsazoSharedPreferenceExtractor.GetRegisterVehicle();
                        Console.WriteLine("RegisterVeicle : {0}", registerVeicle);

                        if (registerVeicle == MelsazoVehicleType.NoRegister)
                        {
                            ShowMenuFragment();

                        }
                        else
                        {
                            // The registered vehicle is made current before StartStateMachine, so
                            // the state machine starts with it.
                            MelsazoVehicleManager.CurrentVehicle = registerVeicle;
                            StartStateMachine();
                        }
                    }

                    Console.WriteLine("Has the GPS Permission");
                }
                else
                {
                    ShowGPSPermissionDialog();

                    Console.WriteLine("Not has the GPS Permission.");
                }
            }
            else
            {
                ShowReadWriteFilePermissionDialog();

                Console.WriteLine("Not has the ReadWriteExternalStorage Permission.");
            }

        }

        public MenuFragment MenuFragment
        {
            get { return menuFragment; }
            set { menuFragment = value; }
        }

        public void ShowMenuFragment()
        {
            // The fragment is built once, with the targets as they are at that moment. Later calls
            // to this overload neither refresh them nor show a hidden fragment, and an already
            // added fragment is left untouched.
            if (menuFragment == null)
            {
                menuFragment = new MenuFragment(TargetBLEMacAddr, TargetBLEDeviceName);
            }

            try
            {
                FragmentTransaction transaction = FragmentManager.BeginTransaction();
                if (!menuFragment.IsAdded)
                {
                    transaction.Add(Resource.Id.framelayout, menuFragment, "menuFragment");
                    // CommitAllowingStateLoss lets the transaction run even after the activity's
                    // state has been saved, at the cost of the change not being kept if that saved
                    // state is restored.
                    transaction.CommitAllowingStateLoss();


                }
            }
            catch (Exception e)
            {
                // Failures are only logged, so the caller carries on with no menu shown.
                Android.Util.Log.Debug("ShowMenuFragment", e.Message);
            }
        }

        /// <summary>
        /// Unlike the parameterless overload, an existing fragment receives the new targets and, if
        /// already added, is shown again.
        /// </summary>
        public void ShowMenuFragment(string targetBLEMacAddr, string targetBLEDeviceName)
        {
            if (menuFragment == null)
            {
                menuFragment = new MenuFragment(targetBLEMacAddr, targetBLEDeviceName);
            }
            else
            {
                menuFragment.RefreshTargetBLE(targetBLEMacAddr, targetBLEDeviceName);
            }

            try
            {
                FragmentTransaction transaction = FragmentManager.BeginTransaction();
                if (!menuFragment.IsAdded)
                {
                    transaction.Add(Resource.Id.framelayout, menuFragment, "menuFragment");
                    transaction.CommitAllowingStateLoss();


                }
                else
                {
                    transaction.Show(menuFragment)
                        .CommitAllowingStateLoss();

                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Debug("ShowMenuFragment", e.Message);
            }
        }

        /// <summary>
        /// Filled by ReadFilesInExternalStorageDirectory and keyed by bare file name. A file
        /// BitmapFactory could not decode is stored with a null bitmap.
        /// </summary>
        Dictionary<string, Bitmap> melsazoBGs = new Dictionary<string, Bitmap>();
        public Dictionary<string, Bitmap> MelsazoBGS
        {
            get { return melsazoBGs; }
        }

        public void SetBackgroundImgFromDCIMDirectory(string imgName, View v, int resDrawble)
        {

            // The cached bitmap is used only when its name is present and its value non-null. A
            // cached "bg.png" becomes the view's background, while a missing or undecodable one
            // falls back to the resDrawble resource.
            if (melsazoBGs.ContainsKey(imgName) && melsazoBGs[imgName] != null)
            {
                Bitmap bitmap = MainActivity.Instance.MelsazoBGS[imgName];

                BitmapDrawable bitmapDrawable = null;

                try
                {
                    if (bitmap != null)
                    {
                        bitmapDrawable = new BitmapDrawable(Resources, bitmap);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                if (bitmapDrawable != null)
                {
                    v.Background = bitmapDrawable;
                }
            }
            else
            {
                v.SetBackgroundResource(resDrawble);
            }
        }

        public void ReadFilesInExternalStorageDirectory(string envPath)
        {
            // Only the top level of the public directory is scanned; directories found there are
            // skipped rather than entered.
            Java.IO.File[] fileTemp = Android.OS.Environment.GetExternalStoragePublicDirectory(envPath).ListFiles();

            foreach (Java.IO.File file in fileTemp)
            {
                string fileName = "";

                if (!file.IsDirectory)
                {
                    fileName = file.Name;
                    // Every regular file is decoded whatever its type, and DecodeFile yields null
                    // for data it cannot read as an image.
                    Bitmap bitmap = BitmapFactory.DecodeFile(file.AbsolutePath);

                    // A second scan keeps the entries already cached, so calling this again never
                    // replaces a bitmap already stored under the same name.
                    if (!melsazoBGs.ContainsKey(fileName))
                    {
                        melsazoBGs.Add(fileName, bitmap);
                    }

                }
            }
        }
        
        /// <summary>
        /// Both write and read must be granted; if either is missing the result is false.
        /// </summary>
        public bool CheckReadWriteFilePermission(Context context)
        {
            return Android.Support.V4.Content.ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted &&
                     Android.Support.V4.Content.ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.ReadExternalStorage) == Android.Content.PM.Permission.Granted;
        }

        private void ShowReadWriteFilePermissionDialog()
        {
            if (!CheckReadWriteFilePermission(this))
            {
                // The answer arrives in OnRequestPermissionsResult under
                // PERMISSION_READ_WRITE_EXTERNAL_STORAGE_REQUEST_CODE.
                Android.Support.V4.App.ActivityCompat.RequestPermissions(this, new String[]
                {
                    Android.Manifest.Permission.WriteExternalStorage,
                    Android.Manifest.Permission.ReadExternalStorage
                }, PERMISSION_READ_WRITE_EXTERNAL_STORAGE_REQUEST_CODE);
            }
        }

        public bool CheckGPSPermission(Context context)
        {
            // Both fine and coarse location must be granted for true.
            return Android.Support.V4.Content.ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted &&
                     Android.Support.V4.Content.ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.AccessCoarseLocation) == Android.Content.PM.Permission.Granted;
        }

        private void ShowGPSPermissionDialog()
        {
            if (!CheckGPSPermission(this))
            {
                // The answer arrives in OnRequestPermissionsResult under
                // PERMISSION_LOCATION_REQUEST_CODE.
                Android.Support.V4.App.ActivityCompat.RequestPermissions(this, new String[]
                {
                    Android.Manifest.Permission.AccessCoarseLocation,
                    Android.Manifest.Permission.AccessFineLocation
                }, PERMISSION_LOCATION_REQUEST_CODE);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            switch (requestCode)
            {
                case PERMISSION_LOCATION_REQUEST_CODE:
                    {
                        // Only the first result is checked, which for this request is coarse
                        // location, the first entry in the array sent by ShowGPSPermissionDialog.
                        // The branch below mirrors PermissionRequestProcess once both checks pass.
                        if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                        {
                            Console.WriteLine("GPS Permission Granted.");

                            if (isRunStateMachineWithoutRegisterVeicle)
                            {
                                StartStateMachine();
                            }
                            else
                            {
                                MelsazoVehicleType registerVeicle = melsazoSharedPreferenceExtractor.GetRegisterVehicle();
                                Console.WriteLine("RegisterVeicle : {0}", registerVeicle);

                                if (registerVeicle == MelsazoVehicleType.NoRegister)
                                {
                                    ShowMenuFragment();

                                }
                                else
                                {
                                    MelsazoVehicleManager.CurrentVehicle = registerVeicle;
                                    StartStateMachine();
                                }
                            }
                        }
                        else
                        {
                            Console.WriteLine("GPS Permission Denined.");
                        }

                        break;
                    }

                case PERMISSION_READ_WRITE_EXTERNAL_STORAGE_REQUEST_CODE:
                    {
                        // The first result here is WriteExternalStorage. On grant,
                        // PermissionRequestProcess runs again, so the image cache is loaded and
                        // location is checked next.
                        if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                        {
                            Console.WriteLine("ReadWriteExternalStorage Permission Granted.");
                            PermissionRequestProcess();
                        }
                        else
                        {
                            Console.WriteLine("ReadWriteExternalStorage Permission Denined.");

                            // On denial the app is closed through the state machine if one already
                            // exists; otherwise nothing more happens.
                            StateMachine?.CloseApp();
                        }
                        break;
                    }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Guards against resuming before MainInit has created the checker.
            if (bleGpsChecker == null)
            {
                return;
            }
            if (bleGpsChecker.CheckVersion())
            {
                // 檢查手機的GPS是否有開啟
                if (bleGpsChecker.IsGpsEnable())
                {
                    // IsMainFunctionStart lets Main run once, on the first resume with GPS on, for
                    // example after the user turns on GPS from the dialog and comes back.
                    if (!IsMainFunctionStart)
                    {
                        Main();
                        IsMainFunctionStart = true;
                    }
                }
                else
                {
                    // GPS is still off, so the check is handed back to the checker instead of
                    // starting Main.
                    bleGpsChecker.GpsStatusCheck();
                }
            }
        }

        private void DTCTest()
        {
            // Opens the DTC asset, unpacks a fixed sample byte array, and prints the name, hex
            // number and display code of each decoded entry.
            string loc = "IcmDB/DTC.dat";

            var dtcDataUnpacker = new CaldaRel.Data.Unpacker.DtcDataUnpacker(
            Assets.Open(loc), "file:///android.assets/" + loc);
            dtcDataUnpacker.Unpack(new byte[] { 0x00, 0x01, 0x03, 0x00, 0x00, 0x05 });

            foreach (var dtcData in dtcDataUnpacker.Values)
            {
                Console.WriteLine(dtcData.DtcName);
                Console.WriteLine(dtcData.DtcHexNumber);
                Console.WriteLine(dtcData.DtcCodeForDisplay);
            }
        }

        private void VINTest()
        {
            string loc = "IcmDB/VIN.dat";

            var stream = Assets.Open(loc);

            // One decoder handles two sample VINs in turn, with Setting loading the second. Area
            // and manufacturer are looked up by each VIN's WMI.
            var VINDecoder = new CaldaRel.Data.VINDecoder("KMHGC41E79U028838");

            var vINIcmDBHelper = new VinLorbefenDBHelper(stream, "file:///android.assets/" + loc);

            Console.WriteLine(vINIcmDBHelper.GetArea(VINDecoder.VIN.WMI));
            Console.WriteLine(vINIcmDBHelper.GetManufacture(VINDecoder.VIN.WMI));

            VINDecoder.Setting("W0LPD8EDXG8034955");

            Console.WriteLine(vINIcmDBHelper.GetArea(VINDecoder.VIN.WMI));
            Console.WriteLine(vINIcmDBHelper.GetManufacture(VINDecoder.VIN.WMI));
        }

        private void DMTest()
        {
            string loc = "IcmDB/DM.dat";

            DmLorbefenDBHelper vdiDmDBHelper = new DmLorbefenDBHelper(Assets.Open(loc), "file:///android.assets/" + loc);
            // The unpacker is given the DM database helper. Add and Setting receive the same
            // identifier bytes before Unpack parses the data frame into Values keyed by int.
            CaldaRel.Data.Unpacker.BleVdiDataUnpacker bleVdiDataUnpacker = new CaldaRel.Data.Unpacker.BleVdiDataUnpacker(vdiDmDBHelper);

            bleVdiDataUnpacker.Add(new byte[] { 0x00, 0x01, 0x00, 0x02, 0x00, 0x73, 0x00, 0x87 });

            bleVdiDataUnpacker.Setting(new byte[] { 0x00, 0x01, 0x00, 0x02, 0x00, 0x73, 0x00, 0x87 });
            bleVdiDataUnpacker.Unpack(new byte[] { 0x00, 0x0F, 0x42, 0xA0, 0x00, 0x00, 0x45, 0x3B, 0x80, 0x00, 0x40, 0x80, 0x00, 0x00, 0x40, 0x00, 0x00, 0x00 });
            System.Collections.Concurrent.ConcurrentDictionary<int, float> test = bleVdiDataUnpacker.Values;

            if (test != null)
            {
                float newValue = 0.0f;
                foreach (int key in test.Keys)
                {
                    // Keys the database does not know are skipped and not printed.
                    if (vdiDmDBHelper.Exist(key))
                    {
                        CaldaRel.Data.DmData dmData = vdiDmDBHelper.DmValues[key];

                        newValue = test[key];

                        if (dmData.PatternDisplay.Count == 0)
                        {
                            Console.WriteLine("{0} : {1} {2}", dmData.Name, newValue, dmData.Unit);

                        }
                        else
                        {
                            // For items with display patterns, the value is truncated to int and
                            // used as the key, so 2.7 looks up entry 2; a missing key prints
                            // "Uknown".
                            if (dmData.PatternDisplay.ContainsKey((int)newValue))
                            {
                                Console.WriteLine("{0} : {1} {2}", dmData.Name, dmData.PatternDisplay[(int)newValue], dmData.Unit);

                            }
                            else
                            {
                                Console.WriteLine("{0} : {1} {2}", dmData.Name, "Uknown", dmData.Unit);
                            }
                        }
                    }
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Drops the BLE link when the activity is destroyed.
            if (StateMachine.BLEComModel != null)
            {
                StateMachine.BLEComModel.Disconnect();
            }
        }

        void StartStateMachine()
        {
            // The page is reset to InitialReady on every call but reaches the constructor only
            // when the state machine is first created.
            CurrentPage = Page.InitialReady;

            if (StateMachine == null)
            {
                // Built once. Later calls, such as one from PermissionRequestProcess and one from
                // a permission result, reuse it and run InitModels and Start again.
                StateMachine = new StateMachine(this, TargetBLEMacAddr, TargetBLEDeviceName, CurrentPage);
            }

            StateMachine?.InitModels();
            StateMachine?.Start();
        }
    }


}
