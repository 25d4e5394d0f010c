/*
 * Bundles two integers passed as Lat and Lon with a flag array, a text payload, a sender string,
 * two options and an identifier for event handlers. The constructor fills every field except
 * driveMeUse.
 */
namespace RadioXoverNavDrv
{
    using System;

    public class EventDriveMe : EventArgs
    {
        public int dLat;
        public int dLon;
        public int[] flags;
        public string bin;
        public string fileId;
        public string mac_received = string.Empty;
        public string option1 = string.Empty;
        public string option2 = string.Empty;
        /// <summary>
        /// The constructor never assigns this, so it stays -1 until other code sets it.
        /// </summary>
        public int driveMeUse = -1;

        public EventDriveMe(int Lat, int Lon, string mac, int[] flags, string bin, string opt1, string opt2, string fId)
        {
            this.dLat = Lat;
            this.dLon = Lon;
            this.flags = flags;
            this.bin = bin;
            this.mac_received = mac;
            this.option1 = opt1;
            this.option2 = opt2;
            this.fileId = fId;
        }
    } // class
} // namespace
