namespace CommonLib.CaldaRel.Data
{
    /// <summary>
    /// 減振器模式; the number is what goes to the device and what its live data reports (0: not known yet)
    /// </summary>
    public enum AbsorberMode
    {
        Unknown = 0,
        Comfortable = 1,
        Normal = 2,
        Sport = 3,

        Comfort = Comfortable,
        comfortable = Comfortable,
        ModeComfortable = Comfortable,
        normal = Normal,
        Regular = Normal,
        ModeNormal = Normal,
        Standard = Normal,
        Sports = Sport,
        sport = Sport,
        ModeSport = Sport,
    }
}
