/*
 * Table row holding one absorber type with front and rear compression and extension settings;
 * SQLite assigns its ID on insert.
 */
using SQLite;
using SQLiteLib.Enum;

namespace Mono_ios_Melsazo.SRC.Models
{
    public class Absorber
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public AbsorberTypes AbsorberType { get; set; }
        public int FrontCompress { get; set; }
        public int FrontExtend { get; set; }
        public int RearCompress { get; set; }
        public int RearExtend { get; set; }

        public Absorber()
        {
        }
    }
}
