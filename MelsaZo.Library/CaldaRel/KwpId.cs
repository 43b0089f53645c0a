namespace CaldaRel
{
    /// <summary>
    /// ECU 通訊設置為 kwp 時的 ID 設置 (KCIdset overlays it with CanId)
    /// </summary>
    public class KwpId
    {
    }
}
