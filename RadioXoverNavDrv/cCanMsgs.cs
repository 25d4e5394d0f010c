/*
 * Opens the vehicle signal service on the 11-bit or 29-bit map chosen by the bus type and binds
 * eight vocal-instruction signals and several status signals. When a radio-nav unit is connected
 * and an HMI is given, it then starts a thread that registers change handlers and processes signal
 * changes in an endless loop. A vocal-instruction change posts all eight values as an int array to
 * the HMI callback on the UI context. Acknowledgement, remote-command, mute and call changes
 * become a KeyNav raised through eventKeyNav. A power-status change updates valuePowerStsSignal
 * and raises eventPowerRN on value 2. The map loaders must run before registration, since they set
 * signalService and every Signal field.
 */
namespace RadioXoverNavDrv
{
    using System;
    using System.Threading;
    using Microsoft.Automotive.VehicleNetworking.SignalService;
    using ConvergenceMaps = Microsoft.Automotive.VehicleNetworking.SignalService.ConvergenceMaps;
    using Microsoft.Automotive.Diagnostics;
    using Microsoft.Automotive.Threading;

    /// <summary>
    /// Wraps one KeyNav value so it can travel through the EventArgs parameter of eventKeyNav.
    /// </summary>
    class Event : EventArgs
    {
        public KeyNav mykey;
        public Event(KeyNav keyN)
        {
            this.mykey = keyN;
        }
    }


    class cCanMsgs
    {
        /// <summary>
        /// The values 11 to 18 are matched against the current RemoteCommandCode reading in
        /// RxRemoteCmdCodeEvHndl. CallAccepted also serves as the reference value of the
        /// remote-command filter.
        /// </summary>
        public enum CommandCode
        {
            CallAccepted = 11,
            CallRejected = 12,
            ReadSMSAccepted = 13,
            ReadSMSRejected = 14,
            MuteToggle = 15,
            CallRedirection = 16,
            CallsSwitch = 17,
            CloseCall = 18
        }

        public delegate void EvtPressHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised from the signal-processing thread with an Event carrying the chosen KeyNav, and
        /// only when that key is not Idle.
        /// </summary>
        public event EvtPressHandler eventKeyNav;

        public delegate void EvtPowerStsSignal(object sender, EventArgs e);

        /// <summary>
        /// Raised with an empty EventArgs, and only when the power status reads exactly 2.
        /// </summary>
        public event EvtPowerStsSignal eventPowerRN;

        private SignalService signalService;

		/// <summary>
		/// The four filters are registered together under one handler. By index they hold the
		/// acknowledgement, the remote command, mute and the second call status.
		/// </summary>
		private SignalFilter[] filters = new SignalFilter[4];

        /// <summary>
        /// The order is fixed by the loaders: signal i ends up in bits[i] of the array posted to
        /// the HMI callback.
        /// </summary>
        private Signal[] vocalInstruction = new Signal[8];

        private Signal InfoCodeAck;
        private Signal RemoteCommandCode;
        private Signal DriveMeReceptionSts;
        private Signal TelSts;
        private Signal MuteSts;
        private Signal Call1Sts;
        private Signal Call2Sts;
        private Signal RadioNavActive;
        /// <summary>
        /// Holds the last power status seen by RxRemotePowerEvent and starts at 0. It is written on
        /// the processing thread, and ReadPowerStsSignal does not touch it.
        /// </summary>
        public int valuePowerStsSignal;

        /// <summary>
        /// Assigned only when a radio-nav unit is connected and ohmi is non-null; it receives the
        /// eight-int array from RxSignalEvHndl.
        /// </summary>
        private UIContextOperationCallback oUIContextCallBack;

        private RadioXoverNavDrv oCallerObject;

        public cCanMsgs(cHmi ohmi, cVehicleConfig oVehicleCon, RadioXoverNavDrv oCallerObj)
        {
            this.oCallerObject = oCallerObj;
            this.valuePowerStsSignal = 0;

            try
            {
                // Both loaders assign the same set of fields, so every handler below works the
                // same whichever map is chosen.
                switch (SignalService.CANBusType)
                {
                    case CanBusType.Can11Bit:
                        this.Load11BitMessageMap();
                        break;
                    case CanBusType.Can29Bit:
                        this.Load29BitMessageMap();
                        break;
                    default:
                        Logger.WriteLine(LogZone.Error, "RXN:cCanMsgs does not support bus type " + SignalService.CANBusType + ".  Shutting down...");
                        // Returning here skips the thread start, so no handler is registered and
                        // signalService is never opened.
                        return;
                }
            }
            catch (Exception ex)
            {
				// A loading failure is only logged; construction goes on to the thread start
				// below.
				Logger.WriteLine(LogZone.Error, "RXN:cCanMsgs  An exception occured while opening CAN: " + ex.Message);
			}
			// Without both conditions no handlers are registered and neither event ever fires.
			// ReadPowerStsSignal and ReadCallStatus still read signalService directly.
			if (oVehicleCon.IsRadioNavConnected() && ohmi != null)
            {
                // API Microsoft.Automotive.Threading.CurrentContext.BeginInvoke(...) ha il problema della casscade fra threads nascosto (incapsulato ben bene)
                // API Microsoft.Automotive.Threading.UIContext.CurrentContext.BeginInvoke(...) mette al riparo da questo problema.
                this.oUIContextCallBack = new UIContextOperationCallback(ohmi.UIContextCallBackFnc);

                // A separate thread is needed because RegisterSignalRxEventHndl never returns once
                // its processing loop starts.
                Thread th = new Thread(RegisterSignalRxEventHndl);
                th.Start();
            }
        }

        /// <summary>
        /// On this map the acknowledgement signals come from RMN_ACK and the call statuses from
        /// STATUS_CTM.
        /// </summary>
        private void Load29BitMessageMap()
        {
            Logger.WriteLine(LogZone.Error, "RXN:cCanMsgs:Load29BitMessageMap  Loading 29 bit signals.");
            // The later GetSignal and GetSignals reads all go through the instance opened here.
            signalService = SignalService.Open(SignalAccess.ReadWrite, ConvergenceMaps.Map29BIT.BCAN.MapId);

            vocalInstruction[0] = ConvergenceMaps.Map29BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction1Signal;
            vocalInstruction[1] = ConvergenceMaps.Map29BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction2Signal;
            vocalInstruction[2] = ConvergenceMaps.Map29BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction3Signal;
            vocalInstruction[3] = ConvergenceMaps.Map29BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction4Signal;
            vocalInstruction[4] = ConvergenceMaps.Map29BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction5Signal;
            vocalInstruction[5] = ConvergenceMaps.Map29BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction6Signal;
            vocalInstruction[6] = ConvergenceMaps.Map29BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction7Signal;
            vocalInstruction[7] = ConvergenceMaps.Map29BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction8Signal;

            InfoCodeAck = ConvergenceMaps.Map29BIT.BCAN.RMN_ACK.InfoCodeAckSignal;
            RemoteCommandCode = ConvergenceMaps.Map29BIT.BCAN.STATUS_RMN.RemoteCommandCodeSignal;
            DriveMeReceptionSts = ConvergenceMaps.Map29BIT.BCAN.RMN_ACK.DriveMeReceptionStsSignal;
            TelSts = ConvergenceMaps.Map29BIT.BCAN.STATUS_RMN.TelStsSignal;
            MuteSts = ConvergenceMaps.Map29BIT.BCAN.STATUS_RMN.MuteCntrlSignal;
            Call1Sts = ConvergenceMaps.Map29BIT.BCAN.STATUS_CTM.Call1StsSignal;
            Call2Sts = ConvergenceMaps.Map29BIT.BCAN.STATUS_CTM.Call2StsSignal;
            RadioNavActive = ConvergenceMaps.Map29BIT.BCAN.STATUS_RMN.PowerStsSignal;
        }

        /// <summary>
        /// This map differs from the 29-bit one only in taking the acknowledgement signals from
        /// NRR_RMN_ACK and the call statuses from STATUS_NCV.
        /// </summary>
        private void Load11BitMessageMap()
        {
            Logger.WriteLine(LogZone.Error, "RXN:cCanMsgs:Load11BitMessageMap  Loading 11 bit signals.");
            signalService = SignalService.Open(SignalAccess.ReadWrite, ConvergenceMaps.Map11BIT.BCAN.MapId);

            vocalInstruction[0] = ConvergenceMaps.Map11BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction1Signal;
            vocalInstruction[1] = ConvergenceMaps.Map11BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction2Signal;
            vocalInstruction[2] = ConvergenceMaps.Map11BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction3Signal;
            vocalInstruction[3] = ConvergenceMaps.Map11BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction4Signal;
            vocalInstruction[4] = ConvergenceMaps.Map11BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction5Signal;
            vocalInstruction[5] = ConvergenceMaps.Map11BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction6Signal;
            vocalInstruction[6] = ConvergenceMaps.Map11BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction7Signal;
            vocalInstruction[7] = ConvergenceMaps.Map11BIT.BCAN.ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction8Signal;

            InfoCodeAck = ConvergenceMaps.Map11BIT.BCAN.NRR_RMN_ACK.InfoCodeAckSignal;
            RemoteCommandCode = ConvergenceMaps.Map11BIT.BCAN.STATUS_RMN.RemoteCommandCodeSignal;
            DriveMeReceptionSts = ConvergenceMaps.Map11BIT.BCAN.NRR_RMN_ACK.DriveMeReceptionStsSignal;
            TelSts = ConvergenceMaps.Map11BIT.BCAN.STATUS_RMN.TelStsSignal;
            MuteSts = ConvergenceMaps.Map11BIT.BCAN.STATUS_RMN.MuteCntrlSignal;
            Call1Sts = ConvergenceMaps.Map11BIT.BCAN.STATUS_NCV.Call1StsSignal;
            Call2Sts = ConvergenceMaps.Map11BIT.BCAN.STATUS_NCV.Call2StsSignal;
            RadioNavActive = ConvergenceMaps.Map11BIT.BCAN.STATUS_RMN.PowerStsSignal;
        }

        /// <summary>
        /// Runs on the worker thread started by the constructor and relies on the fields a loader
        /// has already set.
        /// </summary>
        private void RegisterSignalRxEventHndl()
        {
            try
            {
                // These are the reference values for the two compare filters: the acknowledgement
                // against 0 and the remote command against CallAccepted, which is 11.
                SignalValue infoCodeAckRX   = new SignalValue(InfoCodeAck,       0);
                SignalValue remoteCommandRX = new SignalValue(RemoteCommandCode, (int)CommandCode.CallAccepted);

                filters[0] = new SignalFilterCompareToX(infoCodeAckRX.Signal, true, infoCodeAckRX);
                filters[1] = new SignalFilterCompareToX(remoteCommandRX.Signal, false, remoteCommandRX);
                filters[2] = new SignalFilterComparison(MuteSts, SignalComparisonOperator.NotEqualTo);
                filters[3] = new SignalFilterComparison(Call2Sts, SignalComparisonOperator.EqualTo);

                SignalFilter powerFilter = new SignalFilterComparison(RadioNavActive, SignalComparisonOperator.EqualTo);

				// A change on the first vocal-instruction signal alone triggers the handler, which
				// then reads all eight.
				signalService.RegisterSignalChangeHandler(vocalInstruction[0], new SignalChangedEventHandler(RxSignalEvHndl));
				// All four filters share one handler, which tells them apart by the id of the
				// changed signal.
				signalService.RegisterSignalChangeHandler(filters, new SignalChangedEventHandler(RxRemoteCmdCodeEvHndl));
				signalService.RegisterSignalChangeHandler(powerFilter, new SignalChangedEventHandler(RxRemotePowerEvent));

				// The loop never ends. An exception from one ProcessSignalChanges call is logged
				// and the next call is made, so the outer catch only sees failures in building
				// filters or registering handlers.
				while (true)
                {
                    try
                    {
						signalService.ProcessSignalChanges();
					}
					catch (Exception e)
                    {
						Logger.WriteLine(LogZone.Error, "ProcessSignalChanges:RegisterSignalRxEventHndl  Exception: "+e.Message);
					}
				}
			}
			catch (Exception ex)
            {
				// Reaching here ends the thread, so no further signal changes are processed.
				Logger.WriteLine(LogZone.Error, "RXN:cCanMsgs:RegisterSignalRxEventHndl  Exception: " + ex.Message);
			}
		}

        private void RxSignalEvHndl(object sender, SignalChangedEventArgs e)
        {
            // All eight values are read in one call instead of using the single value carried in
            // e.
            SignalValue[] data = signalService.GetSignals(vocalInstruction);
            int[] bits = new int[8];
            // A null result or a length other than 8 posts nothing.
            if (data != null && data.Length == 8)
            {
                for (int i = 0; i < 8; i++)
                {
                    // An invalid signal becomes 0, so the array always holds eight ints. For
                    // example, if only the third signal is invalid and the others read 5, bits is
                    // {5,5,0,5,5,5,5,5}.
                    if (data[i] is InvalidSignalValue)
                    {
                        bits[i] = 0;
                    }
                    else
                    {
                        bits[i] = data[i].ToInt32();
                    }
                }
                // BeginInvoke queues the callback on the UI context without waiting. A new bits
                // array is built on each change, so queued posts never share one array.
                UIContext.CurrentContext.BeginInvoke(this.oUIContextCallBack, bits);
            }
        }

        /// <summary>
        /// Picks at most one KeyNav per change, in the order acknowledgement, remote command, mute,
        /// second call status, comparing signal ids. The first match wins.
        /// </summary>
        private void RxRemoteCmdCodeEvHndl(object sender, SignalChangedEventArgs e)
{
// Gestisce segnali dal CAN:
// 1. Call Notified/Call Ended
// 2. Call Accepted/Rejected
// 3. SMS Read/Not Read
// 4. Generazione Mute
// 5. Redirect
            KeyNav k = KeyNav.Idle;

            try
            {
                if (InfoCodeAck.SignalId == e.SignalValue.Signal.SignalId)
                {
                    // Drive Me received
                    SignalValue dmsigSts = signalService.GetSignal(DriveMeReceptionSts);
                    // A reception status of 1 gives ok and 0 gives ko. Any other value leaves k
                    // Idle, so nothing is raised.
                    if (1 == dmsigSts.ToInt32())
                    {
                        k = KeyNav.DriveMeReception_ok;
                    }
                    else if (dmsigSts.ToInt32() == 0)
                    {
                        k = KeyNav.DriveMeReception_ko;
                    }
                } // if
                else if (RemoteCommandCode.SignalId == e.SignalValue.Signal.SignalId)
                {
                    Logger.WriteLine(LogZone.Error, "RXN:RxRemoteCmdCodeEvHndl: " + e.SignalValue.Signal.SignalId.ToString());
                    // The current value is read again from the service rather than taken from
                    // e.SignalValue.
                    SignalValue v = signalService.GetSignal(e.SignalValue.Signal);
                    Logger.WriteLine(LogZone.Error, "RXN:RemoteCmdCode value: " + v.ToInt32().ToString());
                    // An accepted call and an accepted SMS read both accept, a rejected and a closed
                    // call both reject, a rejected SMS read ignores; any other code leaves Idle.
                    switch (v.ToInt32())
                    {
                        case (int)CommandCode.CallAccepted:
                            k = KeyNav.AcceptCc;
                            break;
                        case (int)CommandCode.CallRejected:
                            k = KeyNav.RejectCc;
                            break;
                        case (int)CommandCode.ReadSMSAccepted:
                            k = KeyNav.AcceptCc;
                            break;
                        case (int)CommandCode.ReadSMSRejected:
                            k = KeyNav.IgnoreCc;
                            break;
                        case (int)CommandCode.CallRedirection:
                            k = KeyNav.Redirect;
                            break;
                        case (int)CommandCode.CallsSwitch:
                            k = KeyNav.Switch;
                            break;
                        case (int)CommandCode.MuteToggle:
                            k = KeyNav.MutePress;
                            break;
                        case (int)CommandCode.CloseCall:
                            k = KeyNav.RejectCc;
                            break;
                        default:
                            break;
                    } // switch
                } // if
                else if (MuteSts.SignalId == e.SignalValue.Signal.SignalId)
                {
                    // Any mute change that passes its filter gives MutePress, whatever the new
                    // value.
                    k = KeyNav.MutePress;
                } // if
                else if (Call2Sts.SignalId == e.SignalValue.Signal.SignalId)
                {
                    // Both call statuses are read fresh after a second-call change. Call2=1 with
                    // Call1=1 gives Conference and Call2=1 with Call1≠1 gives Switch. Call2≠1 with
                    // Call1=1 gives EndConference, and otherwise the result is Idle. For example,
                    // Call1=1 and Call2=0 gives EndConference.
                    SignalValue callStsOne = signalService.GetSignal(Call1Sts);
                    SignalValue callStsTwo = signalService.GetSignal(Call2Sts);
                    if (callStsTwo.ToInt32() == 1)
                    {
                        if (callStsOne.ToInt32() == 1)
                        {
                            // Conference
                            k = KeyNav.Conference;
                        }
                        else
                        {
                            // Switch
                            k = KeyNav.Switch;
                        }
                    }
                    else if (callStsOne.ToInt32() == 1)
                    {
                        // End conference
                        k = KeyNav.EndConference;
                    }
                    else
                    {
                        // I can enter in this case in case of idle too.
                        k = KeyNav.Idle;
                    }
                } // if

            }
            catch (Exception ex)
            {
                // The exception is only logged, and whatever k holds at that point still goes
                // through the check below.
                Logger.WriteLine(LogZone.Error, "RXN:RxRemoteCmdCodeEvHndl  An exception occured while opening CAN: " + ex.Message);
            }
            // Idle is never raised, and the null check skips the call when nobody has subscribed.
            if (this.eventKeyNav != null && k != KeyNav.Idle)
            {
                this.eventKeyNav(this, new Event(k));
            }

        } // func

        /// <summary>
        /// Stores each new power reading. For example, a reading of 1 is stored with no event,
        /// while a reading of 2 is stored and raises eventPowerRN.
        /// </summary>
        private void RxRemotePowerEvent(object sender, SignalChangedEventArgs e)
        {
            if (this.RadioNavActive.SignalId == e.SignalValue.Signal.SignalId)
            {
                SignalValue sp = signalService.GetSignal(this.RadioNavActive);
                this.valuePowerStsSignal = sp.ToInt32();

                Logger.WriteLine(LogZone.Error, "RXN:RxRemotePowerEvent  Ricevuto Power event: " + this.valuePowerStsSignal);
                if (this.valuePowerStsSignal == 2 && this.eventPowerRN != null)
                {
                    this.eventPowerRN(this, new System.EventArgs());
                }
            } //if
        } //func

        /// <summary>
        /// Reads the power status synchronously on the caller's thread, independent of the
        /// processing loop, and does not update valuePowerStsSignal. A failed read and a real
        /// reading of 0 both return 0.
        /// </summary>
        public int ReadPowerStsSignal()
        {
            int valueSignal = 0;
            try
            {
                SignalValue s = signalService.GetSignal(this.RadioNavActive);
                valueSignal = s.ToInt32();
                Logger.WriteLine(LogZone.Error, "RXN:ReadPowerStsSignal  LETTO VALORE: " + valueSignal);
            }
            catch (Exception ex)
            {
                Logger.WriteLine(LogZone.Error, "RXN:ReadPowerStsSignal  EXCEPTION: " + ex.Message);
                return 0;
            }

            return valueSignal;
        }

		/// <summary>
		/// Gets the call1 and call2 status
		/// </summary>
		/// <returns>array<br/>
		/// - signals[0] -> call1<br/>
		/// - signals[1] -> call2
		/// </returns>
		public int[] ReadCallStatus()
		{
			// Unlike ReadPowerStsSignal there is no try/catch here, so an exception from GetSignal
			// reaches the caller. The values are returned raw, as the conference logic in
			// RxRemoteCmdCodeEvHndl reads them.
			int[] onCalls = new int[2];

			SignalValue callStsOne = signalService.GetSignal(Call1Sts);
			SignalValue callStsTwo = signalService.GetSignal(Call2Sts);

			onCalls[0] = callStsOne.ToInt32();
			onCalls[1] = callStsTwo.ToInt32();

			return onCalls;
		}
    } // class
} // namespace
