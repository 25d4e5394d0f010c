namespace QUAVIRIX.PhoneLib.BTPair
{
    using System;
    using System.Runtime.InteropServices;
    using System.Globalization;

    using Microsoft.Automotive.Diagnostics;

    /// <summary>
    /// This class provides a mechanism to state what
    /// profiles are available
    /// </summary>
    public class ProfileInfo
    {
        private BtServiceClassUUID m_nProfileID;
        private uint m_dwChannel;
        private bool m_bProfileActive;
        private int m_nPortNumber;

        /// <summary>
        /// Instances are only created by FromBuffer, so every field comes from decoded native data.
        /// </summary>
        private ProfileInfo() { }

        // accessors
        public uint Channel { get { return m_dwChannel; } }
        /// <summary>
        /// PortNumber is the only member a caller can change after decoding.
        /// </summary>
        public int PortNumber { get { return m_nPortNumber; } set { m_nPortNumber = value; } }
        public bool ProfileActive { get { return m_bProfileActive; } }
        public BtServiceClassUUID ProfileID { get { return m_nProfileID; } }

        /// <summary>
        /// Marshall array from buffer
        /// </summary>
        internal static ProfileInfo[] FromBuffer(byte[] buffer)
        {
            // load up an array
            if (buffer == null)
            {
                Logger.WriteLine("PhoneLib::ProfileInfo: FromBuffer: null buffer");
                return null;
            }

            // With default sequential layout the uint after the ushort is aligned to 4 bytes, so
            // the item is 16 bytes: id 2, padding 2, channel 4, active 4, port 4.
            int nItemSize = ProfileInfo.IntProfileInfo.BaseSize();
            // Rejects any buffer whose length is not a whole number of items, e.g. 40 bytes / 16 =
            // 2.5 differs from 2. An empty buffer passes and yields an empty array.
            if ((((double)buffer.Length / nItemSize) - (buffer.Length / nItemSize)) != (double)0)
            {
                Logger.WriteLine("PhoneLib::ProfileInfo: FromBuffer: Invalid buffer size. Not a multiple of: " + nItemSize);
                return null;

            }

            // number of items we have room for in the array
            // load our member list now
            ProfileInfo[] RetInfo = new ProfileInfo[buffer.Length / nItemSize];
            int nOffset = 0;

            // Buffer.BlockCopy works on primitive arrays only, so one-element arrays receive each
            // field. Bytes are read in host byte order.
            ushort[] tmpUShortVal = new ushort[1];
            uint[] tmpUIntVal = new uint[1];
            int[] tmpIntVal = new int[1];

            for (int i = 0; i < RetInfo.Length; i++)
            {
                RetInfo[i] = new ProfileInfo();

                // Copy profileID
                Buffer.BlockCopy(buffer, nOffset, tmpUShortVal, 0, sizeof(UInt16));
                // Numbers missing from the table decode to Invalid, not Any, so they survive the
                // filter below.
                RetInfo[i].m_nProfileID = UUIDFromNumber(tmpUShortVal[0]);
                nOffset += sizeof(UInt16);
                // These two bytes are the alignment padding counted in BaseSize, so the offset
                // matches the native layout.
                nOffset += sizeof(UInt16); // skipping unused member

                // copy Channel
                Buffer.BlockCopy(buffer, nOffset, tmpUIntVal, 0, sizeof(UInt32));
                RetInfo[i].m_dwChannel = tmpUIntVal[0];
                nOffset += sizeof(UInt32);

                // copy Profile Active
                Buffer.BlockCopy(buffer, nOffset, tmpIntVal, 0, sizeof(Int32));
                RetInfo[i].m_bProfileActive = false;

                // Any nonzero value counts as active, not just 1.
                if (tmpIntVal[0] != 0)
                {
                    RetInfo[i].m_bProfileActive = true;
                }
                nOffset += sizeof(Int32);

                // copy PortNumber
                Buffer.BlockCopy(buffer, nOffset, tmpIntVal, 0, sizeof(Int32));
                RetInfo[i].m_nPortNumber = tmpIntVal[0];
                nOffset += sizeof(Int32);

            }

            // The first pass counts kept entries so the result array can be sized exactly before
            // copying. Only entries whose id decoded to Any (raw 0) are dropped, and the original
            // order is kept.
            int nValid = 0;
            bool[] valids = new bool[RetInfo.Length];
            for (int i = 0; i < RetInfo.Length; i++)
            {
                valids[i] = false;
                if (RetInfo[i].IsValid() == true)
                {
                    nValid++;
                    valids[i] = true;
                }
            }

            ProfileInfo[] RetInfoValidOnly = new ProfileInfo[nValid];

            int nRetInfoIndex = 0;
            for (int i = 0; i < RetInfo.Length; i++)
            {
                if (valids[i])
                {
                    RetInfoValidOnly[nRetInfoIndex++] = RetInfo[i];
                }
            }

            return RetInfoValidOnly;

        }

        /// <summary>
        /// Internal struct used to marshall buffer data from native code
        /// </summary>
        internal struct IntProfileInfo
        {
            /// <summary>
            /// Field order and types must match the native layout, because BaseSize and the offsets
            /// in FromBuffer both depend on them.
            /// </summary>
            public ushort m_nProfileID;
            public UInt32 m_dwChannel;
            public int m_bProfileActive;
            public Int32 m_nPortNumber;

            public static int BaseSize()
            {
                return Marshal.SizeOf(typeof(ProfileInfo.IntProfileInfo));
            }

        }

        //Returns true unless the profile id is Any
        private bool IsValid() {
            // Invalid entries still count as valid here; only Any is excluded.
            return m_nProfileID != BtServiceClassUUID.Any;
        }

        /// <summary>
        /// This method will get a string description of the desired item
        /// </summary>
        public string ToLineString()
        {
            // The numeric part shows the enum value, not the raw number, so an unknown id prints
            // as 2 / 0x2.
            return "" +
                "PID: " + m_nProfileID + " (" + (ushort)m_nProfileID + " / 0x" + ((ushort)m_nProfileID).ToString("X", CultureInfo.InvariantCulture) + ") - " +
                "Ch: " + m_dwChannel + " - " +
                "Act: " + m_bProfileActive + " - " +
                "P#: " + m_nPortNumber;
        }
        public string ToLongString()
        {
            return "" +
                "Profile ID: " + m_nProfileID + " (" + (ushort)m_nProfileID + " / 0x" + ((ushort)m_nProfileID).ToString("X", CultureInfo.InvariantCulture) + ")\n" +
                "Channel: " + m_dwChannel + "\n" +
                "Active: " + m_bProfileActive + "\n" +
                "Port Number: " + m_nPortNumber;
        }


        /// <summary>
        /// Maps a raw 16-bit service class number to the enum. 0 becomes Any, and numbers not
        /// listed become Invalid.
        /// </summary>
        public static BtServiceClassUUID UUIDFromNumber(ushort number)
        {
            switch (number)
            {
                case (ushort)0x1000: return BtServiceClassUUID.ServiceDiscoveryServerServiceClassID_UUID16;
                case (ushort)0x1001: return BtServiceClassUUID.BrowseGroupDescriptorServiceClassID_UUID16;
                case (ushort)0x1002: return BtServiceClassUUID.PublicBrowseGroupServiceClassID_UUID16;
                case (ushort)0x0000: return BtServiceClassUUID.Any;
                case (ushort)0x1101: return BtServiceClassUUID.SerialPortServiceClassID_UUID16;
                case (ushort)0x1102: return BtServiceClassUUID.LANAccessUsingPPPServiceClassID_UUID16;
                case (ushort)0x1103: return BtServiceClassUUID.DialupNetworkingServiceClassID_UUID16;
                case (ushort)0x1104: return BtServiceClassUUID.IrMCSyncServiceClassID_UUID16;
                case (ushort)0x1105: return BtServiceClassUUID.OBEXObjectPushServiceClassID_UUID16;
                case (ushort)0x1106: return BtServiceClassUUID.OBEXFileTransferServiceClassID_UUID16;
                case (ushort)0x1107: return BtServiceClassUUID.IrMcSyncCommandServiceClassID_UUID16;
                case (ushort)0x1108: return BtServiceClassUUID.HeadsetServiceClassID_UUID16;
                case (ushort)0x1109: return BtServiceClassUUID.CordlessServiceClassID_UUID16;
                case (ushort)0x110A: return BtServiceClassUUID.AudioSourceServiceClassID_UUID16;
                case (ushort)0x110B: return BtServiceClassUUID.AudioSinkServiceClassID_UUID16;
                case (ushort)0x110C: return BtServiceClassUUID.AV_RemoteControlTargetServiceClassID_UUID16;
                case (ushort)0x110D: return BtServiceClassUUID.AdvancedAudioDistributionServiceClassID_UUID16;
                case (ushort)0x110E: return BtServiceClassUUID.AV_RemoteControlServiceClassID_UUID16;
                case (ushort)0x110F: return BtServiceClassUUID.VideoConferencingServiceClassID_UUID16;
                case (ushort)0x1110: return BtServiceClassUUID.IntercomServiceClassID_UUID16;
                case (ushort)0x1111: return BtServiceClassUUID.FaxServiceClassID_UUID16;
                case (ushort)0x1112: return BtServiceClassUUID.HeadsetAudioGatewayServiceClassID_UUID16;
                case (ushort)0x1115: return BtServiceClassUUID.PANUServiceClassID_UUID16;
                case (ushort)0x1116: return BtServiceClassUUID.NAPServiceClassID_UUID16;
                case (ushort)0x1117: return BtServiceClassUUID.GNServiceClassID_UUID16;
                case (ushort)0x111E: return BtServiceClassUUID.HandsfreeServiceClassID_UUID16;
                case (ushort)0x111F: return BtServiceClassUUID.HandsfreeAudioGatewayServiceClassID_UUID16;
                case (ushort)0x1200: return BtServiceClassUUID.PnPInformationServiceClassID_UUID16;
                case (ushort)0x1201: return BtServiceClassUUID.GenericNetworkingServiceClassID_UUID16;
                case (ushort)0x1202: return BtServiceClassUUID.GenericFileTransferServiceClassID_UUID16;
                case (ushort)0x1203: return BtServiceClassUUID.GenericAudioServiceClassID_UUID16;
                case (ushort)0x1204: return BtServiceClassUUID.GenericTelephonyServiceClassID_UUID16;
                default: return BtServiceClassUUID.Invalid;
            }
        } // Method UUIDFromNumber()

    } // Class ProfileInfo

}
