// Stand-in for the car platform's logger (Microsoft.Automotive.Diagnostics): it writes each line
// to standard error, marked with its zone.
using System;

namespace Microsoft.Automotive.Diagnostics
{
    public enum LogZone
    {
        Error,
        Warning,
        Info,
        Debug
    }

    public static class Logger
    {
        public static void WriteLine(LogZone zone, string message)
        {
            Console.Error.WriteLine("[log " + zone + "] " + message);
        }

        public static void WriteLine(string message)
        {
            Console.Error.WriteLine("[log] " + message);
        }
    }
}
