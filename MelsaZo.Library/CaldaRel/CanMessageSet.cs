/*
 * Groups a CanType, Head, InsertByte and AddSpase setting with the bs, st and tSubID bytes into
 * one mutable value type. The constructor copies each argument into its same-named field, and
 * default(CanMessageSet) leaves every field zero.
 */
namespace CaldaRel
{
    /// <summary>
    /// 在 ECU 初始化時使用 
    /// </summary>
    public struct CanMessageSet
    {
        public CanMessageSet(CanType canType, Head head, InsertByte insertByte, AddSpase addSpase, byte bs, byte st, byte tSubID) : this()
        {
            this.canType = canType;
            this.head = head;
            this.insertByte = insertByte;
            this.addSpase = addSpase;
            this.bs = bs;
            this.st = st;
            this.tSubID = tSubID;
        }

        public CanType canType;
        public Head head;
        public InsertByte insertByte;
        public AddSpase addSpase;
        public byte bs;
        public byte st;
        public byte tSubID;
    }
}
