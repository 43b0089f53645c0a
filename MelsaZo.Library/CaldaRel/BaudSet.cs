namespace CaldaRel
{
    /// <summary>
    /// 在 ECU 初始化時及 KWP2000 會使用到
    /// </summary>
    public struct BaudSet
    {
        public BaudSet(uint baudRate, bool autoBaudOn) : this()
        {
            this.baudRate = baudRate;
            this.autoBaudOn = autoBaudOn;
        }

        /// <summary>
        /// baud rate would be set after auto detecting baud rate if autoBaudOn = true
        /// </summary>
        public uint baudRate;

        public bool autoBaudOn;
    }
}
