namespace CommonLib.CaldaRel.Data
{
    /// <summary>
    /// 減振器位置 of an AbsorberSetting (no member is named yet)
    /// </summary>
    public enum AbsorberPosition
    {
    }
}
