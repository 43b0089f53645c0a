namespace CaldaRel
{
    /// <summary>
    /// Gesture position read from the controller's custom read characteristic (low nibble of the byte).
    /// </summary>
    public enum GesturePos
    {
        NONE = 0,
        疏淡 = NONE,
        浪教 = 1,
        Off = 2
    }
}
