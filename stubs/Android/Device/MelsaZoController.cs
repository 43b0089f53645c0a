// Stand-in for the MelsaZo controller hardware (not the real thing): a simulated BLE peripheral speaking the protocol
// the app's own code defines (VdiCommand, LorbefenUuid, ReadWriteMemoryID, ECU_LV_ID, BleVdiDataUnpacker's frame).
// It keeps its memory (twelve absorber settings, current mode, supported sides, year setting) in a file in the
// phone's data folder, starting from one fixed factory state, and answers every command from that memory.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Bluetooth;

namespace MelsaZo.Device
{
    public class MelsaZoController : SimPeripheral
    {
        private const GattProperty Writable = GattProperty.Write | GattProperty.WriteNoResponse;
        // memory address of the first absorber setting; per mode (comfortable, normal, sport) come
        // front extend, front compress, rear extend, rear compress (ReadWriteMemoryID 0x64 - 0x6F)
        private const int FirstSetting = 0x64;
        private const int LiveDataPeriodMs = 200;

        private readonly object mLock = new object();
        private readonly string mFile;
        private readonly string mSerial;
        private float[] mSettings;
        private int mMode;
        // front compress, front extend, rear compress, rear extend
        private bool[] mSupported;
        private int mYear;
        private List<int> mSelectedIds;

        public MelsaZoController(string name, string address, string dataDir) : base(name, address)
        {
            mSerial = "4D5A0000" + address.Replace(":", "");
            mFile = Path.Combine(dataDir, "controller_" + address.Replace(":", "") + ".txt");
            for (int service = 0xFF10; service <= 0xFF70; service += 0x10)
            {
                AddCharacteristic(Uuid(service), Uuid(service + 1), Writable);
                AddCharacteristic(Uuid(service), Uuid(service + 2), GattProperty.Notify);
            }
            AddCharacteristic(Uuid(0xFF80), Uuid(0xFF81), Writable);
            foreach (int info in new[] { 0x2A25, 0x2A26, 0x2A28 })
            {
                AddCharacteristic(StandardUuid(0x180A), StandardUuid(info), GattProperty.Read);
            }
            Load();
            Thread liveData = new Thread(SendLiveData);
            liveData.Name = "LiveData:" + name;
            liveData.IsBackground = true;
            liveData.Start();
        }

        private static string Uuid(int number)
        {
            return number.ToString("x8") + "-4c42-4d5a-8000-00805f9b34fb";
        }

        private static string StandardUuid(int number)
        {
            return number.ToString("x8") + "-0000-1000-8000-00805f9b34fb";
        }

        protected override byte[] OnRead(string characteristicUuid)
        {
            switch (characteristicUuid.Substring(4, 4).ToUpperInvariant())
            {
                case "2A25":
                    return Encoding.ASCII.GetBytes(mSerial);
                case "2A26":
                    // BLEWrapper takes a three-character firmware revision numbered under 20 for a MelsaZo
                    return Encoding.ASCII.GetBytes("M12");
                case "2A28":
                    return Encoding.ASCII.GetBytes("1.0");
                default:
                    return new byte[0];
            }
        }

        protected override void OnWrite(string characteristicUuid, byte[] value)
        {
            int characteristic = Convert.ToInt32(characteristicUuid.Substring(0, 8), 16);
            byte[] answer = null;
            lock (mLock)
            {
                switch (characteristic)
                {
                    case 0xFF11:
                        answer = new byte[] { (byte)(Setting(value) ? 1 : 0) };
                        break;
                    case 0xFF21:
                        answer = LiveDataIdBlock(value);
                        break;
                    case 0xFF31:
                        SelectLiveData(value);
                        break;
                    case 0xFF71:
                        answer = Memory(value);
                        break;
                }
            }
            if (answer != null)
            {
                Notify(Uuid(characteristic + 1), answer);
            }
            if (characteristic == 0xFF31)
            {
                SendFrame();
            }
        }

        /// <summary>SETTING service: init (10 4D 5A + serial), year (20 yy), absorber mode (2F 02 mm), erase (31 FF).</summary>
        private bool Setting(byte[] cmd)
        {
            bool done = false;
            if (cmd.Length > 3 && cmd[0] == 0x10 && cmd[1] == 0x4D && cmd[2] == 0x5A)
            {
                return cmd.Skip(3).SequenceEqual(Convert.FromHexString(mSerial));
            }
            if (cmd.Length == 2 && cmd[0] == 0x20 && cmd[1] <= 1)
            {
                mYear = cmd[1];
                done = true;
            }
            else if (cmd.Length == 3 && cmd[0] == 0x2F && cmd[1] == 0x02 && cmd[2] >= 1 && cmd[2] <= 3)
            {
                mMode = cmd[2];
                done = true;
            }
            else if (cmd.Length == 2 && cmd[0] == 0x31 && cmd[1] == 0xFF)
            {
                Factory();
                done = true;
            }
            if (done)
            {
                Save();
            }
            return done;
        }

        /// <summary>READ/WRITE MEMORY service: 22 aa answers 62 + float; 3B (aa + float)... answers 7B (7F for an unknown address).</summary>
        private byte[] Memory(byte[] cmd)
        {
            if (cmd.Length == 2 && cmd[0] == 0x22 && IsSetting(cmd[1]))
            {
                return new byte[] { 0x62 }.Concat(Float(mSettings[cmd[1] - FirstSetting])).ToArray();
            }
            if (cmd.Length > 1 && cmd[0] == 0x3B && (cmd.Length - 1) % 5 == 0)
            {
                for (int i = 1; i < cmd.Length; i += 5)
                {
                    if (!IsSetting(cmd[i]))
                    {
                        return new byte[] { 0x7F };
                    }
                }
                for (int i = 1; i < cmd.Length; i += 5)
                {
                    mSettings[cmd[i] - FirstSetting] = BinaryPrimitives.ReadSingleBigEndian(cmd.AsSpan(i + 1, 4));
                }
                Save();
                return new byte[] { 0x7B };
            }
            return null;
        }

        private static bool IsSetting(byte address)
        {
            return address >= FirstSetting && address < FirstSetting + 12;
        }

        /// <summary>DM ITEM service: block 0 answers the number of blocks (1), block 1 the live-data ids it supports.</summary>
        private static byte[] LiveDataIdBlock(byte[] cmd)
        {
            if (cmd.Length != 1 || cmd[0] > 1)
            {
                return null;
            }
            if (cmd[0] == 0)
            {
                return new byte[] { 1 };
            }
            return Enumerable.Range(1, 9).SelectMany(id => new byte[] { 0, (byte)id }).ToArray();
        }

        /// <summary>DM service: a row of ids (shorts) selects the live data; FF FF stops it; FF 01 leaves it as it is.</summary>
        private void SelectLiveData(byte[] cmd)
        {
            if (cmd.Length == 2 && cmd[0] == 0xFF)
            {
                if (cmd[1] == 0xFF)
                {
                    mSelectedIds = null;
                }
                return;
            }
            mSelectedIds = new List<int>();
            for (int i = 0; i + 1 < cmd.Length; i += 2)
            {
                mSelectedIds.Add((cmd[i] << 8) | cmd[i + 1]);
            }
        }

        private void SendLiveData()
        {
            while (true)
            {
                Thread.Sleep(LiveDataPeriodMs);
                SendFrame();
            }
        }

        /// <summary>One live-data frame on DM_RECV: a 2-byte mask (bit i = the i-th selected id), then a float per set bit.</summary>
        private void SendFrame()
        {
            byte[] frame;
            lock (mLock)
            {
                if (mSelectedIds == null)
                {
                    return;
                }
                int mask = 0;
                List<byte> values = new List<byte>();
                for (int i = 0; i < mSelectedIds.Count && i < 16; i++)
                {
                    float? value = LiveValue(mSelectedIds[i]);
                    if (value != null)
                    {
                        mask |= 1 << i;
                        values.AddRange(Float(value.Value));
                    }
                }
                frame = new byte[] { (byte)(mask >> 8), (byte)mask }.Concat(values).ToArray();
            }
            if (!Notify(Uuid(0xFF32), frame))
            {
                // the phone is gone or no longer listening: the request has ended
                lock (mLock)
                {
                    mSelectedIds = null;
                }
            }
        }

        /// <summary>ECU_LV_ID: 1/3/6/8 the current mode's front compress/extend and rear compress/extend values,
        /// 2/4/7/9 whether that part is supported, 5 the mode.</summary>
        private float? LiveValue(int id)
        {
            int mode = (mMode - 1) * 4;
            switch (id)
            {
                case 1: return mSettings[mode + 1];
                case 2: return mSupported[0] ? 1 : 0;
                case 3: return mSettings[mode];
                case 4: return mSupported[1] ? 1 : 0;
                case 5: return mMode;
                case 6: return mSettings[mode + 3];
                case 7: return mSupported[2] ? 1 : 0;
                case 8: return mSettings[mode + 2];
                case 9: return mSupported[3] ? 1 : 0;
                default: return null;
            }
        }

        private static byte[] Float(float value)
        {
            byte[] bytes = new byte[4];
            BinaryPrimitives.WriteSingleBigEndian(bytes, value);
            return bytes;
        }

        /// <summary>Factory state: normal mode, all four parts supported, year setting 2014 and before;
        /// settings 30-33 (comfortable), 40-43 (normal), 50-53 (sport) for front extend, front compress, rear extend, rear compress.</summary>
        private void Factory()
        {
            mSettings = Enumerable.Range(0, 12).Select(i => (float)(30 + i / 4 * 10 + i % 4)).ToArray();
            mMode = 2;
            mSupported = new[] { true, true, true, true };
            mYear = 0;
        }

        private void Load()
        {
            Factory();
            if (!File.Exists(mFile))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(mFile))
            {
                string[] words = line.Split(' ');
                switch (words[0])
                {
                    case "settings": mSettings = words.Skip(1).Select(float.Parse).ToArray(); break;
                    case "mode": mMode = int.Parse(words[1]); break;
                    case "supported": mSupported = words.Skip(1).Select(w => w == "1").ToArray(); break;
                    case "year": mYear = int.Parse(words[1]); break;
                }
            }
        }

        private void Save()
        {
            File.WriteAllLines(mFile, new[]
            {
                "settings " + string.Join(" ", mSettings),
                "mode " + mMode,
                "supported " + string.Join(" ", mSupported.Select(s => s ? "1" : "0")),
                "year " + mYear
            });
        }
    }
}
