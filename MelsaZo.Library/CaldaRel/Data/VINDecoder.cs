namespace CaldaRel.Data
{
    /// <summary>
    /// Splits a 17 character VIN into its parts.
    /// </summary>
    public class VINDecoder
    {
        public VIN VIN { get; } = new VIN();

        public VINDecoder(string vin)
        {
            Setting(vin);
        }

        public void Setting(string vin)
        {
            VIN.WMI = vin.Substring(0, 3);
            VIN.VDS = vin.Substring(3, 6);
            VIN.VIS = vin.Substring(9);
        }
    }
}
