/*
 * Turns a flat byte buffer of fixed 544-byte native pairing records into read-only PairDeviceInfo
 * objects and renders them as text. NativeMethods declares three P/Invoke entry points into
 * BTPairApi.dll. FromBuffer is the only way to create a PairDeviceInfo, since the constructor is
 * private. It walks the buffer with a running byte offset, reads each field through small scratch
 * arrays that every record reuses, and then drops records whose address, profile count and link
 * key are all zero.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Globalization;

using Microsoft.Automotive.Diagnostics;

namespace QUAVIRIX.PhoneLib.BTPair
{
    #region Native Methods

    /// <summary>
    /// Skips the runtime's per-call stack walk for unmanaged code permission; the private
    /// constructor leaves the class as a holder of static externs only.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal sealed class NativeMethods
    {
        private NativeMethods() { }

        /// <summary>
        /// Each import returns an Int32 status and takes the buffer size by ref, so the native side
        /// can both read the caller's capacity and write a value back.
        /// </summary>
        [DllImport("BTPairApi.dll", CharSet = CharSet.Auto)]
        internal static extern Int32 GetBTDeviceCount(UInt16 nProfileID, Int32 bOnlyActive, ref UInt32 pdwPaired);
        [DllImport("BTPairApi.dll", CharSet = CharSet.Auto)]
        internal static extern Int32 GetBTDeviceList(UInt16 nProfileID, Int32 bOnlyActive, Byte[] pPairInfo, ref UInt32 pdwBufSize);
        [DllImport("BTPairApi.dll", CharSet = CharSet.Auto)]
        internal static extern Int32 GetBTDeviceProfileList(UInt64 btDevice, Byte[] pProfileInfo, ref UInt32 pdwBufSize);
    }

    #endregion

    public class PairDeviceInfo
    {
        #region Fields

        /// <summary>
        /// Overwritten by FromBuffer; until then it holds 249 NUL characters, one more than the
        /// name length.
        /// </summary>
        private string m_szDeviceName                  = new string('\0', BTPAIRAPI_DEVICE_NAME_LEN + 1);
        /// <summary>
        /// Each instance gets its own 16-byte array, which FromBuffer fills in place; LinkKey
        /// returns this same array, not a copy.
        /// </summary>
        private byte[] m_arbLinkKey                    = new byte[BTPAIRAPI_LINK_KEY_LEN];

        #endregion
        #region Fields - Needed for complete marshalling of WIN32 struct

        private UInt64   m_btAddr;
        private DateTime m_stPairTime;
        private UInt32   m_dwProfileCount;

        #endregion
        #region Fields - Needed for complete marshalling of WIN32 struct

        static int BTPAIRAPI_DEVICE_NAME_LEN = 248;  // excluding NULL
        static int BTPAIRAPI_LINK_KEY_LEN    = 16;
        /// <summary>
        /// Bytes per record: 8 (address) + 16 (eight UInt16 time fields) + 496 (248 two-byte chars)
        /// + 16 (key) + 8 (count and padding) = 544, the same total FromBuffer adds to j per
        /// record.
        /// </summary>
        internal static int BASESIZE           = 544;

        #endregion

        #region Properties

        public UInt64 BtAddr
        {
            get { return m_btAddr; }
        }

        public DateTime PairTime
        {
            get { return m_stPairTime; }
        }

        public string DeviceName
        {
            get { return m_szDeviceName; }
        }

        public Byte[] LinkKey
        {
            get { return m_arbLinkKey; }
        }

        public UInt32 ProfileCount
        {
            get { return m_dwProfileCount; }
        }

        #endregion

        #region Constructor(s)

        private PairDeviceInfo() { }

        #endregion
        #region Methods

        /// <summary>
        /// A record counts when its address, its profile count or any one of the 16 key bytes is
        /// non-zero; an all-zero record is rejected.
        /// </summary>
        bool IsValid()
        {
            return ((BtAddr != 0) || (ProfileCount != 0) ||
                (LinkKey[0] != 0) ||
                (LinkKey[1] != 0) ||
                (LinkKey[2] != 0) ||
                (LinkKey[3] != 0) ||
                (LinkKey[4] != 0) ||
                (LinkKey[5] != 0) ||
                (LinkKey[6] != 0) ||
                (LinkKey[7] != 0) ||
                (LinkKey[8] != 0) ||
                (LinkKey[9] != 0) ||
                (LinkKey[10] != 0) ||
                (LinkKey[11] != 0) ||
                (LinkKey[12] != 0) ||
                (LinkKey[13] != 0) ||
                (LinkKey[14] != 0) ||
                (LinkKey[15] != 0)) ;
        }

        #endregion

        #region Static Methods

        // (Native) Buffer -> PairDeviceInfo[]
        internal static PairDeviceInfo[] FromBuffer(Byte[] buffer)
        {
            // A null buffer is logged and yields null, not an empty array.
            if (buffer == null)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::PairDeviceInfo: FromBuffer: buffer");
                return null;
            }
            // Compares the exact quotient with the truncated one: 1088 bytes gives 2.0 - 2 = 0 and
            // passes, while 1000 bytes gives about 1.84 - 1 and returns null. An empty buffer
            // passes and produces an empty array.
            if ((buffer.Length / (double)BASESIZE - (Int32)(buffer.Length / BASESIZE)) != 0)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::PairDeviceInfo: FromBuffer: Invalid buffer size. Not a multiple of: " + BASESIZE);
                return null;
            }

            PairDeviceInfo[] device = new PairDeviceInfo[ buffer.Length / BASESIZE ];

            // j is the offset of the current field and grows by exactly BASESIZE per record.
            Int32 j = 0;
            // Buffer.BlockCopy only copies into primitive arrays, so each scalar is read through a
            // scratch array. The name array has 249 slots, but only 248 are ever written, so its
            // last slot stays '\0'.
            UInt64[] uint8 = new UInt64[1];
            UInt16[] uint2 = new UInt16[8];
            char[] ubstrDeviceName = new char[BTPAIRAPI_DEVICE_NAME_LEN + 1];
            UInt32[] uint4 = new UInt32[1];
            for (Int32 i = 0; i < device.Length; i++)
            {
                device[i] = new PairDeviceInfo();

                // The 8 address bytes are read as a UInt64 in machine byte order.
                Buffer.BlockCopy(buffer, j, uint8, 0, 8); device[i].m_btAddr = uint8[0]; j += 8;

                // Sixteen bytes hold eight UInt16 values. Index 2 is skipped, and the others map
                // in order to year, month, day, hour, minute, second and millisecond.
                Buffer.BlockCopy(buffer, j, uint2, 0, sizeof(UInt16)*8);
                try
                {
                    device[i].m_stPairTime = new DateTime(uint2[0], uint2[1], uint2[3], uint2[4], uint2[5], uint2[6], uint2[7]);
                }
                catch (ArgumentOutOfRangeException)
                {   // just to make sure, if stime structure is corrupted
                    // The fallback is the local time at parse, so parsing the same bad record
                    // twice gives two different times.
                    device[i].m_stPairTime = DateTime.Now;
                }
                j += 16;

                // Copies 496 bytes of UTF-16 text. The new string keeps all 249 characters,
                // trailing NULs included, so DeviceName.Length is always 249.
                Buffer.BlockCopy(buffer, j, ubstrDeviceName, 0, sizeof(char)*BTPAIRAPI_DEVICE_NAME_LEN); device[i].m_szDeviceName = new string(ubstrDeviceName); j += sizeof(char) * BTPAIRAPI_DEVICE_NAME_LEN; //BTPAIRAPI_DEVICE_NAME_LEN

                Buffer.BlockCopy(buffer, j, device[i].m_arbLinkKey, 0, sizeof(byte)*BTPAIRAPI_LINK_KEY_LEN); j += sizeof(byte) * BTPAIRAPI_LINK_KEY_LEN ; //BTPAIRAPI_LINK_KEY_LEN

                // The count sits 2 bytes past the key, after padding, and 2 more padding bytes
                // follow, so the step is 8 and the record ends on an 8-byte boundary.
                Buffer.BlockCopy(buffer, j + 2, uint4, 0, 4); device[i].m_dwProfileCount = uint4[0]; j += 8; //align fully on 8bytpe border
            }

            // Counts the valid records first so the result is sized exactly, then copies them over
            // in their original order.
            Int32 nNumValid = 0;
            bool[] valids = new bool[device.Length];
            for (Int32 i = 0; i < device.Length; i++)
            {
                valids[i] = false;
                if (device[i].IsValid())
                {
                    nNumValid++;
                    valids[i] = true;
                }
            }
            PairDeviceInfo[] vdevice = new PairDeviceInfo[nNumValid];
            Int32 nCpy = 0;
            for (Int32 i = 0; i < device.Length; i++)
            {
                if (valids[i])
                {
                    vdevice[nCpy++] = device[i];
                }
            }

            return vdevice;
        }

        #endregion

        #region ToLine-/LongString Member Methods

        /// <summary>
        /// Joins the fields with " - ": hex address, short date and time in the current culture,
        /// key, count, name. Each key byte uses "X" with no width, so 0x05 prints as "5" and 0xAB
        /// as "AB". The key text is therefore 16 to 32 characters long.
        /// </summary>
        public string ToLineString()
        {
            string r = "";

            r += m_btAddr.ToString("X", CultureInfo.InvariantCulture);
            r += " - ";
            r += m_stPairTime.ToShortDateString() + " " + m_stPairTime.ToShortTimeString();
            r += " - ";
            r += m_arbLinkKey[0].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[1].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[2].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[3].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[4].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[5].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[6].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[7].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[8].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[9].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[10].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[11].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[12].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[13].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[14].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[15].ToString("X", CultureInfo.InvariantCulture);
            r += " - ";
            r += m_dwProfileCount;
            r += " - ";
            r += m_szDeviceName.ToString(CultureInfo.InvariantCulture);

            return r;
        }

        /// <summary>
        /// Shows the same fields as ToLineString, labelled, one per line, with long date and time
        /// forms and no newline after the name.
        /// </summary>
        public string ToLongString()
        {
            string r = "";

            r = r + ("BT MAC Address: " + m_btAddr.ToString("X", CultureInfo.InvariantCulture) + "\n");
            r = r + ("PairTime: " + m_stPairTime.ToLongDateString() + ", " + m_stPairTime.ToLongTimeString() + "\n");
            r = r + ("LinkKey: " +
                m_arbLinkKey[0].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[1].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[2].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[3].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[4].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[5].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[6].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[7].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[8].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[9].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[10].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[11].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[12].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[13].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[14].ToString("X", CultureInfo.InvariantCulture) +
                m_arbLinkKey[15].ToString("X", CultureInfo.InvariantCulture) +
                "\n");
            r = r + ("ProfileCount: " + m_dwProfileCount + "\n");
            r = r + ("DeviceName: " + m_szDeviceName.ToString());

            return r;
        }

        #endregion
    }
}
