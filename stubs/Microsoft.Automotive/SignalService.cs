// Stand-in for the car's CAN signal service (Microsoft.Automotive.VehicleNetworking.SignalService):
// an in-process bus. A value written by one opened service is read by every service opened on
// the same map; a signal never written reads 0. Change handlers run inside ProcessSignalChanges,
// on the thread that calls it, until EndSignalChangeProcessing. Each write is printed as a CAN line.
// The bus type comes from the "bus" line (11 or 29) of the car's text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Microsoft.Automotive.VehicleNetworking.SignalService
{
    public enum CanBusType
    {
        Unknown,
        Can11Bit,
        Can29Bit
    }

    public enum SignalAccess
    {
        Passive,
        Shared,
        ReadWrite
    }

    public enum SignalComparisonOperator
    {
        EqualTo,
        NotEqualTo
    }

    public sealed class Signal
    {
        static int lastId;

        internal readonly Guid MapId;
        internal readonly string Name;

        internal Signal(Guid mapId, string name)
        {
            MapId = mapId;
            Name = name;
            SignalId = Interlocked.Increment(ref lastId);
        }

        public int SignalId { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class SignalValue
    {
        readonly double value;

        public SignalValue(Signal signal, double value)
        {
            Signal = signal;
            this.value = value;
        }

        public Signal Signal { get; private set; }

        public int ToInt32()
        {
            return (int)value;
        }

        public double ToDouble()
        {
            return value;
        }

        public override string ToString()
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A value that arrived on the bus marked invalid.</summary>
    public sealed class InvalidSignalValue : SignalValue
    {
        public InvalidSignalValue(Signal signal) : base(signal, 0) { }

        public override string ToString()
        {
            return "invalid";
        }
    }

    public abstract class SignalFilter
    {
        protected SignalFilter(Signal signal)
        {
            Signal = signal;
        }

        public Signal Signal { get; private set; }

        /// <summary>Whether a value written after previous reaches the handler.</summary>
        internal abstract bool Passes(SignalValue previous, SignalValue value);

        internal static bool Same(SignalValue a, SignalValue b)
        {
            return (a is InvalidSignalValue) == (b is InvalidSignalValue) && a.ToDouble() == b.ToDouble();
        }
    }

    /// <summary>
    /// NotEqualTo passes a value that differs from the one before it; EqualTo passes every value
    /// received, as the value it is compared to.
    /// </summary>
    public sealed class SignalFilterComparison : SignalFilter
    {
        readonly SignalComparisonOperator comparison;

        public SignalFilterComparison(Signal signal, SignalComparisonOperator comparison) : base(signal)
        {
            this.comparison = comparison;
        }

        internal override bool Passes(SignalValue previous, SignalValue value)
        {
            return comparison == SignalComparisonOperator.EqualTo || !Same(previous, value);
        }
    }

    /// <summary>
    /// Compares each value with the one before it, starting from x: with changedOnly a value passes
    /// only when it differs; without, every value received passes.
    /// </summary>
    public sealed class SignalFilterCompareToX : SignalFilter
    {
        readonly bool changedOnly;
        SignalValue last;

        public SignalFilterCompareToX(Signal signal, bool changedOnly, SignalValue x) : base(signal)
        {
            this.changedOnly = changedOnly;
            last = x;
        }

        internal override bool Passes(SignalValue previous, SignalValue value)
        {
            bool changed = !Same(last, value);
            last = value;
            return changed || !changedOnly;
        }
    }

    public class SignalChangedEventArgs : EventArgs
    {
        public SignalChangedEventArgs(SignalValue value)
        {
            SignalValue = value;
        }

        public SignalValue SignalValue { get; private set; }
    }

    public delegate void SignalChangedEventHandler(object sender, SignalChangedEventArgs e);

    public class InactiveNetworkException : Exception { }

    public class InvalidSignalValueException : Exception { }

    public sealed class SignalService : IDisposable
    {
        sealed class Registration
        {
            internal Signal Signal;
            internal SignalFilter[] Filters;
            internal SignalChangedEventHandler Handler;
        }

        static readonly object bus = new object();
        static readonly Dictionary<Guid, Dictionary<int, SignalValue>> values = new Dictionary<Guid, Dictionary<int, SignalValue>>();
        static readonly List<SignalService> services = new List<SignalService>();

        readonly Guid mapId;
        readonly List<Registration> registrations = new List<Registration>();
        readonly Queue<KeyValuePair<Registration, SignalValue>> changes = new Queue<KeyValuePair<Registration, SignalValue>>();
        bool ending;
        bool disposed;

        SignalService(Guid mapId)
        {
            this.mapId = mapId;
        }

        public static CanBusType CANBusType
        {
            get
            {
                switch (CarFile.Value("bus"))
                {
                    case "11": return CanBusType.Can11Bit;
                    case "29": return CanBusType.Can29Bit;
                    default: return CanBusType.Unknown;
                }
            }
        }

        public int QueueCapacity { get; set; }

        public static SignalService Open(SignalAccess access, Guid mapId)
        {
            SignalService service = new SignalService(mapId);
            lock (bus)
            {
                if (!values.ContainsKey(mapId))
                    values[mapId] = new Dictionary<int, SignalValue>();
                services.Add(service);
            }
            return service;
        }

        public SignalValue GetSignal(Signal signal)
        {
            lock (bus)
            {
                if (disposed)
                    throw new ObjectDisposedException("SignalService");
                SignalValue value;
                return values[mapId].TryGetValue(signal.SignalId, out value) ? value : new SignalValue(signal, 0);
            }
        }

        public SignalValue[] GetSignals(Signal[] signals)
        {
            return Array.ConvertAll(signals, GetSignal);
        }

        public void SetSignal(SignalValue value)
        {
            lock (bus)
            {
                if (disposed)
                    throw new ObjectDisposedException("SignalService");
                SignalValue previous = GetSignal(value.Signal);
                values[mapId][value.Signal.SignalId] = value;
                Console.WriteLine("[can] " + value.Signal + " " + value);
                foreach (SignalService service in services)
                {
                    if (service.mapId == mapId)
                        service.Offer(previous, value);
                }
            }
        }

        public void SetSignals(SignalValue[] signalValues)
        {
            foreach (SignalValue value in signalValues)
                SetSignal(value);
        }

        public void RegisterSignalChangeHandler(Signal signal, SignalChangedEventHandler handler)
        {
            Register(new Registration { Signal = signal, Handler = handler });
        }

        public void RegisterSignalChangeHandler(SignalFilter filter, SignalChangedEventHandler handler)
        {
            Register(new Registration { Filters = new[] { filter }, Handler = handler });
        }

        public void RegisterSignalChangeHandler(SignalFilter[] filters, SignalChangedEventHandler handler)
        {
            Register(new Registration { Filters = filters, Handler = handler });
        }

        public void DeregisterSignalChangeHandler(Signal signal)
        {
            lock (bus)
                registrations.RemoveAll(r => r.Signal == signal);
        }

        public void DeregisterSignalChangeHandler(SignalFilter[] filters)
        {
            lock (bus)
                registrations.RemoveAll(r => r.Filters == filters);
        }

        /// <summary>Runs the handlers of the changes as they come, until EndSignalChangeProcessing.</summary>
        public void ProcessSignalChanges()
        {
            while (true)
            {
                KeyValuePair<Registration, SignalValue> change;
                lock (bus)
                {
                    while (changes.Count == 0 && !ending && !disposed)
                        Monitor.Wait(bus);
                    if (ending || disposed)
                    {
                        ending = false;
                        return;
                    }
                    change = changes.Dequeue();
                    if (!registrations.Contains(change.Key))
                        continue;
                }
                change.Key.Handler(this, new SignalChangedEventArgs(change.Value));
            }
        }

        public void EndSignalChangeProcessing()
        {
            lock (bus)
            {
                ending = true;
                changes.Clear();
                Monitor.PulseAll(bus);
            }
        }

        public void Dispose()
        {
            lock (bus)
            {
                disposed = true;
                services.Remove(this);
                Monitor.PulseAll(bus);
            }
        }

        /// <summary>A new registration of the same signal or filters takes the place of the old one.</summary>
        void Register(Registration registration)
        {
            lock (bus)
            {
                if (disposed)
                    throw new ObjectDisposedException("SignalService");
                registrations.RemoveAll(r => r.Signal == registration.Signal && r.Filters == registration.Filters);
                registrations.Add(registration);
            }
        }

        void Offer(SignalValue previous, SignalValue value)
        {
            foreach (Registration registration in registrations)
            {
                bool passes = registration.Signal == value.Signal;
                foreach (SignalFilter filter in registration.Filters ?? new SignalFilter[0])
                {
                    if (filter.Signal == value.Signal)
                        passes |= filter.Passes(previous, value);
                }
                if (passes)
                {
                    changes.Enqueue(new KeyValuePair<Registration, SignalValue>(registration, value));
                    Monitor.PulseAll(bus);
                }
            }
        }
    }
}
