/*
 * Parses a flat byte buffer of native profile records into read-only ProfileInfo objects and
 * renders them as text. IntProfileInfo mirrors one record, and Marshal.SizeOf on it gives the
 * record size, 16 bytes with default packing. FromBuffer checks the buffer against that size and
 * walks it field by field, mapping each 16-bit service number through UUIDFromNumber. It then
 * drops the records whose ID came out as Any. Instances come only from FromBuffer, because the
 * constructor is private.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace QUAVIRIX.PhoneLib.BTPair
{
    /// <summary>
    /// These structs reside inside BtPairApi.dll.
    /// </summary>
    public class ProfileInfo
    {
        #region Properties

        public BtServiceClassUUID ProfileID
        {
            get { return m_nProfileID; }
        }

        public UInt32 Channel
        {
            get { return m_dwChannel; }
        }

        public bool ProfileActive
        {
            get { return m_bProfileActive; }
        }

        /// <summary>
        /// The only writable value: FromBuffer fills it from the record, and callers may replace it
        /// afterwards.
        /// </summary>
        public int PortNumber
        {
            get { return m_nPortNumber; }
            set { m_nPortNumber = value; }
        }

        #endregion
        #region Fields

        BtServiceClassUUID  m_nProfileID;
        UInt32              m_dwChannel;
        bool                m_bProfileActive;
        int                 m_nPortNumber;

        #endregion
        #region Structs - Needed for complete marshalling of WIN32 struct

        /// <summary>
        /// With sequential layout the UInt16 sits at offset 0, followed by two padding bytes, and
        /// the three 4-byte fields sit at 4, 8 and 12. FromBuffer reads exactly these offsets, so
        /// any change to this struct must be repeated there.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct IntProfileInfo
        {
            public UInt16   m_nProfileID;
            public UInt32   m_dwChannel;
            /// <summary>
            /// Int32 rather than bool so the field is four bytes wide; FromBuffer turns any
            /// non-zero value into true.
            /// </summary>
            public Int32    m_bProfileActive;
            public Int32    m_nPortNumber;

            /// <summary>
            /// Gives the record size used by FromBuffer, taken from the layout above rather than
            /// from a constant.
            /// </summary>
            public static int BaseSize()
            {
                return Marshal.SizeOf(typeof(ProfileInfo.IntProfileInfo));
            }
        }

        #endregion

        #region Constructor(s)

        private ProfileInfo() { }

        #endregion
        #region Methods

        /// <summary>
        /// Only Any, which comes from number 0x0000, is rejected. Records whose number is not in
        /// the list map to Invalid and are kept.
        /// </summary>
        bool IsValid()
        {
            return (m_nProfileID != BtServiceClassUUID.Any);
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Looks up exact matches: 0x0000 gives Any, each listed number gives its named value, and
        /// any other number, such as 0x1113, gives Invalid.
        /// </summary>
        public static BtServiceClassUUID UUIDFromNumber(UInt16 number)
        {
            BtServiceClassUUID eRet = BtServiceClassUUID.Invalid;
            switch(number)
            {
                case 0x1000: { eRet = BtServiceClassUUID.ServiceDiscoveryServerServiceClassID_UUID16; break; }
                case 0x1001: { eRet = BtServiceClassUUID.BrowseGroupDescriptorServiceClassID_UUID16; break; }
                case 0x1002: { eRet = BtServiceClassUUID.PublicBrowseGroupServiceClassID_UUID16; break; }
                case 0x1101: { eRet = BtServiceClassUUID.SerialPortServiceClassID_UUID16; break; }
                case 0x1102: { eRet = BtServiceClassUUID.LANAccessUsingPPPServiceClassID_UUID16; break; }
                case 0x1103: { eRet = BtServiceClassUUID.DialupNetworkingServiceClassID_UUID16; break; }
                case 0x1104: { eRet = BtServiceClassUUID.IrMCSyncServiceClassID_UUID16; break; }
                case 0x1105: { eRet = BtServiceClassUUID.OBEXObjectPushServiceClassID_UUID16; break; }
                case 0x1106: { eRet = BtServiceClassUUID.OBEXFileTransferServiceClassID_UUID16; break; }
                case 0x1107: { eRet = BtServiceClassUUID.IrMcSyncCommandServiceClassID_UUID16; break; }
                case 0x1108: { eRet = BtServiceClassUUID.HeadsetServiceClassID_UUID16; break; }
                case 0x1109: { eRet = BtServiceClassUUID.CordlessServiceClassID_UUID16; break; }
                case 0x110A: { eRet = BtServiceClassUUID.AudioSourceServiceClassID_UUID16; break; }
                case 0x110B: { eRet = BtServiceClassUUID.AudioSinkServiceClassID_UUID16; break; }
                case 0x110C: { eRet = BtServiceClassUUID.AV_RemoteControlTargetServiceClassID_UUID16; break; }
                case 0x110D: { eRet = BtServiceClassUUID.AdvancedAudioDistributionServiceClassID_UUID16; break; }
                case 0x110E: { eRet = BtServiceClassUUID.AV_RemoteControlServiceClassID_UUID16; break; }
                case 0x110F: { eRet = BtServiceClassUUID.VideoConferencingServiceClassID_UUID16; break; }
                case 0x1110: { eRet = BtServiceClassUUID.IntercomServiceClassID_UUID16; break; }
                case 0x1111: { eRet = BtServiceClassUUID.FaxServiceClassID_UUID16; break; }
                case 0x1112: { eRet = BtServiceClassUUID.HeadsetAudioGatewayServiceClassID_UUID16; break; }
                case 0x1115: { eRet = BtServiceClassUUID.PANUServiceClassID_UUID16; break; }
                case 0x1116: { eRet = BtServiceClassUUID.NAPServiceClassID_UUID16; break; }
                case 0x1117: { eRet = BtServiceClassUUID.GNServiceClassID_UUID16; break; }
                case 0x111E: { eRet = BtServiceClassUUID.HandsfreeServiceClassID_UUID16; break; }
                case 0x111F: { eRet = BtServiceClassUUID.HandsfreeAudioGatewayServiceClassID_UUID16; break; }
                case 0x1200: { eRet = BtServiceClassUUID.PnPInformationServiceClassID_UUID16; break; }
                case 0x1201: { eRet = BtServiceClassUUID.GenericNetworkingServiceClassID_UUID16; break; }
                case 0x1202: { eRet = BtServiceClassUUID.GenericFileTransferServiceClassID_UUID16; break; }
                case 0x1203: { eRet = BtServiceClassUUID.GenericAudioServiceClassID_UUID16; break; }
                case 0x1204: { eRet = BtServiceClassUUID.GenericTelephonyServiceClassID_UUID16; break; }
                case 0x0000: { eRet = BtServiceClassUUID.Any; break; }
                default: { eRet = BtServiceClassUUID.Invalid; break; }
            }
            return eRet;
        }

        // (Native) Buffer -> ProfileInfo[]
        internal static ProfileInfo[] FromBuffer(byte[] buffer)
        {
            // A null buffer is logged and yields null; an empty buffer passes the size check and
            // yields an empty array.
            if (buffer == null)
            {
                Microsoft.Automotive.Diagnostics.Logger.WriteLine(Microsoft.Automotive.Diagnostics.LogZone.Error, "PhoneLib::ProfileInfo: FromBuffer: null buffer");
                return null;
            }
            int recordSize = IntProfileInfo.BaseSize();
            // Uses the same fractional test as the pairing records: 48 bytes gives 3.0 - 3 = 0 and
            // passes, while 40 bytes gives 2.5 - 2 and is rejected.
            if ((buffer.Length / (double)recordSize - (Int32)(buffer.Length / recordSize)) != 0)
            {
                Microsoft.Automotive.Diagnostics.Logger.WriteLine(Microsoft.Automotive.Diagnostics.LogZone.Error, "PhoneLib::ProfileInfo: FromBuffer: Invalid buffer size. Not a multiple of: " + recordSize);
                return null;
            }

            ProfileInfo[]   profile = new ProfileInfo[ buffer.Length / recordSize ];

            // j advances 2 + 2 + 4 + 4 + 4 = 16 bytes per record, which matches the struct size;
            // the scratch arrays are reused for every record.
            Int32   j       = 0;
            UInt16[] uint2 = new UInt16[1];
            UInt32[] uint4 = new UInt32[1];
            Int32[] int4 = new Int32[1];
            for (Int32 i = 0; i < profile.Length; i++)
            {
                profile[i] = new ProfileInfo();

                Buffer.BlockCopy(buffer, j, uint2, 0, 2); profile[i].m_nProfileID       = ProfileInfo.UUIDFromNumber(uint2[0]);     j += 2;

                // Skips the two padding bytes after the ID so the channel is read at offset 4.
                j += 2;

                Buffer.BlockCopy(buffer, j, uint4, 0, 4); profile[i].m_dwChannel        = uint4[0];                                 j += 4;
                // Any non-zero value, not only 1, reads as active.
                Buffer.BlockCopy(buffer, j, int4, 0, 4); profile[i].m_bProfileActive    = false; if (int4[0] != 0) { profile[i].m_bProfileActive = true; }  j += 4;
                
                Buffer.BlockCopy(buffer, j, int4, 0, 4); profile[i].m_nPortNumber       = int4[0];                                 j += 4;

            }

            // Counts the records that are kept, then copies them in their original order.
            Int32   nNumValid = 0;
            bool[]  valids = new bool[profile.Length];
            for (Int32 i = 0; i < profile.Length; i++)
            {
                valids[i] = false;
                if (profile[i].IsValid())
                {
                    nNumValid++;
                    valids[i] = true;
                }
            }
            ProfileInfo[]   vprofile = new ProfileInfo[nNumValid];
            Int32           nCpy = 0;
            for (Int32 i = 0; i < profile.Length; i++)
            {
                if (valids[i])
                {
                    vprofile[nCpy++] = profile[i];
                }
            }

            return vprofile;
        }

        #endregion

        #region ToLine-/LongString Member Methods

        /// <summary>
        /// Writes the fields in record order behind short labels; the active flag prints as True or
        /// False.
        /// </summary>
        public string ToLineString()
        {
            string r = "";

            // Shows the name, decimal and hex value; Invalid (2) prints as 2 / 0x2.
            r += "PID: " + m_nProfileID + " (" + (UInt16)m_nProfileID + " / 0x" + 
                ((UInt16)m_nProfileID).ToString("X", CultureInfo.InvariantCulture) + ") - ";
            r += "Ch: " + m_dwChannel + " - ";
            r += "Act: " + m_bProfileActive + " - ";
            r += "P#: " + m_nPortNumber;

            return r;
        }
        /// <summary>
        /// Shows the same values as ToLineString with full labels, one per line and no newline
        /// after the port number.
        /// </summary>
        public string ToLongString()
        {
            string r = "";

            r += "Profile ID: " + m_nProfileID + " (" + (UInt16)m_nProfileID + " / 0x" +
                ((UInt16)m_nProfileID).ToString("X", CultureInfo.InvariantCulture) + ")\n";
            r += "Channel: " + m_dwChannel + "\n";
            r += "Active: " + m_bProfileActive + "\n";
            r += "Port Number: " + m_nPortNumber;

            return r;
        }

        #endregion
    }
}
