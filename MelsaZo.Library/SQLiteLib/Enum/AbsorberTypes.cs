/*
 * Absorber types stored as integers: Comfortable is 0, Standard 1, Sport 2.
 */
using System;
namespace SQLiteLib.Enum
{
    public enum AbsorberTypes
    {
        Comfortable = 0,
        Standard,
        Sport,
    }
}
