using System;
using System.Collections.Generic;
using Microsoft.Automotive.VehicleNetworking.SignalService;
using Microsoft.Automotive.VehicleNetworking.SignalService.ConvergenceMaps;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace RALDARIO.Automotive.VehicleService
{
    //
    // Classes that encapsulates low level sds calls.
    // All functions are implemented by the proxi service.
    // Used by the C# interface named RALDARIO.Automotive.VehicleService.VehicleInterface
    //

    #region class SignalHandler
    internal class SignalHandler
    {
        /// <summary>
        /// Event raised when new signal value recieved
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="value"></param>
        public delegate void NewSignalEventHandler(object sender, SignalValue value);

        /// <summary>
        /// Event implmentation to enable add/remove. 
        /// </summary>
        private NewSignalEventHandler handler;

        /// <summary>
        /// Event raised when new signal value is recieved
        /// </summary>
        public event NewSignalEventHandler NewSignalValue
        {
            // The add and remove accessors lock on this instance, so subscribers can change while
            // a service thread raises the event.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.handler += value;
            } /* add */

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.handler -= value;
            } /* remove */
        }

        /// <summary>
        /// signal being filtered
        /// </summary>
        protected Signal signal;
        /// <summary>
        /// filters being filtered       
        /// </summary>
        protected SignalFilter[] filters;

        /// <summary>
        /// SignalChangedEventHandler for filtered signals
        /// </summary>

        private SignalChangedEventHandler changeHandler;

        private string className = ".SignalHandler";

        /// <summary>
        /// Creates signalhandler for single signal
        /// </summary>
        /// <param name="signal">Signal</param>
        public SignalHandler(Signal signal)
        {
            this.signal = signal;
            this.filters = null;

            // Create event handler if the signal is valid.
            if (signal != null)
            {
                // Single-signal updates go through handler_Single, which drops invalid values
                // before Process_Signal runs.
                changeHandler = new SignalChangedEventHandler(this.handler_Single);
            }
        }

        /// <summary>
        /// Creates signalhandler for signal filters
        /// </summary>
        /// <param name="filters">SignalFilter[]</param>
        public SignalHandler(SignalFilter[] filters)
        {
            this.signal = null;
            this.filters = filters;

            // Create event handler if the array is none emtpy.
            if (filters != null && filters.Length > 0)
            {
                // Filter updates reuse handler_Single; the handler is left null when the array is
                // null or empty, and registration then skips it.
                changeHandler = new SignalChangedEventHandler(this.handler_Single);
            }
        }


        //
        // Signal Processing and Stimulation Helper Functions
        //

        /// <summary>
        /// Register for this for signal processing
        /// </summary>
        /// <param name="service"></param>

        public void RegisterForSignalProcessing(SignalService service)
        {
            Console.WriteLine(VehicleInterface.logName + this.className + ".RegisterForSignalProcessing()+");

            // The outer catch keeps a failure in either the initial read or the registration from
            // escaping onto the service thread, which would end signal processing there.
            try
            {
                // Get and process the current signal. 
                try
                {
                    if (signal != null)
                    {
                        // The current value is pushed to subscribers once before registering, so
                        // they see a starting value without waiting for the next change.
                        // Filter-only handlers have no signal and skip this.
                        Process_Signal(service.GetSignal(signal));
                    }
                }
                catch (InactiveNetworkException)
                {
                    // An inactive network or invalid value is only logged here, so registration
                    // for later updates still goes ahead.
                    Console.WriteLine(VehicleInterface.logName + this.className + ".RegisterForSignalProcessing(): The network is inactive.");
                }
                catch (InvalidSignalValueException ie)
                {
                    Console.WriteLine(VehicleInterface.logName + this.className + ".RegisterForSignalProcessing(): Signal invalid. " + ie.Message);
                }

                // register for future updates

                if (filters != null && filters.Length > 0)
                {
                    // Filters take precedence over the single signal; the same test order is used
                    // when deregistering so the matching registration is removed.
                    service.RegisterSignalChangeHandler(this.filters, this.changeHandler.Invoke);
                }
                else if (signal != null)
                {
                    service.RegisterSignalChangeHandler(this.signal, this.changeHandler.Invoke);
                }



            }
            catch (Exception e)
            {
                Console.WriteLine(VehicleInterface.logName + this.className + ".RegisterForSignalProcessing(). EventSignalHandler: Exiting because an exception occured while getting signal: " + e.Message);
            }

            return;
        }

        /// <summary>
        /// Deregister signal handlers for this object
        /// </summary>
        /// <param name="service">Signal Service</param>

        public void DeregisterForSignalProcessing(SignalService service)
        {
            Console.WriteLine(VehicleInterface.logName + this.className + ".DeregisterForSignalProcessing()+");

            // Deregister the provided signal. 
            try
            {
                // This must mirror the branch order in RegisterForSignalProcessing, otherwise the
                // wrong registration would be targeted.
                if (filters != null && filters.Length > 0)
                {
                    service.DeregisterSignalChangeHandler(this.filters);
                }
                else if (signal != null)
                {
                    service.DeregisterSignalChangeHandler(this.signal);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(VehicleInterface.logName + this.className + ".DeregisterForSignalProcessing(). EventSignalHandler: Exiting because an exception occured while getting signal: " + e.Message);
            }

            return;
        }

        // Called whenever a new signal event occurs.

        protected void Process_Signal(SignalValue value)
        {

            // Ignore invalid signal values.
            if (value is InvalidSignalValue)
            {
                // Invalid values never reach subscribers; this check also covers the initial read,
                // which does not go through handler_Single.
                return;
            }
            
            // Rasie the new signal event
            NewSignalEventHandler subscribers = handler;
            if (subscribers != null)
            {
                // The field is read once while add and remove lock the instance; a subscriber
                // removed concurrently may still receive this value.
                subscribers(this, value);
            }
        }


        /// <summary>
        /// Delegate function to handle transition from single signal
        /// arguments to SignalFilter argument
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">transitioned to SignalFilter argument</param>

        private void handler_Single(object sender, SignalChangedEventArgs e)
        {
            if (e.SignalValue is InvalidSignalValue)
                return;
            Process_Signal(e.SignalValue);
        }

        
    }
    #endregion // end class SignalHandler
    
    //
    // Wrapper classes.
    //

    #region class SignalServiceHandler

    internal class SignalServiceHandler
    {

        /// <summary>
        /// Instantiates a signal service object, an array of signal handler objects, and an 
        /// array of signal filter objects.
        /// </summary>
        /// <param name="access">The signal server's access mode</param>
        public SignalServiceHandler(SignalAccess access, Guid map, int QueueLength)
        {
            // Opens and assigns the default signal service object.
            this.service = SignalService.Open(access, map);
            // The queue length is set right after opening, before any handler is registered or
            // processing starts.
            this.service.QueueCapacity = QueueLength;
            
            // Creates an array of signal handler objects for processing the open service's signals.
            this.signalHandlers = new List<SignalHandler>();

        }

        /// <summary>
        /// Add signal handlers to signal handler array
        /// </summary>
        /// <param name="hs">signal handler array</param>
        /// <returns>quantity added</returns>
        public int AddSignalHandlers(SignalHandler[] hs)
        {
            int added = 0;
            if (hs != null)
            {
                foreach (SignalHandler handler in hs)
                {
                    if (handler != null)
                    {
                        // Null entries are skipped, so the count returned can be smaller than the
                        // array length.
                        added += AddSignalHandlers(handler);
                    }
                }
            }
            return added;
        }

        /// <summary>
        /// Determines if the thread is running
        /// </summary>
        public bool Started
        {
            // Started only reflects whether a thread reference is held; Stop clears it without
            // waiting, so the old thread may still be finishing.
            get { return this.thread != null; }
        }

        /// <summary>
        /// Add a handler to SignalServiceHandler
        /// </summary>
        /// <param name="hs">signal handler</param>
        /// <returns>1 on success, 0 for failure</returns>
        public int AddSignalHandlers(SignalHandler hs)
        {
            if (hs != null)
            {
                this.signalHandlers.Add(hs);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Clears the array of reqistered signal handlers.
        /// </summary>
        public void ClearSignalHandlers()
        {
            this.signalHandlers.Clear();
        }

        //
        // Signal Processing and Stimulation Helper Functions
        //

        /// <summary>
        /// Launches a new thread for signal processing.
        /// </summary>
        /// <returns>True if the thread was started, false if a thread is already running.</returns>
        public bool Start()
        {
            bool started = false;

            // Only start if there is not already a thread.
            if (this.thread == null)
            {
                // Launch the ThreadProc() in the new thread.
                this.thread = new Thread(new ThreadStart(ThreadProc));
                // Registration and the processing loop both run on this new thread, so handlers
                // fire off the caller's thread.
                this.thread.Start();

                started = true;
            }

            return started;
        }

        /// <summary>
        /// Breaks out of the signal processing loop and causes the thread
        /// started in Start() to exit.
        /// </summary>
        public void Stop()
        {
            // Ending change processing makes ProcessSignalChanges return on the worker thread; the
            // thread is not joined.
            this.service.EndSignalChangeProcessing();

            // Clearing the reference allows Start to launch a fresh thread, which registers every
            // handler in the list again.
            this.thread = null;
            

            return;
        }

        public SignalValue GetSignal(Signal signal)
        {
            return this.service.GetSignal(signal);
        }

        public SignalValue[] GetSignals(Signal[] signals)
        {
            return this.service.GetSignals(signals);
        }

        /// <summary>
        /// Method registers the signal handlers, and launches the ProcessSignalChanges
        /// processing loop.
        /// This method is launched by the new thread started in Start().
        /// </summary>

        public void ThreadProc()
        {
            
            try
            {
                // Register the given signal handlers.
                if (this.signalHandlers.Count > 0)
                {
                    // Handlers added after the thread starts are not registered until the next
                    // Start.
                    foreach (SignalHandler handler in this.signalHandlers)
                    {
                        handler.RegisterForSignalProcessing(this.service);
                    }

                    // The loop only runs when at least one handler exists; with an empty list the
                    // thread exits at once.
                    this.service.ProcessSignalChanges();
                }
            }
            catch (Exception e)
            {
                // Processing has ended: the thread is let go, so that Start can launch a new one.
                Console.WriteLine(VehicleInterface.logName + this.className + ".ThreadProc(): signal processing ended by an exception: " + e.Message);
                Interlocked.CompareExchange(ref this.thread, null, Thread.CurrentThread);
            }
        }

        /// <summary>
        /// Standard service disposal method. Remember to ALWAYS dispose your services!
        /// </summary>
        public void Dispose()
        {
            // Terminate the thread first.
            if (this.service != null)
            {
                // Processing is ended, and its thread waited for unless this is that thread, before
                // deregistering and disposing, so the loop is not delivering changes while the
                // service is torn down.
                Thread running = this.thread;
                if (running != null)
                {
                    this.Stop();
                    if (running != Thread.CurrentThread)
                        running.Join();
                }

                if (this.signalHandlers != null && this.signalHandlers.Count > 0)
                {
                    foreach (SignalHandler handler in this.signalHandlers)
                    {
                        handler.DeregisterForSignalProcessing(this.service);
                    }
                }

                this.ClearSignalHandlers();
                this.service.Dispose();
                // Nulling the service makes a second Dispose do nothing.
                this.service = null;
            }
        }

        //
        // Member Data
        //

        private SignalService service;

        private Thread thread;

        private List<SignalHandler> signalHandlers;

        private string className = ".SignalServiceHandler";

    };
    #endregion // end class SignalServiceHandler
}
