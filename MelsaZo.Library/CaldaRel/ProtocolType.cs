namespace CaldaRel
{
    /// <summary>
    /// Which controller service (write and notify characteristics) BLEWrapper.Setting selects.
    /// </summary>
    public enum ProtocolType
    {
        Setting,
        DmItem,
        Dm,
        Info,
        Dtc,
        Log,
        ReadWriteMemory,
        ReadGetsture,
        WriteTestPresent,
        // the names CommunicationModel uses, by the service each step needs
        IsotpOverCan_write = Setting,
        IsotpOverCan_read = Dtc,
        UDS_lvIds = DmItem,
        UDS_write = Dm,
        UDS_read = Info,
        UDS_logger = Log,
        UDS_Flash = ReadWriteMemory
    }
}
