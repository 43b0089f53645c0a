/*
 * Reads VIN.dat through VinLorbefenDBHelper and looks up area and manufacturer from the WMI that
 * VINDecoder takes from a VIN string.
 */
using System;
using System.IO;
using CaldaRel.Data;
using CaldaRel.Database.LorbefenDBHelper;
using Xunit;

namespace MelsaZo.Tests.Library
{
    /// <summary>
    /// L2: VINDecoder and VIN.dat through VinLorbefenDBHelper (MainActivity.VINTest).
    /// </summary>
    public class VinTests
    {
        [Fact]
        public void GivesAreaAndManufacturerOfTheVINTestVins()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "IcmDB", "VIN.dat");
            VinLorbefenDBHelper vin = new VinLorbefenDBHelper(File.OpenRead(path), path);
            // One decoder is reused: Setting below replaces its VIN, and the lookups read the new
            // WMI.
            VINDecoder decoder = new VINDecoder("KMHGC41E79U028838");

            // Area and manufacturer come from two separate lookups on the same WMI key.
            Assert.Equal("South Korea", vin.GetArea(decoder.VIN.WMI));
            Assert.Equal("Hyundai", vin.GetManufacture(decoder.VIN.WMI));

            decoder.Setting("W0LPD8EDXG8034955");

            Assert.Equal("Germany", vin.GetArea(decoder.VIN.WMI));
            Assert.Equal("Opel", vin.GetManufacture(decoder.VIN.WMI));
        }
    }
}
