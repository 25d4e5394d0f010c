/*
 * Looks up phone book entries and phone capabilities on the Bluetooth phone through native calls.
 * Each public member demands the DIALSMS permission, then gets a fresh phone handle from
 * HFPGetPhoneHandle for the Bluetooth phone type. It rejects a nonzero status or a zero handle,
 * and only then runs its own query. FindPhoneBookEntry returns an index that FindPhoneBookName can
 * take to read the name stored there. Errors are logged and turned into -1 or null, and no handle
 * or other state is kept between calls.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Automotive.Diagnostics;
using Microsoft.Automotive.Security.Permissions;

namespace QUAVIRIX.PhoneLib.Hfp
{
    /// <summary>
    /// Indicates where the phone book entry is
    /// </summary>
    public enum PhoneBookEntryType 
    {
        /// <summary>
        /// Indicates the location is unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Indicates that the entry was matched by a mobile phone number
        /// </summary>
        Mobile = 1,

        /// <summary>
        /// Indicates that the entry was matched by a home phone number
        /// </summary>
        Home = 2,

        /// <summary>
        /// Indicates that the entry was matched by a work phone number
        /// </summary>
        Work = 4,
    };

    /// <summary>
    /// Unknown has its own value, 2, apart from NotSupported at 0, so a capability with no answer
    /// is not read as unsupported.
    /// </summary>
    public enum PhoneCapSupport
    {

        /// <summary>
        /// Indicates the phone cap is not Supported
        /// </summary>
        NotSupported = 0,

        /// <summary>
        /// Indicates that the cap is supported
        /// </summary>
        Supported    = 1,

        /// <summary>
        /// Indicates that the cap support is unknown
        /// </summary>
        Unknown     = 2
    };

    /// <summary>
    /// Static-only with a private constructor; each member gets its own phone handle, so calls
    /// don't depend on one another or on call order.
    /// </summary>
    public sealed class HFPApiManaged
    {
        // hide the default constructor
        private HFPApiManaged() { }

        /// <summary>
        /// In a linear sequence, searches the phone book for a number
        /// </summary>
        /// <param name="number">the number to find</param>
        /// <param name="index">the start index to search at. -1 to search from the beginning to end</param>
        /// <param name="locType">where to to store the resulting loc type found</param>
        /// <returns>the index the number was found at, or -1</returns>
        // managed code that requires this permission to be demanded
        public static int FindPhoneBookEntry(string number, int index, out PhoneBookEntryType locType)
        {

            // Enforce managed code permission level
            SmsPermission permission = new SmsPermission(SmsPermissionAccess.DIALSMS);
            permission.Demand();

            // locType is set first so that every early return, including the null-number and
            // invalid-type paths, leaves it Unknown.
            locType = PhoneBookEntryType.Unknown;

            if (number == null)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::FindPhoneBookEntry: Null number requested for lookup");
                return -1;
            }

            // Starts as a zero handle; HFPGetPhoneHandle overwrites it, and a handle still at zero
            // afterwards counts as failure.
            IntPtr phone = new IntPtr();

            int result = -1;
            int retIndex = index;
            uint retType = (uint)PhoneBookEntryType.Unknown;


            try
            {
                result = NativeMethods.HFPGetPhoneHandle(out phone, (uint)NativeMethods.PhoneType.Bluetooth);
            }
            catch (Exception)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::FindPhoneBookEntry: Exception calling HFPGetPhoneHandle");
                return -1;
            }

            // Two checks guard the handle: a nonzero status, then a zero handle even when the
            // status was 0; either one ends the lookup with -1 before any phone book call.
            if (0 != result)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::FindPhoneBookEntry: Internal error calling HFPGetPhoneHandle: " + result);
                return -1;
            }
            else if (phone.ToInt32() == 0)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::FindPhoneBookEntry: Unable to get Phone handle");
                return -1;
            }

            try
            {
                result = NativeMethods.HFPFindPhoneBookEntry(phone, number, out retIndex, out retType);
            }
            catch (Exception)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::FindPhoneBookEntry: Exception calling HFPFindPhoneBookEntry");
                return -1;
            }
            

            //Success, but no match
            if (unchecked((int)0x80070490) == result)
            {
                // This status is returned as -1 without logging, so a plain miss leaves no error
                // entry, while every other nonzero status is logged together with the searched
                // number.
                return -1;
            }

            if (0 != result)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::FindPhoneBookEntry: Internal error calling HFPFindPhoneBookEntry: " + result + ". Number looking for: " + number);
                return -1;
            }
            else if (retIndex < 0)
            {
                // Even with status 0, a negative index is refused, which keeps -1 as the only
                // negative value callers can see.
                Logger.WriteLine(LogZone.Error, "PhoneLib::FindPhoneBookEntry: HFPFindPhoneBookEntry returned an invalid index: " + retIndex);
                return -1;
            }

            // Only the four PhoneBookEntryType values get through; for example retType 3, which
            // lies between Home (2) and Work (4), is logged and gives -1 with locType still
            // Unknown.
            switch (retType)
            {
                case (uint)PhoneBookEntryType.Unknown:
                    break;
                case (uint)PhoneBookEntryType.Mobile:
                    break;
                case (uint)PhoneBookEntryType.Home:
                    break;
                case (uint)PhoneBookEntryType.Work:
                    break;

                default:
                    Logger.WriteLine(LogZone.Error, "PhoneLib::FindPhoneBookEntry: HFPFindPhoneBookEntry returned an invalid location type: " + retType);
                    return -1;
            }

            // The cast happens only after the switch has accepted the value, so locType never
            // holds a number outside the enum.
            locType = (PhoneBookEntryType) retType;

            return retIndex;
        }

        // managed code that requires this permission to be demanded
        public static string FindPhoneBookName(int index)
        {
            // Enforce managed code permission level
            SmsPermission permission = new SmsPermission(SmsPermissionAccess.DIALSMS);
            permission.Demand();

            IntPtr phone = new IntPtr();

            int result = -1;

            //append it a ton of null characters so to ensure it never truncates the buffer
            string name = new string('\x0', 256);
            
            try
            {
                result = NativeMethods.HFPGetPhoneHandle(out phone, (uint)NativeMethods.PhoneType.Bluetooth);
            }
            catch (Exception)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::FindPhoneBookName: Exception calling HFPGetPhoneHandle");
                return null;
            }

            if (0 != result)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::FindPhoneBookName: Internal error calling HFPGetPhoneHandle: " + result);
                return null;
            }
            else if (phone.ToInt32() == 0)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::FindPhoneBookName: Unable to get Phone handle");
                return null;
            }

            
            try
            {
                // The capacity passed is name.Length, 256; the index is cast to uint, so a
                // caller's -1 goes across as 4294967295.
                result = NativeMethods.HFPGetPhoneBookName(phone, (uint)index, name, (uint)name.Length);
            }
            catch (Exception)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::FindPhoneBookName: Exception calling HFPGetPhoneBookName");
                return null;
            }
            
            // This status gets its own log line naming the index, and any other nonzero status is
            // logged with its code; both return null.
            if (unchecked((int)0x80070057) == result)
            {
                Logger.WriteLine(LogZone.Error, "PhoneLib::FindPhoneBookName: index " + index);
                return null;
            }
            else if (0 != result)
            {
                Logger.WriteLine(LogZone.Error, "Internal error calling HFPGetPhoneBookName: " + result + ". Index looking for: " + index);
                return null;
            }

            // Only trailing NUL padding is cut: after a 5-character name the remaining 251 NULs
            // are removed, and a name filling all 256 characters has nothing to trim.
            return name.TrimEnd(new Char[] { '\x0' });
        }

        /// <summary>
        /// Get the phone capabilities from the bt/hfp middle tier
        /// </summary>
        /// <returns>the phone capabilities, or null on error</returns>
        public static HfpPhoneCaps GetPhoneCaps
        {
            // Each read of this property does a full native round trip (permission demand, new
            // handle, caps query), and nothing is cached between reads.
            get {

                // Enforce managed code permission level
                SmsPermission permission = new SmsPermission(SmsPermissionAccess.DIALSMS);
                permission.Demand();

                IntPtr phone = new IntPtr();

                int result = -1;
                // caps starts zeroed and is wrapped only when HFPGetPhoneCaps returns status 0; on
                // every failure path the getter returns null.
                NativeMethods.HfpPhoneCaps caps = new NativeMethods.HfpPhoneCaps();

                try
                {
                    result = NativeMethods.HFPGetPhoneHandle(out phone, (uint)NativeMethods.PhoneType.Bluetooth);
                }
                catch (Exception)
                {
                    Logger.WriteLine(LogZone.Error, "PhoneLib::GetPhoneCaps: Exception calling HFPGetPhoneBookName");
                    return null;
                }

                if (0 != result)
                {
                    Logger.WriteLine(LogZone.Error, "Internal error calling HFPGetPhoneHandle: " + result);
                    return null;
                }
                else if (phone.ToInt32() == 0)
                {
                    Logger.WriteLine(LogZone.Error, "Unable to get Phone handle");
                    return null;
                }

                try
                {
                    result = NativeMethods.HFPGetPhoneCaps(phone, out caps);
                }
                catch (Exception)
                {
                    Logger.WriteLine(LogZone.Error, "PhoneLib::GetPhoneCaps: Exception calling HFPGetPhoneCaps");
                    return null;
                }

                if (0 != result)
                {
                    Logger.WriteLine(LogZone.Error, "Internal error calling HFPGetPhoneCaps: " + result);
                    return null;
                }

                // The native struct is handed to the managed HfpPhoneCaps wrapper, so callers
                // never see NativeMethods.HfpPhoneCaps directly.
                return new HfpPhoneCaps(caps);
            }
        }
    }
}
