/*
 * Reads 16-bit integers and floats big-endian when built with ByteOrder.BigEndian, and through the
 * base little-endian reads otherwise; all other read types stay little-endian either way.
 */
using System.Buffers.Binary;
using System.IO;

namespace CaldaRel
{
    /// <summary>
    /// Reads numbers in the given byte order.
    /// </summary>
    public class ByteBufferReader : BinaryReader
    {
        private readonly ByteOrder mByteOrder;

        public ByteBufferReader(Stream input, ByteOrder byteOrder) : base(input)
        {
            mByteOrder = byteOrder;
        }

        public override short ReadInt16()
        {
            if (mByteOrder == ByteOrder.BigEndian)
            {
                // At the end of the stream ReadBytes returns fewer bytes, so BinaryPrimitives
                // throws ArgumentOutOfRangeException instead of EndOfStreamException.
                return BinaryPrimitives.ReadInt16BigEndian(ReadBytes(2));
            }
            return base.ReadInt16();
        }

        public override float ReadSingle()
        {
            if (mByteOrder == ByteOrder.BigEndian)
            {
                return BinaryPrimitives.ReadSingleBigEndian(ReadBytes(4));
            }
            return base.ReadSingle();
        }
    }
}
