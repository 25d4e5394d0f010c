namespace QUAVIRIX.PhoneLib.BTPair
{
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// Skips the runtime's stack walk for unmanaged-code permission on each call, so callers of
    /// these wrappers are not checked for that permission.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal sealed class NativeMethods
    {
        [DllImport("BTPairApi.dll", CharSet = CharSet.Auto)]
        internal static extern int GetBTDeviceCount(ushort nProfileID, int bOnlyActive, ref uint pdwPaired);
        [DllImport("BTPairApi.dll", CharSet = CharSet.Auto)]
        internal static extern int GetBTDeviceList(ushort nProfileID, int bOnlyActive, byte[] pPairInfo, ref uint pdwBufSize);
        [DllImport("BTPairApi.dll", CharSet = CharSet.Auto)]
        internal static extern int GetBTDeviceProfileList(ulong btDevice, byte[] pProfileInfo, ref uint pdwBufSize);

        /// <summary>
        /// Prevents a default instance of the NativeMethods class from being created.
        /// </summary>
        private NativeMethods()
        {
        }
    }
}
