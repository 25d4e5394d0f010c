/*
 * Tests VehicleInterface, which exposes CAN signals as typed events with Value, Received and
 * Changed, against two shared signal services that the test writes to, one per bus map. Open sets
 * the car's bus through Car.Holds before building the interface, and Dispose closes the interface
 * before the writer services. Received fires for every frame, plus the current value once
 * registered, while Changed fires only on a different value. Handlers run on another thread, so
 * recorded values are locked and checked by polling.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Automotive.VehicleNetworking.SignalService;
using Microsoft.Automotive.VehicleNetworking.SignalService.ConvergenceMaps;
using RALDARIO.Automotive.VehicleService;
using Xunit;

namespace RadioXoverNav.Tests
{
    [Collection("Car")]
    public class VehicleServiceTests : IDisposable
    {
        /// <summary>
        /// Set by Open so that Dispose closes the last interface the test created.
        /// </summary>
        VehicleInterface vehicle;
        /// <summary>
        /// Writers opened in shared mode on each bus map; they live as long as the test instance.
        /// </summary>
        readonly SignalService bus11 = SignalService.Open(SignalAccess.Shared, Map11BIT.BCAN.MapId);
        readonly SignalService bus29 = SignalService.Open(SignalAccess.Shared, Map29BIT.BCAN.MapId);

        VehicleInterface Open(params string[] car)
        {
            // The car state is set before construction, which is why the cartype test closes and
            // reopens to change it.
            Car.Holds(car);
            return vehicle = new VehicleInterface();
        }

        public void Dispose()
        {
            // Some tests call Close themselves, so Close runs a second time here.
            if (vehicle != null)
                vehicle.Close();
            bus11.Dispose();
            bus29.Dispose();
        }

        static void Write(SignalService bus, Signal signal, double value)
        {
            bus.SetSignal(new SignalValue(signal, value));
        }

        internal static void WaitFor(Func<bool> condition)
        {
            // Polls every 10 ms for about 2 s, then asserts once more so a timeout fails on the
            // condition's final state.
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(10);
            Assert.True(condition());
        }

        /// <summary>Received pushes the current value once registered; Changed registers on its own thread meanwhile.</summary>
        static void WaitForRegistration(Func<bool> received)
        {
            WaitFor(received);
            Thread.Sleep(200);
        }

        /// <summary>
        /// Appends under a lock on the list because deliveries arrive on another thread, and
        /// returns the same list for polling.
        /// </summary>
        static List<T> Record<T>(Action<VehicleEvent<T>.VehicleEventHandler> subscribe)
        {
            List<T> seen = new List<T>();
            subscribe(value => { lock (seen) seen.Add(value); });
            return seen;
        }

        static T[] Copy<T>(List<T> seen)
        {
            // Takes a snapshot under the same lock, so the test never reads the list while a
            // handler adds to it.
            lock (seen) return seen.ToArray();
        }

        [Fact]
        public void SpeedEventsDeliverReceivedAndChangedValues()
        {
            Open("bus 11");
            Signal speed = Map11BIT.BCAN.VEHICLE_SPEED_ODOMETER.VehicleSpeedSignal;
            // The current value is 0 before subscribing, so Received's first push is 0.
            Write(bus11, speed, 0);
            List<double> changed = Record<double>(h => vehicle.Speed.Changed += h);
            List<double> received = Record<double>(h => vehicle.Speed.Received += h);
            WaitForRegistration(() => Copy(received).Length == 1);

            Write(bus11, speed, 50);
            Write(bus11, speed, 50);
            Write(bus11, speed, 60);

            // Trace: Received sees 0, 50, 50 and 60. Changed sees 50 and 60, since the repeated 50
            // is no change and the initial 0 is only the starting value.
            WaitFor(() => Copy(received).Length == 4 && Copy(changed).Length == 2);
            Assert.Equal(new double[] { 0, 50, 50, 60 }, Copy(received));
            Assert.Equal(new double[] { 50, 60 }, Copy(changed));
            Assert.Equal(60, vehicle.Speed.Value);
        }

        [Fact]
        public void EachEventReadsItsOwnSignal()
        {
            Open("bus 11");
            // Each signal gets its own value 100+i, so a property that reads the wrong signal
            // shows as a mismatch.
            Signal[] signals =
            {
                Map11BIT.BCAN.STATUS_NAB.CrashOutputStsSignal, Map11BIT.BCAN.NQS_VEHICLE_SETUP.DistanceUnitSignal,
                Map11BIT.BCAN.NQS_VEHICLE_SETUP.HourModeSignal, Map11BIT.BCAN.TIMEandDATE_NQS.Minute2Signal,
                Map11BIT.BCAN.STATUS_B_NFR.LHRPulseCounterSignal, Map11BIT.BCAN.STATUS_B_NFR.LHRPulseCounterFailStsSignal,
                Map11BIT.BCAN.STATUS_B_NFR.RHRPulseCounterSignal, Map11BIT.BCAN.STATUS_B_NFR.RHRPulseCounterFailStsSignal,
                Map11BIT.BCAN.STATUS_NBC.ReverseGearBCStsSignal,
            };
            for (int i = 0; i < signals.Length; i++)
                Write(bus11, signals[i], 100 + i);

            Assert.Equal(new[] { 100, 101, 102, 103, 104, 105, 106, 107, 108 }, new[]
            {
                vehicle.Crash.Value, vehicle.DistanceUnit.Value, vehicle.HourMode.Value, vehicle.Minute.Value,
                vehicle.LHRPulseCounter.Value, vehicle.LHRPulseCounterFailSts.Value, vehicle.RHRPulseCounter.Value,
                vehicle.RHRPulseCounterFailSts.Value, vehicle.ReverseGear.Value,
            });
        }

        [Fact]
        public void NeverWrittenReadsZeroAndInvalidThrowsAndIsLeftOut()
        {
            Open("bus 29");
            // On the 29-bit bus a signal that was never written reads 0.
            Assert.Equal(0, vehicle.Minute.Value);

            Signal crash = Map29BIT.BCAN.STATUS_SDM.CrashOutputStsSignal;
            Write(bus29, crash, 0);
            List<int> changed = Record<int>(h => vehicle.Crash.Changed += h);
            List<int> received = Record<int>(h => vehicle.Crash.Received += h);
            WaitForRegistration(() => Copy(received).Length == 1);
            // An invalid frame makes Value throw but delivers no event, so Received goes from 0
            // straight to 1.
            bus29.SetSignal(new InvalidSignalValue(crash));
            Assert.Throws<ApplicationException>(() => vehicle.Crash.Value);
            Write(bus29, crash, 1);

            WaitFor(() => Copy(received).Length == 2 && Copy(changed).Length == 1);
            Assert.Equal(new[] { 0, 1 }, Copy(received));
            Assert.Equal(new[] { 1 }, Copy(changed));
        }

        [Fact]
        public void HourModeIsUnsupportedOnTheTwentyNineBitBus()
        {
            Open("bus 29");
            // HourMode has no 29-bit signal, so reading it and both subscriptions throw at once.
            Assert.Throws<UnsupportedSignalException>(() => vehicle.HourMode.Value);
            Assert.Throws<UnsupportedSignalException>(() => vehicle.HourMode.Changed += value => { });
            Assert.Throws<UnsupportedSignalException>(() => vehicle.HourMode.Received += value => { });
        }

        [Fact]
        public void CarTypeF199TakesTheAverageSpeed()
        {
            // Both speed signals are written first, and the cartype setting decides which one
            // Speed reads.
            Write(bus29, Map29BIT.BCAN.VEHICLE_SPEED_ODOMETER_B_ECM.VehicleSpeedAverageSignal, 70);
            Write(bus29, Map29BIT.BCAN.VEHICLE_SPEED_ODOMETER.VehicleSpeedSignal, 20);

            // With the quoted, space-padded value, Speed reads the average signal, 70. With the
            // bare F199 it reads the plain signal, 20.
            Assert.Equal(70, Open("bus 29", "cartype \"F199  \"").Speed.Value);
            vehicle.Close();
            Assert.Equal(20, Open("bus 29", "cartype F199").Speed.Value);
        }

        [Fact]
        public void ProcessingEndedByAThrowingHandlerStartsAgainForTheNextSubscriber()
        {
            Open("bus 11");
            Signal minute = Map11BIT.BCAN.TIMEandDATE_NQS.Minute2Signal;
            bool thrown = false;
            // Only the first Changed delivery throws; the flag stops later deliveries from
            // throwing.
            vehicle.Minute.Changed += value => { if (!thrown) { thrown = true; throw new InvalidOperationException(); } };
            Thread.Sleep(200);
            Write(bus11, minute, 7);
            WaitFor(() => thrown);
            Thread.Sleep(200);

            // A new subscriber after the throw must still receive the next change, 8.
            List<int> seen = Record<int>(h => vehicle.Minute.Changed += h);
            Thread.Sleep(200);
            Write(bus11, minute, 8);
            WaitFor(() => Copy(seen).Length == 1);
        }

        [Fact]
        public void UnsubscribingStopsDeliveriesSubscribingResumesThemAndCloseEndsThem()
        {
            Open("bus 11");
            Signal minute = Map11BIT.BCAN.TIMEandDATE_NQS.Minute2Signal;
            Write(bus11, minute, 1);
            List<int> seen = new List<int>();
            // One delegate is kept so the same handler can be removed and added again.
            VehicleEvent<int>.VehicleEventHandler handler = value => { lock (seen) seen.Add(value); };

            vehicle.Minute.Received += handler;
            WaitFor(() => Copy(seen).Length == 1);
            vehicle.Minute.Received -= handler;
            // While no handler is subscribed, the write of 2 is not delivered.
            Write(bus11, minute, 2);
            Thread.Sleep(200);
            Assert.Equal(new[] { 1 }, Copy(seen));

            // Subscribing again pushes the current value 2, so the list reaches 1, 2 before 3 is
            // written.
            vehicle.Minute.Received += handler;
            WaitFor(() => Copy(seen).Length == 2);
            Write(bus11, minute, 3);
            WaitFor(() => Copy(seen).Length == 3);
            Assert.Equal(new[] { 1, 2, 3 }, Copy(seen));

            vehicle.Close();
            // After Close, nothing more is delivered, though the handler is still attached.
            Write(bus11, minute, 4);
            Thread.Sleep(200);
            Assert.Equal(new[] { 1, 2, 3 }, Copy(seen));
        }
    }
}
