/*
 * Connects a Bluetooth phone stack to an in-car RadioNav display and to CAN messages. Inizialize
 * must run first. It builds the shared helpers: phone state, vehicle config, user settings and the
 * CTM2 sender. Only when a RadioNav is detected does it also create the HMI, display driver and
 * CAN objects and subscribe the phone, power, speech and CAN events. Phone events and CAN key
 * presses then move a call state machine held in oPhoneStatus.status between Idle, FirstCall,
 * CallWaiting, SecondDial, SecondCallConnected, CallConnected and ConferenceCall, and most moves
 * write or clear an info message on the RadioNav and send ring status. A refresh timer re-sends
 * the connected call screen, a second timer starts a DriveMe message search, and the connected
 * phone's address and privacy setting are kept in step on connect, disconnect and key on.
 */
using System;
using System.IO.Ports;
using System.Media;

using Microsoft.Win32;

using Microsoft.Automotive;
using Microsoft.Automotive.Diagnostics;
using Microsoft.Automotive.Power;
using Microsoft.Automotive.DigitalIO;
using Microsoft.Automotive.Threading;
using Microsoft.Automotive.Speech;
using Microsoft.Automotive.Windows.Controls;
using Microsoft.Automotive.Windows;
using Microsoft.Automotive.InterprocessCommunication;
using Microsoft.Automotive.Telephony;

using QUAVIRIX.PhoneLib.BTPair;

namespace RadioXoverNavDrv
{
    //New BT APIs removed calls to IsPowerManagerRunning
    public class RadioXoverNavDrv
    {
        /// <summary>
        /// These delays are in milliseconds. to6Delay and to7Delay are not used in this file.
        /// eightDelay (8000) drives the call refresh timer and fiveDelay (5000) the DriveMe search
        /// timer.
        /// </summary>
        const int to6Delay = 1000;
        const int to7Delay = 5000;
        const int eightDelay = 8000;
        const int fiveDelay = 5000;

        NonVisualPanel _speechPanel;
        /// <summary>
        /// Created only on the RadioNav branch of Inizialize. Handlers such as OnShuttingDown and
        /// the culture and DriveMe handlers call into it directly, so they rely on that branch
        /// having run.
        /// </summary>
        public cHmi oHmi;
        cCanMsgs oCanMsgs;
        /// <summary>
        /// Phone dialer instance taken from PhoneAppDialer.Value. Its port and call events feed the
        /// connect handlers and the call state machine below.
        /// </summary>
        private PhoneAppDialer oPhone;
        /// <summary>
        /// Kept in a field so the power notification object that raises OnPowerEvent stays
        /// referenced after Inizialize returns.
        /// </summary>
        private AutomotivePowerNotifications power;
        cUserSettings oUserSettings;
        cVehicleConfig oVehicleConfig;
        /// <summary>
        /// Sends ring status, privacy status and the NCV2 frame. It is created in Inizialize if
        /// still null, and created again in BtPhoneConnectedEventHndl when it is null there.
        /// </summary>
        HandleCTM2 oCTM2;
        string StartingDirectory;
        /// <summary>
        /// Holds the call state, flagCall, VehicleKeyOn, the connected phone address and the board
        /// type. Almost every handler reads and writes it, so the order in which events arrive
        /// decides the state.
        /// </summary>
        cPhoneState oPhoneStatus;
        /// <summary>
        /// Sends virtual Tel, Mute and Source key presses to the phone and turns a phone number
        /// into the phone book type label shown on screen.
        /// </summary>
        private PhoneManager interceptCall;
        private DriveMe oDriveMe;
        /// <summary>
        /// Started when a call is dialled or connected and stopped when a hang-up leaves the state
        /// Idle. Every Start is guarded by IsEnabled, so repeated events do not restart the period.
        /// </summary>
        private UITimer callInProgress;
        /// <summary>
        /// Started by the CAN power event and stopped by its own first tick, so each Start gives a
        /// single DriveMe search.
        /// </summary>
        private UITimer findDMmessage;

        /// <summary>
        /// Holds two call slots: State, Caller, Type and Number, and the same fields ending in 2.
        /// It also holds the RejectInProgress and needIncomingUpdate flags. Handlers fill a slot
        /// and then send InfoMessage, InfoMessage2 or InfoCallDsy with an InfoCode.
        /// </summary>
        public cDisplayDrv oDisplayDrv;

        /// <summary>
        /// Byte values count up from MicrophoneMuteSts = 0, so PhoneCallRedirection is 1,
        /// PrivacyStatus 2, RingSts 3, IncomingSmsNotification 4 and RemoveSmsNotification 5.
        /// Inserting a member shifts every later value.
        /// </summary>
        private enum MessageType : byte
        {
            //Can be sent from SMS to RadioNav
            MicrophoneMuteSts = 0,      //Param: 1 = enable, 0 = disable
            //Can be received from RadioNav
            PhoneCallRedirection,       //Param: KeyName=enum KeyNav
            PrivacyStatus,              //Param: 1 = enable, 0 = disable
            RingSts,
            IncomingSmsNotification,
            RemoveSmsNotification,
        };

        /// <summary>
        /// Must be called before any other member. Any exception in the body is logged and
        /// swallowed, so a failure part-way leaves every field set after the failing step
        /// unassigned. All phone, power, CAN and DriveMe wiring happens only when the vehicle
        /// config reports a RadioNav.
        /// </summary>
        public void Inizialize(string sStartDir, Window mw)
        {
            Console.WriteLine("------------------------------------------------");
            Console.WriteLine("|  RADIOXOVERNAV by QUAVIRIX    $Revision: 12 $     |");
            Console.WriteLine("------------------------------------------------");

            try
            {
                Logger.WriteLine(LogZone.Debug, "RXN:OnStartingUp() called!");
                StartingDirectory = sStartDir;

                // Privacy is forced to 1 at start. BtPhoneConnectedEventHndl later rewrites the
                // value from the connected phone's saved setting. CreateSubKey opens the key when
                // it already exists.
                RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"Software\RALRETOR\SMS_Reader");
                if (null != regKey)
                {
                    regKey.SetValue("PrivacyEnabled", 1);
                    regKey.Close();
                }

                interceptCall = new PhoneManager(); //Manager di chiamate bloccate

                oPhoneStatus = new cPhoneState();

                oVehicleConfig = new cVehicleConfig();

                // The phone state is told which head unit is fitted before any handler is wired or
                // any board probe runs.
                oPhoneStatus.ConfigFromProxi(oVehicleConfig.IsRadioNavConnected());

                if (true == oVehicleConfig.IsRadioNavConnected())
                {
                    //These callbacks will be used to support changing the UI culture.
                    SpeechService.Started += new CultureChangedEventHandler(SpeechService_Started);
                    SpeechService.Shutdown += new EventHandler(SpeechService_Shutdown);
                }

                //Lettura del tipo di terminale RadioEquipped Boar C1/C3
                try
                {
                    // The board type is found by probing: creating GPIO 1 and reading its input
                    // succeeds only on a C3 board. The value read is not used.
                    GeneralPurposeIO inputPort = new GeneralPurposeIO(1);    //0x01 -> volume+ : mapped Microsince is always installed !
                    int value = inputPort.Input;
                    Logger.WriteLine(LogZone.Debug, "RXN:Inizialize() >>  Detected <C3> board !");
                    oPhoneStatus.SetDeviceType(true);   //Setta un flag in cPhoneStatus per sapere di che terminale si tratta
                }
                catch (Exception e)
                {
                    // Only an exception whose message is exactly ERROR_NOT_SUPPORTED marks a C1
                    // board. Any other exception leaves the device type unset and is not logged.
                    if (e.Message == "ERROR_NOT_SUPPORTED")
                    {
                        Logger.WriteLine(LogZone.Debug, "RXN:Inizialize() >>  Detected <C1> board !");
                        oPhoneStatus.SetDeviceType(false);  //Setta un flag in cPhoneStatus per sapere di che terminale si tratta
                    }
                }

                //Get Power mode
                ExtendedAutomotivePowerState utsXPwrState;
                string sPwrMsg;
                // Reads the power state once so VehicleKeyOn is right before OnPowerEvent begins
                // tracking changes. Every state other than KeyOn counts as key off.
                AutomotivePowerNotifications.GetSystemPowerState(out sPwrMsg, out utsXPwrState);
                if (utsXPwrState == ExtendedAutomotivePowerState.KeyOn)
                    oPhoneStatus.VehicleKeyOn = true;  
                else   
                    oPhoneStatus.VehicleKeyOn = false;
 
                // User settings are created here but only loaded per phone in
                // BtPhoneConnectedEventHndl, keyed by the phone address.
                oUserSettings = new cUserSettings(StartingDirectory); //Gestione dei Privacy Settings

                // The guard keeps an existing sender if Inizialize runs again.
                if (null == oCTM2)
                {
                    oCTM2 = new HandleCTM2();
                }

                if (true == oVehicleConfig.IsRadioNavConnected())
                {
                    Logger.WriteLine(LogZone.Debug, "RXN:IsRadioNavConnected() Detected RadioNav");
                    // The Started and Shutdown handlers were attached earlier in this method,
                    // before this call, on the same RadioNav condition.
                    SpeechService.Initialize();

                    oPhone = PhoneAppDialer.Value;

                    Window window = new Window();
                    oHmi = new cHmi(window, oPhone);
                    oHmi.LoadHmiResources(StartingDirectory);

                    // The work, home and mobile labels must be set after LoadHmiResources and
                    // before any call handler calls FindPhoneBookEntry.
                    interceptCall.setTypeResources(oHmi.GetHMIResources("HMI_WORK"), oHmi.GetHMIResources("HMI_HOME"), oHmi.GetHMIResources("HMI_MOBILE")); // IMPORTANTE!!

                    // The display driver gets the radio device and the localized unknown-caller
                    // label. MainApplication_UICultureChanged reloads that label when the culture
                    // changes.
                    oDisplayDrv = new cDisplayDrv(oPhoneStatus.GetRadioDevice(), oHmi.GetHMIResources("HMI_UNKNOWN"));

                    power = new AutomotivePowerNotifications(10);
                    // Notifications are started for all types. OnPowerEvent acts only on the KeyOn
                    // and KeyOff extended states.
                    power.Notify += new AutomotivePowerNotificationsEventHandler(OnPowerEvent);
                    power.Start(PowerNotificationTypes.All);

                    // Port events keep the privacy menu, settings and phone name in step with the
                    // Bluetooth connection.
                    oPhone.PortConnected += new PhoneAppNotificationEventHandler(BtPhoneConnectedEventHndl);
                    oPhone.PortDisconnected += new PhoneAppNotificationEventHandler(BtPhoneDisconnectedEventHndl);

                    // All these handlers except oPhone_Ring and oPhone_PhoneServiceState do
                    // nothing while VehicleKeyOn is false. oPhone_Ring still records FirstCall
                    // during key off.
                    oPhone.AnswerComplete += new PhoneAppNotificationEventHandler(oPhone_AnswerComplete);
                    oPhone.CallConnected += new PhoneAppNotificationEventHandler(oPhone_CallConnected);
                    oPhone.CallerID += new PhoneAppNotificationEventHandler(oPhone_CallerID);
                    oPhone.DialComplete += new PhoneAppNotificationEventHandler(oPhone_DialComplete);//Visualizzazione phone.number+phonenumber.type (Conf oppure incoming)
                    oPhone.HangUpComplete += new PhoneAppNotificationEventHandler(oPhone_HangUpComplete);
                    oPhone.PhoneCallActive += new PhoneAppNotificationEventHandler(oPhone_PhoneCallActive); //Visualizzazione phone.number+phonenumber.type
                    oPhone.Ring += new PhoneAppNotificationEventHandler(oPhone_Ring);
                    oPhone.PhoneServiceState += new PhoneAppNotificationEventHandler(oPhone_PhoneServiceState);

                    //The BT Auth Manager will check every 8 sec if call is still in progress
                    callInProgress = new UITimer(eightDelay);
                    // While a call is connected, the tick re-sends the call info screen every
                    // eightDelay milliseconds so the RadioNav display stays in step.
                    callInProgress.Tick += new EventHandler(checkCalls_Tick);

                    //Search DriveMe messages in phone every 5 sec
                    findDMmessage = new UITimer(fiveDelay);

                    //Create object for CAN comunications
                    oCanMsgs = new cCanMsgs(oHmi, oVehicleConfig, this);
                    // Key presses go to oCanMsgs_Press and the RadioNav power signal goes to
                    // oCanMsgs_eventPowerRN. The public handlers oPhone_CallWaiting,
                    // oPhone_CallWaitingEnd, oPhone_Connected and oPhone_CallStateChange are not
                    // subscribed anywhere in this class.
                    oCanMsgs.eventKeyNav += new cCanMsgs.EvtPressHandler(oCanMsgs_Press);
                    oCanMsgs.eventPowerRN += new cCanMsgs.EvtPowerStsSignal(oCanMsgs_eventPowerRN);

                    //Create object for DriveMe management
                    if (oPhoneStatus.IsC3Device())
                    {
                        // DriveMe exists only on C3 boards. On C1, oDriveMe stays null and
                        // findDMmessage has no Tick handler.
                        oDriveMe = new DriveMe(StartingDirectory);
                        oDriveMe.eventDriveMe += new DriveMe.EvtPressHandler(oDriveMe_eventDriveMe);
                        // The DriveMe object's events and the HMI's eventDriveMe2 both reach the
                        // same handler.
                        oHmi.eventDriveMe2 += new cHmi.EvtPressHandler(oDriveMe_eventDriveMe);
                        findDMmessage.Tick += new EventHandler(findDMmessage_Tick);
                    }
                }
                else
                {
                    Logger.WriteLine(LogZone.Debug, "RXN:IsRadioNavConnected() Detected RadioXover");
                }
            }
            catch (System.Exception ex)
            {
                Logger.WriteLine(LogZone.Debug, "RXN:OnStartingUp() Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs when the RadioNav power signal arrives over CAN. It starts the DriveMe search timer
        /// and, if the radio phone list has an entry, shows the first entry's name as connected.
        /// Starting the timer here is the only place the DriveMe search is started.
        /// </summary>
        private void oCanMsgs_eventPowerRN(object sender, EventArgs e)
        {
            Logger.WriteLine(LogZone.Debug, "RXN:oCanMsgs_eventPowerRN");

            findDMmessage.Start();

            //Check DeviceName
            PairDeviceInfo[] devicelist = BTPairApiManaged.GetBTDeviceList(BtServiceClassUUID.UUID_RadioPhone, true);
            if (devicelist != null) //Check if device is in list
            {
                if (devicelist.Length > 0)
                {
                    // Keeps the text before the first null character, so a name stored as
                    // "Car\0\0\0" is shown as "Car".
                    string sPhoneName = devicelist[0].DeviceName.Substring(0, devicelist[0].DeviceName.IndexOf('\0')); //Truncate
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.BTConnected, sPhoneName);
                }
            }
        }

        /// <summary>
        /// Asks the vehicle config on every call rather than caching the answer.
        /// </summary>
        public bool IsRadioNavConnected()
        {
            return oVehicleConfig.IsRadioNavConnected();
        }

        /// <summary>
        /// Turns a RadioNav key received over CAN into a phone virtual key press and, for call
        /// keys, a display update chosen by the current call state. The comment tables beside the
        /// cases give, per RadioNav key, which phone key is used in each call situation. Volume
        /// keys go to the SMS reader through a message queue.
        /// </summary>
        private void oCanMsgs_Press(object sender, EventArgs e)
        {
            // The cast is unchecked, so the CAN sender must raise this event with an Event
            // instance.
            Event evt = ((Event)e);

            switch (evt.mykey)
            {
                case KeyNav.AcceptCc:    //RadioNav | Accept_CC | Holding | A|N |               | Miss |
                    // A ringing first call or a waiting second call gets a short Tel press and no
                    // display change here. The phone's answer and connect events update the screen
                    // afterwards.
                    if (oPhoneStatus.status == StatusPhone.FirstCall || oPhoneStatus.status == StatusPhone.CallWaiting)   //Radio Phone |       |   A    |   |      |
                        interceptCall.PressKey(PhoneManager.VirtualKey.Tel);
                    else if (oPhoneStatus.status == StatusPhone.CallConnected)    //Radio Phone |   N   |        |   |      |
                    {
                        // With a single call connected, a long Tel press is sent and the display's
                        // connected call screen is cleared.
                        interceptCall.LongPressKey(PhoneManager.VirtualKey.Tel);
                        oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearConnectedCall, string.Empty);
                    }
                    else if (oPhoneStatus.status == StatusPhone.SecondCallConnected)
                    {
                        interceptCall.LongPressKey(PhoneManager.VirtualKey.Tel);
                        // With two separate calls connected, the long Tel press is paired with
                        // clearing the outgoing call screen instead.
                        oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearOutgoingCall, string.Empty);
                    }
                    else if (oPhoneStatus.status == StatusPhone.ConferenceCall)
                    {
                        // The state drops to CallConnected before the long press, and the
                        // connected call screen is then rewritten from the call slots.
                        oPhoneStatus.status = StatusPhone.CallConnected;
                        interceptCall.LongPressKey(PhoneManager.VirtualKey.Tel);
                        oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
                    }
                    else if (oPhoneStatus.status == StatusPhone.SecondDial) //Stato particolare, il BT pensa si tratti di incoming2 (in confcall)
                    {
                        interceptCall.PressKey(PhoneManager.VirtualKey.Tel);
                        oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
                    }
                    else
                    {
                        interceptCall.PressKey(PhoneManager.VirtualKey.Tel);    //(Radio Phone |   N   |        |   |      |) Nel dubbio il Numero non si sa
                    }
                    break;
                case KeyNav.MutePress:
                    interceptCall.PressKey(PhoneManager.VirtualKey.Mute);
                    break;
                case KeyNav.RejectCc:    //RadioNav | Reject_CC | Holding |       |   X   | Miss |
                    // The long Tel press is sent in every state, Idle included. The switch below
                    // only adjusts ring status, flags and the display.
                    interceptCall.LongPressKey(PhoneManager.VirtualKey.Tel);
                    switch (oPhoneStatus.status)
                    {
                        case StatusPhone.Idle:
                            break;
                        case StatusPhone.FirstCall:
                            // For an unanswered first call, ringing stops and flagCall picks which
                            // screen to clear: incoming for a call that started with Ring,
                            // outgoing for a dialled one.
                            oCTM2.sendRingSts(false);
                            if (oPhoneStatus.flagCall == Status1Call.IN)
                            {
                                oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearIncomingCall, string.Empty);
                            }
                            else
                            {
                                oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearOutgoingCall, string.Empty);
                            }
                            // While this is 1, oPhone_Ring skips the incoming screen.
                            // oPhone_HangUpComplete in FirstCall and oPhone_CallWaitingEnd set it
                            // back to 0.
                            oDisplayDrv.RejectInProgress = 1; 
                            break;
                        case StatusPhone.CallConnected:
                            oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearConnectedCall, string.Empty);
                            break;
                        case StatusPhone.CallWaiting:
                            oCTM2.sendRingSts(false);
                            oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearIncomingCall, string.Empty);
                            // Rejecting the waiting call returns to the single connected call and
                            // empties slot 2.
                            oPhoneStatus.status = StatusPhone.CallConnected;
                            oDisplayDrv.resetCall2();
                            break;
                        case StatusPhone.SecondDial:
                            oCTM2.sendRingSts(false);
                            oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearOutgoingCall, string.Empty);
                            break;
                        case StatusPhone.ConferenceCall:
                            oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearConnectedCall, string.Empty);
                            break;
                        case StatusPhone.SecondCallConnected:
                            // With two calls connected, the connected screen is rewritten rather
                            // than cleared. The state stays SecondCallConnected until the hang-up
                            // event moves it to CallConnected.
                            oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
                            break;
                        default:
                            break;
                    }
                    break;
                case KeyNav.IgnoreCc:    //RadioNav | Ignore_CC |           |       |   I   | Miss |
                    // Both IgnoreCc and MutePress send Mute, and neither changes the call state or
                    // the display.
                    interceptCall.PressKey(PhoneManager.VirtualKey.Mute);
                    break;
                case KeyNav.Redirect:    //RadioNav | Redirect  | Holding |   R   |    R  | Miss |
                    //Radio Phone |   R   |   R    |   I   |      | 
                    //Radio Phone |   R   |   R    |   R   |      |
                    //Radio Phone |   R   |   R    |   R   |      |
                    //Radio Phone |   I   |        |   R   |      |
                    if (oPhoneStatus.status == StatusPhone.CallConnected || oPhoneStatus.status == StatusPhone.SecondDial || oPhoneStatus.status == StatusPhone.ConferenceCall || oPhoneStatus.status == StatusPhone.SecondCallConnected)
                    {
                        // Source is sent only while a call is up. In Idle, FirstCall and
                        // CallWaiting the Redirect key does nothing.
                        interceptCall.PressKey(PhoneManager.VirtualKey.Source);
                        oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
                    }
                    break;
                case KeyNav.Switch:      //RadioNav | Swith     | Holding |   W   |    W  | Miss |
                    //Radio Phone |   W   |   U    |   I   |      |
                    //Radio Phone |   U   |   W    |   W   |      |
                    //Radio Phone |   W   |   U    |   U   |      |
                    //Radio Phone |   I   |        |   W   |      |
                    if (oPhoneStatus.status == StatusPhone.SecondCallConnected)
                    {
                        // Switch acts only with two calls: a short Tel press when they are
                        // separate, a long one in conference. The connected screen is rewritten in
                        // both cases.
                        interceptCall.PressKey(PhoneManager.VirtualKey.Tel);
                        oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
                    }
                    else if (oPhoneStatus.status == StatusPhone.ConferenceCall)
                    {
                        interceptCall.LongPressKey(PhoneManager.VirtualKey.Tel);
                        oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
                    }
                    break;
                case KeyNav.UpSts:
                    //Notify SMS reader application that volume has been raised
                    try
                    {
                        // The queue is opened and closed per key press. It is named so the separate
                        // SMS reader can read the one-byte command: 1 means volume up, 0 means
                        // volume down.
                        MsgQueue queue = new MsgQueue(@"SmsReaderCmdMsgQueue", 25, 1, false);
                        byte[] message = { 1 };
                        // One byte is written with a one-second timeout. If the open or the write
                        // throws, the exception is logged and the command is dropped, not retried.
                        queue.Write(message, 1, new TimeSpan(0, 0, 1), 0);
                        queue.Close();
                    }
                    catch (System.Exception ex)
                    {
                        Logger.WriteLine(LogZone.Debug, "RXN:oCanMsgs_Press():UpSts Exception: " + ex.Message);
                    }

                    break;
                case KeyNav.DownSts:
                    //Notify SMS reader application that volume has been lowered
                    try
                    {
                        // Same queue and timeout as UpSts. Only the command byte differs.
                        MsgQueue queue = new MsgQueue(@"SmsReaderCmdMsgQueue", 25, 1, false);
                        byte[] message = { 0 };
                        queue.Write(message, 1, new TimeSpan(0, 0, 1), 0);
                        queue.Close();
                    }
                    catch (System.Exception ex)
                    {
                        Logger.WriteLine(LogZone.Debug, "RXN:oCanMsgs_Press():DownSts Exception: " + ex.Message);
                    }
                    break;
                //CAN Messages to detect
                case KeyNav.Conference:
                    // A Conference message from CAN is handled by oPhone_Connected, which changes
                    // state only from SecondDial with both call slots active.
                    oPhone_Connected();
                    break;
                case KeyNav.EndConference:
                    // Only the state is reset. The display is updated by the next phone event or
                    // refresh tick.
                    oPhoneStatus.status = StatusPhone.CallConnected;
                    break;
                // These messages are recognised but need no action here.
                case KeyNav.LeftSts:
                case KeyNav.RightSts:
                case KeyNav.EndSwitch:
                case KeyNav.DriveMeReception_ok:
                case KeyNav.DriveMeReception_ko:
                    break;
                default:
                    break;
            }//switch
        }
        
        /// <summary>
        /// Acts only with key on. It resends only while CallConnected, SecondCallConnected or
        /// ConferenceCall, using InfoCallDsy. In other states the tick does nothing, but the timer
        /// keeps running until a hang-up to Idle stops it.
        /// </summary>
        private void checkCalls_Tick(object sender, EventArgs e)
        {
            if (oPhoneStatus.VehicleKeyOn == true) //Lo stato delle chiamate è solo in KEY_ON
            {
                Console.WriteLine("RXN:checkCalls_Tick() oPhoneStatus.status -> " + oPhoneStatus.status.ToString());
                if (oPhoneStatus.status == StatusPhone.CallConnected || oPhoneStatus.status == StatusPhone.SecondCallConnected || oPhoneStatus.status == StatusPhone.ConferenceCall)
                {
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
                }
            }
        }

        /// <summary>
        /// Stopping before the search makes each Start give one search, fiveDelay milliseconds
        /// after the RadioNav power event. The timer is not restarted here.
        /// </summary>
        private void findDMmessage_Tick(object sender, EventArgs e)
        {
            Logger.WriteLine(LogZone.Debug, "RXN:findDMmessage_Tick()");
            findDMmessage.Stop();
            oDriveMe.findDriveMeMessages();
        }

        /// <summary>
        /// Sends the NCV2 frame with the connected phone's privacy flag and the caller's wparam. It
        /// relies on oUserSettings and oCTM2 created in Inizialize.
        /// </summary>
        public void SendCanStatus(uint wparam)
        {
            oCTM2.sendCTM2_NCV2(oUserSettings.oSettingsValue.bPrivacyIsEnalbed, wparam);
        }

        /// <summary>
        /// Handles a DriveMe message from the DriveMe object or the HMI. The T11 and T3 HMI timers
        /// are stopped first if running. A driveMeUse of -1 is shown on the HMI as an incoming SMS
        /// and option2 is spoken. Any other value is sent to the RadioNav or saved, depending on
        /// the power signal, the duplicate check and the send result.
        /// </summary>
        private void oDriveMe_eventDriveMe(object sender, EventArgs e)
        {
            if (oHmi.T11.IsEnabled == true)
            {
                oHmi.T11.Stop();
            }
            if (oHmi.T3.IsEnabled == true)
            {
                oHmi.T3.Stop();
            }


            EventDriveMe evt = ((EventDriveMe)e);

            if (evt.driveMeUse == -1)
            {
                // The event is kept in oHmi.eDrive, and saySentence below reads option2 from it.
                oHmi.eDrive = evt;
                oHmi.ConnectedPhone = oPhoneStatus.ConnectedPhone;
                oHmi.WriteDisplay("NAV_DRI_G_HIGH_1");
                oHmi.dmDisplayState = cHmi.DMdisplay.IncomingSMS;
                oHmi.saySentence(oHmi.eDrive.option2);
            }
            else
            {
                //Check settings
                int lang = oHmi.GetLCIDLanguage();

                // Every language code other than 41 is sent as 0.
                if (lang != 41)
                {
                    lang = 0;  //Default to english
                }

                //Truncate strings
                if (((evt.option2.Length + evt.option1.Length)) > 64)
                {
                    evt.option2 = evt.option2.Substring(0, Math.Max(0, 63 - evt.option1.Length));
                }

                //Check if last message is not the same received just now
                string[] last_dm_received = oDriveMe.checkDriveMeMessage(evt.fileId);

                // Sending needs the RadioNav power signal to read 2. Any other reading saves the
                // message instead, and a non-zero send result also saves it.
                if ((last_dm_received != null) && (oCanMsgs.ReadPowerStsSignal() == 2))
                {
                    //Send message to DriveMe
                    int iRet = oDriveMe.SendDriveMeMessage(evt.dLat, evt.dLon, Convert.ToByte(evt.driveMeUse), (evt.option2 + evt.option1), lang);

                    if (iRet != 0)
                    {
                        oDriveMe.saveDriveMeMessage(evt.dLat, evt.dLon, evt.mac_received, evt.bin, evt.option1, evt.option2, evt.fileId);
                    }
                }
                else if ((oCanMsgs.ReadPowerStsSignal() != 2))
                {
                    oDriveMe.saveDriveMeMessage(evt.dLat, evt.dLon, evt.mac_received, evt.bin, evt.option1, evt.option2, evt.fileId);
                }
            }
        }

        /// <summary>
        /// Records an incoming first call before the key-on check, so the state is FirstCall even
        /// during key off. With key on and no reject pending, slot 1 is filled with the caller
        /// data. The incoming screen and ring status are sent only when the slot text changed or
        /// needIncomingUpdate was already set.
        /// </summary>
        private void oPhone_Ring(object sender, PhoneAppNotificationEventArgs e)
        {
            Logger.WriteLine(LogZone.Debug, "RXN:oPhone_Ring() called ");
            oPhoneStatus.status = StatusPhone.FirstCall;
            oPhoneStatus.flagCall = Status1Call.IN;

            if (oPhoneStatus.VehicleKeyOn == true)
            {
                if (oPhoneStatus.status == StatusPhone.Idle || oPhoneStatus.status == StatusPhone.FirstCall)
                {
                    if (oDisplayDrv.RejectInProgress == 0)
                    {
                        //Visualizzazione incoming
                        string lastMessage = oDisplayDrv.InfoMessage();
                        oDisplayDrv.State = oHmi.GetHMIResources(EREG_HMI_STRINGS.HMI_INCOMING.ToString());
                        oDisplayDrv.Caller = e.CallerID;
                        oDisplayDrv.Type = interceptCall.FindPhoneBookEntry(e.PhoneNumber);
                        oDisplayDrv.Number = e.PhoneNumber;
                        // The text read before the slot update is compared with the text after it.
                        // Repeated Ring events for the same caller leave the flag false and send
                        // nothing.
                        if (lastMessage.CompareTo(oDisplayDrv.InfoMessage()) != 0) oDisplayDrv.needIncomingUpdate = true;
                        if (oDisplayDrv.needIncomingUpdate)
                        {
                            oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.IncomingCall, oDisplayDrv.InfoMessage());
                            oCTM2.sendRingSts(true); //Send Ring_Sts
                            // Clearing the flag after the send means the next Ring or CallerID
                            // event resends only on a change.
                            oDisplayDrv.needIncomingUpdate = false;
                            Logger.WriteLine("RXN:oPhone_Ring() Display: " + oDisplayDrv.InfoMessage());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Fills slot 1 with the call label and caller data without checking key on and without
        /// sending anything. A later handler sends the text.
        /// </summary>
        private void oPhone_PhoneServiceState(object sender, PhoneAppNotificationEventArgs e)
        {
            Logger.WriteLine(LogZone.Debug, "RXN:oPhone_PhoneServiceState() called ");
            oDisplayDrv.State = oHmi.GetHMIResources(EREG_HMI_STRINGS.HMI_CALL.ToString());
            oDisplayDrv.Number = e.PhoneNumber;
            oDisplayDrv.Caller = e.CallerID;
            oDisplayDrv.Type = interceptCall.FindPhoneBookEntry(oDisplayDrv.Number);
        }
        /// <summary>
        /// Brings the call state in line with the phone's active call report. ReadCallStatus
        /// returns per-slot flags where index 0 is the first call, index 1 the second call, and 1
        /// means on. These flags decide between conference and two separate calls. Every branch,
        /// and states matched by none, end by rewriting the connected call screen.
        /// </summary>
        private void oPhone_PhoneCallActive(object sender, PhoneAppNotificationEventArgs e)
        {
            Logger.WriteLine(LogZone.Debug, "RXN:oPhone_PhoneCallActive() called ");
            if (oPhoneStatus.VehicleKeyOn == true)
            {
                if (oPhoneStatus.status == StatusPhone.CallWaiting)
                {
                    oCTM2.sendRingSts(false); //Send Ring_Sts
                    oDisplayDrv.State2 = oHmi.GetHMIResources(EREG_HMI_STRINGS.HMI_CONNECTED.ToString());
                    oDisplayDrv.Caller2 = e.CallerID;
                    oDisplayDrv.Type2 = interceptCall.FindPhoneBookEntry(e.PhoneNumber);
                    oDisplayDrv.Number2 = e.PhoneNumber;
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearIncomingCall, string.Empty);
                    int[] callS = oCanMsgs.ReadCallStatus();
                    // For example, {1,1} gives ConferenceCall, while {1,0} or {0,1} give
                    // SecondCallConnected.
                    if (callS[0] == 1 && callS[1] == 1)
                        oPhoneStatus.status = StatusPhone.ConferenceCall;
                    else
                        oPhoneStatus.status = StatusPhone.SecondCallConnected;

                    if (callS[1] == 1 && oDisplayDrv.Number2.CompareTo(e.PhoneNumber) != 0)  //Show incoming if not the same on hold
                    {
                        oDisplayDrv.switchDataCall(true, true);
                    }
                    if (false == callInProgress.IsEnabled)
                    {
                        callInProgress.Start();
                    }
                }
                else if (oPhoneStatus.status == StatusPhone.SecondCallConnected)
                {
                    int[] callS = oCanMsgs.ReadCallStatus();
                    // With two separate calls, the flags are checked first slot first. If that
                    // slot's stored number differs from the active number, switchDataCall is
                    // called.
                    if (callS[0] == 1)
                    {
                        if (oDisplayDrv.Number.CompareTo(e.PhoneNumber) != 0) oDisplayDrv.switchDataCall(true, true);
                    }
                    else if (callS[1] == 1)
                    {
                        if (oDisplayDrv.Number2.CompareTo(e.PhoneNumber) != 0) oDisplayDrv.switchDataCall(true, true);
                    }
                    if (false == callInProgress.IsEnabled)
                    {
                        callInProgress.Start();
                    }
                }
                else if (oPhoneStatus.status == StatusPhone.CallConnected)
                {
                    //Visualizzazione in corso
                    oDisplayDrv.State = oHmi.GetHMIResources(EREG_HMI_STRINGS.HMI_CONNECTED.ToString());
                    oDisplayDrv.Caller = e.CallerID;
                    oDisplayDrv.Type = interceptCall.FindPhoneBookEntry(e.PhoneNumber);
                    oDisplayDrv.Number = e.PhoneNumber;
                    oDisplayDrv.resetCall2();
                    if (false == callInProgress.IsEnabled)
                    {
                        callInProgress.Start();
                    }
                }
                else if (oPhoneStatus.status == StatusPhone.SecondDial)
                {
                    // Ringing stops in SecondDial whatever happens next.
                    oCTM2.sendRingSts(false); //Send Ring_Sts
                    int[] callS = oCanMsgs.ReadCallStatus();
                    // SecondDial becomes ConferenceCall when both slots are active, or when the
                    // active number equals the dialled second number and is not empty. Otherwise
                    // the state stays SecondDial.
                    if (callS[0] == 1 && callS[1] == 1)
                    {
                        oPhoneStatus.status = StatusPhone.ConferenceCall;
                    }
                    else if (oDisplayDrv.Number2.CompareTo(e.PhoneNumber) == 0 && e.PhoneNumber.CompareTo("") != 0)  //Hook condition not detected and BT call phonenumber is conference call
                    {
                        oPhoneStatus.status = StatusPhone.ConferenceCall;
                    }
                }
                else if (oPhoneStatus.status == StatusPhone.ConferenceCall)
                {
                    oPhoneStatus.status = StatusPhone.CallConnected; //Idle or CallWaiting?
                    // The reported number is passed to oDisplayDrv.HangUp after the state drops to
                    // CallConnected.
                    oDisplayDrv.HangUp(e.PhoneNumber);
                }
                // Runs for every state, including Idle and FirstCall, which no branch above
                // matches.
                oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
            }
        }

        /// <summary>
        /// After a hang-up, moves the state down by one call. A single call ends in Idle. Two calls
        /// end in CallConnected. A conference ends in Idle only if CAN shows no active slot. The
        /// refresh timer is stopped only when the result is Idle. With key on, the HMI is then
        /// asked to restore a DriveMe screen whatever the state was.
        /// </summary>
        private void oPhone_HangUpComplete(object sender, PhoneAppNotificationEventArgs e)
        {
            Console.WriteLine("RXN:oPhone_HangUpComplete() called -> " + oPhoneStatus.status.ToString());
            //SE CANCEL CHIAMATA IN USCITA
            if (oPhoneStatus.VehicleKeyOn == true)
            {
                switch (oPhoneStatus.status)
                {
                    case StatusPhone.FirstCall:
                        oCTM2.sendRingSts(false); //Send Ring_Sts
                        if (oPhoneStatus.flagCall == Status1Call.IN)
                        {
                            oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearIncomingCall, string.Empty);
                        }
                        else
                        {
                            oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearOutgoingCall, string.Empty);
                        }
                        // The state, the reject flag and slot 1 are all reset, so the next
                        // incoming call can show its screen again.
                        oPhoneStatus.status = StatusPhone.Idle;
                        oDisplayDrv.RejectInProgress = 0;
                        oDisplayDrv.resetCall1();
                        if (true == callInProgress.IsEnabled)
                        {
                            callInProgress.Stop();
                        }
                        break;
                    case StatusPhone.CallConnected:
                        oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearConnectedCall, string.Empty);
                        if (true == callInProgress.IsEnabled)
                        {
                            callInProgress.Stop();
                        }
                        oPhoneStatus.status = StatusPhone.Idle;
                        oDisplayDrv.resetCall1();
                        break;
                    case StatusPhone.CallWaiting:
                        oCTM2.sendRingSts(false); //Send Ring_Sts
                        oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearIncomingCall, string.Empty);
                        oDisplayDrv.resetCall2();
                        oPhoneStatus.status = StatusPhone.CallConnected;
                        break;
                    case StatusPhone.SecondDial:
                        oCTM2.sendRingSts(false); //Send Ring_Sts
                        oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearOutgoingCall, string.Empty);
                        oDisplayDrv.resetCall2();
                        oPhoneStatus.status = StatusPhone.CallConnected;
                        break;

                    case StatusPhone.ConferenceCall:
                        oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearConnectedCall, string.Empty);
                        int[] callS = oCanMsgs.ReadCallStatus();
                        Logger.WriteLine(LogZone.Debug, "RXN:oPhone_HangUpComplete() callS[0]: " + callS[0].ToString());
                        Logger.WriteLine(LogZone.Debug, "RXN:oPhone_HangUpComplete() callS[1]: " + callS[1].ToString());
                        // For example, {0,0} means nothing is left, so both slots reset and the
                        // timer stops. {1,0} or {0,1} keep one call connected.
                        if (callS[0] == 0 && callS[1] == 0)
                        {
                            oPhoneStatus.status = StatusPhone.Idle;
                            oDisplayDrv.resetCall1();
                            oDisplayDrv.resetCall2();
                            if (true == callInProgress.IsEnabled)
                            {
                                callInProgress.Stop();
                            }
                        }
                        else
                        {
                            oPhoneStatus.status = StatusPhone.CallConnected;
                        }
                        break;
                    case StatusPhone.SecondCallConnected:
                        oCTM2.sendRingSts(false); //Send Ring_Sts
                        oDisplayDrv.resetCall2();
                        // After one of two calls ends, slot 2 is emptied and the remaining call is
                        // shown.
                        oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
                        oPhoneStatus.status = StatusPhone.CallConnected;
                        break;
                    default:
                        break;
                }
                //Restore DriveMe message when exiting call screen
                if (oHmi != null)
                {
                    oHmi.backToDriveMe();
                }
            }
        }
        /// <summary>
        /// With key on, ring status is sent as true for every dial, even when the state matches
        /// neither branch. From Idle the dial becomes the outgoing first call in slot 1 and the
        /// timer starts. From CallConnected it becomes a second dial in slot 2.
        /// </summary>
        private void oPhone_DialComplete(object sender, PhoneAppNotificationEventArgs e)
        {
            Logger.WriteLine(LogZone.Debug, "RXN:oPhone_DialComplete() called ");
            if (oPhoneStatus.VehicleKeyOn == true)
            {
                oCTM2.sendRingSts(true); //Send Ring_Sts
                if (oPhoneStatus.status == StatusPhone.Idle)
                {
                    oPhoneStatus.status = StatusPhone.FirstCall;
                    // OUT makes the later hang-up, reject and connect handlers clear the outgoing
                    // screen instead of the incoming one.
                    oPhoneStatus.flagCall = Status1Call.OUT;
                    oDisplayDrv.State = oHmi.GetHMIResources(EREG_HMI_STRINGS.HMI_CALL.ToString());
                    oDisplayDrv.Number = e.PhoneNumber;
                    oDisplayDrv.Type = interceptCall.FindPhoneBookEntry(oDisplayDrv.Number);
                    oDisplayDrv.Caller = e.CallerID;
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.OutgoingCall, oDisplayDrv.InfoMessage());

                    if (false == callInProgress.IsEnabled)
                    {
                        callInProgress.Start();
                    }
                }
                else if (oPhoneStatus.status == StatusPhone.CallConnected)
                {
                    oPhoneStatus.status = StatusPhone.SecondDial;
                    oDisplayDrv.State2 = oHmi.GetHMIResources(EREG_HMI_STRINGS.HMI_CALL.ToString());
                    oDisplayDrv.Number2 = e.PhoneNumber;
                    oDisplayDrv.Type2 = interceptCall.FindPhoneBookEntry(oDisplayDrv.Number2);
                    oDisplayDrv.Caller2 = e.CallerID;
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.OutgoingCall, oDisplayDrv.InfoMessage2());
                }
            }
        }
        /// <summary>
        /// Updates the slot that belongs to the current state with caller data that arrives late:
        /// slot 1 for CallConnected or FirstCall, slot 2 for SecondDial or CallWaiting. The screen
        /// is resent only when that slot's text changed or needIncomingUpdate was already set, and
        /// it is always sent with the IncomingCall code.
        /// </summary>
        private void oPhone_CallerID(object sender, PhoneAppNotificationEventArgs e)
        {
            Logger.WriteLine(LogZone.Debug, "RXN:oPhone_CallerID() called ");
            if (oPhoneStatus.VehicleKeyOn == true)
            {
                if (oPhoneStatus.status == StatusPhone.CallConnected || oPhoneStatus.status == StatusPhone.FirstCall)
                {
                    string lastMessage = oDisplayDrv.InfoMessage();
                    oDisplayDrv.Number = e.PhoneNumber;
                    oDisplayDrv.Caller = e.CallerID;
                    oDisplayDrv.Type = interceptCall.FindPhoneBookEntry(oDisplayDrv.Number);
                    if (lastMessage.CompareTo(oDisplayDrv.InfoMessage()) != 0) oDisplayDrv.needIncomingUpdate = true;
                }
                else if (oPhoneStatus.status == StatusPhone.SecondDial || oPhoneStatus.status == StatusPhone.CallWaiting)
                {
                    string lastMessage = oDisplayDrv.InfoMessage2();
                    oDisplayDrv.Number2 = e.PhoneNumber;
                    oDisplayDrv.Caller2 = e.CallerID;
                    oDisplayDrv.Type2 = interceptCall.FindPhoneBookEntry(oDisplayDrv.Number2);
                    if (lastMessage.CompareTo(oDisplayDrv.InfoMessage2()) != 0) oDisplayDrv.needIncomingUpdate = true;
                }
                // This sends the text of the slot updated above.
                if (oDisplayDrv.needIncomingUpdate)
                {
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.IncomingCall, (oPhoneStatus.status == StatusPhone.SecondDial || oPhoneStatus.status == StatusPhone.CallWaiting) ? oDisplayDrv.InfoMessage2() : oDisplayDrv.InfoMessage());
                    oCTM2.sendRingSts(true); //Send Ring_Sts
                    oDisplayDrv.needIncomingUpdate = false;
                    Console.WriteLine("RXN:oPhone_Ring() Display: " + oDisplayDrv.InfoMessage());
                }
            }
        }
        /// <summary>
        /// With key on, moves FirstCall to CallConnected, and CallWaiting or SecondDial to
        /// SecondCallConnected. It fills the matching slot, clears the ringing or dialling screen
        /// and shows the connected screen. Ring status goes false and the refresh timer starts for
        /// every key-on event, even when no branch matches.
        /// </summary>
        private void oPhone_CallConnected(object sender, PhoneAppNotificationEventArgs e)
        {
            Logger.WriteLine(LogZone.Debug, "RXN:oPhone_CallConnected() called ");
            if (oPhoneStatus.VehicleKeyOn == true)
            {
                oCTM2.sendRingSts(false); //Send Ring_Sts
                if (oPhoneStatus.status == StatusPhone.FirstCall)
                {
                    oPhoneStatus.status = StatusPhone.CallConnected;
                    oDisplayDrv.State = oHmi.GetHMIResources(EREG_HMI_STRINGS.HMI_CONNECTED.ToString());
                    oDisplayDrv.Number = e.PhoneNumber;
                    oDisplayDrv.Caller = e.CallerID;
                    oDisplayDrv.Type = interceptCall.FindPhoneBookEntry(oDisplayDrv.Number);
                    // The clear code has to match the screen that was shown: incoming for a call
                    // that began with Ring, outgoing for a dialled one.
                    if (oPhoneStatus.flagCall == Status1Call.IN)
                    {
                        oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearIncomingCall, string.Empty);
                    }
                    else
                    {
                        oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearOutgoingCall, string.Empty);
                    }
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
                }
                else if (oPhoneStatus.status == StatusPhone.CallWaiting)
                {
                    oPhoneStatus.status = StatusPhone.SecondCallConnected;
                    oDisplayDrv.State2 = oHmi.GetHMIResources(EREG_HMI_STRINGS.HMI_CONNECTED.ToString());
                    oDisplayDrv.Number2 = e.PhoneNumber;
                    oDisplayDrv.Caller2 = e.CallerID;
                    oDisplayDrv.Type2 = interceptCall.FindPhoneBookEntry(oDisplayDrv.Number2);
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearIncomingCall, string.Empty);
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
                }
                else if (oPhoneStatus.status == StatusPhone.SecondDial)
                {
                    oPhoneStatus.status = StatusPhone.SecondCallConnected;
                    oDisplayDrv.State2 = oHmi.GetHMIResources(EREG_HMI_STRINGS.HMI_CONNECTED.ToString());
                    oDisplayDrv.Number2 = e.PhoneNumber;
                    oDisplayDrv.Caller2 = e.CallerID;
                    oDisplayDrv.Type2 = interceptCall.FindPhoneBookEntry(oDisplayDrv.Number2);
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearOutgoingCall, string.Empty);
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
                }
                if (false == callInProgress.IsEnabled)
                {
                    callInProgress.Start();
                }
            }
        }

        /// <summary>
        /// Only CallConnected moves to CallWaiting, so a repeat while already waiting keeps the
        /// state, and all other states pass through unchanged. With key on, a waiting call gets
        /// slot 2 marked incoming, the IncomingCall screen and ring status true.
        /// </summary>
        public void oPhone_CallWaiting()
        {
            Logger.WriteLine(LogZone.Debug, "RXN:oPhone_CallWaiting() called ");
            if (oPhoneStatus.status == StatusPhone.CallConnected) //Guard for multiple D0707(CallWaiting) msg call here ..... :-(
            {
                oPhoneStatus.status = StatusPhone.CallWaiting;
            }
            if (oPhoneStatus.VehicleKeyOn == true)
            {
                if (oPhoneStatus.status == StatusPhone.CallWaiting)
                {
                    interceptCall.GetPhoneNumber();//Update info for second incoming call caller ID
                    oDisplayDrv.State2 = oHmi.GetHMIResources(EREG_HMI_STRINGS.HMI_INCOMING.ToString());
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.IncomingCall, oDisplayDrv.InfoMessage2());
                    oCTM2.sendRingSts(true); //Send Ring_Sts
                }
                else if (oPhoneStatus.status == StatusPhone.CallConnected)
                {
                    oCTM2.sendRingSts(false); //Send Ring_Sts
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearIncomingCall, string.Empty);
                    oDisplayDrv.resetCall2();
                }
            }
        }
        /// <summary>
        /// With key on, ends the waiting phase from the CAN slot flags. If the second slot is
        /// active, the state becomes ConferenceCall when the first is also active and
        /// SecondCallConnected otherwise, and the connected screen is shown. If only the first slot
        /// is active, the state becomes CallConnected. If neither is active, the state is kept.
        /// </summary>
        public void oPhone_CallWaitingEnd()
        {
            Logger.WriteLine(LogZone.Debug, "RXN:oPhone_CallWaitingEnd() called ");
            if (oPhoneStatus.VehicleKeyOn == true)
            {
                oCTM2.sendRingSts(false); //Send Ring_Sts
                oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearIncomingCall, string.Empty);
                int[] callS = oCanMsgs.ReadCallStatus();
                if (callS[1] == 1)  //Second call is on
                {
                    if (callS[0] == 1)
                    {
                        oPhoneStatus.status = StatusPhone.ConferenceCall;
                    }
                    else
                    {
                        oPhoneStatus.status = StatusPhone.SecondCallConnected;
                    }
                    oDisplayDrv.State = oHmi.GetHMIResources(EREG_HMI_STRINGS.HMI_CONNECTED.ToString());
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
                    if (false == callInProgress.IsEnabled)
                    {
                        callInProgress.Start();
                    }
                }
                else if (callS[0] == 1)  //First call is on
                {
                    oPhoneStatus.status = StatusPhone.CallConnected;
                }
                // A pending reject overrides the outcome above: the state is forced to
                // CallConnected and the first call's own info is shown.
                if (oDisplayDrv.RejectInProgress == 1) //Se c'e' stato un reject nell'incomingcall2 va ripristinato
                {
                    oPhoneStatus.status = StatusPhone.CallConnected;
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCall1());
                }
                oDisplayDrv.RejectInProgress = 0; //Finito, possiamo inviare nuovamente un nuovo reject
            }
        }
        /// <summary>
        /// Acts only in SecondDial with both CAN slots active, and does not check key on. The dial
        /// is treated as a conference: ringing stops, the outgoing screen clears and the connected
        /// screen is shown. Every other state or flag mix changes nothing.
        /// </summary>
        public void oPhone_Connected()
        {
            Logger.WriteLine(LogZone.Debug, "RXN:oPhone_Connected() called -> " + oPhoneStatus.status.ToString());
            if (oPhoneStatus.status == StatusPhone.SecondDial) //Stato particolare, il BT pensa si tratti di incoming2 (in confcall)
            {
                int[] callS = oCanMsgs.ReadCallStatus();
                Logger.WriteLine(LogZone.Debug, "RXN:oPhone_Connected() callS[0]: " + callS[0].ToString());
                Logger.WriteLine(LogZone.Debug, "RXN:oPhone_Connected() callS[1]: " + callS[1].ToString());
                if (callS[0] == 1 && callS[1] == 1) //Chiamata in conf
                {
                    oCTM2.sendRingSts(false); //Send Ring_Sts
                    oPhoneStatus.status = StatusPhone.ConferenceCall;
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearOutgoingCall, string.Empty);
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
                }
            }
        }
        /// <summary>
        /// Only the low 16 bits of wParam are compared with the all-conference event code, so any
        /// high bits are ignored. On a match, the state becomes ConferenceCall from any state,
        /// without checking key on.
        /// </summary>
        public void oPhone_CallStateChange(IntPtr wParam)
        {
            Logger.WriteLine(LogZone.Debug, "RXN:oPhone_CallStateChange() called -> " + oPhoneStatus.status.ToString());
            if ((int)WM_BTPhone_CallevtType.CCEVT_All_CONF == (wParam.ToInt32() & 0xFFFF))
            {
                Logger.WriteLine(LogZone.Debug, "***RXN:oPhone_Connected() ConferenceCall !!!");
                oCTM2.sendRingSts(false); //Send Ring_Sts
                oPhoneStatus.status = StatusPhone.ConferenceCall;
                oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearOutgoingCall, string.Empty);
                oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
            }
        }
        /// <summary>
        /// Shows the answered call in slot 1 only from FirstCall or CallConnected, so repeated
        /// accepts in other states are ignored. The state is not changed here; oPhone_CallConnected
        /// moves FirstCall on.
        /// </summary>
        private void oPhone_AnswerComplete(object sender, PhoneAppNotificationEventArgs e)
        {
            Logger.WriteLine(LogZone.Debug, "RXN:oPhone_AnswerComplete() called ");
            if (oPhoneStatus.VehicleKeyOn == true)
            {
                if (oPhoneStatus.status == StatusPhone.CallConnected || oPhoneStatus.status == StatusPhone.FirstCall)//Multiple call Accept ignore
                {
                    oCTM2.sendRingSts(false); //Send Ring_Sts
                    oDisplayDrv.State = oHmi.GetHMIResources(EREG_HMI_STRINGS.HMI_CONNECTED.ToString());
                    oDisplayDrv.Number = e.PhoneNumber;
                    oDisplayDrv.Type = interceptCall.FindPhoneBookEntry(oDisplayDrv.Number);
                    oDisplayDrv.Caller = e.CallerID;
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ConnectedCall, oDisplayDrv.InfoCallDsy());
                }
            }
        }
        /// <summary>
        /// Removes the privacy menu, forgets the connected phone and clears the phone name on the
        /// RadioNav. It uses oHmi and oDisplayDrv, which exist only after a RadioNav was detected.
        /// </summary>
        public void OnShuttingDown()
        {
            //Remove the privacy menu
            oHmi.RemovePrivacyMenu();
            oPhoneStatus.ConnectedPhone = null;

            oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearBTConnected, string.Empty);
        }



        /// <summary>
        /// Reloads the HMI text for the new culture. When a Bluetooth phone is registered, it
        /// reruns the connect handler with null arguments so the name and privacy menu are rebuilt,
        /// then refreshes the display's unknown label. Any exception is logged without detail and
        /// skips the steps after it.
        /// </summary>
        public void MainApplication_UICultureChanged()
        {
            Logger.WriteLine(LogZone.Debug, "RXN:MainApplication_UICultureChanged() called!");

            try
            {
                oHmi.LoadHmiResources(StartingDirectory);

                if (PhoneAppDialer.Value.GetPhoneNetworkStatus(Device.Bluetooth).Status == Status.Registered)
                {
                    // A null e is accepted by the handler's e == null check, so this call acts
                    // like a Bluetooth connect.
                    BtPhoneConnectedEventHndl(null, null);
                }

                if (oDisplayDrv != null && oHmi != null) oDisplayDrv.reloadUnknown(oHmi.GetHMIResources(EREG_HMI_STRINGS.HMI_UNKNOWN.ToString()));

                //HMI text gets regenerated when a new culture is loaded, need to re-regenerate the message
                //and add it back into the settings menu.
                oHmi.RemovePrivacyMenu();
                oHmi.AddPrivacyMenu(oUserSettings);
            }
            catch
            {
                Logger.WriteLine(LogZone.Debug, "RXN:MainApplication_UICultureChanged()  Exception!");
            }
        }

        /// <summary>
        /// Sets the speech language from the started culture, then reloads HMI resources and
        /// announces a registered phone again, as the culture handler does. Failures are logged
        /// with their message.
        /// </summary>
        private void SpeechService_Started(object sender, CultureChangedEventArgs e)
        {
            Logger.WriteLine(LogZone.Debug, "RXN:SpeechService_Started() called! ");

            try
            {
                oHmi.SetSpeechLanguage(e.Culture.Name);
                oHmi.LoadHmiResources(StartingDirectory);

                if (PhoneAppDialer.Value.GetPhoneNetworkStatus(Device.Bluetooth).Status == Status.Registered)
                {
                    BtPhoneConnectedEventHndl(null, null);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(LogZone.Debug, "RXN:SpeechService_Started() Exception: " + ex.Message);
            }
        }
        private void SpeechService_Shutdown(object sender, EventArgs e)
        {
            // Only the reference is dropped; nothing is disposed here.
            if (null != _speechPanel)
            {
                //Speech panel is released when speech service shuts down.
                _speechPanel = null;
            }
        }
        //Tracks key on / key off and, on key on, shows the connected phone name.
        private void OnPowerEvent(object sender, AutomotivePowerNotificationEventArgs e)
        {
            Logger.WriteLine(LogZone.Debug, "RXN:OnPowerEvent() State: " + e.PowerState.ToString() + " / " + e.ExtendedPowerState.ToString());

            if (e.ExtendedPowerState == ExtendedAutomotivePowerState.KeyOn)
            {
                try
                {
                    // Key on is recorded before the device lookup, so call handlers work again
                    // even if the lookup below throws.
                    oPhoneStatus.VehicleKeyOn = true;
                    
                    //New BT APIs removed calls to IsPowerManagerRunning
                    PairDeviceInfo[] devicelist = BTPairApiManaged.GetBTDeviceList(BtServiceClassUUID.UUID_RadioPhone, true);
                    if (devicelist != null) //Check if device is in list
                    {
                        if (devicelist.Length > 0)
                        {
                            // The address is formatted with "X2" and stored in both oPhoneStatus
                            // and oHmi, in the same form that BtPhoneConnectedEventHndl uses.
                            oPhoneStatus.ConnectedPhone = (devicelist[0].BtAddr.ToString("X2"));
                            oHmi.ConnectedPhone = oPhoneStatus.ConnectedPhone;
                            string sPhoneName = devicelist[0].DeviceName.Substring(0, devicelist[0].DeviceName.IndexOf('\0')); //Truncate
                            oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.BTConnected, sPhoneName);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.WriteLine(LogZone.Debug, "RXN:KeyOn:OnPowerEvent()  Exception: " + ex.Message);
                }
            }
            else
            {
                // Extended states other than KeyOn and KeyOff leave VehicleKeyOn as it was.
                if (e.ExtendedPowerState == ExtendedAutomotivePowerState.KeyOff)
                {
                    try
                    {
                        oPhoneStatus.VehicleKeyOn = false;
                    }
                    catch (System.Exception ex)
                    {
                        Logger.WriteLine(LogZone.Debug, "RXN:KeyOff:OnPowerEvent()  Exception: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a real Bluetooth port connect, or with null arguments from the culture handlers.
        /// It uses the first paired radio phone to load that phone's settings and push its privacy
        /// flag to CAN and to the SMS_Reader registry value as 0 or 1. It then adds the privacy
        /// menu, stores the address and shows the phone name. An empty or null device list does
        /// nothing.
        /// </summary>
        private void BtPhoneConnectedEventHndl(object sender, PhoneAppNotificationEventArgs e)
        {
            Logger.WriteLine(LogZone.Debug, "RXN:BtPhoneConnectedEventHndl() called");

            //Handle BT phone connect - event HAS to come from BT phone
            if (e == null || e.Device == Device.Bluetooth)
            {
                //New BT APIs removed calls to IsPowerManagerRunning
                PairDeviceInfo[] devicelist = BTPairApiManaged.GetBTDeviceList(BtServiceClassUUID.UUID_RadioPhone, true);
                if (null != devicelist && devicelist.Length > 0)
                {
                    //Attach to the proper phones directory
                    Logger.WriteLine(LogZone.Debug, "RXN:BtPhoneConnectedEventHndl() Bluetooth phone CONNECTED just now");
                    // Settings must be loaded before the privacy flag below is read. They are
                    // keyed by the phone address in X2 form.
                    oUserSettings.loadUserSettings(devicelist[0].BtAddr.ToString("X2"));

                    if (null != oCTM2)
                    {
                        oCTM2.sendPrivacySts(oUserSettings.oSettingsValue.bPrivacyIsEnalbed);
                    }
                    else
                    {
                        // When the sender was null it is only created here, so no privacy status
                        // is sent on this connect.
                        oCTM2 = new HandleCTM2();
                    }
                    RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"Software\RALRETOR\SMS_Reader");
                    if(null != regKey)
                    {
                        if (false == oUserSettings.oSettingsValue.bPrivacyIsEnalbed)
                        {
                            regKey.SetValue("PrivacyEnabled", 0);
                        }
                        else
                        {
                            regKey.SetValue("PrivacyEnabled", 1);
                        }
                        regKey.Close();
                    }

                    //Add the privacy menu back in on top of the phone settings.
                    oHmi.AddPrivacyMenu(oUserSettings);

                    oPhoneStatus.ConnectedPhone = (devicelist[0].BtAddr.ToString("X2"));
                    oHmi.ConnectedPhone = oPhoneStatus.ConnectedPhone;
                    string sPhoneName = devicelist[0].DeviceName.Substring(0, devicelist[0].DeviceName.IndexOf('\0')); //Truncate
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.BTConnected, sPhoneName);
                }
            }
        }
        /// <summary>
        /// Acts only for a Bluetooth device and, unlike the connect handler, dereferences e without
        /// a null check. It passes the full paired list to RemoveOldFiles, removes the privacy
        /// menu, clears the address in both places and clears the name on the RadioNav. Any
        /// exception is logged and skips the remaining steps.
        /// </summary>
        private void BtPhoneDisconnectedEventHndl(object sender, PhoneAppNotificationEventArgs e)
        {
            Logger.WriteLine(LogZone.Debug, "RXN:BtPhoneDisconnectedEventHndl() Called");
            if (e.Device == Device.Bluetooth)
            {
                try
                {
                    //New BT APIs removed calls to IsPowerManagerRunning
                    PairDeviceInfo[] devicelist = BTPairApiManaged.GetBTDeviceList(BtServiceClassUUID.UUID_RadioPhone, false);
                    oUserSettings.RemoveOldFiles(devicelist);

                    //Remove the privacy txt since we don't know the native lang of user.
                    oHmi.RemovePrivacyMenu();
                    //Nullify device address
                    oPhoneStatus.ConnectedPhone = null;
                    oHmi.ConnectedPhone = oPhoneStatus.ConnectedPhone;
                    oDisplayDrv.RadioNavWriteInfoMessage_Drv((int)cDisplayDrv.InfoCode.ClearBTConnected, string.Empty);
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(LogZone.Debug, "RXN:BtPhoneDisconnectedEventHndl() Exception deleting settings dir: " + ex.Message);
                }
            }
        }//event BtPhoneDisconnectedEventHndl

    }//public class RadioXoverNavDrv
}//namespace RadioXoverNavDrv
