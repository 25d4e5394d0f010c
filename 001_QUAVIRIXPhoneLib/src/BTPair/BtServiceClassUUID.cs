namespace QUAVIRIX.PhoneLib.BTPair
{
    /// <summary>
    /// Bluetooth service classes (16 bit UUIDs)
    /// </summary>
    public enum BtServiceClassUUID : int
    {
        Any = 0,
        /// <summary>
        /// Invalid is 2, which is not a listed service class, so it cannot collide with a decoded
        /// number. UUIDFromNumber returns it for unknown input.
        /// </summary>
        Invalid = 2,
        /// <summary>
        /// Each member's value equals its 16-bit number, so a cast to ushort recovers the number
        /// for every member except Any and Invalid.
        /// </summary>
        ServiceDiscoveryServerServiceClassID_UUID16 = 0x1000,
        BrowseGroupDescriptorServiceClassID_UUID16 = 0x1001,
        PublicBrowseGroupServiceClassID_UUID16 = 0x1002,
        SerialPortServiceClassID_UUID16 = 0x1101,
        LANAccessUsingPPPServiceClassID_UUID16 = 0x1102,
        DialupNetworkingServiceClassID_UUID16 = 0x1103,
        IrMCSyncServiceClassID_UUID16 = 0x1104,
        OBEXObjectPushServiceClassID_UUID16 = 0x1105,
        OBEXFileTransferServiceClassID_UUID16 = 0x1106,
        IrMcSyncCommandServiceClassID_UUID16 = 0x1107,
        HeadsetServiceClassID_UUID16 = 0x1108,
        CordlessServiceClassID_UUID16 = 0x1109,
        AudioSourceServiceClassID_UUID16 = 0x110A,
        AudioSinkServiceClassID_UUID16 = 0x110B,
        AV_RemoteControlTargetServiceClassID_UUID16 = 0x110C,
        AdvancedAudioDistributionServiceClassID_UUID16 = 0x110D,
        AV_RemoteControlServiceClassID_UUID16 = 0x110E,
        VideoConferencingServiceClassID_UUID16 = 0x110F,
        IntercomServiceClassID_UUID16 = 0x1110,
        FaxServiceClassID_UUID16 = 0x1111,
        HeadsetAudioGatewayServiceClassID_UUID16 = 0x1112,
        PANUServiceClassID_UUID16 = 0x1115,
        NAPServiceClassID_UUID16 = 0x1116,
        GNServiceClassID_UUID16 = 0x1117,
        HandsfreeServiceClassID_UUID16 = 0x111E,
        HandsfreeAudioGatewayServiceClassID_UUID16 = 0x111F,
        PnPInformationServiceClassID_UUID16 = 0x1200,
        GenericNetworkingServiceClassID_UUID16 = 0x1201,
        GenericFileTransferServiceClassID_UUID16 = 0x1202,
        GenericAudioServiceClassID_UUID16 = 0x1203,
        GenericTelephonyServiceClassID_UUID16 = 0x1204
    }
}
