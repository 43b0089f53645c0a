namespace CaldaRel
{
    /// <summary>
    /// Which controller service (write and notify characteristics) BLEWrapper.Setting selects.
    /// </summary>
    public enum ProtocolType
    {
        Setting,
        Dm,
        DmItem,
        Info,
        Dtc,
        Log,
        ReadWriteMemory,
        ReadGetsture,
        WriteTestPresent,
        IsotpOverCan_write,
        IsotpOverCan_read,
        UDS_lvIds,
        UDS_write,
        UDS_read,
        UDS_logger,
        UDS_Flash
    }
}
