namespace SyviTec.Communication.BLE.AndroidBLE
{
    /// <summary>
    /// Callback a client may hand to BLEWrapper.SetLeScanCallback; BLEWrapper keeps it and scans with itself.
    /// </summary>
    public class LeScanCallback
    {
    }
}
