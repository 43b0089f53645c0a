/*
 * Pairs mutable receive and send identifiers; the constructor takes the receive ID first.
 */
namespace CaldaRel
{
    /// <summary>
    /// 在 ECU 初始化時會使用到
    /// </summary>
    public class CanId
    {
        public CanId(uint recId, uint sendId)
        {
            this.sendId = sendId;
            this.recId = recId;
        }

        public uint sendId;

        public uint recId;
    }
}
