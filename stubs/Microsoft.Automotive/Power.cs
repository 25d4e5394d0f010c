// Stand-in for the car's power notifications (Microsoft.Automotive.Power): the key state at start
// is the "key" line (on or off) of the car's text file; later changes are delivered by the car's side.
using System;
using System.Collections.Generic;

namespace Microsoft.Automotive.Power
{
    public enum ExtendedAutomotivePowerState
    {
        KeyOff,
        KeyOn
    }

    public enum PowerNotificationTypes
    {
        All
    }

    public class AutomotivePowerNotificationEventArgs : EventArgs
    {
        internal AutomotivePowerNotificationEventArgs(ExtendedAutomotivePowerState state)
        {
            ExtendedPowerState = state;
            PowerState = state == ExtendedAutomotivePowerState.KeyOn ? "On" : "Off";
        }

        public string PowerState { get; private set; }

        public ExtendedAutomotivePowerState ExtendedPowerState { get; private set; }
    }

    public delegate void AutomotivePowerNotificationsEventHandler(object sender, AutomotivePowerNotificationEventArgs e);

    public class AutomotivePowerNotifications
    {
        static readonly List<AutomotivePowerNotifications> started = new List<AutomotivePowerNotifications>();

        public AutomotivePowerNotifications(int queueLength) { }

        public event AutomotivePowerNotificationsEventHandler Notify;

        public static void GetSystemPowerState(out string message, out ExtendedAutomotivePowerState state)
        {
            state = CarFile.Value("key") == "on" ? ExtendedAutomotivePowerState.KeyOn : ExtendedAutomotivePowerState.KeyOff;
            message = state.ToString();
        }

        public void Start(PowerNotificationTypes types)
        {
            lock (started)
                started.Add(this);
        }

        /// <summary>The car's side: the key turned on or off.</summary>
        public static void DeliverPowerState(ExtendedAutomotivePowerState state)
        {
            AutomotivePowerNotifications[] listeners;
            lock (started)
                listeners = started.ToArray();
            foreach (AutomotivePowerNotifications listener in listeners)
            {
                AutomotivePowerNotificationsEventHandler handler = listener.Notify;
                if (handler != null)
                    handler(listener, new AutomotivePowerNotificationEventArgs(state));
            }
        }
    }
}
