/*
 * Drives a hands-free phone through the native HFPApi library and simulates hardware key presses
 * through keybd_event. Each call action first asks GetPhone for a handle of the needed phone type,
 * keeps it in nphone and hands it to the matching native call, so no handle is carried from one
 * action to the next. A key press sends a key-down and key-up pair, and a long press repeats
 * key-down for about 1.5 s on its own thread. setTypeResources fills the labels that
 * FindPhoneBookEntry returns, so it must run first or a matched type yields null.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace RadioXoverNavDrv
{
    class PhoneManager
    {
        /// <summary>
        /// HangUpBT, AnswerBT, HangUpEB and GetCallerID pass the int these imports return back to
        /// their caller, while GetPhone, GetPhoneNumber and FindPhoneBookEntry drop it.
        /// </summary>
        [DllImport("HFPApi.dll")]
        private static extern int HFPGetPhoneHandle(ref IntPtr phPhone, uint dwFlags);

        [DllImport("HFPApi.dll")]
        private static extern int HFPHangUp(IntPtr hPhone);

        [DllImport("HFPApi.dll")]
        private static extern int HFPAnswer(IntPtr hPhone);

        /// <summary>
        /// pcch carries the buffer's capacity in, and because it is passed by ref the library can
        /// write a count back into it.
        /// </summary>
        [DllImport("HFPApi.dll")]
        private static extern int HFPGetCallerID(IntPtr hPhone, StringBuilder wszNumber, ref uint pcch);

        [DllImport("HFPApi.dll")]
        private static extern int HFPFindPhoneBookEntry(IntPtr hPhone, string pwzNumber, ref uint pdwIndex, ref uint pdwLocType);

        /// <summary>
        /// Members are cast to byte for keybd_event's bVk, and every value here is below 0x100, so
        /// the cast keeps it intact.
        /// </summary>
        internal enum VirtualKey : int
        {
            Tel = 0x87,
            VolumeUp = 0x21,
            VolumeDown = 0x22,
            Left = 0x25,
            ScanUp = 0x26,
            Right = 0x27,
            ScanDown = 0x28,
            Voice = 0x2D,
            Source = 0x6B,
            TelLungo = 0x1B,
            Mute = 0x2E,
            Sos = 0x70,
            Technician = 0x72,
            Nav = 0x74,
            Unknown = 0xFC

        }

        [DllImport("coredll.dll", EntryPoint = "keybd_event")]
        internal static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);

        private const int KEYEVENTF_EXTENDEDKEY = 1;
        private const int KEYEVENTF_KEYUP = 2;

        /*
         * Key press Routine
         */
        public static void PressKeyRoutine(byte keyCode)
        {
            // Key-up follows key-down at once, with no delay, which gives a single short press.
            keybd_event(keyCode, 0x45, KEYEVENTF_EXTENDEDKEY, 0);
            keybd_event(keyCode, 0x45, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, 0);
        }

        /*
         * Long Press Key Routine: key held down for 15 x 100 ms
         */
        public static void LongPressKeyRoutine(byte keyCode)
        {
            // Fifteen key-down events 100 ms apart hold the key for about 1.5 s before the one
            // key-up, and the calling thread is blocked for that whole time.
            for (int i = 0; i < 15; ++i)
            {
                keybd_event(keyCode, 0x45, KEYEVENTF_EXTENDEDKEY, 0);

                Thread.Sleep(100);
            }
            keybd_event(keyCode, 0x45, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, 0);
        }

        public void PressKey(VirtualKey keyC)
        {
            PressKeyRoutine((byte) keyC);
        }

        private void LongPressKeyThreaded(object vkey)
        {
            // Thread.Start hands the key over as object, so it is unboxed back to VirtualKey
            // before the byte cast.
            LongPressKeyRoutine((byte)(VirtualKey) vkey);
        }

        /// <summary>
        /// Each thread is handed its own key, so a second call cannot change which key the first
        /// holds. Returns at once; the press keeps running on its own thread.
        /// </summary>
        public void LongPressKey(VirtualKey vkey)
        {
            Thread longPressThread = new Thread(LongPressKeyThreaded);
            longPressThread.Start(vkey);
        }

        private IntPtr GetPhone(uint id)
        {
            IntPtr hPhone = IntPtr.Zero;
            
            // The return code is ignored; the handle starts as IntPtr.Zero and callers receive
            // whatever value the call leaves in it.
            HFPGetPhoneHandle(ref hPhone, id);

            return hPhone;
        }

        public int HangUpBT()
        {
            
            // The handle is fetched again for every action instead of reusing nphone from an
            // earlier call.
            nphone =GetPhone(HFP_PHONETYPE_BLUETOOTH);
            return HFPHangUp(nphone);
        }

        public int AnswerBT()
        {
            
            nphone = GetPhone(HFP_PHONETYPE_BLUETOOTH);
            return HFPAnswer(nphone);
        }

        public int HangUpEB()
        {
            
            // Same as HangUpBT, but asks for the GSM module phone type.
            nphone = GetPhone(HFP_PHONETYPE_GSMMODULE);
            return HFPHangUp(nphone);
        }

        public int GetCallerID()
        {
            
            // The caller ID lands in this local buffer and is not returned; only the library's
            // code reaches the caller, and GetPhoneNumber is the variant that returns the text.
            StringBuilder num = new StringBuilder(64);
            uint numcount = (uint)num.Capacity;
			
            nphone = GetPhone(HFP_PHONETYPE_BLUETOOTH);
            return HFPGetCallerID(nphone, num, ref numcount);
        }

        /// <summary>
        /// The HFP return code is dropped, so on failure this returns the empty buffer it started
        /// with.
        /// </summary>
        public string GetPhoneNumber()
        {
            StringBuilder num = new StringBuilder(64);
            uint numcount = (uint)num.Capacity;

            nphone = GetPhone(HFP_PHONETYPE_BLUETOOTH);
            HFPGetCallerID(nphone, num, ref numcount);

            return num.ToString();
        }

        
        public enum PRIVACY_MODE
        {
            PRIVACY_NONE,
            PRIVACY_LOCAL,
            PRIVACY_REMOTE,
        }
        
        /// <summary>
        /// Passed to GetPhone as dwFlags to pick which phone the handle refers to.
        /// </summary>
        const uint HFP_PHONETYPE_BLUETOOTH = 1;
        const uint HFP_PHONETYPE_GSMMODULE = 2;
        
        const ushort HFP_AUDIOPATH_MIC = 1;
        const ushort HFP_AUDIOPATH_SPEAKER = 2;


        /// <summary>
        /// Location types compared against pdwLocType in FindPhoneBookEntry.
        /// </summary>
        const uint HFP_PNTYPE_LOC_WORK = 4;
        const uint HFP_PNTYPE_LOC_HOME = 2;
        const uint HFP_PNTYPE_LOC_MOBILE = 1;

        /// <summary>
        /// Labels indexed 0 for work, 1 for home and 2 for mobile, as set by setTypeResources; each
        /// entry is null until then.
        /// </summary>
        private string[] typeNumber = new string[3];        

        IntPtr nphone;
        
        public PhoneManager()
        {
            nphone = IntPtr.Zero;

        }
        
        public void setTypeResources(string work, string home, string mobile)
        {
            typeNumber[0] = work;
            typeNumber[1] = home;
            typeNumber[2] = mobile;
            
        }
        /// <summary>
        /// Maps the phonebook location type to the text set by setTypeResources. Types other than
        /// 1, 2 and 4 give an empty string. Example: pdwLocType 2 gives typeNumber[1], the home
        /// text.
        /// </summary>
        public string FindPhoneBookEntry(string number)
        {
            
            uint pdwIndex = 0;
            uint pdwLocType = 0;
            string typeInNum = string.Empty;
            nphone = GetPhone(PhoneManager.HFP_PHONETYPE_BLUETOOTH);

            // The return code is ignored; if pdwLocType is still 0 afterwards, no branch matches
            // and the empty string is returned.
            HFPFindPhoneBookEntry(nphone, number, ref pdwIndex, ref pdwLocType);
            
            if (PhoneManager.HFP_PNTYPE_LOC_WORK == pdwLocType)
            {
                typeInNum = typeNumber[0];
            }
            else if (PhoneManager.HFP_PNTYPE_LOC_HOME == pdwLocType)
            {
                typeInNum = typeNumber[1];
            }
            else if (PhoneManager.HFP_PNTYPE_LOC_MOBILE == pdwLocType)
            {
                typeInNum = typeNumber[2];
            }
            return typeInNum;
        }
    }
}
