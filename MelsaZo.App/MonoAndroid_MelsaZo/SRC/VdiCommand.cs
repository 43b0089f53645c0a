using System.Collections.Generic;
using System.IO;

using CaldaRel;

namespace MonoAndroid_MelsaZo.SRC
{
    /// <summary>
    /// Commands the app writes to the MelsaZo controller, and the answers BLEWrapper reads
    /// (on the RECV characteristic of the service that BLEWrapper.Setting selected, see LorbefenUuid).
    /// Multi-byte numbers are big-endian.
    /// <para>SETTING service: answer one byte, 0x01 = done (anything else = failed).</para>
    /// <para>  InitCmd 10 4D 5A + the serial number (Device Information 0x2A25, hex digits as bytes);
    /// year 20 00 (2014 and before) / 20 01 (2015 on); 0-100 timing 21 01 on / 21 00 off; 0-400 timing 22 01 / 22 00;
    /// ActValveControlCmd 2F 01 vv; ActAbsorberModeCmd 2F 02 mm (mm = AbsorberMode: 1 comfortable, 2 normal, 3 sport);
    /// DtcSettingCmd 19; ClearDtcCmd 14; eraseMemoryCmd 31 FF.</para>
    /// <para>READ/WRITE MEMORY service (aa = ReadWriteMemoryID): read 22 aa, answer 62 + value as float;
    /// write 3B aa + value as float (address and value repeated for each one written), answer 7B.</para>
    /// <para>INFO service, answer = the value itself: GetVINCmd 09 02 (17 ASCII characters);
    /// GetFuelConsumptionCmd 01 5E (float).</para>
    /// <para>DM ITEM service: GetDMItemMultiBlockIdCmd nn, block 0 answers one byte (number of blocks),
    /// block n answers the supported live-data ids (shorts).</para>
    /// <para>DM service: write the selected live-data ids (shorts, see ECU_LV_ID); the controller then sends
    /// live-data frames on DM_RECV in the layout BleVdiDataUnpacker reads. StopLVCmd FF FF stops them;
    /// StartSpeedTimeCalcCmd FF 01.</para>
    /// <para>DTC service: GetDtcItemMultiBlockIdCmd nn, block 0 answers one byte (number of blocks, FF = not ready),
    /// block n answers DTC bytes. LOG service: GetLogItemMultiBlockIdCmd hh ll, block 0 answers two bytes
    /// (number of blocks), block n answers log bytes.</para>
    /// </summary>
    public static class VdiCommand
    {
        #region Setting
        public static readonly byte[] InitCmd = new byte[] { 0x10, 0x4D, 0x5A };
        public static readonly byte[] SettingMelsazoAbsorberYearBefore2014 = new byte[] { 0x20, 0x00 };
        public static readonly byte[] SettingMelsazoAbsorberYearAfter2015 = new byte[] { 0x20, 0x01 };
        public static readonly byte[] Setting0_100_ON = new byte[] { 0x21, 0x01 };
        public static readonly byte[] Setting0_100_OFF = new byte[] { 0x21, 0x00 };
        public static readonly byte[] Setting0_400_ON = new byte[] { 0x22, 0x01 };
        public static readonly byte[] Setting0_400_OFF = new byte[] { 0x22, 0x00 };
        public static readonly byte[] ActValveControlCmd = new byte[] { 0x2F, 0x01, 0x00 };
        public static readonly byte[] ActAbsorberModeCmd = new byte[] { 0x2F, 0x02, 0x00 };
        public static readonly byte[] DtcSettingCmd = new byte[] { 0x19 };
        public static readonly byte[] ClearDtcCmd = new byte[] { 0x14 };
        public static readonly byte[] eraseMemoryCmd = new byte[] { 0x31, 0xFF };
        #endregion

        #region Read/Write memory
        private const byte READ_MEMORY = 0x22;
        private const byte WRITE_MEMORY = 0x3B;

        public static readonly byte[] ReadMemory_FrontComfortableExtend = new byte[] { READ_MEMORY, (byte)ReadWriteMemoryID.ReadWriteMemory_FrontComfortableExtend };
        public static readonly byte[] ReadMemory_FrontComfortableCompress = new byte[] { READ_MEMORY, (byte)ReadWriteMemoryID.ReadWriteMemory_FrontComfortableCompress };
        public static readonly byte[] ReadMemory_FrontNormalExtend = new byte[] { READ_MEMORY, (byte)ReadWriteMemoryID.ReadWriteMemory_FrontNormalExtend };
        public static readonly byte[] ReadMemory_FrontNormalCompress = new byte[] { READ_MEMORY, (byte)ReadWriteMemoryID.ReadWriteMemory_FrontNormalCompress };
        public static readonly byte[] ReadMemory_FrontSportExtend = new byte[] { READ_MEMORY, (byte)ReadWriteMemoryID.ReadWriteMemory_FrontSportExtend };
        public static readonly byte[] ReadMemory_FrontSportCompress = new byte[] { READ_MEMORY, (byte)ReadWriteMemoryID.ReadWriteMemory_FrontSportCompress };
        public static readonly byte[] ReadMemory_RearComfortableExtend = new byte[] { READ_MEMORY, (byte)ReadWriteMemoryID.ReadWriteMemory_RearComfortableExtend };
        public static readonly byte[] ReadMemory_RearComfortableCompress = new byte[] { READ_MEMORY, (byte)ReadWriteMemoryID.ReadWriteMemory_RearComfortableCompress };
        public static readonly byte[] ReadMemory_RearNormalExtend = new byte[] { READ_MEMORY, (byte)ReadWriteMemoryID.ReadWriteMemory_RearNormalExtend };
        public static readonly byte[] ReadMemory_RearNormalCompress = new byte[] { READ_MEMORY, (byte)ReadWriteMemoryID.ReadWriteMemory_RearNormalCompress };
        public static readonly byte[] ReadMemory_RearSportExtend = new byte[] { READ_MEMORY, (byte)ReadWriteMemoryID.ReadWriteMemory_RearSportExtend };
        public static readonly byte[] ReadMemory_RearSportCompress = new byte[] { READ_MEMORY, (byte)ReadWriteMemoryID.ReadWriteMemory_RearSportCompress };

        /// <summary>
        /// IPE fuel counter address (0xCB), written with 0.
        /// </summary>
        public static readonly byte[] WriteMemory_ClearFuel = new byte[] { WRITE_MEMORY, 0xCB, 0x00, 0x00, 0x00, 0x00 };

        public static byte[] SettingWriteMemoryCommand(LinkedHashMap<int, float> writeMemoryKeyValues)
        {
            using (var writeBytes = new MemoryStream())
            using (var writeWriter = new ByteBufferWriter(writeBytes))
            {
                writeWriter.Write(WRITE_MEMORY);
                foreach (KeyValuePair<int, float> keyValue in writeMemoryKeyValues)
                {
                    writeWriter.Write((byte)keyValue.Key);
                    writeWriter.Write(keyValue.Value);
                }
                writeWriter.Flush();
                return writeBytes.ToArray();
            }
        }
        #endregion

        #region Info
        public static readonly byte[] GetVINCmd = new byte[] { 0x09, 0x02 };
        public static readonly byte[] GetFuelConsumptionCmd = new byte[] { 0x01, 0x5E };
        #endregion

        #region Live data, DTC and log blocks
        public static readonly byte[] GetDMItemMultiBlockIdCmd = new byte[] { 0x00 };
        public static readonly byte[] StopLVCmd = new byte[] { 0xFF, 0xFF };
        public static readonly byte[] StartSpeedTimeCalcCmd = new byte[] { 0xFF, 0x01 };
        public static readonly byte[] GetDtcItemMultiBlockIdCmd = new byte[] { 0x00 };
        public static readonly byte[] GetLogItemMultiBlockIdCmd = new byte[] { 0x00, 0x00 };
        #endregion
    }
}
