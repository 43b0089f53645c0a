namespace CommonLib.CaldaRel.Data
{
    /// <summary>
    /// Whether the controller supports an absorber part; the live data reports 1 (supported) or 0 (unsupported).
    /// </summary>
    public enum AbsorberSupportedStatus
    {
        NotSet = -1,
        未设定 = NotSet,
        NULL = NotSet,
        Unsupport = 0,
        Supported = 1,
        Support = Supported,
        SupportedStatus_SUPPORTED = Supported
    }
}
