// Stand-in for the car's UI threading (Microsoft.Automotive.Threading): timers tick in real time,
// and BeginInvoke runs its callback off the caller's thread.
using System;
using System.Threading;

namespace Microsoft.Automotive.Threading
{
    public delegate object UIContextOperationCallback(object arg);

    public class UIContext
    {
        static readonly UIContext current = new UIContext();

        public static UIContext CurrentContext
        {
            get { return current; }
        }

        public void BeginInvoke(UIContextOperationCallback callback, object arg)
        {
            // In this stub the callback runs on a thread-pool thread, not on the car's UI thread,
            // where a UI context would run it.
            ThreadPool.QueueUserWorkItem(state => callback(arg));
        }
    }

    public class UITimer
    {
        readonly Timer timer;
        readonly int interval;

        public UITimer(int interval)
        {
            this.interval = interval;
            timer = new Timer(state => OnTick());
        }

        public event EventHandler Tick;

        public bool IsEnabled { get; private set; }

        public void Start()
        {
            IsEnabled = true;
            timer.Change(interval, interval);
        }

        public void Stop()
        {
            IsEnabled = false;
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        void OnTick()
        {
            EventHandler handler = Tick;
            if (IsEnabled && handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
