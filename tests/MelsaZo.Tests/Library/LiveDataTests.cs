/*
 * Loads DM.dat into DmLorbefenDBHelper and hands it to BleVdiDataUnpacker, which decodes live-data
 * frames into float values keyed by data id. The ids are registered with Add and Setting before
 * any Unpack. Each frame starts with a two-byte mask that picks which registered ids follow. Each
 * picked id is followed by a four-byte big-endian float. The helper also supplies the names, units
 * and pattern text per id.
 */
using System;
using System.IO;
using CaldaRel.Data.Unpacker;
using CaldaRel.Database.LorbefenDBHelper;
using Xunit;

namespace MelsaZo.Tests.Library
{
    /// <summary>
    /// L1: DM.dat through DmLorbefenDBHelper, a live-data frame through BleVdiDataUnpacker (MainActivity.DMTest).
    /// </summary>
    public class LiveDataTests
    {
        [Fact]
        public void DecodesTheDMTestFrameWithNamesAndUnits()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "IcmDB", "DM.dat");
            DmLorbefenDBHelper dm = new DmLorbefenDBHelper(File.OpenRead(path), path);
            BleVdiDataUnpacker unpacker = new BleVdiDataUnpacker(dm);
            // Four ids of two big-endian bytes each: 0x0001, 0x0002, 0x0073 and 0x0087, the same
            // keys Values is read with below.
            byte[] ids = { 0x00, 0x01, 0x00, 0x02, 0x00, 0x73, 0x00, 0x87 };
            unpacker.Add(ids);
            unpacker.Setting(ids);

            // Mask 0x000F sets bit 0 to bit 3, one per registered id in order. Then 0x42A00000 is
            // 80, 0x453B8000 is 3000, 0x40800000 is 4 and 0x40000000 is 2.
            unpacker.Unpack(new byte[] { 0x00, 0x0F, 0x42, 0xA0, 0x00, 0x00, 0x45, 0x3B, 0x80, 0x00, 0x40, 0x80, 0x00, 0x00, 0x40, 0x00, 0x00, 0x00 });

            Assert.Equal(80f, unpacker.Values[1]);
            Assert.Equal(3000f, unpacker.Values[2]);
            Assert.Equal(4f, unpacker.Values[0x73]);
            Assert.Equal(2f, unpacker.Values[0x87]);
            Assert.Equal(("Front Compress", "step"), (dm.DmValues[1].Name, dm.DmValues[1].Unit));
            Assert.Equal("Front Compress Supported", dm.DmValues[2].Name);
            Assert.Equal("Gear Position", dm.DmValues[0x73].Name);
            Assert.Equal("High", dm.DmValues[0x87].PatternDisplay[2]);

            // the mask says which of the set ids follow: here the 2nd and the 4th
            unpacker.Unpack(new byte[] { 0x00, 0x0A, 0x45, 0x3C, 0x00, 0x00, 0x3F, 0x80, 0x00, 0x00 });

            // Mask 0x000A sets bits 1 and 3. Then 0x453C0000 is 3008 for id 2 and 0x3F800000 is 1
            // for id 0x87.
            Assert.Equal(3008f, unpacker.Values[2]);
            Assert.Equal(1f, unpacker.Values[0x87]);
            // Id 1 was not in the mask, so it keeps the 80 from the earlier frame instead of being
            // cleared.
            Assert.Equal(80f, unpacker.Values[1]);
        }
    }
}
