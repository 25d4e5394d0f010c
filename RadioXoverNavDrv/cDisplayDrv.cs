/*
 * Keeps the display text for up to two calls and writes it to the radio-navigation display through
 * the native RadioNavWriteInfoMessage. Slot 1 lives in State, Caller, Type and Number, and slot 2
 * in the same names ending in 2; an empty string marks missing data, and Unknown stands in for a
 * missing caller or number. HangUp, switchDataCall and the reset methods move or clear slots, and
 * the Info methods turn them into newline-separated text. The InfoCall field is shared, so
 * InfoCall2 appends to whatever InfoCall1 or InfoCallDsy last left there. Every write passes a
 * privacy check from HandleCTM2 first.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Automotive.Diagnostics;
namespace RadioXoverNavDrv
{
    public class cDisplayDrv
    {
        private bool isRadioNav;
        /// <summary>
        /// The slot fields start as empty strings, which every method reads as no data; HangUp and
        /// the InfoMessage methods call CompareTo on them, so they must not be null.
        /// </summary>
        public string State;
        public string State2;
        public string Caller;
        public string Caller2;
        public string Type;
        public string Type2;
        public string Number;
        public string Number2;
        /// <summary>
        /// Fallback text for a missing caller or number; reloadUnknown swaps it.
        /// </summary>
        public string Unknown;
        /// <summary>
        /// Working buffer shared by InfoCallDsy, InfoCall1 and InfoCall2, and its content carries
        /// over between calls.
        /// </summary>
        private string InfoCall;
        private HandleCTM2 oCTM2;
        public int HangUpInProgress;
        public int RejectInProgress;
        public bool needIncomingUpdate;
        public bool outInProgress;
        /// <summary>
        /// CharSet.Unicode marshals the message as a UTF-16 string.
        /// </summary>
        [DllImport("RadioNavDisplayDrv.dll", CharSet = CharSet.Unicode)]
        private static extern int RadioNavWriteInfoMessage(int nLayoutIndex, string wszMessage);
        
        /// <summary>
        /// Values go to nLayoutIndex, and each Clear member is the odd number one below the member
        /// it pairs with, for example ClearIncomingCall 19 and IncomingCall 20.
        /// </summary>
        public enum InfoCode
        {
            ClearOutgoingCall = 17,
            OutgoingCall = 18,
            ClearIncomingCall = 19,
            IncomingCall = 20,
            ClearIncomingSMSnoRead = 21,
            IncomingSMSnoRead = 22,
            ClearIncomingSMSrr = 23,
            IncomingSMSrr = 24,
            ClearBTConnected = 25,
            BTConnected = 26,
            ClearConnectedCall = 27, 
            ConnectedCall = 28,
        };
        
        
        public cDisplayDrv(bool status, string Unkn)
        {
            Logger.WriteLine(LogZone.Info, "RXN:cDisplayDrv:cDisplayDrv() called!");
            this.isRadioNav = status;
            this.Unknown = Unkn;
            this.State = string.Empty;
            this.State2 = string.Empty;
            this.Caller = string.Empty;
            this.Caller2 = string.Empty;
            this.Type = string.Empty;
            this.Type2 = string.Empty;
            this.Number = string.Empty;
            this.Number2 = string.Empty;
            this.InfoCall = string.Empty;
            this.HangUpInProgress = 0;
            this.RejectInProgress = 0;
            this.needIncomingUpdate = false;
            // Its readPrivacySts is asked on every RadioNavWriteInfoMessage_Drv call.
            this.oCTM2 = new HandleCTM2();
        }
        
        public void HangUp(string hangNumber)
        {
            // Slot 2 is matched first, using CompareTo's culture-sensitive comparison. On a slot 2
            // match, slot 2's data moves into slot 1, replacing it, and slot 2 is cleared. On a
            // slot 1 match, slot 1 is kept and only slot 2 is cleared.
            if (this.Number2.CompareTo(hangNumber) == 0)
            {
                this.State = this.State2;
                this.Caller = this.Caller2;
                this.Type = this.Type2;
                this.Number = this.Number2;
                this.State2 = string.Empty;
                this.Caller2 = string.Empty;
                this.Type2 = string.Empty;
                this.Number2 = string.Empty;
            }
            else if (this.Number.CompareTo(hangNumber) == 0)
            {
                this.State2 = string.Empty;
                this.Caller2 = string.Empty;
                this.Type2 = string.Empty;
                this.Number2 = string.Empty;
            }
            else
            {
                Logger.WriteLine(LogZone.Info, "RXN:cDisplayDrv():HangUp() - HangUp Number not recognize!!");
            }
            
            
        }
            
        public string InfoMessage()
        {

            string number;
            // An empty Number is replaced by Unknown, but an empty State, Caller or Type stays as
            // an empty line. Example: State S with the rest empty yields S, two empty lines, then
            // the Unknown text, four lines in all.
            if (this.Number.CompareTo("")==0)
            {
                number = this.Unknown;
            }
            else
            {
                number = this.Number;
            }
                
            string info = this.State + "\n" + this.Caller + "\n" + this.Type + "\n" + number;
            return info;
        }

        public string InfoMessage2()
        {
            string number;

            // Builds the same four-line layout for slot 2.
            if (this.Number2.CompareTo("") == 0)
            {
                number = this.Unknown;
            }
            else
            {
                number = this.Number2;
            }

            string info = this.State2 + "\n" + this.Caller2 + "\n" + this.Type2 + "\n" + number;
            return info;
        }
        
        

        /// <summary>
        /// Each slot gives one line: its Caller if set, else its Number, else Unknown. Example:
        /// slot 1 with Number 123 and no Caller, and slot 2 empty, gives 123 and then Unknown on
        /// the second line.
        /// </summary>
        public string InfoCallDsy()              // general case
        {
            if (this.Caller != string.Empty)
            {
                InfoCall = this.Caller;
            }
            else if (this.Number != string.Empty)
            {
                InfoCall = this.Number;
            }
            else
            {
                InfoCall = this.Unknown;
            }

            InfoCall += "\n";

            if (this.Caller2 != string.Empty)
            {
                InfoCall += this.Caller2;
            }
            else if (this.Number2 != string.Empty)
            {
                InfoCall += this.Number2;
            }
            else
            {
                InfoCall += this.Unknown;
            }
            Logger.WriteLine("|--------------     RXN:InfoCallDsy(): " + InfoCall + "         -------|");
            return InfoCall;
        }
                
        public void resetCall2()
        {
            this.State2 = string.Empty;
            this.Caller2 = string.Empty;
            this.Type2 = string.Empty;
            this.Number2 = string.Empty; 
        }
        
        public void resetCall1()
        {
            this.State = string.Empty;
            this.Caller = string.Empty;
            this.Type = string.Empty;
            this.Number = string.Empty;
        }
        
        /// <summary>
        /// Overwrites the shared InfoCall field with slot 1's line alone, which InfoCall2 can then
        /// extend.
        /// </summary>
        public string InfoCall1()
        {
            if (this.Caller != string.Empty)
            {
                InfoCall = this.Caller;
            }
            else if (this.Number != string.Empty)
            {
                InfoCall = this.Number;
            }
            else
            {
                InfoCall = this.Unknown;
            }
            return InfoCall;
        }
        
        
        public string InfoCall2()
        {
            // Appends rather than resets, so the result depends on what InfoCall last held: after
            // InfoCall1 it has two lines, and after InfoCallDsy three.
            InfoCall += "\n";

            if (this.Caller2 != string.Empty)
            {
                InfoCall += this.Caller2;
            }
            else if (this.Number2 != string.Empty)
            {
                InfoCall += this.Number2;
            }
            else
            {
                InfoCall += this.Unknown;
            }
            return InfoCall;
        }
        
        /// <summary>
        /// calls must hold two entries unless calls[0] and ring are both 1. Both lines are built
        /// when calls[0] and ring are both 1, or when calls[1] is 1. When only ring is 1, just slot
        /// 1's line is built, and otherwise the result is the empty string. Example: calls {0,0}
        /// with ring 1 gives InfoCall1's result.
        /// </summary>
        public string ConnectedInfo(int[] calls, int ring)
        {
            // This local hides the InfoCall field, but InfoCallDsy and InfoCall1 still update the
            // field; each builds it anew, so asking again gives the same lines.
            String InfoCall = "";

            if ((calls[0] == 1 && ring == 1) || calls[1] == 1)
            {
                InfoCall = InfoCallDsy(); //info1 + info2
            }
            else if (ring == 1)
            {
                InfoCall = InfoCall1(); //call1 vide, call2 vide -> info1 uniquement
            }

            return InfoCall;
        }

        
        /// <summary>
        /// With privacy active, only the BT connect layouts (InfoCode.ClearBTConnected and
        /// BTConnected) are written; any other layout is left unwritten and 0 is returned. The
        /// first branch runs when readPrivacySts returns false.
        /// </summary>
        public int RadioNavWriteInfoMessage_Drv(int nLayoutIndex, string wszMessage)
        {
            // When privacy is off, any layout is logged and written, and the library's code is
            // returned.
            if (!this.oCTM2.readPrivacySts())
            {
                Logger.WriteLine("RNAV Display :\n" + wszMessage);
                return cDisplayDrv.RadioNavWriteInfoMessage(nLayoutIndex, wszMessage);
            }
            else if (nLayoutIndex == (int)InfoCode.BTConnected || nLayoutIndex == (int)InfoCode.ClearBTConnected)
            {
                Logger.WriteLine("RNAV Display :\n" + wszMessage);
                return cDisplayDrv.RadioNavWriteInfoMessage(nLayoutIndex, wszMessage);
            }
            return 0;
        }

        /// <summary>
        /// With only call1 true, slot 2 is copied into slot 1 and slot 2 is cleared; with only
        /// call2 true, slot 1 goes into slot 2 and slot 1 is cleared. When both are true the slots
        /// swap field by field, and when neither is true both are cleared.
        /// </summary>
        public void switchDataCall(bool call1, bool call2)
        {
            if (call1 ^ call2)
            {
                if (call1)     // call1 plein, call2 vide - switch donne call2 dans call1 et vide 2
                {
                    this.State = this.State2;
                    this.Caller = this.Caller2;
                    this.Type = this.Type2;
                    this.Number = this.Number2;
                    this.State2 = string.Empty;
                    this.Caller2 = string.Empty;
                    this.Type2 = string.Empty;
                    this.Number2 = string.Empty;
                }
                else            // vice versa...
                {
                    this.State2 = this.State;
                    this.Caller2 = this.Caller;
                    this.Type2 = this.Type;
                    this.Number2 = this.Number;
                    this.State = string.Empty;
                    this.Caller = string.Empty;
                    this.Type = string.Empty;
                    this.Number = string.Empty;
                }
            }
            else if (call1 && call2)
            {
                // Each field goes through the temporary save, because assigning slot 2 to slot 1
                // first would lose slot 1's value.
                string save = this.State;
                this.State = this.State2;
                this.State2 = save;

                save = this.Caller;
                this.Caller = this.Caller2;
                this.Caller2 = save;

                save = this.Type;
                this.Type = this.Type2;
                this.Type2 = save;

                save = this.Number;
                this.Number = this.Number2;
                this.Number2 = save;
            }
            else // les 2 calls sont vides...
            {
                this.State = string.Empty;
                this.State2 = string.Empty;
                this.Caller = string.Empty;
                this.Caller2 = string.Empty;
                this.Type = string.Empty;
                this.Type2 = string.Empty;
                this.Number = string.Empty;
                this.Number2 = string.Empty;
            }
        }
        
        public void reloadUnknown(string Unkn)
        {
            Logger.WriteLine(LogZone.Info, "RXN:cDisplayDrv:reloadUnknown() called!");
            // Only strings built after this use the new text, and nothing already on the display
            // is rewritten here.
            this.Unknown = Unkn;
        }
        
    }
}
