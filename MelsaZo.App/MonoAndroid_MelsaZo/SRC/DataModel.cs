/*
 * Holds the app's data state for a BLE vehicle link. The constructor opens the DM, VIN and DTC
 * databases from the app's bundled assets, builds a live-value unpacker over the DM database and
 * registers a fixed LV ID list with it. Live values, names, DTCs, device info and memory readings
 * are then exposed mostly as pass-through properties. The larger part manages shock absorber
 * settings: AbsorberReMapping derives axle and extend/compress reversal flags from which of four
 * channels report Support and from the user's chosen side and modes. Those flags then steer how UI
 * values are stored for the ECU, read back for display, and turned into state-machine commands and
 * live-data items.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

using Android.App;
using Android.OS;
using Android.Util;

using Java.IO;

using CommonLib.CaldaRel.Data;
using CommonLib.CaldaRel.Melsazo;

using CaldaRel;
using CaldaRel.Data;
using CaldaRel.Data.Unpacker;
using CaldaRel.Database.LorbefenDBHelper;

using File = Java.IO.File;


namespace MonoAndroid_MelsaZo.SRC
{
    public partial class DataModel
    {
        /// <summary>
        /// Static, so one lock object is shared by every DataModel instance and by any caller that
        /// wants to coordinate with it.
        /// </summary>
        public static readonly object DataModelOpLocker = new object();

        /// <summary>
        /// Static list of saved per-device preferences, shared by all instances; ResetAbsorberMode
        /// searches it by BLE device name to restore the front, rear and single-side modes.
        /// </summary>
        public static List<MelsazoSharedPreferencesData> AlterexSharePreferencesDatas = new List<MelsazoSharedPreferencesData>();
        /// <summary>
        /// Activity whose Assets supply the three database files opened in InitIcmDB.
        /// </summary>
        private Activity mActivity = null;
        /// <summary>
        /// Live-value unpacker, created in InitIcmDB over the DM database helper; the LV, gauge,
        /// gesture, readiness and hardware-status members all read from this one object.
        /// </summary>
        private BleVdiDataUnpacker vdiUnpacker = null;
        /// <summary>
        /// Helper over the DM database loaded from assets; its DmValues map, keyed by LV ID,
        /// supplies names, units, decimals and pattern tables for live values.
        /// </summary>
        private DmLorbefenDBHelper dmIcmDBHelper = null;
        /// <summary>
        /// Helper over the VIN database; AreaValue and ManufactureValue query it with the decoded
        /// WMI.
        /// </summary>
        private VinLorbefenDBHelper vinIcmDBHelper = null;
        /// <summary>
        /// Created on the first DecodeVIN call and then kept; AreaValue and ManufactureValue return
        /// null until it exists.
        /// </summary>
        private VINDecoder vinDecoder = null;

        /// <summary>
        /// Lazily built File handles under external storage; each is created the first time an
        /// existence check needs it and then reused.
        /// </summary>
        private File icmdbDir = null;
        private File icmdbDmPath = null;
        private File icmdbDtcPath = null;
        private File icmdbVinPath = null;

        /// <summary>
        /// Asset file names under the IcmDB folder; the same names form the external storage paths
        /// that the Is...IcmdbFileExist checks look at.
        /// </summary>
        private readonly string DM_DB_FileName = "DM.dat";
        private readonly string VIN_DB_FileName = "VIN.dat";
        private readonly string DTC_DB_FileName = "DTC.dat";
        private readonly string icmdbPath = "IcmDB";
        /// <summary>
        /// Read once, when the instance is built, from Android's external storage root.
        /// </summary>
        private readonly File SDCard = Android.OS.Environment.ExternalStorageDirectory;

        private string vin = null;

        /// <summary>
        /// Raw info payload as last assigned through InfoValue; ConvertInfoValue2FuelConsumption
        /// reverses this same array in place.
        /// </summary>
        private byte[] infoValue = null;
        /// <summary>
        /// Raw fuel consumption number; the FuelConsumption getter divides it by 1000 on every
        /// read.
        /// </summary>
        private float fuelConsumption = 0.0f;
        public ValveMode ValveMode;
        private DtcDataUnpacker dtcUnpacker = null;


        /// <summary>
        /// Reversal flags written by AbsorberReMapping. ReverseFrontRear swaps which physical axle
        /// a UI side maps to; the per-side flags swap extend and compress for the UI front or rear
        /// side; ReverseExtendCompress is read only by the two-argument CopyAbsorberSettingMode1.
        /// </summary>
        public bool ReverseFrontRear;
        public bool ReverseExtendCompress;
        public bool ReverseFrontExtendCompress;
        public bool ReverseRearExtendCompress;

        public int remapAbsorberSupported;
        public AbsorberMode CurrentAbsorberMode;
        /// <summary>
        /// Per-mode settings in the form sent to the ECU, written by SetFrontAbsorber and
        /// SetRearAbsorber; the Mode1 objects further down are display copies recomputed from these
        /// on each GetFront/RearAbsorberSettingMode1 call.
        /// </summary>
        AbsorberSetting FrontAbsorberComfortableSetting;
        AbsorberSetting FrontAbsorberNormalSetting;
        AbsorberSetting FrontAbsorberSportSetting;
        AbsorberSetting RearAbsorberComfortableSetting;
        AbsorberSetting RearAbsorberNormalSetting;
        AbsorberSetting RearAbsorberSportSetting;
        AbsorberSetting FrontAbsorberComfortableSettingMode1;
        AbsorberSetting FrontAbsorberNormalSettingMode1;
        AbsorberSetting FrontAbsorberSportSettingMode1;
        AbsorberSetting RearAbsorberComfortableSettingMode1;
        AbsorberSetting RearAbsorberNormalSettingMode1;
        AbsorberSetting RearAbsorberSportSettingMode1;

        /// <summary>
        /// Created once with the instance; InitReadWriteMemoryValues clears it in place rather than
        /// replacing it.
        /// </summary>
        private IPEReadWriteMemoryValue ipeReadWriteMemoryValue = new IPEReadWriteMemoryValue();

        /// <summary>
        /// Fixed LV ID byte list that InitLvUnpackerForMelsazo registers with the unpacker during
        /// construction.
        /// </summary>
        private readonly byte[] lvIdsForMelsazo = new byte[] { 0x00,1,0x00,2,0x00,3,0x00,4,0x00,5,0x00,6,0x00,7,0x00,8,0x00,9 };

        /// <summary>
        /// Channel bits summed by OriginAbsorberSupported: fes for front extend, fcs for front
        /// compress, res for rear extend, rcs for rear compress. Both front channels therefore
        /// total 3 and both rear channels total 12, the values the Mode1 getters and
        /// AbsorberReMapping test for.
        /// </summary>
        private readonly int fes = 0x01;
        private readonly int fcs = 0x02;
        private readonly int res = 0x04;
        private readonly int rcs = 0x08;
        
        /// <summary>
        /// Per-channel support status, NULL at start and after ClearMelsazoDataCache; only the
        /// value Support counts toward the bit total and channel count below.
        /// </summary>
        public AbsorberSupportedStatus IsFrontCompressSupported  = AbsorberSupportedStatus.NULL;
        public AbsorberSupportedStatus IsFrontExtendSupported = AbsorberSupportedStatus.NULL;
        public AbsorberSupportedStatus IsRearCompressSupported = AbsorberSupportedStatus.NULL;
        public AbsorberSupportedStatus IsRearExtendSupported = AbsorberSupportedStatus.NULL;

        /// <summary>
        /// Holds the most recent AllEcuLvIds result; each read replaces it with a new list.
        /// </summary>
        private List<int> allEcuLvIds = new List<int>();
        /// <summary>
        /// Reused by AllEcuLvNames, which clears and refills this same list on every read, so a
        /// list handed out earlier changes under its holder.
        /// </summary>
        private List<string> allEcuLvNameList = new List<string>();
        
        public DataModel(Activity activity)
        {
            mActivity = activity;
            // Order matters: InitIcmDB creates vdiUnpacker, which InitLvUnpackerForMelsazo then
            // dereferences through VdiUnpacker, and InitAbsorberSetting creates the setting
            // objects that every Set/Get absorber method writes into or returns.
            InitIcmDB();
            InitAbsorberSetting();
            InitLvUnpackerForMelsazo();
        }


        #region LV ids switching related.
        public BleVdiDataUnpacker VdiUnpacker
        {
            // For an instance member, Synchronized locks on this object, so this getter waits on
            // the same lock as every other Synchronized member of the class.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return vdiUnpacker;
            }
        }

        public void CollectSupportedEcuLvIds(byte[] lvIds)
        {
            // Returns without doing anything when the unpacker was never built.
            if (vdiUnpacker == null)
            {
                return;
            }
            // Passes a copy of the caller's buffer, so later changes the caller makes to lvIds
            // cannot reach the unpacker.
            VdiUnpacker.Add( (byte[])lvIds.Clone() );
        }

        /// <summary>
        /// Clear the supported LVids.
        /// </summary>
        public void ClearSupportedEcuLvIds()
        {
            // Asks the unpacker to drop its supported ID list; the parsed values themselves are
            // cleared separately by ClearLvDatas.
            VdiUnpacker.ClearLVIDs();
        }
        
        /// <summary>
        /// Get the ECU selected LVids.
        /// </summary>
        public List<int> SelectedLvIds
        {
            get
            {
                // Builds a fresh list from the current ID map's values on each read; its order
                // follows the dictionary's enumeration, and later changes to the map do not reach
                // a list already returned.
                return vdiUnpacker.CurrentDmIDValues.Values.ToList<int>();
            }
        }
        
        public void SettingSelectedLvIds(byte[] currentLvIds)
        {
            // Hands the raw ID bytes straight to the unpacker to choose the current set; unlike
            // CollectSupportedEcuLvIds no copy is made first.
            vdiUnpacker.Setting( currentLvIds );
        }
        

        #endregion LV ids switching related.

#region MelsaZo

public void ClearMelsazoDataCache()
{
    // Resetting all four statuses to NULL drops OriginAbsorberSupported and the channel count to
    // 0, so every Mode1 getter reports Unsupport and AbsorberReMapping clears all flags until
    // statuses are set again.
    IsFrontExtendSupported = AbsorberSupportedStatus.NULL;
    IsFrontCompressSupported = AbsorberSupportedStatus.NULL;
    IsRearExtendSupported = AbsorberSupportedStatus.NULL;
    IsRearCompressSupported = AbsorberSupportedStatus.NULL;
}

public void ClearLvDatas()
{
    // Clears parsed live values in the unpacker; the registered ID list is left as it is.
    VdiUnpacker.ClearLVData();
}

public void UnpackLvDatas(byte[] lvDatas)
{
    // Raw LV payload goes straight to the unpacker; LvValues and the gauge lists read the results
    // back from that same object.
    VdiUnpacker.Unpack(lvDatas);
}

private void InitLvUnpackerForMelsazo()
{
    // Registers the lvIdsForMelsazo field itself rather than a copy as CollectSupportedEcuLvIds
    // does; the field is readonly, so the reference cannot be swapped, though its bytes are not
    // protected.
    VdiUnpacker.Add(lvIdsForMelsazo);
}

public ConcurrentDictionary<int, float> LvValues
{
    get
    {
        // Live map keyed by LV ID; being a concurrent dictionary it may gain or change entries
        // while a caller is reading it.
        return vdiUnpacker.Values;
    }
}

public List<DmData> LvDatasForGauge
{
    get
    {
                    // Null when the unpacker was never built; AllLvDatasForGauge below returns the
                    // same list through the synchronized getter.
                    if (vdiUnpacker == null)
                    {
                        return null;
                    }
        return vdiUnpacker.AllLvDatasForGauge;
    }
}

public List<string> LvValuesString
{
    get
    {
        // The map is read once into a local, so the null check and the conversion see the same
        // object.
        ConcurrentDictionary<int, float> dmVals = vdiUnpacker.Values;
        if (dmVals == null)
        {
            // Null when the unpacker has no value map yet; otherwise each ID known to the DM
            // database becomes one text row.
            return null;
        }
        return ConvertLvValuesToStrings(dmVals);
    }
}

/// <summary>
/// Synchronized on this instance, so two threads never build rows at the same time; the unpacker
/// can still write to the value map meanwhile.
/// </summary>
[MethodImpl(MethodImplOptions.Synchronized)]
private List<string> ConvertLvValuesToStrings(ConcurrentDictionary<int, float> dmVals)
{
    // ID-to-row lookup from the DM database; IDs with no row are skipped, so the result can be
    // shorter than dmVals or empty, and a missing map or value set yields null.
    Dictionary<int, DmData> dmDatas = DmIcmDBHelper.DmValues;
    if ( (dmVals == null) || (dmDatas == null) )
    {
        return null;
    }

    List<string> dmValueAndUnitAndNames = new List<string>();

    string valueString = "";
    string valueAndUnitAndNameString = "";
    DmData dmRow = null;
    // ToList snapshots the keys first, so entries added while the loop runs do not disturb the
    // enumeration.
    foreach (int dmID in dmVals.Keys.ToList<int>())
    {
        if (dmDatas.ContainsKey(dmID) == true)
        {
            // The row text is reset for every matching ID; the value text is always reassigned by
            // one of the branches below before it is used.
            valueAndUnitAndNameString = "";
            dmRow = dmDatas[dmID];
            // Rows with a pattern table show text instead of a number: the float is truncated to
            // int and looked up, so 2.7 looks up key 2 and -0.5 looks up key 0.
            if (dmRow.PatternDisplay.Count > 0)
            {
                if ( dmRow.PatternDisplay.ContainsKey((int)dmVals[dmID]) )
                {
                    valueString = dmRow.PatternDisplay[(int)dmVals[dmID]];
                }
                else
                {
                    // A value with no pattern entry shows "0" rather than failing.
                    valueString = "0";
                }
            }
            else
            {
                // Fixed-point format with the row's decimal count: with NumberOfDecimals 2,
                // 3.14159 becomes "3.14"; with 0 it becomes "3".
                valueString = dmVals[dmID].ToString("F" + dmRow.NumberOfDecimals.ToString());
            }
            // ShortName wins when it is non-empty; otherwise the full Name fills the second
            // column. Each row holds ID, name, value and unit separated by tabs and ends with a
            // newline, for example 12, RPM, 1500 and the unit for a row with no decimals.
            if (dmRow.ShortName.Equals("") == false)
            {
                valueAndUnitAndNameString = dmRow.ID.ToString() + "\t" + dmRow.ShortName + "\t" + valueString + "\t" + dmRow.Unit + "\n";
            }
            else
            {
                valueAndUnitAndNameString = dmRow.ID.ToString() + "\t" + dmRow.Name + "\t" + valueString + "\t" + dmRow.Unit + "\n";
            }
            dmValueAndUnitAndNames.Add(valueAndUnitAndNameString);
        }
    }

    // Rows come out in the order of the key snapshot, not sorted by ID.
    return dmValueAndUnitAndNames;
}
#endregion MelsaZo
        #region DataModel

        /// <summary>
        /// Get the DM database helper.
        /// </summary>
        public DmLorbefenDBHelper DmIcmDBHelper
        {
            // Same instance lock as the other Synchronized members; ConvertLvValuesToStrings takes
            // it again through this getter, which is allowed because the lock is re-entrant for
            // the same thread.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return dmIcmDBHelper;
            }
        }
#endregion ModelData




#region DM Names and IDs

        public List<int> AllEcuLvIds
        {
            get
            {
                // Rebuilds the list from the unpacker's full ID map on each read and keeps it in
                // allEcuLvIds; a list returned earlier keeps its old contents.
                allEcuLvIds = VdiUnpacker.AllDmIDValues.Values.ToList<int>();
                return allEcuLvIds;
            }
        }

        public List<DmData> AllLvDatasForGauge
        {
            get
            {
                // Goes through the synchronized VdiUnpacker getter, while LvDatasForGauge reads
                // the field directly; both return the unpacker's same gauge list.
                if (VdiUnpacker == null)
                {
                    return null;
                }
                return VdiUnpacker.AllLvDatasForGauge;
            }
        }
        
        public List<DmData> CurrentLvDatasForGauge
        {
            get
            {
                // Null before the unpacker exists; otherwise the gauge list for the currently
                // selected IDs rather than all of them.
                if (VdiUnpacker == null)
                {
                    return null;
                }
                return VdiUnpacker.CurrentLvDatasForGauge;  
            }
        }

        public List<string> AllEcuLvNames
        {
            get
            {
                // Maps each ECU LV ID to its database Name, not ShortName; IDs absent from the DM
                // database are left out, so positions need not line up with AllEcuLvIds.
                Dictionary<int, int> allDmIDValuesMap = vdiUnpacker.AllDmIDValues;
                Dictionary<int, DmData> dmDatasMap = dmIcmDBHelper.DmValues;
                if ( (allDmIDValuesMap == null) || (dmDatasMap == null) )
                {
                    return null;
                }
                // Clearing the shared list instead of creating a new one means a list returned by
                // an earlier read is emptied and refilled here.
                allEcuLvNameList.Clear();
                foreach (int lvid in allDmIDValuesMap.Values)
                {
                    if (dmDatasMap.ContainsKey(lvid) == true)
                    {
                        allEcuLvNameList.Add(dmDatasMap[lvid].Name);
                    }
                }
                return allEcuLvNameList;
            }
        }

        public VinLorbefenDBHelper VinIcmDBHelper
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // Same instance lock as the other Synchronized getters.
                return vinIcmDBHelper;
            }
        }

#endregion DM names and IDs


        /// <summary>
        /// Create Icm DB folder.
        /// </summary>
        private void CreateIcmDBDir()
        {
            // Builds the folder handle on first use, then creates the folder and any missing
            // parents on external storage if it is absent.
            if (icmdbDir == null)
            {
                icmdbDir = new File(SDCard, icmdbPath);
            }
            if (icmdbDir.Exists() == false)
            {
                icmdbDir.Mkdirs();
            }
        }

        /// <summary>
        /// Check wether the IcmDB DM DB file exist.
        /// </summary>
        /// <returns>true - exist; false - does not exist.</returns>
        private bool IsDmIcmdbFileExist()
        {
            // Builds and keeps the directory and DM file handles on first call, then tests the
            // file on external storage; InitIcmDB reads the database from assets, not from this
            // path.
            bool isExist = false;
            if (icmdbDir == null)
            {
                icmdbDir = new File(SDCard, icmdbPath);
            }
            if (icmdbDmPath == null)
            {
                icmdbDmPath = new File(icmdbDir, DM_DB_FileName);
            }
            if (icmdbDmPath.Exists() == true)
            {
                isExist = true;
            }
            return isExist;
        }

        /// <summary>
        /// Check wether the IcmDB DTC DB file exist.
        /// </summary>
        /// <returns>true - exist; false - does not exist.</returns>
        private bool IsDtcIcmdbFileExist()
        {
            // Same lazy handle building as the DM check, for the DTC file name.
            bool isExist = false;
            if (icmdbDir == null)
            {
                icmdbDir = new File(SDCard, icmdbPath);
            }
            if (icmdbDtcPath == null)
            {
                icmdbDtcPath = new File(icmdbDir, DTC_DB_FileName);
            }
            if (icmdbDtcPath.Exists() == true)
            {
                isExist = true;
            }
            return isExist;
        }

        /// <summary>
        /// Check wether the IcmDB VIN DB file exist.
        /// </summary>
        /// <returns>true - exist; false - does not exist.</returns>
        private bool IsVinIcmdbFileExist()
        {
            // Same lazy handle building as the DM check, for the VIN file name.
            bool isExist = false;
            if (icmdbDir == null)
            {
                icmdbDir = new File(SDCard, icmdbPath);
            }
            if (icmdbVinPath == null)
            {
                icmdbVinPath = new File(icmdbDir, VIN_DB_FileName);
            }
            if (icmdbVinPath.Exists() == true)
            {
                isExist = true;
            }
            return isExist;
        }

        /// <summary>
        /// Check IcmDB directory is exist.
        /// If IcmDB directory does not exist, create it.
        /// </summary>
        private bool CheckIcmDBDirExistAndCreate()
        {
            bool isExist = false;
            if (icmdbDir == null)
            {
                // Ensures the folder handle exists, then leaves creating the folder itself to
                // CreateIcmDBDir.
                icmdbDir = new File(SDCard, icmdbPath);
            }
            CreateIcmDBDir();
            return isExist;
        }

        private void InitIcmDB()
        {
            // The external folder is prepared first, but the three databases below are opened from
            // the app's bundled assets under IcmDB.
            CheckIcmDBDirExistAndCreate();

            string DBFileName = "IcmDB/" + DM_DB_FileName;
            // Each helper receives the open asset stream together with a path-like label built
            // from the same asset name.
            Stream istrIcmDBFile = mActivity.Assets.Open(DBFileName);
            dmIcmDBHelper = new DmLorbefenDBHelper(istrIcmDBFile, "file:///android.assets/" + DBFileName, null);

            DBFileName = "IcmDB/" + VIN_DB_FileName;
            istrIcmDBFile = mActivity.Assets.Open(DBFileName);
            vinIcmDBHelper = new VinLorbefenDBHelper(istrIcmDBFile, "file:///android.assets/" + DBFileName, null);

            // The unpacker is built over the DM helper, so the DM database must be loaded before
            // this line.
            vdiUnpacker = new BleVdiDataUnpacker(dmIcmDBHelper);

            DBFileName = "IcmDB/" + DTC_DB_FileName;
            istrIcmDBFile = mActivity.Assets.Open(DBFileName);
            // The DTC unpacker takes its database stream directly rather than through a separate
            // helper.
            dtcUnpacker = new DtcDataUnpacker(istrIcmDBFile, "file:///android.assets/" + DBFileName, null);
        }

#region VIN
        public string VIN
        {
            get
            {
                // Holds the VIN passed to the first DecodeVIN call.
                return vin;
            }
        }

        public void DecodeVIN(string VIN)
        {
            // Builds the decoder on the first call and keeps it; later calls hand the new VIN to
            // the existing decoder through Setting.
            if (vinDecoder == null)
            {
                vin = VIN;
                vinDecoder = new VINDecoder(VIN);
            }
            else
            {
                vinDecoder.Setting(VIN);
            }
        }

        public string AreaValue
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // Null until DecodeVIN has run; otherwise the area is looked up in the VIN
                // database by the decoded WMI.
                if (vinDecoder == null)
                {
                    return null;
                }
                return vinIcmDBHelper.GetArea(vinDecoder.VIN.WMI);
            }
        }

        public string ManufactureValue
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // Same guard as AreaValue; the manufacturer is looked up by the same WMI.
                if (vinDecoder == null)
                {
                    return null;
                }
                return vinIcmDBHelper.GetManufacture(vinDecoder.VIN.WMI);
            }
        }
#endregion VIN

#region INFO
        public byte[] InfoValue
        {
            // Getter and setter both take the instance lock; the array is neither copied on the
            // way in nor on the way out, so the caller and this class share one buffer.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return infoValue;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                infoValue = value;
            }
        }

        private string InfoValueString
        {
            get
            {
                // Empty string for a missing payload or any decoding failure, so callers never get
                // null.
                if (infoValue == null)
                {
                    return "";
                }
                try
                {
                    return Encoding.Default.GetString(infoValue);
                }
                catch (Exception ex)
                {
                    return "";
                }
            }
        }

        public void ConvertInfoValue2FuelConsumption()
        {
            if (InfoValue == null)
            {
                // A missing payload stores 0, which FuelConsumption reports as 0.
                fuelConsumption = 0;
                return;
            }
            try
            {
                // Array.Reverse works in place on the stored array, because the getter returns the
                // field itself, so a second call reverses it back before reading. BitConverter
                // then reads four bytes at offset 0 in the device's byte order: for an eight-byte
                // payload b0..b7 the reversed array starts b7, b6, b5, b4, and those form the
                // float.
                Array.Reverse(InfoValue);
                fuelConsumption = BitConverter.ToSingle(InfoValue, 0);
            }
            catch
            {
                // Fewer than four bytes makes ToSingle throw, and the value falls back to 0.
                fuelConsumption = 0;
            }
        }

        public float FuelConsumption
        {
            get
            {
                // Divides the stored raw number by 1000 on every read, so 12500 reads as 12.5. The
                // setter stores its argument undivided, so setting 12.5 reads back as 0.0125.
                return fuelConsumption / 1000;
            }
            set
            {
                fuelConsumption = value;
            }
        }
#endregion

#region Valve State

        public int ValveValue
        {
            get
            {
                // Underlying integer of the public ValveMode field.
                return (int)ValveMode;
            }
        }
#endregion

#region DTC
        public DtcDataUnpacker DtcUnpacker
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // Same instance lock as the other Synchronized getters.
                return dtcUnpacker;
            }
        }

        public DtcData[] DtcValues
        {
            get
            {
                if (dtcUnpacker == null)
                {
                    // Null when no DTC unpacker exists; DtcValuesMap reads the same unpacker,
                    // keyed by code.
                    return null;
                }
                return dtcUnpacker.Values;
            }
        }

        public Dictionary<int, DtcData> DtcValuesMap
        {
            get
            {
                if (dtcUnpacker == null)
                {
                    return null;
                }

                return dtcUnpacker.ValuesMap;
            }
        }

        public void ClearDtcValues()
        {
            // Does nothing before the DTC unpacker exists.
            if (dtcUnpacker == null)
            {
                return;
            }
            dtcUnpacker.Clear();
        }
#endregion

#region gesture event

        public GesturePos GestureValue
        {
            get
            {
                if (vdiUnpacker == null)
                {
                    // Reports NONE when no unpacker exists, so callers need no null check.
                    return GesturePos.NONE;
                }
                return vdiUnpacker.GesturePosValue;
            }
        }
#endregion
      
#region TPMS
        public bool HardwareStatus
        {
            get
            {
                if (vdiUnpacker == null)
                {
                    // False when there is no unpacker to ask.
                    return false;
                }
                return vdiUnpacker.HardwareStatus;
            }
        }
#endregion

        public Dictionary<int, int> AllReadinessIDValues
        {
            get
            {
                if (vdiUnpacker == null)
                {
                    // Null when no unpacker exists; otherwise the unpacker's own readiness map.
                    return null;
                }
                return vdiUnpacker.AllReadinessIDValues;
            }
        }


        public IPEReadWriteMemoryValue IPEReadWriteMemoryValue
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // Returns the one instance created with the object; callers that change it change
                // what the ReadMemory properties report.
                return ipeReadWriteMemoryValue;
            }
        }

        public void InitReadWriteMemoryValues()
        {
            if (IPEReadWriteMemoryValue != null)
            {
                // Clears the cached memory readings in place; the object itself is kept.
                IPEReadWriteMemoryValue.Clear();
            }
        }

        public int ReadMemory_SunModeBrightnessValue
        {
            get
            {
                // Each ReadMemory property passes one field of the shared memory-value object
                // through and falls back to 0 when that object is null; the TPS readings are
                // float, the rest int.
                if (IPEReadWriteMemoryValue == null)
                {
                    return 0;
                }
                return IPEReadWriteMemoryValue.SunModeBrightnessValue;
            }
        }

        public int ReadMemory_NightModeBrightnessValue
        {
            get
            {
                if (IPEReadWriteMemoryValue == null)
                {
                    return 0;
                }
                return IPEReadWriteMemoryValue.NightModeBrightnessValue;
            }
        }


        public int ReadMemory_ValveNormalOpenCloseMode
        {
            get
            {
                if (IPEReadWriteMemoryValue == null)
                {
                    return 0;
                }
                return IPEReadWriteMemoryValue.ValveNormalOpenCloseMode;
            }
        }

        /// <summary>
        /// Auto modes 1, 2 and 3 each expose an RPM, a TPS and a delay reading, all read the same
        /// way.
        /// </summary>
        public int ReadMemory_ValveAutoMode1RpmValue
        {
            get
            {
                if (IPEReadWriteMemoryValue == null)
                {
                    return 0;
                }
                return IPEReadWriteMemoryValue.AutoMode1RPM;
            }
        }

        public float ReadMemory_ValveAutoMode1TpsValue
        {
            get
            {
                if (IPEReadWriteMemoryValue == null)
                {
                    return 0;
                }
                return IPEReadWriteMemoryValue.AutoMode1TPS;
            }
        }

        public int ReadMemory_ValveAutoMode1DelayTime
        {
            get
            {
                if (IPEReadWriteMemoryValue == null)
                {
                    return 0;
                }
                return IPEReadWriteMemoryValue.AutoMode1DelayTime;
            }
        }


        public int ReadMemory_ValveAutoMode2RpmValue
        {
            get
            {
                if (IPEReadWriteMemoryValue == null)
                {
                    return 0;
                }
                return IPEReadWriteMemoryValue.AutoMode2RPM;
            }
        }

        public float ReadMemory_ValveAutoMode2TpsValue
        {
            get
            {
                if (IPEReadWriteMemoryValue == null)
                {
                    return 0;
                }
                return IPEReadWriteMemoryValue.AutoMode2TPS;
            }
        }

        public int ReadMemory_ValveAutoMode2DelayTime
        {
            get
            {
                if (IPEReadWriteMemoryValue == null)
                {
                    return 0;
                }
                return IPEReadWriteMemoryValue.AutoMode2DelayTime;
            }
        }


        public int ReadMemory_ValveAutoMode3RpmValue
        {
            get
            {
                if (IPEReadWriteMemoryValue == null)
                {
                    return 0;
                }
                return IPEReadWriteMemoryValue.AutoMode3RPM;
            }
        }

        public float ReadMemory_ValveAutoMode3TpsValue
        {
            get
            {
                if (IPEReadWriteMemoryValue == null)
                {
                    return 0;
                }
                return IPEReadWriteMemoryValue.AutoMode3TPS;
            }
        }

        public int ReadMemory_ValveAutoMode3DelayTime
        {
            get
            {
                if (IPEReadWriteMemoryValue == null)
                {
                    return 0;
                }
                return IPEReadWriteMemoryValue.AutoMode3DelayTime;
            }
        }

        /// <summary>
        /// Public and mutable, so callers may fill or replace it; the DeviceInfo properties read
        /// whichever instance is current and do not guard against null.
        /// </summary>
        public BleDeviceInfo BleDeviceInfo = new BleDeviceInfo();

        //Device Info
        public string DeviceInfo_FirmwareRevistion
        {
            get
            {
                return BleDeviceInfo.FirmwareRevision;
            }
        }

        public string DeviceInfo_SoftwareRevision
        {
            get
            {
                return BleDeviceInfo.SoftwareRevision;
            }
        }

        public string DeviceInfo_SerialNumber
        {
            get
            {
                return BleDeviceInfo.SerialNumber;
            }
        }

        public string DeviceInfo_Name
        {
            get
            {
                return BleDeviceInfo.DeviceName;
            }
        }

        public int OriginAbsorberSupported
        {
            get
            {
                // Sums the bits of channels whose status is Support. Front compress with rear
                // extend gives fcs 2 plus res 4, so 6; both front channels give 3 and both rear
                // give 12. NULL and Unsupport add nothing, so the range is 0 to 15.
                int result = 0;
                if (IsFrontCompressSupported == AbsorberSupportedStatus.Support)
                {
                    result += fcs;
                }
                if (IsFrontExtendSupported == AbsorberSupportedStatus.Support)
                {
                    result += fes;
                }
                if (IsRearCompressSupported == AbsorberSupportedStatus.Support)
                {
                    result += rcs;
                }
                if (IsRearExtendSupported == AbsorberSupportedStatus.Support)
                {
                    result += res;
                }

                return result;
            }
        }


        public int OriginAbsorberSupportedCount
        {
            get
            {
                // Counts channels whose status is Support, 0 to 4; the Mode1 getters and
                // AbsorberReMapping branch on this count.
                int result = 0;
                if (IsFrontCompressSupported == AbsorberSupportedStatus.Support)
                {
                    result += 1;
                }
                if (IsFrontExtendSupported == AbsorberSupportedStatus.Support)
                {
                    result += 1;
                }
                if (IsRearCompressSupported == AbsorberSupportedStatus.Support)
                {
                    result += 1;
                }
                if (IsRearExtendSupported == AbsorberSupportedStatus.Support)
                {
                    result += 1;
                }

                return result;
            }
        }

        /// <summary>
        /// User choices restored by ResetAbsorberMode or set by SetAbsorberMode; the Mode1 getters
        /// and AbsorberReMapping read them.
        /// </summary>
        public MelsazoAbsorberIndividualMode FrontMode { get; set; }
        public MelsazoAbsorberIndividualMode RearMode { get; set; }
        public MelsazoSingleAbsorberSidePos SingleMode { get; set; }

        /// <summary>
        /// The getter derives a display status from the whole channel set and the chosen modes; the
        /// setter writes the raw IsFrontCompressSupported status, so a value set here need not read
        /// back unchanged.
        /// </summary>
        public AbsorberSupportedStatus IsFrontCompressSupportedMode1
        {
            get
            {
                int supportedTotal = OriginAbsorberSupported;
                int supportedCount = OriginAbsorberSupportedCount;
                MelsazoSingleAbsorberSidePos singleMode = SingleMode;
                MelsazoAbsorberIndividualMode frontMode = FrontMode;
                MelsazoAbsorberIndividualMode rearMode = RearMode;

                // One channel: Support only when the user chose the front side in Comfortable
                // mode. So with a lone rear extend channel, SingleMode Front and FrontMode
                // Comfortable, this reports Support even though front compress itself is not
                // Support.
                if (supportedCount == 1)
                {
                    if (singleMode == MelsazoSingleAbsorberSidePos.Front && frontMode == MelsazoAbsorberIndividualMode.Comfortable)
                    {
                        return AbsorberSupportedStatus.Support;
                    }
                    else
                    {
                        return AbsorberSupportedStatus.Unsupport;
                    }
                }
                else if (supportedCount == 2)
                {
                    // Two channels on one axle, bit total 3 or 12: follows SingleMode, so both
                    // front display channels report Support when the front side was chosen.
                    // Otherwise one channel is front and one rear, and FrontMode being Comfortable
                    // decides.
                    if ((supportedTotal == 3) || (supportedTotal == 12))
                    {
                        if (singleMode == MelsazoSingleAbsorberSidePos.Front)
                        {
                            return AbsorberSupportedStatus.Support;
                        }
                        else
                        {
                            return AbsorberSupportedStatus.Unsupport;
                        }
                    }
                    else
                    {
                        if (frontMode == MelsazoAbsorberIndividualMode.Comfortable)
                        {
                            return AbsorberSupportedStatus.Support;
                        }
                        else
                        {
                            return AbsorberSupportedStatus.Unsupport;
                        }
                    }
                }
                else if (supportedCount == 3)
                {
                    // Three channels: if both front bits are set, the front is fully present;
                    // otherwise the front has a single channel and FrontMode decides. Total 13 is
                    // 1+4+8 and 13 & 3 is 1, so FrontMode Comfortable gives Support.
                    if ((supportedTotal & 3) == 3)
                    {
                        //Front Supported.
                        return AbsorberSupportedStatus.Support;
                    }
                    else
                    {
                        if (frontMode == MelsazoAbsorberIndividualMode.Comfortable)
                        {
                            return AbsorberSupportedStatus.Support;
                        }
                        else
                        {
                            return AbsorberSupportedStatus.Unsupport;
                        }
                    }
                }
                else if (supportedCount == 4)
                {
                    // Four channels: the raw status is returned unchanged.
                    return IsFrontCompressSupported;
                }
                else
                {
                    // No channel reports Support.
                    return AbsorberSupportedStatus.Unsupport;
                }

            }
            set
            {
                IsFrontCompressSupported = value;
            }
        }

        /// <summary>
        /// Same branch layout as IsFrontCompressSupportedMode1, with Sport in place of Comfortable
        /// in every front mode check; the setter writes the raw IsFrontExtendSupported status.
        /// </summary>
        public AbsorberSupportedStatus IsFrontExtendSupportedMode1
        {
            get
            {
                int supportedTotal = OriginAbsorberSupported;
                int supportedCount = OriginAbsorberSupportedCount;
                MelsazoSingleAbsorberSidePos singleMode = SingleMode;
                MelsazoAbsorberIndividualMode frontMode = FrontMode;
                MelsazoAbsorberIndividualMode rearMode = RearMode;

                if (supportedCount == 1)
                {
                    // A lone channel shows as front extend only when the front side was chosen in
                    // Sport mode, whatever its physical position.
                    if (singleMode == MelsazoSingleAbsorberSidePos.Front && frontMode == MelsazoAbsorberIndividualMode.Sport)
                    {
                        return AbsorberSupportedStatus.Support;
                    }
                    else
                    {
                        return AbsorberSupportedStatus.Unsupport;
                    }
                }
                else if (supportedCount == 2)
                {
                    if ((supportedTotal == 3) || (supportedTotal == 12))
                    {
                        if (singleMode == MelsazoSingleAbsorberSidePos.Front)
                        {
                            return AbsorberSupportedStatus.Support;
                        }
                        else
                        {
                            return AbsorberSupportedStatus.Unsupport;
                        }
                    }
                    else
                    {
                        if (frontMode == MelsazoAbsorberIndividualMode.Sport)
                        {
                            return AbsorberSupportedStatus.Support;
                        }
                        else
                        {
                            return AbsorberSupportedStatus.Unsupport;
                        }
                    }
                }
                else if (supportedCount == 3)
                {
                    if ((supportedTotal & 3) == 3)
                    {
                        //Front Supported.
                        return AbsorberSupportedStatus.Support;
                    }
                    else
                    {
                        if (frontMode == MelsazoAbsorberIndividualMode.Sport)
                        {
                            return AbsorberSupportedStatus.Support;
                        }
                        else
                        {
                            return AbsorberSupportedStatus.Unsupport;
                        }
                    }
                }
                else if (supportedCount == 4)
                {
                    // Four channels: the raw status is returned unchanged.
                    return IsFrontExtendSupported;
                }
                else
                {
                    return AbsorberSupportedStatus.Unsupport;
                }
            }
            set
            {
                IsFrontExtendSupported = value;
            }
        }

        /// <summary>
        /// Mirror of the front compress getter for the rear: SingleMode Rear, RearMode Comfortable
        /// and the rear bit pair 12 decide; the setter writes the raw IsRearCompressSupported
        /// status.
        /// </summary>
        public AbsorberSupportedStatus IsRearCompressSupportedMode1
        {
            get
            {
                int supportedTotal = OriginAbsorberSupported;
                int supportedCount = OriginAbsorberSupportedCount;
                MelsazoSingleAbsorberSidePos singleMode = SingleMode;
                MelsazoAbsorberIndividualMode frontMode = FrontMode;
                MelsazoAbsorberIndividualMode rearMode = RearMode;

                if (supportedCount == 1)
                {
                    if (singleMode == MelsazoSingleAbsorberSidePos.Rear && rearMode == MelsazoAbsorberIndividualMode.Comfortable)
                    {
                        return AbsorberSupportedStatus.Support;
                    }
                    else
                    {
                        return AbsorberSupportedStatus.Unsupport;
                    }
                }
                else if (supportedCount == 2)
                {
                    // Two channels on one axle: follows SingleMode being Rear; a split pair
                    // follows RearMode being Comfortable.
                    if ((supportedTotal == 3) || (supportedTotal == 12))
                    {
                        if (singleMode == MelsazoSingleAbsorberSidePos.Rear)
                        {
                            return AbsorberSupportedStatus.Support;
                        }
                        else
                        {
                            return AbsorberSupportedStatus.Unsupport;
                        }
                    }
                    else
                    {
                        if (rearMode == MelsazoAbsorberIndividualMode.Comfortable)
                        {
                            return AbsorberSupportedStatus.Support;
                        }
                        else
                        {
                            return AbsorberSupportedStatus.Unsupport;
                        }
                    }
                }
                else if (supportedCount == 3)
                {
                    // Rear supported.
                    if ((supportedTotal & 12) == 12)
                    {
                        return AbsorberSupportedStatus.Support;
                    }
                    else
                    {
                        if (rearMode == MelsazoAbsorberIndividualMode.Comfortable)
                        {
                            return AbsorberSupportedStatus.Support;
                        }
                        else
                        {
                            return AbsorberSupportedStatus.Unsupport;
                        }
                    }
                }
                else if (supportedCount == 4)
                {
                    return IsRearCompressSupported;
                }
                else
                {
                    return AbsorberSupportedStatus.Unsupport;
                }
            }
            set
            {
                IsRearCompressSupported = value;
            }
        }

        /// <summary>
        /// Mirror for rear extend: SingleMode Rear with RearMode Sport, or the full rear bit pair;
        /// the setter writes the raw IsRearExtendSupported status.
        /// </summary>
        public AbsorberSupportedStatus IsRearExtendSupportedMode1
        {
            get
            {
                int supportedTotal = OriginAbsorberSupported;
                int supportedCount = OriginAbsorberSupportedCount;
                MelsazoSingleAbsorberSidePos singleMode = SingleMode;
                MelsazoAbsorberIndividualMode frontMode = FrontMode;
                MelsazoAbsorberIndividualMode rearMode = RearMode;

                if (supportedCount == 1)
                {
                    if (singleMode == MelsazoSingleAbsorberSidePos.Rear && rearMode == MelsazoAbsorberIndividualMode.Sport)
                    {
                        return AbsorberSupportedStatus.Support;
                    }
                    else
                    {
                        return AbsorberSupportedStatus.Unsupport;
                    }
                }
                else if (supportedCount == 2)
                {
                    if ((supportedTotal == 3) || (supportedTotal == 12))
                    {
                        if (singleMode == MelsazoSingleAbsorberSidePos.Rear)
                        {
                            return AbsorberSupportedStatus.Support;
                        }
                        else
                        {
                            return AbsorberSupportedStatus.Unsupport;
                        }
                    }
                    else
                    {
                        if (rearMode == MelsazoAbsorberIndividualMode.Sport)
                        {
                            return AbsorberSupportedStatus.Support;
                        }
                        else
                        {
                            return AbsorberSupportedStatus.Unsupport;
                        }
                    }
                }
                else if (supportedCount == 3)
                {
                    // Total 14 is 2+4+8 and 14 & 12 is 12, so both rear channels exist and this
                    // reports Support whatever RearMode is.
                    if ((supportedTotal & 12) == 12)
                    {
                        return AbsorberSupportedStatus.Support;
                    }
                    else
                    {
                        if (rearMode == MelsazoAbsorberIndividualMode.Sport)
                        {
                            return AbsorberSupportedStatus.Support;
                        }
                        else
                        {
                            return AbsorberSupportedStatus.Unsupport;
                        }
                    }
                }
                else if (supportedCount == 4)
                {
                    return IsRearExtendSupported;
                }
                else
                {
                    return AbsorberSupportedStatus.Unsupport;
                }
            }
            set
            {
                IsRearExtendSupported = value;
            }
        }

        private void InitAbsorberSetting()
        {
            // Creates twelve setting objects, one per axle and mode for the ECU set and again for
            // the display set; every Set/Get absorber method writes into or returns these same
            // instances.
            FrontAbsorberComfortableSetting = new AbsorberSetting(AbsorberMode.Comfortable);
            RearAbsorberComfortableSetting = new AbsorberSetting(AbsorberMode.Comfortable);
            FrontAbsorberNormalSetting = new AbsorberSetting(AbsorberMode.Normal);
            RearAbsorberNormalSetting = new AbsorberSetting(AbsorberMode.Normal);
            FrontAbsorberSportSetting = new AbsorberSetting(AbsorberMode.Sport);
            RearAbsorberSportSetting = new AbsorberSetting(AbsorberMode.Sport);

            FrontAbsorberComfortableSettingMode1 = new AbsorberSetting(AbsorberMode.Comfortable);
            RearAbsorberComfortableSettingMode1 = new AbsorberSetting(AbsorberMode.Comfortable);
            FrontAbsorberNormalSettingMode1 = new AbsorberSetting(AbsorberMode.Normal);
            RearAbsorberNormalSettingMode1 = new AbsorberSetting(AbsorberMode.Normal);
            FrontAbsorberSportSettingMode1 = new AbsorberSetting(AbsorberMode.Sport);
            RearAbsorberSportSettingMode1 = new AbsorberSetting(AbsorberMode.Sport);
        }

        /// <summary>
        /// Writes both values of the front setting for the given mode as they are given, with no 95
        /// conversion; a mode outside the three cases changes nothing.
        /// </summary>
        public void SetFrontAbsorber(AbsorberMode mode, int extendValue, int compressValue)
        {
            switch (mode)
            {
                case AbsorberMode.Comfortable:
                    {
                        FrontAbsorberComfortableSetting.ExtendValue = extendValue;
                        FrontAbsorberComfortableSetting.CompressValue = compressValue;
                        break;
                    }
                case AbsorberMode.Normal:
                    {
                        FrontAbsorberNormalSetting.ExtendValue = extendValue;
                        FrontAbsorberNormalSetting.CompressValue = compressValue;
                        break;
                    }
                case AbsorberMode.Sport:
                    {
                        FrontAbsorberSportSetting.ExtendValue = extendValue;
                        FrontAbsorberSportSetting.CompressValue = compressValue;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Single-value variant keyed on CurrentAbsorberMode rather than an argument; IsExtend
        /// picks which of the two values is written and the other is left alone.
        /// </summary>
        public void SetFrontAbsorber(bool IsExtend, int value)
        {
            switch (CurrentAbsorberMode)
            {
                case AbsorberMode.Comfortable:
                    {
                        if (IsExtend)
                        {
                            FrontAbsorberComfortableSetting.ExtendValue = value;
                        }
                        else
                        {
                            FrontAbsorberComfortableSetting.CompressValue = value;
                        }
                        break;
                    }
                case AbsorberMode.Normal:
                    {
                        if (IsExtend)
                        {
                            FrontAbsorberNormalSetting.ExtendValue = value;
                        }
                        else
                        {
                            FrontAbsorberNormalSetting.CompressValue = value;
                        }
                        break;
                    }
                case AbsorberMode.Sport:
                    {
                        if (IsExtend)
                        {
                            FrontAbsorberSportSetting.ExtendValue = value;
                        }
                        else
                        {
                            FrontAbsorberSportSetting.CompressValue = value;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns the stored object itself, not a copy, so caller edits change the ECU-side
        /// setting; null for a mode outside the three cases.
        /// </summary>
        public AbsorberSetting GetFrontAbsorberSetting(AbsorberMode mode)
        {
            AbsorberSetting result = null;
            switch (mode)
            {
                case AbsorberMode.Comfortable:
                    {
                        result = FrontAbsorberComfortableSetting;
                        break;
                    }
                case AbsorberMode.Normal:
                    {
                        result = FrontAbsorberNormalSetting;
                        break;
                    }
                case AbsorberMode.Sport:
                    {
                        result = FrontAbsorberSportSetting;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Rear counterpart of SetFrontAbsorber, with the same pass-through values and ignored
        /// unknown modes.
        /// </summary>
        public void SetRearAbsorber(AbsorberMode mode, int extendValue, int compressValue)
        {
            switch (mode)
            {
                case AbsorberMode.Comfortable:
                    {
                        RearAbsorberComfortableSetting.ExtendValue = extendValue;
                        RearAbsorberComfortableSetting.CompressValue = compressValue;
                        break;
                    }
                case AbsorberMode.Normal:
                    {
                        RearAbsorberNormalSetting.ExtendValue = extendValue;
                        RearAbsorberNormalSetting.CompressValue = compressValue;
                        break;
                    }
                case AbsorberMode.Sport:
                    {
                        RearAbsorberSportSetting.ExtendValue = extendValue;
                        RearAbsorberSportSetting.CompressValue = compressValue;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Rear counterpart of the single-value front setter, again keyed on CurrentAbsorberMode.
        /// </summary>
        public void SetRearAbsorber(bool IsExtend, int value)
        {
            switch (CurrentAbsorberMode)
            {
                case AbsorberMode.Comfortable:
                    {
                        if (IsExtend)
                        {
                            RearAbsorberComfortableSetting.ExtendValue = value;
                        }
                        else
                        {
                            RearAbsorberComfortableSetting.CompressValue = value;
                        }
                        break;
                    }
                case AbsorberMode.Normal:
                    {
                        if (IsExtend)
                        {
                            RearAbsorberNormalSetting.ExtendValue = value;
                        }
                        else
                        {
                            RearAbsorberNormalSetting.CompressValue = value;
                        }
                        break;
                    }
                case AbsorberMode.Sport:
                    {
                        if (IsExtend)
                        {
                            RearAbsorberSportSetting.ExtendValue = value;
                        }
                        else
                        {
                            RearAbsorberSportSetting.CompressValue = value;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns the stored rear object itself; null for a mode outside the three cases.
        /// </summary>
        public AbsorberSetting GetRearAbsorberSetting(AbsorberMode mode)
        {
            AbsorberSetting result = null;
            switch (mode)
            {
                case AbsorberMode.Comfortable:
                    {
                        result = RearAbsorberComfortableSetting;
                        break;
                    }
                case AbsorberMode.Normal:
                    {
                        result = RearAbsorberNormalSetting;
                        break;
                    }
                case AbsorberMode.Sport:
                    {
                        result = RearAbsorberSportSetting;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return result;
        }


        /// <summary>
        /// Maps v to 95 - v, and applying it twice gives v back: 30 becomes 65 and 65 becomes 30.
        /// The Mode1 setters apply it once on the way in and CopyAbsorberSettingMode1 once on the
        /// way out, so display values return to what the user set; inputs above 95 become negative.
        /// </summary>
        public int ValueOffset95(int value)
        {
            return 95 - value;
        }

        /// <summary>
        /// Converts UI front values into the ECU-side store. ReverseFrontRear sends them to the
        /// rear objects, and ReverseFrontExtendCompress swaps which value lands in extend and which
        /// in compress. UI extend 20 and compress 70 with both flags set store rear extend 25 and
        /// rear compress 75.
        /// </summary>
        public void SetFrontAbsorberMode1(AbsorberMode mode, int extendValue, int compressValue)
        {
            int extendValueOffset = ValueOffset95(extendValue);
            int compressValueOffset = ValueOffset95(compressValue);

            if (ReverseFrontRear == true)
            {
                //这个Setting是设置给ECU的，需要判断是否要做Reverse
                if (ReverseFrontExtendCompress == true)
                {
                    SetRearAbsorber(mode, compressValueOffset, extendValueOffset);
                }
                else
                {
                    SetRearAbsorber(mode, extendValueOffset, compressValueOffset);
                }
            }
            else
            {
                //这个Setting是设置给ECU的，需要判断是否要做Reverse
                if (ReverseFrontExtendCompress == true)
                {
                    SetFrontAbsorber(mode, compressValueOffset, extendValueOffset);
                }
                else
                {
                    SetFrontAbsorber(mode, extendValueOffset, compressValueOffset);
                }
            }
        }

        /// <summary>
        /// Rear counterpart: ReverseFrontRear targets the front objects, and the swap follows
        /// ReverseRearExtendCompress, the flag of the UI side, even when writing into front
        /// storage.
        /// </summary>
        public void SetRearAbsorberMode1(AbsorberMode mode, int extendValue, int compressValue)
        {
            int extendValueOffset = ValueOffset95(extendValue);
            int compressValueOffset = ValueOffset95(compressValue);
            if (ReverseFrontRear == true)
            {
                //这个Setting是设置给ECU的，需要判断是否要做Reverse
                if (ReverseRearExtendCompress == true)
                {
                    SetFrontAbsorber(mode, compressValueOffset, extendValueOffset);
                }
                else
                {
                    SetFrontAbsorber(mode, extendValueOffset, compressValueOffset);
                }
            }
            else
            {
                //这个Setting是设置给ECU的，需要判断是否要做Reverse
                if (ReverseRearExtendCompress == true)
                {
                    SetRearAbsorber(mode, compressValueOffset, extendValueOffset);
                }
                else
                {
                    SetRearAbsorber(mode, extendValueOffset, compressValueOffset);
                }
            }
        }

        /// <summary>
        /// Display copy that uses the shared ReverseExtendCompress flag; each source value passes
        /// through ValueOffset95 before the optional swap, dst is written in place, and a null src
        /// leaves everything unchanged.
        /// </summary>
        public void CopyAbsorberSettingMode1(AbsorberSetting dst, AbsorberSetting src)
        {
            if (src == null)
            {
                return;
            }
            if (dst == null)
            {
                dst = new AbsorberSetting(src.Mode);
            }
            int extendValueOffset = ValueOffset95(src.ExtendValue);
            int compressValueOffset = ValueOffset95(src.CompressValue);
            if (ReverseExtendCompress == true)
            {
                //这个取值是给Apapter显示的，需要判断
                dst.CompressValue = extendValueOffset;
                dst.ExtendValue = compressValueOffset;

            }
            else
            {
                //这个取值是给Apapter显示的，需要判断
                dst.CompressValue = compressValueOffset;
                dst.ExtendValue = extendValueOffset;
            }
        }

        /// <summary>
        /// Same as the two-argument form, but the caller supplies the swap condition; the Mode1
        /// getters pass the flag of the UI side. Source extend 25 and compress 75 with Condition
        /// true write compress 70 and extend 20.
        /// </summary>
        public void CopyAbsorberSettingMode1(AbsorberSetting dst, AbsorberSetting src, bool Condition)
        {
            if (src == null)
            {
                return;
            }
            if (dst == null)
            {
                dst = new AbsorberSetting(src.Mode);
            }
            int extendValueOffset = ValueOffset95(src.ExtendValue);
            int compressValueOffset = ValueOffset95(src.CompressValue);

            //这个取值是给Apapter显示的，需要判断
            if (Condition)
            {
                dst.CompressValue = extendValueOffset;
                dst.ExtendValue = compressValueOffset;

            }
            else
            {
                dst.CompressValue = compressValueOffset;
                dst.ExtendValue = extendValueOffset;
            }
        }

        /// <summary>
        /// Setting shown in the app UI.
        /// </summary>
        public AbsorberSetting GetFrontAbsorberSettingMode1(AbsorberMode mode)
        {
            // Recomputes the front display object from ECU-side storage on every call and returns
            // that shared instance, so a held reference changes on the next call. With
            // ReverseFrontRear the source is the rear storage: rear extend 25 and compress 75 come
            // back as front extend 20 and compress 70. Unknown modes return null without
            // recomputing.
            AbsorberSetting result = null;
            switch (mode)
            {
                case AbsorberMode.Comfortable:
                    {
                        if (ReverseFrontRear == true)
                        {
                            CopyAbsorberSettingMode1(FrontAbsorberComfortableSettingMode1, RearAbsorberComfortableSetting, ReverseFrontExtendCompress);
                        }
                        else
                        {
                            CopyAbsorberSettingMode1(FrontAbsorberComfortableSettingMode1, FrontAbsorberComfortableSetting, ReverseFrontExtendCompress);
                        }
                        result = FrontAbsorberComfortableSettingMode1;
                        break;
                    }
                case AbsorberMode.Normal:
                    {
                        if (ReverseFrontRear == true)
                        {
                            CopyAbsorberSettingMode1(FrontAbsorberNormalSettingMode1, RearAbsorberNormalSetting, ReverseFrontExtendCompress);
                        }
                        else
                        {
                            CopyAbsorberSettingMode1(FrontAbsorberNormalSettingMode1, FrontAbsorberNormalSetting, ReverseFrontExtendCompress);
                        }
                        result = FrontAbsorberNormalSettingMode1;
                        break;
                    }
                case AbsorberMode.Sport:
                    {
                        if (ReverseFrontRear == true)
                        {
                            CopyAbsorberSettingMode1(FrontAbsorberSportSettingMode1, RearAbsorberSportSetting, ReverseFrontExtendCompress);
                        }
                        else
                        {
                            CopyAbsorberSettingMode1(FrontAbsorberSportSettingMode1, FrontAbsorberSportSetting, ReverseFrontExtendCompress);
                        }
                        result = FrontAbsorberSportSettingMode1;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Setting shown in the app UI.
        /// </summary>
        public AbsorberSetting GetRearAbsorberSettingMode1(AbsorberMode mode)
        {
            // Rear counterpart: reads the front storage when ReverseFrontRear is set, swaps by
            // ReverseRearExtendCompress, and returns the shared rear display object.
            AbsorberSetting result = null;
            switch (mode)
            {
                case AbsorberMode.Comfortable:
                    {
                        if (ReverseFrontRear == true)
                        {
                            CopyAbsorberSettingMode1(RearAbsorberComfortableSettingMode1, FrontAbsorberComfortableSetting, ReverseRearExtendCompress);
                        }
                        else
                        {
                            CopyAbsorberSettingMode1(RearAbsorberComfortableSettingMode1, RearAbsorberComfortableSetting, ReverseRearExtendCompress);
                        }
                        result = RearAbsorberComfortableSettingMode1;
                        break;
                    }
                case AbsorberMode.Normal:
                    {
                        if (ReverseFrontRear == true)
                        {
                            CopyAbsorberSettingMode1(RearAbsorberNormalSettingMode1, FrontAbsorberNormalSetting, ReverseRearExtendCompress);
                        }
                        else
                        {
                            CopyAbsorberSettingMode1(RearAbsorberNormalSettingMode1, RearAbsorberNormalSetting, ReverseRearExtendCompress);
                        }
                        result = RearAbsorberNormalSettingMode1;
                        break;
                    }
                case AbsorberMode.Sport:
                    {
                        if (ReverseFrontRear == true)
                        {
                            CopyAbsorberSettingMode1(RearAbsorberSportSettingMode1, FrontAbsorberSportSetting, ReverseRearExtendCompress);
                        }
                        else
                        {
                            CopyAbsorberSettingMode1(RearAbsorberSportSettingMode1, RearAbsorberSportSetting, ReverseRearExtendCompress);
                        }
                        result = RearAbsorberSportSettingMode1;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return result;
        }

        public StateMachineStatus GetEcuSettingCmd(bool IsFront, bool IsExtend)
        {
            // Any mode outside the three cases returns this initial
            // ECU_ABSORBER_COMFORTABLE_FRONT_COMP value.
            StateMachineStatus result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_FRONT_COMP;
            switch (CurrentAbsorberMode)
            {
                case AbsorberMode.Comfortable:
                    {
                        return GetECUCmdModeComfortable(IsFront, IsExtend);
                    }
                case AbsorberMode.Normal:
                    {
                        return GetECUCmdModeNormal(IsFront, IsExtend);
                    }
                case AbsorberMode.Sport:
                    {
                        return GetECUCmdModeSport(IsFront, IsExtend);
                    }
                default:
                    {
                        return result;
                    }
            }
        }

        public StateMachineStatus GetECUCmdModeComfortable(bool IsFront, bool IsExtend)
        {
            StateMachineStatus result;
            // IsReverse takes the swap flag of the UI side being asked about. ReverseFrontRear
            // then swaps the axle in the command and IsReverse swaps extend with compress,
            // matching the storage that SetFront/RearAbsorberMode1 chose for the same flags.
            bool IsReverse = (IsFront && ReverseFrontExtendCompress) || (!IsFront && ReverseRearExtendCompress);
            if (ReverseFrontRear == true)
            {
                //Need Reverse Front/>Rear
                if (IsReverse == true)
                {
                    // Both swaps: IsFront with IsExtend yields ECU_ABSORBER_COMFORTABLE_REAR_COMP.
                    if (IsFront == true)
                    {
                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_REAR_COMP;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_REAR_EXTEND;
                        }

                    }
                    else
                    {

                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_FRONT_COMP;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_FRONT_EXTEND;
                        }
                    }
                }
                else
                {
                    // Axle swap only: IsFront with IsExtend yields
                    // ECU_ABSORBER_COMFORTABLE_REAR_EXTEND.
                    if (IsFront == true)
                    {
                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_REAR_EXTEND;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_REAR_COMP;
                        }

                    }
                    else
                    {
                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_FRONT_EXTEND;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_FRONT_COMP;
                        }
                    }
                }
            }
            else
            {
                // Extend/compress swap only: the axle stays, so IsFront with IsExtend yields
                // ECU_ABSORBER_COMFORTABLE_FRONT_COMP.
                if (IsReverse == true)
                {
                    //Need Reverse ExtendCompress
                    if (IsFront == true)
                    {
                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_FRONT_COMP;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_FRONT_EXTEND;
                        }
                    }
                    else
                    {

                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_REAR_COMP;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_REAR_EXTEND;
                        }
                    }
                }
                else
                {
                    // No swap: the command names exactly the side and direction asked for.
                    if (IsFront == true)
                    {
                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_FRONT_EXTEND;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_FRONT_COMP;
                        }
                    }
                    else
                    {

                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_REAR_EXTEND;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_COMFORTABLE_REAR_COMP;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same decision table as GetECUCmdModeComfortable, producing the NORMAL commands.
        /// </summary>
        public StateMachineStatus GetECUCmdModeNormal(bool IsFront, bool IsExtend)
        {
            StateMachineStatus result;
            bool IsReverse = (IsFront && ReverseFrontExtendCompress) || (!IsFront && ReverseRearExtendCompress);
            if (ReverseFrontRear == true)
            {
                //Need Reverse Front/>Rear
                if (IsReverse == true)
                {
                    if (IsFront == true)
                    {
                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_REAR_COMP;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_REAR_EXTEND;
                        }

                    }
                    else
                    {

                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_FRONT_COMP;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_FRONT_EXTEND;
                        }
                    }
                }
                else
                {
                    if (IsFront == true)
                    {
                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_REAR_EXTEND;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_REAR_COMP;
                        }

                    }
                    else
                    {
                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_FRONT_EXTEND;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_FRONT_COMP;
                        }
                    }
                }
            }
            else
            {
                if (IsReverse == true)
                {
                    //Need Reverse ExtendCompress
                    if (IsFront == true)
                    {
                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_FRONT_COMP;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_FRONT_EXTEND;
                        }
                    }
                    else
                    {

                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_REAR_COMP;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_REAR_EXTEND;
                        }
                    }
                }
                else
                {
                    if (IsFront == true)
                    {
                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_FRONT_EXTEND;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_FRONT_COMP;
                        }
                    }
                    else
                    {

                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_REAR_EXTEND;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_NORMAL_REAR_COMP;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same decision table as GetECUCmdModeComfortable, producing the SPORT commands.
        /// </summary>
        public StateMachineStatus GetECUCmdModeSport(bool IsFront, bool IsExtend)
        {
            StateMachineStatus result;
            bool IsReverse = (IsFront && ReverseFrontExtendCompress) || (!IsFront && ReverseRearExtendCompress);
            if (ReverseFrontRear == true)
            {
                //Need Reverse Front/>Rear
                if (IsReverse == true)
                {
                    if (IsFront == true)
                    {
                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_REAR_COMP;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_REAR_EXTEND;
                        }

                    }
                    else
                    {

                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_FRONT_COMP;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_FRONT_EXTEND;
                        }
                    }
                }
                else
                {
                    if (IsFront == true)
                    {
                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_REAR_EXTEND;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_REAR_COMP;
                        }

                    }
                    else
                    {
                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_FRONT_EXTEND;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_FRONT_COMP;
                        }
                    }
                }
            }
            else
            {
                if (IsReverse == true)
                {
                    //Need Reverse ExtendCompress
                    if (IsFront == true)
                    {
                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_FRONT_COMP;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_FRONT_EXTEND;
                        }
                    }
                    else
                    {

                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_REAR_COMP;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_REAR_EXTEND;
                        }
                    }
                }
                else
                {
                    if (IsFront == true)
                    {
                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_FRONT_EXTEND;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_FRONT_COMP;
                        }
                    }
                    else
                    {

                        if (IsExtend == true)
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_REAR_EXTEND;
                        }
                        else
                        {
                            result = StateMachineStatus.ECU_ABSORBER_SPORT_REAR_COMP;
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Picks the live-data item whose value is shown as front extend, applying the same axle
        /// and extend/compress swaps as the setting paths. ReverseFrontRear false with
        /// ReverseFrontExtendCompress true reads FRONT_ABSORBER_COMP.
        /// </summary>
        public LiveDataItemsSNForMelsaZo ExtendFrontValue
        {
            get
            {
                LiveDataItemsSNForMelsaZo result;
                if (ReverseFrontRear == true)
                {
                    if (ReverseFrontExtendCompress == true)
                    {
                        result = LiveDataItemsSNForMelsaZo.REAR_ABSORBER_COMP;
                    }
                    else
                    {
                        result = LiveDataItemsSNForMelsaZo.REAR_ABSORBER_EXTEND;
                    }
                }
                else
                {
                    if (ReverseFrontExtendCompress == true)
                    {
                        result = LiveDataItemsSNForMelsaZo.FRONT_ABSORBER_COMP;
                    }
                    else
                    {
                        result = LiveDataItemsSNForMelsaZo.FRONT_ABSORBER_EXTEND;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Rear extend display item: ReverseFrontRear moves it to the front items, and
        /// ReverseRearExtendCompress picks COMP over EXTEND.
        /// </summary>
        public LiveDataItemsSNForMelsaZo ExtendRearValue
        {
            get
            {
                LiveDataItemsSNForMelsaZo result;
                if (ReverseFrontRear == true)
                {
                    if (ReverseRearExtendCompress == true)
                    {
                        result = LiveDataItemsSNForMelsaZo.FRONT_ABSORBER_COMP;
                    }
                    else
                    {
                        result = LiveDataItemsSNForMelsaZo.FRONT_ABSORBER_EXTEND;
                    }
                }
                else
                {
                    if (ReverseRearExtendCompress == true)
                    {
                        result = LiveDataItemsSNForMelsaZo.REAR_ABSORBER_COMP;
                    }
                    else
                    {
                        result = LiveDataItemsSNForMelsaZo.REAR_ABSORBER_EXTEND;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Front compress display item, the mirror of ExtendFrontValue: the swap flag turns COMP
        /// into EXTEND.
        /// </summary>
        public LiveDataItemsSNForMelsaZo CompressFrontValue
        {
            get
            {
                LiveDataItemsSNForMelsaZo result;
                if (ReverseFrontRear == true)
                {
                    if (ReverseFrontExtendCompress == true)
                    {
                        result = LiveDataItemsSNForMelsaZo.REAR_ABSORBER_EXTEND;
                    }
                    else
                    {
                        result = LiveDataItemsSNForMelsaZo.REAR_ABSORBER_COMP;
                    }
                }
                else
                {
                    if (ReverseFrontExtendCompress == true)
                    {
                        result = LiveDataItemsSNForMelsaZo.FRONT_ABSORBER_EXTEND;
                    }
                    else
                    {
                        result = LiveDataItemsSNForMelsaZo.FRONT_ABSORBER_COMP;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Rear compress display item, the mirror of ExtendRearValue.
        /// </summary>
        public LiveDataItemsSNForMelsaZo CompressRearValue
        {
            get
            {
                LiveDataItemsSNForMelsaZo result;
                if (ReverseFrontRear == true)
                {
                    if (ReverseRearExtendCompress == true)
                    {
                        result = LiveDataItemsSNForMelsaZo.FRONT_ABSORBER_EXTEND;
                    }
                    else
                    {
                        result = LiveDataItemsSNForMelsaZo.FRONT_ABSORBER_COMP;
                    }
                }
                else
                {
                    if (ReverseRearExtendCompress == true)
                    {
                        result = LiveDataItemsSNForMelsaZo.REAR_ABSORBER_EXTEND;
                    }
                    else
                    {
                        result = LiveDataItemsSNForMelsaZo.REAR_ABSORBER_COMP;
                    }
                }
                return result;
            }
        }

        public bool IsSingleSideFrontOrRear
        {
            get
            {
                int SupportedCount = 0;
                if (IsFrontCompressSupported == AbsorberSupportedStatus.Support)
                {
                    SupportedCount++;
                }
                if (IsFrontExtendSupported == AbsorberSupportedStatus.Support)
                {
                    SupportedCount++;
                }
                if (IsRearCompressSupported == AbsorberSupportedStatus.Support)
                {
                    SupportedCount++;
                }
                if (IsRearExtendSupported == AbsorberSupportedStatus.Support)
                {
                    SupportedCount++;
                }
                // True only for exactly two Support channels that share one axle, a bit total of 3
                // or 12; front compress with rear extend gives false.
                if (SupportedCount != 2)
                {
                    return false;
                }
                if ((IsFrontCompressSupported == AbsorberSupportedStatus.Support && IsFrontExtendSupported == AbsorberSupportedStatus.Support) ||
                    (IsRearCompressSupported == AbsorberSupportedStatus.Support && IsRearExtendSupported == AbsorberSupportedStatus.Support))
                {
                    return true;
                }

                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True when exactly one channel reports Support.
        /// </summary>
        public bool IsSingleAbsorber
        {
            get
            {
                int SupportedCount = 0;
                if (IsFrontCompressSupported == AbsorberSupportedStatus.Support)
                {
                    SupportedCount++;
                }
                if (IsFrontExtendSupported == AbsorberSupportedStatus.Support)
                {
                    SupportedCount++;
                }
                if (IsRearCompressSupported == AbsorberSupportedStatus.Support)
                {
                    SupportedCount++;
                }
                if (IsRearExtendSupported == AbsorberSupportedStatus.Support)
                {
                    SupportedCount++;
                }
                return SupportedCount == 1;
            }
        }

        /// <summary>
        /// Recomputes the reversal flags from channel support and the chosen modes, trying in
        /// order: same-axle pair, split pair, single channel, three channels, anything else. The
        /// setting, command and live-item paths read only these flags, so they follow new statuses
        /// or modes only after this runs.
        /// </summary>
        public void AbsorberReMapping()
        {
            if (IsSingleSideFrontOrRear == true)
            {
                // Same-axle pair: both directions exist, so no extend/compress swap; only the axle
                // is swapped when the chosen side differs. With two channels on one axle, front
                // compress being Support means the pair is the front one.
                ReverseExtendCompress = false;
                ReverseFrontExtendCompress = false;
                ReverseRearExtendCompress = false;
                if (IsFrontCompressSupported == AbsorberSupportedStatus.Support)
                {
                    if (SingleMode == MelsazoSingleAbsorberSidePos.Rear)
                    {
                        ReverseFrontRear = true;
                        return;
                    }
                    else
                    {
                        ReverseFrontRear = false;
                        return;
                    }
                }
                else
                {
                    if (SingleMode == MelsazoSingleAbsorberSidePos.Front)
                    {
                        ReverseFrontRear = true;
                        return;
                    }
                    else
                    {
                        ReverseFrontRear = false;
                        return;
                    }
                }
            }

            // Split pair, one front and one rear channel, since the same-axle case already
            // returned. No axle swap; each side is swapped when its mode does not match its
            // channel: a compress channel with Sport or an extend channel with Comfortable. Front
            // compress with FrontMode Sport sets ReverseFrontExtendCompress.
            if (OriginAbsorberSupportedCount == 2)
            {
                ReverseFrontRear = false;
                if (IsFrontCompressSupported == AbsorberSupportedStatus.Support)
                {
                    if (FrontMode == (MelsazoAbsorberIndividualMode.Sport))
                    {
                        ReverseFrontExtendCompress = true;
                    }
                    else
                    {
                        ReverseFrontExtendCompress = false;
                    }
                }
                else
                {
                    if (FrontMode == (MelsazoAbsorberIndividualMode.Comfortable))
                    {
                        ReverseFrontExtendCompress = true;
                    }
                    else
                    {
                        ReverseFrontExtendCompress = false;
                    }
                }

                if (IsRearCompressSupported == AbsorberSupportedStatus.Support)
                {
                    if (RearMode == (MelsazoAbsorberIndividualMode.Sport))
                    {
                        ReverseRearExtendCompress = true;
                    }
                    else
                    {
                        ReverseRearExtendCompress = false;

                    }
                }
                else
                {
                    if (RearMode == (MelsazoAbsorberIndividualMode.Comfortable))
                    {
                        ReverseRearExtendCompress = true;
                    }
                    else
                    {
                        ReverseRearExtendCompress = false;
                    }
                }
            }
            else if (IsSingleAbsorber == true)
            {

                // One channel: ReverseFrontRear is set when the chosen side differs from the
                // channel's axle, and the chosen side's flag plus ReverseExtendCompress are set
                // when the mode disagrees with the channel, extend pairing with Sport and compress
                // with Comfortable. Modes other than these two leave every flag as it was.
                MelsazoSingleAbsorberSidePos pos = SingleMode;
                MelsazoAbsorberIndividualMode frontMode = FrontMode;
                MelsazoAbsorberIndividualMode rearMode = RearMode;

                // Lone front extend: Front with Sport needs no change; Rear selects the axle swap
                // and swaps only for Comfortable.
                if (IsFrontExtendSupported == AbsorberSupportedStatus.Support)
                {
                    if (pos == MelsazoSingleAbsorberSidePos.Front)
                    {
                        if (frontMode == MelsazoAbsorberIndividualMode.Sport)
                        {
                            //Front + No Reverse           
                            ReverseFrontRear = false;
                            ReverseExtendCompress = false;
                            ReverseFrontExtendCompress = false;
                        }
                        else if (frontMode == MelsazoAbsorberIndividualMode.Comfortable)
                        {
                            //Front + Reverse   
                            ReverseFrontRear = false;
                            ReverseExtendCompress = true;
                            ReverseFrontExtendCompress = true;
                        }
                    }
                    else
                    {
                        if (rearMode == MelsazoAbsorberIndividualMode.Sport)
                        {
                            //Rear + Reverse
                            ReverseFrontRear = true;
                            ReverseExtendCompress = false;
                            ReverseRearExtendCompress = false;
                        }
                        else if (rearMode == MelsazoAbsorberIndividualMode.Comfortable)
                        {
                            //Rear + Reverse    
                            ReverseFrontRear = true;
                            ReverseExtendCompress = true;
                            ReverseRearExtendCompress = true;
                        }
                    }
                }
                else if (IsFrontCompressSupported == AbsorberSupportedStatus.Support)
                {
                    // Lone front compress: Front with Comfortable needs no change, while Sport
                    // swaps extend and compress.
                    if (pos == MelsazoSingleAbsorberSidePos.Front)
                    {
                        if (frontMode == MelsazoAbsorberIndividualMode.Sport)
                        {
                            //Front + Reverse
                            ReverseFrontRear = false;
                            ReverseExtendCompress = true;
                            ReverseFrontExtendCompress = true;
                        }
                        else if (frontMode == MelsazoAbsorberIndividualMode.Comfortable)
                        {
                            //Front + No Reverse    
                            ReverseFrontRear = false;
                            ReverseExtendCompress = false;
                            ReverseFrontExtendCompress = false;
                        }
                    }
                    else
                    {
                        if (rearMode == MelsazoAbsorberIndividualMode.Sport)
                        {
                            //Rear + Reverse
                            ReverseFrontRear = true;
                            ReverseExtendCompress = true;
                            ReverseRearExtendCompress = true;
                        }
                        else if (rearMode == MelsazoAbsorberIndividualMode.Comfortable)
                        {
                            //Rear + No Reverse
                            ReverseFrontRear = true;
                            ReverseExtendCompress = false;
                            ReverseRearExtendCompress = false;
                        }
                    }
                }
                else if (IsRearExtendSupported == AbsorberSupportedStatus.Support)
                {
                    // Lone rear extend chosen as Front: axle swap, plus an extend/compress swap
                    // for Comfortable.
                    if (pos == MelsazoSingleAbsorberSidePos.Front)
                    {
                        if (frontMode == MelsazoAbsorberIndividualMode.Sport)
                        {
                            //Front + Reverse
                            ReverseFrontRear = true;
                            ReverseExtendCompress = false;
                            ReverseFrontExtendCompress = false;
                        }
                        else if (frontMode == MelsazoAbsorberIndividualMode.Comfortable)
                        {
                            //Front + Reverse
                            ReverseFrontRear = true;
                            ReverseExtendCompress = true;
                            ReverseFrontExtendCompress = true;
                        }
                    }
                    else
                    {
                        if (rearMode == MelsazoAbsorberIndividualMode.Sport)
                        {
                            //Rear + No Reverese
                            ReverseFrontRear = false;
                            ReverseExtendCompress = false;
                            ReverseRearExtendCompress = false;
                        }
                        else if (rearMode == MelsazoAbsorberIndividualMode.Comfortable)
                        {
                            //Rear + Reverese
                            ReverseFrontRear = false;
                            ReverseExtendCompress = true;
                            ReverseRearExtendCompress = true;
                        }
                    }
                }
                else if (IsRearCompressSupported == AbsorberSupportedStatus.Support)
                {
                    // Lone rear compress: SingleMode Front with FrontMode Sport sets
                    // ReverseFrontRear, ReverseExtendCompress and ReverseFrontExtendCompress all
                    // to true.
                    if (pos == MelsazoSingleAbsorberSidePos.Front)
                    {
                        if (frontMode == MelsazoAbsorberIndividualMode.Sport)
                        {
                            //Front + Reverse
                            ReverseFrontRear = true;
                            ReverseExtendCompress = true;
                            ReverseFrontExtendCompress = true;
                        }
                        else if (frontMode == MelsazoAbsorberIndividualMode.Comfortable)
                        {
                            //Front + No Reverse
                            ReverseFrontRear = true;
                            ReverseExtendCompress = false;
                            ReverseFrontExtendCompress = false;
                        }
                    }
                    else
                    {
                        if (rearMode == MelsazoAbsorberIndividualMode.Sport)
                        {
                            //Rear + Reverse
                            ReverseFrontRear = false;
                            ReverseExtendCompress = true;
                            ReverseRearExtendCompress = true;
                        }
                        else if (rearMode == MelsazoAbsorberIndividualMode.Comfortable)
                        {
                            //Rear + No Reverse
                            ReverseFrontRear = false;
                            ReverseExtendCompress = false;
                            ReverseRearExtendCompress = false;
                        }
                    }
                }
            }

            else if (OriginAbsorberSupportedCount == 3)
            {
                // Three channels: one axle has both, so no axle swap and no swap for that axle;
                // the other axle's flag is set when its one channel disagrees with its mode. Total
                // 7 is 1+2+4, 7 & 3 is 3, and with res present and RearMode Comfortable
                // ReverseRearExtendCompress becomes true.
                ReverseFrontRear = false;
                int supported = OriginAbsorberSupported;
                MelsazoSingleAbsorberSidePos singlePos = SingleMode;
                MelsazoAbsorberIndividualMode front = FrontMode;
                MelsazoAbsorberIndividualMode rear = RearMode;

                if ((supported & 3) == 3)
                {
                    ReverseFrontExtendCompress = false;
                    if (((supported & res) == res) && rear == MelsazoAbsorberIndividualMode.Comfortable)
                    {
                        ReverseRearExtendCompress = true;
                    }
                    else if (((supported & rcs) == rcs) && rear == MelsazoAbsorberIndividualMode.Sport)
                    {
                        ReverseRearExtendCompress = true;
                    }
                    else
                    {
                        ReverseRearExtendCompress = false;
                    }
                }
                else
                {
                    ReverseRearExtendCompress = false;
                    // Here the rear is complete and the front has one channel, judged the same way
                    // through fes and fcs.
                    if (((supported & fes) == fes) && front == MelsazoAbsorberIndividualMode.Comfortable)
                    {
                        ReverseFrontExtendCompress = true;
                    }
                    else if (((supported & fcs) == fcs) && front == MelsazoAbsorberIndividualMode.Sport)
                    {
                        ReverseFrontExtendCompress = true;
                    }
                    else
                    {
                        ReverseFrontExtendCompress = false;
                    }
                }
            }
            else
            {
                // No channels or all four: every flag is cleared.
                ReverseFrontRear = false;
                ReverseExtendCompress = false;
                ReverseFrontExtendCompress = false;
                ReverseRearExtendCompress = false;
            }
        }

        public void ResetAbsorberMode(string bleName)
        {
            if (AlterexSharePreferencesDatas != null && AlterexSharePreferencesDatas.Count > 0)
            {
                try
                {
                    // Matches the exact, case-sensitive device name. No list, no match, or more
                    // than one match leaves the modes unchanged, because SingleOrDefault throws on
                    // duplicates and the catch discards it; the reversal flags are not recomputed
                    // here.
                    MelsazoSharedPreferencesData ksPreferencesData = AlterexSharePreferencesDatas.Where(o => o.RegisterBleDeviceName != null && o.RegisterBleDeviceName.Equals(bleName)).SingleOrDefault();
                    if (ksPreferencesData != null)
                    {
                        FrontMode = ksPreferencesData.FrontAbsorberIndividualMode;
                        RearMode = ksPreferencesData.RearAbsorberIndividualMode;
                        SingleMode = ksPreferencesData.SingleAbsorberSidePos;
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        public void SetAbsorberMode(MelsazoSingleAbsorberSidePos pos, MelsazoAbsorberIndividualMode front, MelsazoAbsorberIndividualMode rear)
        {
            // Only stores the choices; the reversal flags change when AbsorberReMapping next runs.
            SingleMode = pos;
            FrontMode = front;
            RearMode = rear;
        }
    }
}
