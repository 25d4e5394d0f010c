/*
 * Wraps the native Bluetooth pairing queries for managed callers, and every public method first
 * demands the DIALSMS permission. GetBTDeviceList asks GetBTDeviceCount how many devices match,
 * sizes a byte buffer from that count, has the native layer fill it, and parses it with
 * PairDeviceInfo.FromBuffer. GetBTDeviceProfileList does the same for one device, but sizes its
 * buffer from the ProfileCount already held in a PairDeviceInfo. No state is kept between calls.
 * Every failure is logged and returned as -1 or null, except a null device argument, which throws.
 */
using System;

using Microsoft.Automotive.Diagnostics;
using Microsoft.Automotive.Security.Permissions;




namespace QUAVIRIX.PhoneLib.BTPair
{
    /// <summary>
    /// indicate the type of Bluetooth Device
    /// </summary>
    public enum BtServiceClassUUID
    {
        /* SDP UUID Constants:
         * see bluetooth.org developer site for SDP server sample code
         */
        Any = 0, // ANY
        Invalid = 2, // Invalid UUID 
        // UUID 16-bit and 32-bit, refer to "Bluetooth Assigned Number" document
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
        /// <summary>
        /// Shares the value 0x111F with HandsfreeAudioGatewayServiceClassID_UUID16, so the two
        /// names compare equal and cast the same, and turning the value back into a name may give
        /// either one.
        /// </summary>
        UUID_RadioPhone = 0x111F, // the paired phones the RadioNav driver joins: hands-free audio gateways
        PnPInformationServiceClassID_UUID16 = 0x1200,
        GenericNetworkingServiceClassID_UUID16 = 0x1201,
        GenericFileTransferServiceClassID_UUID16 = 0x1202,
        GenericAudioServiceClassID_UUID16 = 0x1203,
        GenericTelephonyServiceClassID_UUID16 = 0x1204
    };

    /// <summary>
    /// Has only static members and a private constructor, so it is never instantiated and each call
    /// stands alone.
    /// </summary>
    public sealed class BTPairApiManaged
    {

        /* BTPair Module managed interfaces
         */

        // hide the default constructor
        private BTPairApiManaged() { }

        /// <summary>
        /// Get the count of Bluetooth devices in storage
        /// </summary>
        /// <param name="profileID">indentify the profile(or service class) of Bluetooth device</param>
        /// <param name="active">indicate to retrieve active devices only or all</param>
        /// <returns>count of Bluetooth devices</returns>
        // managed code that requires this permission to be demanded
        public static int GetBTDeviceCount(BtServiceClassUUID profileID, bool active)
        {
            // Enforce managed code permission level
            SmsPermission permission = new SmsPermission(SmsPermissionAccess.DIALSMS);
            // Demand sits outside every try block, so anything it throws goes straight to the
            // caller instead of being logged and turned into -1.
            permission.Demand();

            // count receives the native status code, not the device count; the device count comes
            // back through res.
            int count = -1;
            uint res = 0;
            int active_flag = 0;

            if (active == true)
            {
                // The native layer takes the active choice as an int, 1 for active devices only
                // and 0 for all.
                active_flag = 1;
            }

            try
            {
                // The enum is cast to ushort, and every member fits in 16 bits; for example
                // HandsfreeAudioGatewayServiceClassID_UUID16 goes across as 0x111F (4383).
                count = NativeMethods.GetBTDeviceCount((ushort)profileID, active_flag, ref res);
            }
            catch (Exception)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::GetBTDeviceCount: Exception calling GetBTDeviceCount");
                return -1;
            }


            // Status 87 and any other nonzero status both return -1 and differ only in the log
            // text. A successful query with no match returns 0, so -1 always means failure.
            if (count == 87)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::GetBTDeviceCount: Invalid parameter error from native layer: " + count);
                return -1;
            }
            else if (count != 0)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::GetBTDeviceCount: Error calling native layer: " + count);
                return -1;
            }

            return (int)res;
        }

        /// <summary>
        /// Get the array of entries(devices) in BTDeviceList
        /// </summary>
        /// <param name="profileID">indentify the profile(or service class) of Bluetooth device</param>
        /// <param name="active">indicate to retrieve active devices only or all</param>
        /// <returns>array of entries, null when error</returns>
        // managed code that requires this permission to be demanded
        public static PairDeviceInfo[] GetBTDeviceList(BtServiceClassUUID profileID, bool active)
        {
            // Enforce managed code permission level
            SmsPermission permission = new SmsPermission(SmsPermissionAccess.DIALSMS);
            permission.Demand();

            int res = -1;
            int active_flag = 0;

            if (active == true)
            {
                active_flag = 1;
            }


            int count = 0;
            try
            {
                // GetBTDeviceCount repeats the permission demand and catches its own native
                // exceptions, returning -1 instead; this catch only sees what it still lets
                // through.
                count = GetBTDeviceCount(profileID, active);
            }
            catch (Exception)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::GetBTDeviceList: Exception calling GetBTDeviceCount");
                return null;
            }

            // Both -1 (failure) and 0 (no device) end here, so a null result does not separate an
            // error from an empty list.
            if (count <= 0)
            {
                return null;    // no paired device
            }

            // alloc buffer
            byte[] buffer = new byte[PairDeviceInfo.BASESIZE * count];
            // The buffer holds one PairDeviceInfo.BASESIZE record per counted device, so 3 devices
            // give 3 * BASESIZE bytes; size starts at that length and is checked after the call.
            uint size = (uint)buffer.Length;
            try
            {
                res = NativeMethods.GetBTDeviceList((ushort)profileID, active_flag, buffer, ref size);
            }
            catch (Exception)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::GetBTDeviceList: Exception calling GetBTDeviceList");
                return null;
            }


            // Test code check match the size of buffer expected. Requested size param is not marshaled out
            // so use this for checking
            if (size != buffer.Length)
            {
                // Here a mismatch is only logged and the result still depends on res, whereas
                // GetBTDeviceProfileList returns null on the same mismatch.
                Logger.WriteLine(LogZone.Error, "Buffers size mismatch. Requested: " + size + ", allocated: " + buffer.Length);
            }

            if (res != 0)
            {
                Logger.WriteLine(LogZone.Error, "Error from native layer: " + res);
                return null;
            }

            // The buffer is parsed only when the native status is 0; every earlier failure has
            // already returned null.
            return PairDeviceInfo.FromBuffer(buffer);

        }

        /// <summary>
        /// Get the array of profile infos of device in BTDeviceProfileList
        /// </summary>
        /// <param name="deviceInfo">Bluetooth Device struct</param>
        /// <returns>array of entries, null when error</returns>
        // managed code that requires this permission to be demanded
        public static ProfileInfo[] GetBTDeviceProfileList(PairDeviceInfo deviceInfo)
        {
            // Enforce managed code permission level
            SmsPermission permission = new SmsPermission(SmsPermissionAccess.DIALSMS);
            permission.Demand();

            if (deviceInfo == null)
            {
                // A null device is the one error reported by exception instead of a null return.
                throw new ArgumentNullException("deviceInfo");
            }

            int res = -1;

            // ProfileCount, already carried in deviceInfo, sizes the buffer, so no separate count
            // query is made; a count of 0 returns null without calling the native layer.
            if (deviceInfo.ProfileCount == 0)
            {
                return null;    // no profile info
            }

            // alloc buffer to host all profiles
            byte[] buffer = new byte[ProfileInfo.IntProfileInfo.BaseSize() * deviceInfo.ProfileCount];
            uint size = (uint)buffer.Length;
            try
            {
                // The native layer is told which device to query only through its BtAddr.
                res = NativeMethods.GetBTDeviceProfileList(deviceInfo.BtAddr, buffer, ref size);
            }
            catch (Exception)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::GetBTDeviceProfileList: Exception calling GetBTDeviceProfileList");
                return null;
            }

            // Test code check match the size of buffer expected. Requested size param is not marshaled out
            // so use this for checking
            if (size != buffer.Length)
            {
                Logger.WriteLine(LogZone.Error, "Buffers size mismatch. Requested: " + size + ", allocated: " + buffer.Length);
                // Unlike GetBTDeviceList, a size mismatch here stops the call before the status is
                // even looked at.
                return null;
            }

            if (res != 0)
            {
                Logger.WriteLine(LogZone.Error, "Error from native layer: " + res);
                return null;
            }

            return ProfileInfo.FromBuffer(buffer);
        }
    }
}
