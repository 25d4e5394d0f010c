namespace QUAVIRIX.PhoneLib.Hfp
{
    public enum PhoneBookEntryType
    {
        /// <summary>
        /// The values are distinct powers of two, but the enum has no Flags attribute.
        /// </summary>
        Unknown = 0,
        Mobile = 1,
        Home = 2,
        Work = 4,
    }
}
