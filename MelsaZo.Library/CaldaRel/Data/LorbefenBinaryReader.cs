using System.Buffers.Binary;
using System.IO;

namespace CaldaRel.Data
{
    /// <summary>
    /// Reads the big-endian values of a frame from the device.
    /// </summary>
    public class LorbefenBinaryReader : BinaryReader
    {
        public LorbefenBinaryReader(byte[] datas) : base(new MemoryStream(datas))
        {
        }

        public override ushort ReadUInt16()
        {
            return BinaryPrimitives.ReadUInt16BigEndian(ReadBytes(2));
        }

        public override float ReadSingle()
        {
            return BinaryPrimitives.ReadSingleBigEndian(ReadBytes(4));
        }
    }
}
