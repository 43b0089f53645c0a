namespace CommonLib.CaldaRel.Melsazo
{
    /// <summary>
    /// 輪胎獨立控制的模式: which side of the absorber is adjusted (Comfortable: the compress side, Sport: the extend side)
    /// </summary>
    public enum MelsazoAbsorberIndividualMode
    {
        Comfortable = 0,
        Sport = 1,

        COMPRESSION = Comfortable,
        CompressSide = Comfortable,
        EXTEND = Sport,
    }
}
