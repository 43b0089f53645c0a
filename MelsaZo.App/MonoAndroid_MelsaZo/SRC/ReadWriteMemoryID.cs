/*
 * One-byte controller addresses, 0x64 to 0x6F, of the absorber settings; VdiCommand casts them to
 * byte after the read code 0x22 or the write code 0x3B.
 */
namespace MonoAndroid_MelsaZo.SRC
{
    /// <summary>
    /// Controller memory addresses of the absorber settings (as BLEWrapper.SetRWMemoryValueForMelsazo reads them back).
    /// </summary>
    public enum ReadWriteMemoryID
    {
        /// <summary>
        /// Each mode takes four addresses in a row: front extend, front compress, rear extend, rear
        /// compress.
        /// </summary>
        ReadWriteMemory_FrontComfortableExtend = 0x64,
        ReadWriteMemory_FrontComfortableCompress = 0x65,
        ReadWriteMemory_RearComfortableExtend = 0x66,
        ReadWriteMemory_RearComfortableCompress = 0x67,
        ReadWriteMemory_FrontNormalExtend = 0x68,
        ReadWriteMemory_FrontNormalCompress = 0x69,
        ReadWriteMemory_RearNormalExtend = 0x6A,
        ReadWriteMemory_RearNormalCompress = 0x6B,
        ReadWriteMemory_FrontSportExtend = 0x6C,
        ReadWriteMemory_FrontSportCompress = 0x6D,
        ReadWriteMemory_RearSportExtend = 0x6E,
        ReadWriteMemory_RearSportCompress = 0x6F
    }
}
