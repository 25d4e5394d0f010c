/*
 * Picks the signal map and signals for the CAN bus type reported by the signal service, then
 * builds one VehicleEvent per vehicle quantity from them. The two setup methods fill a shared
 * static set of signal slots and a map id, and AllocateEvents reads those slots right after, so a
 * setup must run before any event is built. Each event gets a converter that turns raw signal
 * values into double or int. Close shuts every event, but only when the events were built.
 */
using System;
using Microsoft.Automotive.VehicleNetworking.SignalService;
using Microsoft.Automotive.VehicleNetworking.SignalService.ConvergenceMaps;
using Microsoft.Automotive.Proxi;


namespace RALDARIO.Automotive.VehicleService
{
    /// <summary>
    /// This is a C# Software Interface to the bus signals.
    /// The default constructor and Close() handle 
    /// the initialization and closing of the VehicleInterface object.
    /// The rest of the public members are the vehicle controls that we allow the
    /// high-level developer to access (speed, crash, etc).
    /// </summary>
    public sealed class VehicleInterface
    {
        /// <summary>
        /// Prefix for the console log lines and exception messages written by SignalHandler,
        /// SignalServiceHandler and VehicleEvent as well as this class.
        /// </summary>
        internal static string logName = "VehicleInterface";

        /// <summary>
        /// Public event fields, all assigned in AllocateEvents; they stay null when the bus type is
        /// not mapped.
        /// </summary>
        public VehicleEvent<double> Speed;
        public VehicleEvent<int> Crash;
        public VehicleEvent<int> DistanceUnit;

        /// <summary>
        /// On a 29-bit bus HourMode is still built, but with a null signal, so subscribing to it or
        /// reading its Value throws UnsupportedSignalException.
        /// </summary>
        public VehicleEvent<int> HourMode;
        public VehicleEvent<int> Minute;

        public VehicleEvent<int> LHRPulseCounter;
        public VehicleEvent<int> LHRPulseCounterFailSts;

        public VehicleEvent<int> RHRPulseCounter;
        public VehicleEvent<int> RHRPulseCounterFailSts;

        public VehicleEvent<int> ReverseGear;


        #region private functions

        //
        // Set signal confiuration
        //

        struct SignalCarConfiguration
        {
            /// <summary>
            /// These fields are static, so every VehicleInterface instance writes and reads the
            /// same slots; each constructor overwrites them before building its own events.
            /// </summary>
            public static Guid mapGuid;
            public static Signal speed;
            public static Signal crash;
            public static Signal unit;
            public static Signal hourMode;
            public static Signal minute;
            public static Signal LHRPulseCounter;
            public static Signal LHRPulseCounterFailSts;
            public static Signal RHRPulseCounter;
            public static Signal RHRPulseCounterFailSts;
            public static Signal reverseGear;
        }


        /// <summary>
        /// 11-bit setup: all ten signals and the map id come from the 11-bit map, including the
        /// hour mode signal that the 29-bit setup leaves null.
        /// </summary>
        private void SetSignalCarConfiguration11()
        {
            SignalCarConfiguration.mapGuid = Map11BIT.BCAN.MapId;

            SignalCarConfiguration.speed = Map11BIT.BCAN.VEHICLE_SPEED_ODOMETER.VehicleSpeedSignal;
            SignalCarConfiguration.crash = Map11BIT.BCAN.STATUS_NAB.CrashOutputStsSignal;
            SignalCarConfiguration.unit = Map11BIT.BCAN.NQS_VEHICLE_SETUP.DistanceUnitSignal;

            SignalCarConfiguration.hourMode = Map11BIT.BCAN.NQS_VEHICLE_SETUP.HourModeSignal;
            SignalCarConfiguration.minute = Map11BIT.BCAN.TIMEandDATE_NQS.Minute2Signal;

            SignalCarConfiguration.LHRPulseCounter = Map11BIT.BCAN.STATUS_B_NFR.LHRPulseCounterSignal;
            SignalCarConfiguration.LHRPulseCounterFailSts = Map11BIT.BCAN.STATUS_B_NFR.LHRPulseCounterFailStsSignal;
            SignalCarConfiguration.RHRPulseCounter = Map11BIT.BCAN.STATUS_B_NFR.RHRPulseCounterSignal;
            SignalCarConfiguration.RHRPulseCounterFailSts = Map11BIT.BCAN.STATUS_B_NFR.RHRPulseCounterFailStsSignal;
            SignalCarConfiguration.reverseGear = Map11BIT.BCAN.STATUS_NBC.ReverseGearBCStsSignal;

        }

        private void SetSignalCarConfiguration29()
        {
            // The car type must equal the literal exactly, trailing spaces included, for the
            // averaged speed signal from the ECM speed message to be chosen; any other value
            // selects the plain vehicle speed signal.
            string carType = ProxiService.CarType;

            SignalCarConfiguration.mapGuid = Map29BIT.BCAN.MapId;

            if (carType.CompareTo("F199  ") == 0)
            {
                SignalCarConfiguration.speed = Map29BIT.BCAN.VEHICLE_SPEED_ODOMETER_B_ECM.VehicleSpeedAverageSignal;
            }
            else
            {
                SignalCarConfiguration.speed = Map29BIT.BCAN.VEHICLE_SPEED_ODOMETER.VehicleSpeedSignal;
            }

            SignalCarConfiguration.crash = Map29BIT.BCAN.STATUS_SDM.CrashOutputStsSignal;
            SignalCarConfiguration.unit = Map29BIT.BCAN.IPC_VEHICLE_SETUP.DistanceUnitSignal;

            // A null signal does not stop the VehicleEvent constructor; the failure comes later,
            // when the event is used.
            SignalCarConfiguration.hourMode = null; // only supported on CAN 11 network
            SignalCarConfiguration.minute = Map29BIT.BCAN.IPC_TIME_DATE.Minute2Signal;

            SignalCarConfiguration.LHRPulseCounter = Map29BIT.BCAN.STATUS_B_BSM.LHRPulseCounterSignal;
            SignalCarConfiguration.LHRPulseCounterFailSts = Map29BIT.BCAN.STATUS_B_BSM.LHRPulseCounterFailStsSignal;
            SignalCarConfiguration.RHRPulseCounter = Map29BIT.BCAN.STATUS_B_BSM.RHRPulseCounterSignal;
            SignalCarConfiguration.RHRPulseCounterFailSts = Map29BIT.BCAN.STATUS_B_BSM.RHRPulseCounterFailStsSignal;
            SignalCarConfiguration.reverseGear = Map29BIT.BCAN.STATUS_B_ECM.ReverseGearStsSignal;

        }



        /// <summary>
        /// Convert value to double 
        /// </summary>
        /// <param name="val">value retrived from signal service</param>
        /// <returns>double format of value</returns>
        private double DoubleConverter(SignalValue val)
        {
            if (val == null) throw new ArgumentNullException();

            return val.ToDouble();
        }
        /// <summary>
        /// Convert value to Int32
        /// </summary>
        /// <param name="val">value retrived from signal service</param>
        /// <returns>Int32 format of value</returns>
        private int IntConverter(SignalValue val)
        {
            // Same rule as the double converter, ending in ToInt32 for the integer events.
            if (val == null) throw new ArgumentNullException();

            return val.ToInt32();
        }

        #endregion //end private functions


        #region public functions


        /// <summary>
        /// Use the constructor to create an VehicleInterface object
        /// </summary>
        public VehicleInterface()
        {
            // what CAN platform are we using?
            AllocateEvents();
        }


        /// <summary>
        /// Called once from the constructor, so a VehicleInterface either has all its events built
        /// or, for an unmapped bus type, none.
        /// </summary>
        private void AllocateEvents()
        {
            // Only 11-bit and 29-bit buses are mapped. Any other type logs and returns, leaving
            // every event field null, and Close then has nothing to close.
            switch (SignalService.CANBusType)
            {
                case CanBusType.Can11Bit:
                    SetSignalCarConfiguration11();
                    break;
                case CanBusType.Can29Bit:
                    SetSignalCarConfiguration29();
                    break;
                default:
                    Console.WriteLine(VehicleInterface.logName + ": does not support bus type " + SignalService.CANBusType);
                    return;
            }

            // Each VehicleEvent opens two passive signal services with a queue capacity of 2, one
            // for Changed and one for Received, so these ten lines open twenty services that Close
            // must dispose.
            Speed = new VehicleEvent<double>(SignalCarConfiguration.mapGuid, SignalCarConfiguration.speed, DoubleConverter);
            Crash = new VehicleEvent<int>(SignalCarConfiguration.mapGuid, SignalCarConfiguration.crash, IntConverter);
            DistanceUnit = new VehicleEvent<int>(SignalCarConfiguration.mapGuid, SignalCarConfiguration.unit, IntConverter);
            HourMode = new VehicleEvent<int>(SignalCarConfiguration.mapGuid, SignalCarConfiguration.hourMode, IntConverter);
            Minute = new VehicleEvent<int>(SignalCarConfiguration.mapGuid, SignalCarConfiguration.minute, IntConverter);
            LHRPulseCounter = new VehicleEvent<int>(SignalCarConfiguration.mapGuid, SignalCarConfiguration.LHRPulseCounter, IntConverter);
            LHRPulseCounterFailSts = new VehicleEvent<int>(SignalCarConfiguration.mapGuid, SignalCarConfiguration.LHRPulseCounterFailSts, IntConverter);
            RHRPulseCounter = new VehicleEvent<int>(SignalCarConfiguration.mapGuid, SignalCarConfiguration.RHRPulseCounter, IntConverter);
            RHRPulseCounterFailSts = new VehicleEvent<int>(SignalCarConfiguration.mapGuid, SignalCarConfiguration.RHRPulseCounterFailSts, IntConverter);
            ReverseGear = new VehicleEvent<int>(SignalCarConfiguration.mapGuid, SignalCarConfiguration.reverseGear, IntConverter);
        }

        private void CloseVehicleEvent()
        {
            // Each Close disposes both service handlers of the event, which stops their processing
            // threads and deregisters their signal handlers.
            Speed.Close();
            Crash.Close();
            DistanceUnit.Close();
            HourMode.Close();
            Minute.Close();
            LHRPulseCounter.Close();
            LHRPulseCounterFailSts.Close();
            RHRPulseCounter.Close();
            RHRPulseCounterFailSts.Close();
            ReverseGear.Close();
        }

        /// <summary>
        /// Method closes object by closing VehicleEvents
        /// </summary>
        public void Close()
        {
            // Speed is assigned first in AllocateEvents, so a null Speed means the bus type was
            // unmapped. A second Close does no harm, since each disposed handler has already
            // nulled its service and skips the teardown.
            if (Speed != null)
                CloseVehicleEvent();
        }



        #endregion // end public functions 
    }
}
