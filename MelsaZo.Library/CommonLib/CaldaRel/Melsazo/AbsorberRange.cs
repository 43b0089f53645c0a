/*
 * Read-only pair of integer bounds; the constructor takes Min first and stores both as given,
 * without ordering them.
 */
namespace CommonLib.CaldaRel.Melsazo
{
    /// <summary>
    /// 只是用來紀錄減震器數值範圍的 class
    /// </summary>
    public class AbsorberRange
    {
        public AbsorberRange(int Min, int Max)
        {
            this.Min = Min;
            this.Max = Max;
        }

        public int Min { get; }

        public int Max { get; }
    }
}
