/*
 * Runs DTC frames through DtcDataUnpacker and three layout subclasses, each reading DTC.dat from
 * the test output folder. A shared helper empties an unpacker, unpacks one frame and returns the
 * display codes in order. One test checks the name and number lookups. The other shows that each
 * layout cuts its frame into codes differently.
 */
using System;
using System.IO;
using System.Linq;
using CaldaRel.Data.Unpacker;
using CommonLib.CaldaRel.Data.Unpacker;
using Xunit;

namespace MelsaZo.Tests.Library
{
    /// <summary>
    /// L3: DTC frames through DtcDataUnpacker and its layouts, records from DTC.dat (MainActivity.DTCTest).
    /// </summary>
    public class DtcTests
    {
        /// <summary>
        /// The data file must be copied under IcmDB next to the test assembly, or every test here
        /// fails on open.
        /// </summary>
        private static readonly string DbPath = Path.Combine(AppContext.BaseDirectory, "IcmDB", "DTC.dat");

        private static string[] Codes(DtcDataUnpacker unpacker, params byte[] frame)
        {
            // The same unpacker is reused across calls, so Clear stops codes from an earlier frame
            // showing up in the next result.
            unpacker.Clear();
            unpacker.Unpack(frame);
            return unpacker.Values.Select(o => o.DtcCodeForDisplay).ToArray();
        }

        [Fact]
        public void GivesTheDTCTestRecords()
        {
            // The base unpacker takes an open stream plus the path, while the layout subclasses
            // below take only the path.
            DtcDataUnpacker unpacker = new DtcDataUnpacker(File.OpenRead(DbPath), DbPath);

            // Read as two-byte big-endian codes: 0x0001, 0x0300 and 0x0005 become P0001, P0300 and
            // P0005, and 0x0300 is also the key into ValuesMap.
            Assert.Equal(new[] { "P0001", "P0300", "P0005" }, Codes(unpacker, 0x00, 0x01, 0x03, 0x00, 0x00, 0x05));
            Assert.Equal("Random/Multiple Cylinder Misfire Detected", unpacker.ValuesMap[0x0300].DtcName);
            Assert.Equal(0x0300, unpacker.ValuesMap[0x0300].DtcHexNumber);
            // A frame holding only a zero code gives the single entry "No DTC" rather than
            // "P0000".
            Assert.Equal(new[] { "No DTC" }, Codes(unpacker, 0x00, 0x00));
        }

        [Fact]
        public void EachLayoutReadsItsOwnFrame()
        {
            // Custom reads four bytes per code with the code in the last two (0x0563). Keihin
            // reads three bytes with the code first (0x0300, 0x0112). U69 reads four bytes with
            // the code first (0x0500, 0x0103).
            Assert.Equal(new[] { "P0563" }, Codes(new CustomDtcDataUnpacker(DbPath), 0x00, 0x00, 0x05, 0x63));
            Assert.Equal(new[] { "P0300", "P0112" }, Codes(new KeihinDtcDataUnpacker(DbPath), 0x03, 0x00, 0x01, 0x01, 0x12, 0x02));
            Assert.Equal(new[] { "P0500", "P0103" }, Codes(new U69DtcDataUnpacker(DbPath), 0x05, 0x00, 0x00, 0x08, 0x01, 0x03, 0x00, 0x00));
        }
    }
}
