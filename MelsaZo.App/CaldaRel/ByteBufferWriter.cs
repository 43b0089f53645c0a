/*
 * Writes shorts and floats big-endian by encoding each into a new array and writing those bytes;
 * other types, such as single bytes, are written as BinaryWriter writes them.
 */
using System.Buffers.Binary;
using System.IO;

namespace CaldaRel
{
    /// <summary>
    /// Writes numbers big-endian, as the controller reads them.
    /// </summary>
    public class ByteBufferWriter : BinaryWriter
    {
        public ByteBufferWriter(Stream output) : base(output)
        {
        }

        public override void Write(short value)
        {
            byte[] bytes = new byte[2];
            BinaryPrimitives.WriteInt16BigEndian(bytes, value);
            Write(bytes);
        }

        public override void Write(float value)
        {
            byte[] bytes = new byte[4];
            BinaryPrimitives.WriteSingleBigEndian(bytes, value);
            Write(bytes);
        }
    }
}
