namespace CaldaRel
{
    /// <summary>
    /// sa: Head
    /// ta: Head
    /// fillWord: InsertByte
    /// </summary>
    public struct CanSet
    {
        public CanSet(Head head, InsertByte fillWord) : this()
        {
            this.head = head;
            this.fillWord = fillWord;
        }
        public Head head;

        public InsertByte fillWord;
    }
}
