/*
 * Table row recording a user's absorber type, keyed by an ID that SQLite assigns on insert.
 */
using SQLite;
using SQLiteLib.Enum;


namespace Mono_ios_Melsazo.SRC.Models
{
    public class User
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public AbsorberTypes AbsorberType { get; set; }

        public User()
        {
        }
    }
}
