using System;
using Microsoft.Automotive.VehicleNetworking.SignalService;

namespace RALDARIO.Automotive.VehicleService
{
    /// <summary>
    /// Class representing events that are transmitted on the vehicle network.
    /// </summary>
    /// <typeparam name="T">The type of the event value</typeparam>
    public sealed class VehicleEvent<T>
    {
        /// <summary>
        /// Delegate type signature to be used for subscribing to events.
        /// </summary>
        /// <param name="value">The changed or (in case of a periodic transmission) received event value</param>
        public delegate void VehicleEventHandler(T value);

        /// <summary>
        /// Delegate type signature for methods that convert an arbitrary signal value
        /// to T
        /// </summary>
        /// <param name="val">The value of the signal.</param>
        /// <returns>The converted event value</returns>
        internal delegate T Convert(SignalValue val);

        /// <summary>
        /// The signal to pass along to the SignalService calls when the value is accessed.
        /// </summary>
        private Signal signal;
        /// <summary>
        /// The converter is applied to every value handed to subscribers and to Value reads; the
        /// constructor rejects null.
        /// </summary>
        private Convert converter;

        /// <summary>
        /// Changed and Received each get a separate service handler and thread, so stopping one
        /// leaves the other running.
        /// </summary>
        private SignalServiceHandler sshC;
        private SignalServiceHandler sshR;

        /// <summary>
        /// Flag to set Received SignalHandler
        /// </summary>
        private bool bReceivedRegistered = false;
        /// <summary>
        /// Flag to set Changed SignalHandler
        /// </summary>
        private bool bChangedRegistered = false;

        /// <summary>
        /// Changed Event data - holds changed event handler
        /// </summary>
        private VehicleEventHandler ChangedEventStorage = null;
        /// <summary>
        /// Recived Event data - hold recived event handler
        /// </summary>
        private VehicleEventHandler ReceivedEventStorage = null;

        private string className = ".VehicleEvent";


        /// <summary>
        /// Constructor. Do not call directly! Only for use by the VehicleInterface.
        /// </summary>
        /// <param name="_signal">The signal with the current event value</param>
        /// <param name="_converter">A method to convert raw signal values to type T</param>
        internal VehicleEvent(Guid map, Signal _signal, Convert _converter)
        {
            if (_converter == null)
                throw new ArgumentNullException(VehicleInterface.logName + className + ": _converter");

            // setup event data
            this.signal = _signal;
            this.converter = _converter;

            //setup signal service handler
            this.sshC = new SignalServiceHandler(SignalAccess.Passive, map, 2);
            // Both handlers open passive access with a queue capacity of 2.
            this.sshR = new SignalServiceHandler(SignalAccess.Passive, map, 2);
        }


        #region Changed Event

        /// <summary>
        /// A method to call when this event has changed.
        /// </summary>
        public event VehicleEventHandler Changed
        {
            add
            {
                // Registration runs only for the first subscriber; the flag in RegisterChanged
                // also stops a second registration after all subscribers have left and one
                // returns.
                if (this.ChangedEventStorage == null)
                    RegisterChanged();

                // The handler is stored before the thread starts, so the initial value pushed
                // during registration already has a subscriber.
                this.ChangedEventStorage += value;
                if (!sshC.Started)
                    sshC.Start();
            }

            remove
            {
                this.ChangedEventStorage -= value;
                // When the last subscriber leaves the thread stops, but the registered signal
                // handler stays in the list and is registered again on the next Start.
                if (this.ChangedEventStorage == null)
                    sshC.Stop();
            }
        }

        private void RegisterChanged()
        {
            if (bChangedRegistered)
            {
                Console.WriteLine(VehicleInterface.logName + this.className + " Event already registered");
                return;
            }

            if (this.signal == null)
                throw new UnsupportedSignalException("Signal not supported in this vehicle configuration");

            // A NotEqualTo comparison filter raises only when the signal value differs from the
            // previous one, which is what separates Changed from Received.
            SignalFilter[] filters = { new SignalFilterComparison(signal, SignalComparisonOperator.NotEqualTo) };

            SignalHandler sh = new SignalHandler(filters);

            sh.NewSignalValue += new SignalHandler.NewSignalEventHandler(this.ChangedHandler);

            sshC.AddSignalHandlers(sh);
            bChangedRegistered = true;
        }

        private void ChangedHandler(object sender, SignalValue value)
        {
            // Conversion runs before the null check, so a converter exception is raised even when
            // nobody is subscribed.
            T converted = converter(value);

            // Events can be empty so test for it, on one read of the subscribers
            VehicleEventHandler subscribers = this.ChangedEventStorage;
            if (subscribers != null)
                subscribers(converted);
        }

        #endregion

        #region Received Event

        /// <summary>
        /// A method to call when this event is received.
        /// </summary>
        public event VehicleEventHandler Received
        {
            add
            {
                // Same pattern as Changed, but without a filter, so every reception is delivered,
                // including repeats of the same value.
                if (this.ReceivedEventStorage == null)
                    RegisterReceived();

                this.ReceivedEventStorage += value;
                if (!sshR.Started)
                    sshR.Start();
            }

            remove
            {
                this.ReceivedEventStorage -= value;
                if (this.ReceivedEventStorage == null)
                    sshR.Stop();
            }
        }


        private void RegisterReceived()
        {
            if (bReceivedRegistered)
                return;

            if (this.signal == null)
                throw new UnsupportedSignalException(VehicleInterface.logName + this.className + ".RegisterReceived(). Signal not supported in this vehicle configuration");

            // A single-signal handler also reads the current value once during registration and
            // passes it to subscribers.
            SignalHandler sh = new SignalHandler(this.signal);

            sh.NewSignalValue += new SignalHandler.NewSignalEventHandler(this.ReceivedHandler);

            sshR.AddSignalHandlers(sh);

            bReceivedRegistered = true;
        }

        private void ReceivedHandler(object sender, SignalValue value)
        {
            T converted = converter(value);

            // Events can be empty so test for it, on one read of the subscribers
            VehicleEventHandler subscribers = this.ReceivedEventStorage;
            if (subscribers != null)
                subscribers(converted);
        }

        #endregion // end Received

        /// <summary>
        /// The current value of this event. Will return a event value only when the signal
        /// is being transmitted on the network. The default value for the event value
        /// will be returned, if the signal has never been transmitted on the network since vehicle turn on.
        /// </summary>
        public T Value
        {
            get
            {
                // Test for signal
                if (this.signal == null)
                    throw new UnsupportedSignalException(VehicleInterface.logName + this.className + ".T. Signal not supported in this vehicle configuration");

                SignalValue value;
                try
                {
                    // The read goes through the Changed handler's service; it does not need that
                    // thread to be running.
                    value = this.sshC.GetSignal(this.signal);
                }
                catch (InactiveNetworkException )
                {
                    // An inactive network surfaces as ApplicationException, so callers do not need
                    // to handle the signal service's exception types.
                    throw new ApplicationException(VehicleInterface.logName + this.className + ".T. Inactive network");
                }

                if (value is InvalidSignalValue)
                {
                    // Invalid values are thrown, not converted, unlike events, which silently drop
                    // them.
                    throw new ApplicationException(VehicleInterface.logName + this.className + ".T. Invalid value");
                }

                return converter(value);
            }
        }

        /// <summary>
        /// The method unregister all events
        /// 
        /// This method is designed to be used when a ChangeEvent is no longer needed. It must
        /// unregister all event handlers.
        /// </summary>
        public void Close()
        {
            // Dispose ends each processing loop, deregisters, and releases the service; the event
            // cannot be used afterwards.
            this.sshC.Dispose();
            this.sshR.Dispose();
        }
    }
    #region UnsupportedSignalException
    /// <summary>
    /// An exception class representing the throw when trying to access or subscribe to
    /// events that are not supported by the currently selected vehicle configuration.
    /// </summary>
    public class UnsupportedSignalException : System.Exception
    {
        internal UnsupportedSignalException(string message) : base(message) { }
    }
    #endregion
}
