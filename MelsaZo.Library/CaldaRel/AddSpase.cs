namespace CaldaRel
{
    /// <summary>
    /// CAN padding setting of CanMessageSet (no member is named yet)
    /// </summary>
    public enum AddSpase
    {
    }
}
