namespace CaldaRel
{
    /// <summary>
    /// 在 ECU 初始化時會使用到
    /// </summary>
    public struct FlowControl
    {
        public FlowControl(byte flt, byte bs, byte st) : this()
        {
            this.flt = flt;
            this.bs = bs;
            this.st = st;
        }
        /// <summary>
        /// Flow control TYPE
        /// 00=CTS, 01=Wait, 02=OverFlow (送給 ECU 時只支援 00, 01。 02 是給 ECU 送給 LORBEFEN 時的 FC TYPE)
        /// </summary>
        public byte flt;

        /// <summary>
        /// BLOCK SIZE(0~255), 若為0, 表示直到接收完成
        /// </summary>
        public byte bs;

        /// <summary>
        /// SEPARATION TIME MIN - ST field
        /// </summary>
        public byte st;
    }
}
