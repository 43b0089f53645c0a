namespace CommonLib.CaldaRel.Melsazo
{
    /// <summary>
    /// 開發派需要保存在 SharedPreferences 的資料類別
    /// </summary>
    public class MelsazoSharedPreferencesData
    {
        public MelsazoSharedPreferencesData()
        {
            this.InitDatas();
        }

        /// <summary>
        /// 初始化各個變數的值
        /// </summary>
        protected void InitDatas()
        {
            this.AbsorberManufactureYear = MelsazoAbsorberManufactureYear.After2015;
            this.SingleAbsorberSidePos = MelsazoSingleAbsorberSidePos.FrontSide;
            this.FrontAbsorberIndividualMode = MelsazoAbsorberIndividualMode.CompressSide;
            this.RearAbsorberIndividualMode = MelsazoAbsorberIndividualMode.CompressSide;
            this.RegisterVehicle = tw.com.icm.melsazo.enums.MelsazoVehicleType.None;
            this.RegisterBleDeviceName = string.Empty;
            this.RegisterDateStr = string.Empty;
        }

        /// <summary>
        /// 5066A 減震器製造年份
        /// </summary>
        public MelsazoAbsorberManufactureYear AbsorberManufactureYear { get; set; }

        /// <summary>
        /// 5066A 減震器的拉/壓側位置 (前側 or 後側)
        /// </summary>
        public MelsazoSingleAbsorberSidePos SingleAbsorberSidePos { get; set; }

        /// <summary>
        /// 5066A 減震器的輪胎位置為前輪時，各個輪胎是否為獨立控制的模式
        /// </summary>
        public MelsazoAbsorberIndividualMode FrontAbsorberIndividualMode { get; set; }

        /// <summary>
        /// 5066A 減震器的輪胎位置為後輪時，各個輪胎是否為獨立控制的模式
        /// </summary>
        public MelsazoAbsorberIndividualMode RearAbsorberIndividualMode { get; set; }

        /// <summary>
        /// 已註冊過的 MELSAZO 設備的車輛型態類別
        /// </summary>
        public tw.com.icm.melsazo.enums.MelsazoVehicleType RegisterVehicle { get; set; }

        /// <summary>
        /// 已註冊過的藍牙設備名稱
        /// </summary>
        public string RegisterBleDeviceName { get; set; }

        /// <summary>
        /// 已註冊過的註冊日期字串
        /// </summary>
        public string RegisterDateStr { get; set; }

        public string RegisterMacAddress { get; set; }
    }
}
