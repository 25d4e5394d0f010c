// Stand-in for the car's phone dialer (Microsoft.Automotive.Telephony): the events the Bluetooth
// phone sends are delivered by the car's side; a call placed is printed; the phone's network
// status is the "network" line of the car's text file.
using System;
using System.Collections.Generic;

namespace Microsoft.Automotive.Telephony
{
    public enum Device
    {
        Bluetooth
    }

    public enum Status
    {
        NotRegistered,
        Registered,
        Connected
    }

    public class NetworkStatus
    {
        internal NetworkStatus(Status status)
        {
            Status = status;
            CarrierName = string.Empty;
        }

        public Status Status { get; private set; }

        public bool RoamingStatus { get; private set; }

        public int SignalStrength { get; private set; }

        public string CarrierName { get; private set; }
    }

    public class PhoneAppNotificationEventArgs : EventArgs
    {
        public PhoneAppNotificationEventArgs(Device device, string phoneNumber, string callerId)
        {
            Device = device;
            PhoneNumber = phoneNumber;
            CallerID = callerId;
        }

        public Device Device { get; private set; }

        public string PhoneNumber { get; private set; }

        public string CallerID { get; private set; }
    }

    public delegate void PhoneAppNotificationEventHandler(object sender, PhoneAppNotificationEventArgs e);

    public class PhoneAppDialer
    {
        static readonly PhoneAppDialer value = new PhoneAppDialer();
        readonly Dictionary<string, PhoneAppNotificationEventHandler> handlers = new Dictionary<string, PhoneAppNotificationEventHandler>();

        public static PhoneAppDialer Value
        {
            get { return value; }
        }

        /// <summary>
        /// Removing a handler does nothing for any of these events in this stub, unlike an ordinary
        /// .NET event, where removal detaches it.
        /// </summary>
        public event PhoneAppNotificationEventHandler PortConnected { add { Add("PortConnected", value); } remove { } }
        public event PhoneAppNotificationEventHandler PortDisconnected { add { Add("PortDisconnected", value); } remove { } }
        public event PhoneAppNotificationEventHandler AnswerComplete { add { Add("AnswerComplete", value); } remove { } }
        public event PhoneAppNotificationEventHandler CallConnected { add { Add("CallConnected", value); } remove { } }
        public event PhoneAppNotificationEventHandler CallerID { add { Add("CallerID", value); } remove { } }
        public event PhoneAppNotificationEventHandler DialComplete { add { Add("DialComplete", value); } remove { } }
        public event PhoneAppNotificationEventHandler HangUpComplete { add { Add("HangUpComplete", value); } remove { } }
        public event PhoneAppNotificationEventHandler PhoneCallActive { add { Add("PhoneCallActive", value); } remove { } }
        public event PhoneAppNotificationEventHandler Ring { add { Add("Ring", value); } remove { } }
        public event PhoneAppNotificationEventHandler PhoneServiceState { add { Add("PhoneServiceState", value); } remove { } }

        public NetworkStatus GetPhoneNetworkStatus(Device device)
        {
            string status = CarFile.Value("network");
            Status parsed;
            return new NetworkStatus(status != null && Enum.TryParse(status, out parsed) ? parsed : Status.NotRegistered);
        }

        public void MakeCall(Device device, string number, string format)
        {
            Console.WriteLine("[call] " + device + " " + number);
        }

        /// <summary>The car's side: the phone sends one of the events, by its name.</summary>
        public bool DeliverEvent(string name, PhoneAppNotificationEventArgs e)
        {
            PhoneAppNotificationEventHandler handler;
            lock (handlers)
            {
                if (!handlers.TryGetValue(name, out handler))
                    return false;
            }
            handler(this, e);
            return true;
        }

        void Add(string name, PhoneAppNotificationEventHandler handler)
        {
            lock (handlers)
            {
                PhoneAppNotificationEventHandler known;
                handlers.TryGetValue(name, out known);
                handlers[name] = known + handler;
            }
        }
    }
}
