namespace CaldaRel
{
    /// <summary>
    /// CAN fill byte setting of CanMessageSet / CanSet (no member is named yet)
    /// </summary>
    public enum InsertByte
    {
    }
}
