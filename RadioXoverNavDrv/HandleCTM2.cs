using System;
using Logger = Microsoft.Automotive.Diagnostics.Logger;
using LogZone = Microsoft.Automotive.Diagnostics.LogZone;
using SignalService = Microsoft.Automotive.VehicleNetworking.SignalService.SignalService;
using Signal = Microsoft.Automotive.VehicleNetworking.SignalService.Signal;
using SignalValue = Microsoft.Automotive.VehicleNetworking.SignalService.SignalValue;
using SignalFilter = Microsoft.Automotive.VehicleNetworking.SignalService.SignalFilter;
using SignalAccess = Microsoft.Automotive.VehicleNetworking.SignalService.SignalAccess;
using Map11BIT = Microsoft.Automotive.VehicleNetworking.SignalService.ConvergenceMaps.Map11BIT;
using Map29BIT = Microsoft.Automotive.VehicleNetworking.SignalService.ConvergenceMaps.Map29BIT;

namespace RadioXoverNavDrv
{
    /// <summary>
    /// Reads and writes the privacy, redirection, microphone mute, ring and call status signals on
    /// the body bus. The bus type picks which signal map is used.
    /// </summary>
    class HandleCTM2
    {
        /* current privacy state */
        private Signal PrivacySts;

        /* current phone call redirection state */
        private Signal PhoneCallRedirectionSts;

        /* current microphone mute state */
        private Signal MicrophoneMuteSts;

        /* current ring state */
        private Signal RingSts;

        /* current call 1 state */
        private Signal Call1Sts;

        /* current call 2 state */
        private Signal Call2Sts;

        /* A signal service instance, for all intents, the "application level driver" */
        private SignalService signalService;

        /* the list of SignalFilter to apply to the signal service instance */
        private readonly SignalFilter[] filters;


        public HandleCTM2()
        {
            // Sized for two filters, but no filter is ever assigned.
            filters = new SignalFilter[2];

            try
            {
                // The bus type decides which message map the signals come from. With an
                // unsupported bus type, or if opening fails, the service and signals stay null and
                // later calls throw.
                switch (SignalService.CANBusType)
                {
                    case Microsoft.Automotive.VehicleNetworking.SignalService.CanBusType.Can11Bit:
                        Load11BitMessageMap();
                        break;

                    case Microsoft.Automotive.VehicleNetworking.SignalService.CanBusType.Can29Bit:
                        Load29BitMessageMap();
                        break;

                    default:
                        Logger.WriteLine(LogZone.Info, "RXN:HandleCTM2 does not support bus type " + SignalService.CANBusType + ".  Shutting down...");

                        return;
                }

            }
            catch (Exception e)
            {
                Logger.WriteLine(LogZone.Info, "RXN:HandleCTM2  An exception occured while opening CAN: " + e.Message);
            }
        }

        /// <summary>
        /// On a 29-bit bus, privacy, redirection, mute and ring come from STATUS_CTM2, while call 1
        /// and call 2 come from STATUS_CTM.
        /// </summary>
        private void Load29BitMessageMap()
        {
            Logger.WriteLine(LogZone.Info, "RXN:HandleCTM2:Load29BitMessageMap  Loading 29 bit signals.");

            // open an instance of the signal service
            signalService = SignalService.Open(Microsoft.Automotive.VehicleNetworking.SignalService.SignalAccess.Shared, Map29BIT.BCAN.MapId);

            // obtain a Signal instance for the PrivacySts signal's status   
            PrivacySts = Map29BIT.BCAN.STATUS_CTM2.PrivacyStsSignal;

            // obtain a Signal instance for the PhoneCallRedirectionSts signal's status   
            PhoneCallRedirectionSts = Map29BIT.BCAN.STATUS_CTM2.PhoneCallRedirectionStsSignal;

            // obtain a Signal instance for the MicrophoneMuteSts signal's status  
            MicrophoneMuteSts = Map29BIT.BCAN.STATUS_CTM2.MicrophoneMuteStsSignal;

            // obtain a Signal instance for the rin signal's status   
            RingSts = Map29BIT.BCAN.STATUS_CTM2.RingStsSignal;

            // obtain a Signal instance for the Call1Sts signal's status  
            Call1Sts = Map29BIT.BCAN.STATUS_CTM.Call1StsSignal;

            // obtain a Signal instance for the Call2Sts signal's status  
            Call2Sts = Map29BIT.BCAN.STATUS_CTM.Call2StsSignal;
        }

        /// <summary>
        /// Same signal set as the 29-bit map, taken from STATUS_NCV2 and STATUS_NCV.
        /// </summary>
        private void Load11BitMessageMap()
        {
            Logger.WriteLine(LogZone.Info, "RXN:HandleCTM2:Load11BitMessageMap  Loading 11 bit signals.");

            // open an instance of the signal service
            signalService = SignalService.Open(Microsoft.Automotive.VehicleNetworking.SignalService.SignalAccess.Shared, Map11BIT.BCAN.MapId);

            // obtain a Signal instance for the PrivacySts signal's status   
            PrivacySts = Map11BIT.BCAN.STATUS_NCV2.PrivacyStsSignal;

            // obtain a Signal instance for the PhoneCallRedirectionSts signal's status   
            PhoneCallRedirectionSts = Map11BIT.BCAN.STATUS_NCV2.PhoneCallRedirectionStsSignal;

            // obtain a Signal instance for the MicrophoneMuteSts signal's status  
            MicrophoneMuteSts = Map11BIT.BCAN.STATUS_NCV2.MicrophoneMuteStsSignal;

            // obtain a Signal instance for the rin signal's status   
            RingSts = Map11BIT.BCAN.STATUS_NCV2.RingStsSignal;

            // obtain a Signal instance for the Call1Sts signal's status  
            Call1Sts = Map11BIT.BCAN.STATUS_NCV.Call1StsSignal;

            // obtain a Signal instance for the Call2Sts signal's status  
            Call2Sts = Map11BIT.BCAN.STATUS_NCV.Call2StsSignal;
        }

        /// <summary>
        /// Continuously applies the pending signal changes of the signal service.
        /// </summary>
        private void SendCTM2SignalTxEventHndl()
        {
            try
            {
                // Loops forever. An exception from one processing pass is logged and the loop goes
                // on, so this must run on a thread of its own.
                while (true)
                {
                    try
                    {
                        // apply all post-processing on signal service
                        signalService.ProcessSignalChanges();
                    }
                    catch (Exception e3)
                    {
                        Logger.WriteLine(LogZone.Info, "RXN:ProcessSignalChanges:RegisterSignalRxEventHndl  Exception: " + e3.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(LogZone.Info, "RXN:cCanMsgs:RegisterSignalRxEventHndl  Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Sets privacy, then sets redirection and mute together from wParam. 0 gives redirection 0
        /// and mute 0, 1 gives redirection 1 and mute 0, 2 gives redirection 0 and mute 1. Any
        /// other value leaves both as they are.
        /// </summary>
        public void sendCTM2_NCV2(bool privacy, uint wParam)
        {
            SignalValue[] sendSignalArray = new SignalValue[2];
            SignalValue signalValue;
            int iTempPrivacy = 0;

            if (privacy)
                iTempPrivacy = 1;
            try
            {
               // A signal is written only when its current value differs from the wanted one,
               // which avoids needless updates.
               signalValue = signalService.GetSignal(PrivacySts);
               if (signalValue.ToInt32() != iTempPrivacy)
               {
                   signalValue = new SignalValue(PrivacySts, iTempPrivacy);
                   signalService.SetSignal(signalValue);                 
               }

               sendSignalArray[0] = signalService.GetSignal(PhoneCallRedirectionSts);
               sendSignalArray[1] = signalService.GetSignal(MicrophoneMuteSts);
               if (wParam == 0)
               {
                   if ((sendSignalArray[0].ToInt32() != 0) || (sendSignalArray[1].ToInt32() != 0))
                   {
                       sendSignalArray[0] = new SignalValue(PhoneCallRedirectionSts, 0);
                       sendSignalArray[1] = new SignalValue(MicrophoneMuteSts, 0);
                       // Both signals are written in one call, so the pair changes together.
                       signalService.SetSignals(sendSignalArray);
                   }
               }
               else if (wParam == 1)
               {
                   if ((sendSignalArray[0].ToInt32() != 1) || (sendSignalArray[1].ToInt32() != 0))
                   {
                       sendSignalArray[0] = new SignalValue(PhoneCallRedirectionSts, 1);
                       sendSignalArray[1] = new SignalValue(MicrophoneMuteSts, 0);
                       signalService.SetSignals(sendSignalArray);
                   }
               }
               else if (wParam == 2)
               {
                   if ((sendSignalArray[0].ToInt32() != 0) || (sendSignalArray[1].ToInt32() != 1))
                   {
                       sendSignalArray[0] = new SignalValue(PhoneCallRedirectionSts, 0);
                       sendSignalArray[1] = new SignalValue(MicrophoneMuteSts, 1);
                       signalService.SetSignals(sendSignalArray);
                   }
               }
            }
            catch (Exception e)
            {
                Logger.WriteLine("RXN:sendCTM2_NCV2() Transport Protocol Exception:" + e.Message);
            }
        }

        /// <summary>
        /// Sets a two-state signal to 1 for true or 0 for false, only when it differs from the
        /// current value. Errors are logged and not rethrown.
        /// </summary>
        private void sendGeneralSignal(bool state, Signal signalToSend)
        {
            SignalValue signalValue;
            int tempState = 0;    // state is False
            try
            {
                if (state)
                {
                    tempState = 1;    // state is True
                }
                // get signal value from the shared memory pool
                signalValue = signalService.GetSignal(signalToSend);

                // if the current value differs from the action desired ...
                if (signalValue.ToInt32() != tempState)
                {
                    signalValue = new SignalValue(signalToSend, tempState);
                    // update the signal service's background shadow value, it will be reflected to the bus with the next PST
                    signalService.SetSignal(signalValue);                  
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine("RXN:sendGeneralSignal() Transport Protocol Exception:" + e.Message);
            }

        }

        public void sendRingSts(bool ring)
        {
            Logger.WriteLine("RXN:sendRingSts() Send RingSts status:");
            sendGeneralSignal(ring, RingSts);
        }

        /// <summary>
        /// Unlike the send methods, the read methods do not catch exceptions, so a failed bus open
        /// surfaces here as an exception to the caller.
        /// </summary>
        public int ReadRingStatus()
        {
            int result = 0;

            SignalValue signalValue;
            signalValue = this.signalService.GetSignal(RingSts);
            result = signalValue.ToInt32();

            return result;
        }

        public bool readPrivacySts()
        {
            Logger.WriteLine("RXN:sendRingSts() Read PrivacySts status:");
            int result = 0;

            SignalValue signalValue;
            signalValue = this.signalService.GetSignal(PrivacySts);
            result = signalValue.ToInt32();
            // Any nonzero value counts as privacy on.
            if (result == 0)
                return false;
            return true;
        }

        public void sendPrivacySts(bool privacy)
        {
            Logger.WriteLine("RXN:sendRingSts() Send PrivacySts status:");
            sendGeneralSignal(privacy, PrivacySts);
        }
    }
}
