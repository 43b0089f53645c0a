using System.Runtime.InteropServices;

namespace CaldaRel
{
    /// <summary>
    /// ECU 通訊設置時的 ID 設置
    /// bus 為 can 時使用 CanId
    /// bus 為  kwp 時使用 KwpId
    /// </summary>
    [StructLayout(LayoutKind.Explicit)] //C++ union
    public struct KCIdset
    {
        /// <summary>
        /// ECU 通訊設置時為 kwp 時的 ID 設置
        /// </summary>
        [FieldOffset(0)]
        public readonly KwpId KwpId;

        /// <summary>
        /// ECU 通訊設置時為 can 時的 ID 設置
        /// </summary>
        [FieldOffset(0)]
        public readonly CanId CanId;

        public KCIdset(KwpId kwpId)
        {
            this.CanId = null;
            this.KwpId = kwpId;
        }

        public KCIdset(CanId canId)
        {
            this.KwpId = null;
            this.CanId = canId;
        }
    }
}
