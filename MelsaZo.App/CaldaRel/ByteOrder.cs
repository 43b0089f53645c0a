/*
 * The two byte orders ByteBufferReader can read shorts and floats in.
 */
namespace CaldaRel
{
    public enum ByteOrder
    {
        BigEndian,
        LittleEndian
    }
}
