// Stand-ins for the car's board and services that the driver only opens: GPIO
// (Microsoft.Automotive.DigitalIO: the board's inputs are the "gpio" line of the car's text file,
// port=value pairs; a port not listed is not supported, as on a C1 board), message queues
// (Microsoft.Automotive.InterprocessCommunication: a write is printed) and the GPS service
// (Microsoft.Automotive.LocationServices).
using System;

namespace Microsoft.Automotive.DigitalIO
{
    public class GeneralPurposeIO
    {
        readonly int port;

        public GeneralPurposeIO(int port)
        {
            this.port = port;
        }

        public int Input
        {
            get
            {
                foreach (string pair in (CarFile.Value("gpio") ?? string.Empty).Split(' '))
                {
                    string[] parts = pair.Split('=');
                    if (parts.Length == 2 && parts[0] == port.ToString())
                        return int.Parse(parts[1]);
                }
                throw new NotSupportedException("ERROR_NOT_SUPPORTED");
            }
        }
    }
}

namespace Microsoft.Automotive.InterprocessCommunication
{
    public class MsgQueue
    {
        readonly string name;

        public MsgQueue(string name, int maxMessages, int maxMessageLength, bool readAccess)
        {
            this.name = name;
        }

        public void Write(byte[] message, int length, TimeSpan timeout, int flags)
        {
            Console.WriteLine("[msgqueue] " + name + " " + BitConverter.ToString(message, 0, length));
        }

        /// <summary>The stand-in holds no handle, so there is nothing to release.</summary>
        public void Close() { }
    }
}

namespace Microsoft.Automotive.LocationServices
{
    public class GpsService
    {
        static readonly GpsService value = new GpsService();

        public static GpsService Value
        {
            get { return value; }
        }
    }
}
