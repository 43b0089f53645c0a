namespace CommonLib.CaldaRel.Data
{
    /// <summary>
    /// IPEM 目前記憶體中的數值
    /// </summary>
    public class IPEReadWriteMemoryValue
    {
        /// <summary>
        /// 日光模式的數值
        /// </summary>
        public int SunModeBrightnessValue;

        /// <summary>
        /// 夜間模式的數值
        /// </summary>
        public int NightModeBrightnessValue;

        /// <summary>
        /// 繼電器型態模式的數值
        /// 
        /// 1：常閉
        /// 2：常開
        /// 3：無
        /// </summary>
        public int ValveNormalOpenCloseMode;

        /// <summary>
        /// 是否讀寫成功
        /// 
        /// 這是為了讓在軟串結構的話，只有走正常的密碼索取工程模式資料的流程時，才正確的給 AutoMode1RPM, AutoMode2RPM, AutoMode3RPM
        /// 而不是每次軟串的訊息接收方法被呼叫，的時候，就把 AutoMode1RPM, AutoMode2RPM, AutoMode3RPM 給否成 0
        /// </summary>
        public bool IsReadWriteOK;

        /// <summary>
        /// 自動模式 1 的 RPM
        /// </summary>
        public int AutoMode1RPM;

        /// <summary>
        /// 自動模式 1 的 刖門的TPS
        /// </summary>
        public float AutoMode1TPS;

        /// <summary>
        /// 自動模式 1 的延遲時間
        /// </summary>
        public int AutoMode1DelayTime;

        /// <summary>
        /// 自動模式 2 的 RPM
        /// </summary>
        public int AutoMode2RPM;

        /// <summary>
        /// 自動模式 2 的 刖門的TPS
        /// </summary>
        public float AutoMode2TPS;

        /// <summary>
        /// 自動模式 2 的延遲時間
        /// </summary>
        public int AutoMode2DelayTime;

        /// <summary>
        /// 自動模式 3 的 RPM
        /// </summary>
        public int AutoMode3RPM;

        /// <summary>
        /// 自動模式 3 的 刖門的TPS
        /// </summary>
        public float AutoMode3TPS;

        /// <summary>
        /// 自動模式 3 的延遲時間
        /// </summary>
        public int AutoMode3DelayTime;

        public void Clear()
        {
            this.SunModeBrightnessValue = 0;
            this.NightModeBrightnessValue = 0;
            this.ValveNormalOpenCloseMode = 0;
            this.IsReadWriteOK = false;
            this.AutoMode1RPM = 0;
            this.AutoMode1TPS = 0;
            this.AutoMode1DelayTime = 0;
            this.AutoMode2RPM = 0;
            this.AutoMode2TPS = 0;
            this.AutoMode2DelayTime = 0;
            this.AutoMode3RPM = 0;
            this.AutoMode3TPS = 0;
            this.AutoMode3DelayTime = 0;
        }
    }
}
