namespace CaldaRel
{
    /// <summary>
    /// CAN header setting of CanMessageSet / CanSet (no member is named yet)
    /// </summary>
    public enum Head
    {
    }
}
