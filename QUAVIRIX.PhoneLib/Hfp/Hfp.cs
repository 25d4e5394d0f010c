/*
 * Declares four P/Invoke entry points into HFPApi.dll and the native capability struct, which
 * HFPGetPhoneCaps fills through an out parameter. The public HfpPhoneCaps class can be built from
 * a filled struct only through its internal constructor. That constructor copies the eight
 * PhoneCapSupport values, which the class then exposes read-only, along with one-line and
 * multi-line text forms.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

using Microsoft.Automotive.Diagnostics;

namespace QUAVIRIX.PhoneLib.Hfp
{
    #region Native Methods

    /// <summary>
    /// The stack-walk check is suppressed for these calls; the private constructor keeps the class
    /// to statics and nested types.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal sealed class NativeMethods
    {
        private NativeMethods() { }

        [DllImport("HFPApi.dll", CharSet = CharSet.Auto)]
        internal static extern Int32 HFPGetPhoneHandle(out IntPtr phPhone, UInt32 dwFlags);
        [DllImport("HFPApi.dll", CharSet = CharSet.Auto)]
        internal static extern Int32 HFPFindPhoneBookEntry(IntPtr hPhone, String pwzNumber, out Int32 pdwIndex, out UInt32 pdwLocType);
        [DllImport("HFPApi.dll", CharSet = CharSet.Auto)]
        internal static extern Int32 HFPGetPhoneBookName(IntPtr hPhone, UInt32 dwIndex, [MarshalAs(UnmanagedType.LPWStr)] string pName, UInt32 cchLen);
        /// <summary>
        /// The native side writes the whole struct through the out parameter, and the result is
        /// then passed to the internal HfpPhoneCaps constructor.
        /// </summary>
        [DllImport("HFPApi.dll", CharSet = CharSet.Auto)]
        internal static extern Int32 HFPGetPhoneCaps(IntPtr hPhone, out HfpPhoneCaps pPhoneCaps);

        internal enum PhoneType { Bluetooth = 1, GsmModule = 2 };
        /// <summary>
        /// It has no StructLayout attribute, but C# structs default to sequential layout, so the
        /// eight fields marshal in declaration order. Their order must match the native struct.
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
    }

    #endregion

    #region Structs

    /// <summary>
    /// Every property is get-only, so an instance cannot change after construction.
    /// </summary>
    public class HfpPhoneCaps
    {
        #region Fields

        private PhoneCapSupport eThreewayCallSupport;
        private PhoneCapSupport eCallsetupSupport;
        private PhoneCapSupport eATPBSupport;
        private PhoneCapSupport eSMSReadSupport;
        private PhoneCapSupport eSMSReceiveNotify;
        private PhoneCapSupport eSMSSendSupport;
        private PhoneCapSupport eSyncMLSupport;
        private PhoneCapSupport eInBandRingingSupport;

        #endregion
        #region Properties

		public PhoneCapSupport ThreewayCallSupport
		{
			get { return eThreewayCallSupport; }
		}

		public PhoneCapSupport CallSetupSupport
		{
			get { return eCallsetupSupport; }
		}

		public PhoneCapSupport ATPBSupport
		{
			get { return eATPBSupport; }
		}

		public PhoneCapSupport SMSReadSupport
		{
			get { return eSMSReadSupport; }
		}
		public PhoneCapSupport SMSReceiveNotify
		{
			get { return eSMSReceiveNotify; }
		}

		public PhoneCapSupport SMSSendSupport
		{
			get { return eSMSSendSupport; }
		}

		public PhoneCapSupport SyncMLSupport
		{
			get { return eSyncMLSupport; }
		}

		public PhoneCapSupport InBandRingingSupport
		{
			get { return eInBandRingingSupport; }
		}

        #endregion
        #region Constructor(s)

        /// <summary>
        /// Copies each field to its namesake. A field added to the native struct needs a matching
        /// field, property and copy line here.
        /// </summary>
        internal HfpPhoneCaps(NativeMethods.HfpPhoneCaps _caps)
        {
            eThreewayCallSupport = _caps.eThreewayCallSupport;
            eCallsetupSupport = _caps.eCallsetupSupport;
            eATPBSupport = _caps.eATPBSupport;
            eSMSReadSupport = _caps.eSMSReadSupport;
            eSMSReceiveNotify = _caps.eSMSReceiveNotify;
            eSMSSendSupport = _caps.eSMSSendSupport;
            eSyncMLSupport = _caps.eSyncMLSupport;
            eInBandRingingSupport = _caps.eInBandRingingSupport;
        }

        /// <summary>
        /// Private, so instances come only from a native capability struct.
        /// </summary>
        private HfpPhoneCaps() { }

        #endregion

        #region ToLine-/LongString Member Methods

        /// <summary>
        /// Joins short codes with " - ". Each enum value prints as its name, or as its number if
        /// the enum defines no name for it.
        /// </summary>
        public string ToLineString()
        {
            string r = "";

            r += "3WC: " + ThreewayCallSupport + " - ";
            r += "CS: " + CallSetupSupport + " - ";
            r += "ATPB: " + ATPBSupport + " - ";
            r += "SMSR: " + SMSReadSupport + " - ";
            r += "SMSRN: " + SMSReceiveNotify + " - ";
            r += "SMSS: " + SMSSendSupport + " - ";
            r += "SML: " + SyncMLSupport + " - ";
            r += "IBR: " + InBandRingingSupport;

            return r;
        }

        /// <summary>
        /// Shows the same eight values with full labels, one per line, with no newline after the
        /// last value.
        /// </summary>
        public string ToLongString()
        {
            string r = "";

            r += "ThreeWayCall: " + ThreewayCallSupport + "\n";
            r += "CallSetup: " + CallSetupSupport + "\n";
            r += "ATPB: " + ATPBSupport + "\n";
            r += "SMSRead: " + SMSReadSupport + "\n";
            r += "SMSReadNotify: " + SMSReceiveNotify + "\n";
            r += "SMSSend: " + SMSSendSupport + "\n";
            r += "SyncML: " + SyncMLSupport + "\n";
            r += "InBandRinging: " + InBandRingingSupport;

            return r;
        }

        #endregion
    }

    #endregion
}
