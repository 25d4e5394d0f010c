namespace QUAVIRIX.PhoneLib.Hfp
{
    public enum PhoneCapSupport
    {
        /// <summary>
        /// Unknown is 2, so default(PhoneCapSupport) is NotSupported rather than Unknown.
        /// </summary>
        Unknown = 2,
        NotSupported = 0,
        Supported = 1,
    }
}
