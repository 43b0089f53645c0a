namespace CaldaRel.Data
{
    /// <summary>
    /// The parts of a vehicle identification number.
    /// </summary>
    public class VIN
    {
        /// <summary>
        /// World manufacturer identifier, characters 1-3
        /// </summary>
        public string WMI;

        /// <summary>
        /// Vehicle descriptor section, characters 4-9
        /// </summary>
        public string VDS;

        /// <summary>
        /// Vehicle identifier section, characters 10-17
        /// </summary>
        public string VIS;
    }
}
