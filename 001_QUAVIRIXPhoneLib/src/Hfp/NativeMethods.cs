namespace QUAVIRIX.PhoneLib.Hfp
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    [SuppressUnmanagedCodeSecurity]
    internal sealed class NativeMethods
    {
        #region enum declarations

        /// <summary>
        /// Explicit values; keep them unchanged.
        /// </summary>
        internal enum PhoneType
        {
            Bluetooth = 1,
            GsmModule = 2
        }

        #endregion

        #region structure declarations

        /// <summary>
        /// Returned by value through an out parameter, so field order and count must match the
        /// native layout, which C# structs keep sequential by default.
        /// </summary>
        internal struct HfpPhoneCaps
        {
            public PhoneCapSupport eThreewayCallSupport;
            public PhoneCapSupport eCallsetupSupport;
            public PhoneCapSupport eATPBSupport;
            public PhoneCapSupport eSMSReadSupport;
            public PhoneCapSupport eSMSReceiveNotify;
            public PhoneCapSupport eSMSSendSupport;
            public PhoneCapSupport eSyncMLSupport;
            public PhoneCapSupport eInBandRingingSupport;
        }

        #endregion

        [DllImport("HFPApi.dll", CharSet = CharSet.Auto)]
        internal static extern int HFPFindPhoneBookEntry(IntPtr hPhone, string pwzNumber, out int pdwIndex, out uint pdwLocType);

        [DllImport("HFPApi.dll", CharSet = CharSet.Auto)]
        internal static extern int HFPGetPhoneBookName(IntPtr hPhone, uint dwIndex,
            [MarshalAs(UnmanagedType.LPWStr)] string pName, uint cchLen);

        [DllImport("HFPApi.dll", CharSet = CharSet.Auto)]
        internal static extern int HFPGetPhoneCaps(IntPtr hPhone, out HfpPhoneCaps pPhoneCaps);

        /// <summary>
        /// The handle returned here is the hPhone that the other calls take.
        /// </summary>
        [DllImport("HFPApi.dll", CharSet = CharSet.Auto)]
        internal static extern int HFPGetPhoneHandle(out IntPtr phPhone, uint dwFlags);

        /// <summary>
        /// Prevents a default instance of the NativeMethods class from being created.
        /// </summary>
        private NativeMethods()
        {
        }
    }
}
