namespace CaldaRel
{
    /// <summary>
    /// CAN frame type setting of CanMessageSet (no member is named yet)
    /// </summary>
    public enum CanType
    {
    }
}
