namespace CaldaRel
{
    /// <summary>
    /// 紀錄副廠 ECU 的名稱及判斷 ID byte array 字串 (in hex) 
    /// </summary>
    public struct Ecu
    {
        public Ecu(string name, string id)
        {
            this.name = name;
            this.id = id;
        }
        public string name;

        public string id;
    }
}
