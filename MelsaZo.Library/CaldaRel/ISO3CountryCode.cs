namespace CaldaRel
{
    /// <summary>
    /// ISO 3166-1 alpha-3 codes of the languages the databases have tables for.
    /// </summary>
    public enum ISO3CountryCode
    {
        TWN,
        CHN,
    }
}
