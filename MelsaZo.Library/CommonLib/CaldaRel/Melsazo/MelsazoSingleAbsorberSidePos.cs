namespace CommonLib.CaldaRel.Melsazo
{
    /// <summary>
    /// 5066A 減震器的拉/壓側位置 (前側 or 後側)
    /// </summary>
    public enum MelsazoSingleAbsorberSidePos
    {
        Front = 0,
        Rear = 1,

        FrontSide = Front,
    }
}
