namespace CommonLib.CaldaRel.Melsazo
{
    /// <summary>
    /// 5066A 減震器製造年份 (NO: the vehicle has no year setting)
    /// </summary>
    public enum MelsazoAbsorberManufactureYear
    {
        NO = 0,
        BEFORE_2014 = 1,
        FROM_2015_ON = 2,
        YEAR_WITH_REVERSE_ADJUSTMENT_KNOB = 3,

        YEAR2014_BEFORE = BEFORE_2014,
        YEAR2015_AFTER = FROM_2015_ON,
        After2015 = FROM_2015_ON,
    }
}
