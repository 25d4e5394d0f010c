/*
 * Turns specially marked incoming SMS messages into destination records, keeps them as files and
 * sends destinations to a native library. The constructor registers an SMS rule whose Notify
 * callback, InterceptMessageHandlerBinary, parses the message's buffer into coordinates, a MAC
 * string, flag bits and two optional text fields. The handler then stores these as a six-line .dat
 * file under StartingDirectory + "RXN_DM", named by a tick count, and raises eventDriveMe. Later
 * calls can replay every stored file through the same event (findDriveMeMessages), read one file
 * (getDriveMeMessage), or read and then delete it (checkDriveMeMessage).
 */
using System;
using System.Runtime.InteropServices;
using Logger = Microsoft.Automotive.Diagnostics.Logger;
using LogZone = Microsoft.Automotive.Diagnostics.LogZone;
using SignalService = Microsoft.Automotive.VehicleNetworking.SignalService.SignalService;
using Signal = Microsoft.Automotive.VehicleNetworking.SignalService.Signal;
using SignalValue = Microsoft.Automotive.VehicleNetworking.SignalService.SignalValue;
using SignalFilter = Microsoft.Automotive.VehicleNetworking.SignalService.SignalFilter;
using SignalAccess = Microsoft.Automotive.VehicleNetworking.SignalService.SignalAccess;
using Microsoft.Automotive.CommunicationServices;

using System.IO;


namespace RadioXoverNavDrv
{
    class DriveMe
    {
        public delegate void EvtPressHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised once for each successfully parsed incoming message and once for each stored file
        /// replayed by findDriveMeMessages; the args are EventDriveMe instances.
        /// </summary>
        public event EvtPressHandler eventDriveMe;
            
        /// <summary>
        /// SMS content that begins with exactly these five bytes is matched by the rule built in
        /// the constructor.
        /// </summary>
        private readonly byte[] SMS_HEADER_BIN = {0x64, 0x61, 0x64, 0x73, 0x31 };

        /// <summary>
        /// Message layout read by the handler: bytes 0–43 are skipped, bytes 44–55 are the MAC
        /// characters, byte 56 holds the flags, 57–60 and 61–64 hold two 32-bit coordinates, and
        /// optional length-prefixed text starts at 65.
        /// </summary>
        private const int PAYLOAD_LENGTH = 44 ;
        private const int MAC_LENGTH = 12;
        private SmsAccount embeddedAccountBinary;
        private Microsoft.Automotive.LocationServices.GpsService gpsService;
        private string pointOfInterest;
        private string descriptionPOI;

        /// <summary>
        /// Joined to driveMePersistentDir with no separator, so the path passed to the constructor
        /// must already end with one.
        /// </summary>
        private string StartingDirectory;
        private string driveMePersistentDir;

        /// <summary>
        /// Native sender; its int result is passed back unchanged by SendDriveMeMessage.
        /// </summary>
        [DllImport("DriveMeDrv.dll")]
        private static extern int SendDriveMeMsg(Int32 Lat, Int32 Lon, byte DriveMeUse,
                                          string infoString, Int32 len, Int32 languageId);

        /// <summary>
        /// set up the SMS account that intercepts the DriveMe binary messages
        /// </summary>

        public DriveMe(string PathDirectory)
        {
            gpsService = Microsoft.Automotive.LocationServices.GpsService.Value;
            pointOfInterest = string.Empty;
            descriptionPOI = string.Empty;
            StartingDirectory = PathDirectory;
            driveMePersistentDir = "RXN_DM";

            // Any failure while building the account is only logged, so the object can exist with
            // no active interception.
            try
            {
                Console.WriteLine("------------------------------------------------");
                Console.WriteLine("|  DRIVE_ME by QUAVIRIX    $Revision: 06 $          |");
                Console.WriteLine("------------------------------------------------");

                // Create and initialize the SMS account for Binary PDUs
                embeddedAccountBinary = new SmsAccount(SmsProviderType.Embedded);
                // Matches messages whose content begins with SMS_HEADER_BIN; the rule is created
                // with InterceptionAction.Consume.
                SmsRule rulei = new SmsRule(SMS_HEADER_BIN, SmsRuleCondition.BeginsWithConstant,
                        SmsMessageProperty.Content, SmsRulePriority.Application, false, InterceptionAction.Consume);
                rulei.Notify += InterceptMessageHandlerBinary;
                embeddedAccountBinary.AddRule(rulei);
                // Started only after the rule and its Notify handler are attached.
                embeddedAccountBinary.Start();
 
            }
            catch (Exception e)
            {
                Logger.WriteLine(LogZone.Info, "DriveMe:init() EXCEPTION : " + e.Message);
            }
        }


        /// <summary>
        /// Parses one intercepted message. Any out-of-range index or parse failure falls into the
        /// catch, so a malformed message is logged and no file or event is produced.
        /// </summary>
        public void InterceptMessageHandlerBinary(object sender, MessageReceivedEventArgs messageEventArgs)
        {
            try
            {

                SmsMessage message = messageEventArgs.Message;

                Logger.WriteLine(LogZone.Info, "RadioXoverNavDrv:DriveMe:InterceptMessageHandlerBinary() -- Message from: " + message.SourceAddress);
                    
                int i = 0;
                string mac = string.Empty;
                int[] flags = new int[8];
                string bits = string.Empty;
                char hex;
                string opt1 = string.Empty;
                string opt2 = string.Empty;
                int options1 = 0;
                int options2 = 0;

                /* Obtain the MAC */
                i = PAYLOAD_LENGTH;
                // Copies the 12 bytes at indices 44–55 one by one as characters into mac; i ends
                // at 56.
                for (; i < (PAYLOAD_LENGTH + MAC_LENGTH); i++){
                    hex = Convert.ToChar(message.MessageBuffer[i]);
                    mac += hex.ToString();
                }

                // Convert.ToString(flag, 2) drops leading zeros, so a flag byte of 5 gives bits =
                // "101".
                byte flag = message.MessageBuffer[i];
                bits = Convert.ToString(flag, 2);

                
                /* Obtain Bits fpr each flag */
                for (int j = 8; j > 0; j--)
                {
                    // Fills flags[k] with bit k of the flag byte, counting from the least
                    // significant bit. For bits "101": j=3 reads '1' into flags[2], j=2 reads '0',
                    // j=1 reads '1' into flags[0], and j=4..8 are shorter than the string, giving
                    // 0.
                    if (bits.Length < j)
                    {
                        flags[j - 1] = 0;
                    }
                    else
                    {
                        flags[j - 1] = int.Parse(
                                    bits.Substring(bits.Length - j, 1));
                    }
                    
                 }

                /* CONVERT LATITUDE & LONGITUDE */
                int offset = PAYLOAD_LENGTH + MAC_LENGTH + 1;
                // Each coordinate is four raw bytes decoded by BitConverter in the machine's byte
                // order.
                byte[] latitudebyte = new byte[4];
                for( i=offset; i<offset+4; i++){
                    latitudebyte[i-offset] = message.MessageBuffer[i];
                }
                offset = offset + 4;
                byte[] longitudebyte = new byte[4];
                for (i = offset; i < offset+4; i++){
                    longitudebyte[i-offset] = message.MessageBuffer[i];
                }

                // Padding with D9/D10 is undone by int.Parse below, so the strings only carry the
                // unsigned value into an int.
                string slat = BitConverter.ToUInt32(latitudebyte, 0).ToString("D9");
                string slon = BitConverter.ToUInt32(longitudebyte, 0).ToString("D10");

                // The values are taken crosswise: iLat comes from the second four bytes and iLon
                // from the first. A value above Int32.MaxValue makes int.Parse throw, which ends
                // the handler in its catch.
                int iLat = int.Parse(slon);                
                int iLon = int.Parse(slat);

                offset = offset + 4;

                /* CONVERT DESTINATION POSTAL ADDRESS */
                if (flags[0] == 1)
                {
                    // With flag bit 0 set, byte 65 is a length and that many following bytes
                    // become opt1.
                    options1 = Convert.ToInt32( message.MessageBuffer[offset] );
                    for (i = 0; i < options1; i++)
                    {
                        hex = Convert.ToChar(message.MessageBuffer[i + offset + 1]);
                        opt1 += hex.ToString();
                    }
                }
                // Advances past the length byte whether or not flag bit 0 was set, so the info
                // length below is always read at 66 + options1.
                offset = offset + 1;

                /* CONVERT DESTINATION INFO */
                if (flags[1] == 1)
                {
                    // With flag bit 1 set, opt2's length byte sits right after opt1's characters.
                    options2 = Convert.ToInt32( message.MessageBuffer[offset + options1] );

                    // Limits reading to index 138. Example: offset 66, options1 10, options2 80
                    // gives 157 > 139, so options2 becomes 138 − 66 − 10 = 62 and indices 77–138
                    // are read.
                    if((options2 + offset + options1 + 1 ) > (139))
                    {
                        options2 = 138 - offset - options1;
                    }
                    for (i = 0; i < options2; i++)
                    {
                        hex = Convert.ToChar( message.MessageBuffer[i + offset + options1 + 1] );
                        opt2 += hex.ToString();
                    }
                }

                // When opt1 was sent but is not a phone number, the two fields are swapped if opt2
                // is one; otherwise opt1 is cleared and opt2 is kept.
                if (flags[0] == 1 && !isPhoneNumber(opt1))
                {
                    if (isPhoneNumber(opt2))
                    {
                        string sStringTemp = opt2;
                        opt2 = opt1;
                        opt1 = sStringTemp;

                    }
                    else
                    {
                        opt1 = string.Empty;
                    }
                }

                /* Save DriveMe Message */
                string fileId = saveDriveMeMessage(iLat, iLon, mac, bits, opt1, opt2);


                // fileId is null when saving failed, and the event is still raised with it.
                if (eventDriveMe != null)
                {
                    eventDriveMe(this, new EventDriveMe(iLat, iLon, mac, flags, bits, opt1, opt2, fileId));
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(LogZone.Info, "DriveMe:InterceptMessageHandlerBinary() EXCEPTION: " + e.Message);
            }
        }

        /// <summary>
        /// True only for a non-empty string whose first character is a digit or '+' and whose
        /// remaining characters are all digits: "+4912" and "+" pass, "12a" fails. A null argument
        /// throws.
        /// </summary>
        public bool isPhoneNumber(string option)
        {
            bool result = true;
            if (option.CompareTo(string.Empty) == 0)
            {
                result = false;
            }
            else
            {
                for (int i = 0; i < option.Length; i++)
                {
                    if (i == 0)
                    {
                        if (!Char.IsDigit(option[0]))
                        {
                            if (option[0].CompareTo('+') != 0)
                            {
                                result = false;
                            }
                        }
                    }
                    else
                    {
                        if (!Char.IsDigit(option[i]))
                        {
                            result = false;
                        }
                    }

                 }
            } 
            return result;
        }

        /// <summary>
        /// infoString.Length is passed as the length, so a null infoString throws before the native
        /// call.
        /// </summary>
        public Int32 SendDriveMeMessage(Int32 Lat, Int32 Lon, byte DriveMeUse,
                                    string infoString, Int32 languageId)
        {

            Logger.WriteLine(LogZone.Info, "DriveMe:SendDriveMeMessage");
            return DriveMe.SendDriveMeMsg(Lat, Lon, DriveMeUse, infoString,
                                       infoString.Length, languageId);

        }

        /// <summary>
        /// Creates the storage directory if needed and names the file after the current DateTime
        /// tick count; FileMode.Create in the overload replaces any file already carrying that id.
        /// </summary>
        public string saveDriveMeMessage(Int32 Lat, Int32 Lon, string mac, string bits,
                                    string opt1, string opt2)
        {
            DirectoryInfo dRedirect;

            dRedirect = new DirectoryInfo(StartingDirectory + driveMePersistentDir);
            if (!dRedirect.Exists)
            {
                dRedirect.Create();
            }
            string fileId = DateTime.Now.Ticks.ToString();

            return saveDriveMeMessage(Lat, Lon, mac, bits,
                                    opt1, opt2, fileId);
        }

        /// <summary>
        /// Writes Lat, Lon, mac, bits, opt1, opt2 as six lines in this order, the same order
        /// getDriveMeMessage and checkDriveMeMessage read back. It returns fileID on success and
        /// null after logging on any failure.
        /// </summary>
        public string saveDriveMeMessage(Int32 Lat, Int32 Lon, string mac, string bits,
                            string opt1, string opt2, string fileID)
        {
            Logger.WriteLine(LogZone.Info, "DriveMe:saveDriveMeMessage");
            StreamWriter testStreamWriter = null;

            try
            {
                string path = StartingDirectory + driveMePersistentDir + "\\" + fileID + ".dat";
                Stream testFileStream = null;

                testFileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);

                testStreamWriter = new StreamWriter(testFileStream);

                testStreamWriter.WriteLine(Lat.ToString());

                testStreamWriter.WriteLine(Lon.ToString());

                testStreamWriter.WriteLine(mac);

                testStreamWriter.WriteLine(bits);

                testStreamWriter.WriteLine(opt1);

                testStreamWriter.WriteLine(opt2);

                // close the file
                testStreamWriter.Close();

                return fileID;
            }
            catch (Exception e)
            {
                // The writer is still null if opening the file failed, so only an opened writer is
                // closed.
                if (testStreamWriter != null)
                {
                    testStreamWriter.Close();
                }
                Logger.WriteLine(LogZone.Info, "DriveMe:StoreDriveMeMessage() EXCEPTION: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Obtains DriveMe Messages
        /// </summary>
        public void findDriveMeMessages()
        {
            Logger.WriteLine(LogZone.Info, "DriveMe:findDriveMeMessages()");

            DirectoryInfo dinfo;

            // Creates the directory when it is absent, so a first run finds no files instead of
            // throwing.
            dinfo = new DirectoryInfo(StartingDirectory + driveMePersistentDir);
            if (!dinfo.Exists)
            {
                dinfo.Create();
            }

            FileInfo[] files;
            // Every file in the directory is visited, whatever its extension; the id is the name
            // up to the first dot, and the read always appends ".dat".
            files = dinfo.GetFiles();

            string opt1, opt2, mac, bit, lat, lon, name;
            string[] driveMeFile;
            int[] flags;
            Int32 olat, olon;
            EventDriveMe driveMeinfo;
            

            foreach (FileInfo file in files)
            {
                // Each file has its own try, so an unreadable file or one whose first two lines do
                // not parse as Int32 is logged and the rest are still replayed.
                try
                {
                    Logger.WriteLine(LogZone.Info, "DriveMe:findDriveMeMessages(): Found file");
                    driveMeFile = getDriveMeMessage(file.Name.Split('.')[0]);
                    if (driveMeFile != null)
                    {
                        lat = driveMeFile[0];
                        lon = driveMeFile[1];
                        mac = driveMeFile[2];
                        bit = driveMeFile[3];
                        opt1 = driveMeFile[4];
                        opt2 = driveMeFile[5];

                        // Rebuilds the flags array from the stored bit string in the same bit
                        // order the handler used.
                        flags = convertStringToArrayInt(bit);
                        name = file.Name.Split('.')[0];

                        olat = Int32.Parse(lat);
                        olon = Int32.Parse(lon);

                        driveMeinfo = new EventDriveMe(olat, olon, mac, flags, bit, opt1, opt2, name);

                        Logger.WriteLine(LogZone.Info, "DriveMe:findDriveMeMessages(): Create Message");
                        // Replayed records are marked with driveMeUse 0 before the event is
                        // raised.
                        driveMeinfo.driveMeUse = 0;
                        if (eventDriveMe != null)
                        {
                            eventDriveMe(this, driveMeinfo);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteLine(LogZone.Info, "DriveMe:findDriveMeMessages() EXCEPTION: " + e.Message);
                }

            }
        }
        /// <summary>
        /// Converts a binary digit string into eight ints, index k holding bit k from the right;
        /// "101" gives {1,0,1,0,0,0,0,0}. A character other than '0'–'9' makes int.Parse throw.
        /// </summary>
        public int[] convertStringToArrayInt(string bits)
        {
            int[] retvalue = new int[8];
            for (int i = 8; i > 0; i--)
            {
                if (bits.Length < i)
                {
                    retvalue[i - 1] = 0;
                }
                else
                {
                    retvalue[i - 1] = int.Parse(
                                bits.Substring((bits.Length) - i, 1));
                }
            }

            return retvalue;
        }

        /// <summary>
        /// Performs the same conversion as convertStringToArrayInt and returns int[8], not a
        /// string.
        /// </summary>
        public int[] convertArrayIntToString(string bits)
        {

            int[] retvalue = new int[8];
            for (int i = 8; i > 0; i--)
            {
                if (bits.Length < i)
                {
                    retvalue[i - 1] = 0;
                }
                else
                {
                    retvalue[i - 1] = int.Parse(
                                bits.Substring((bits.Length) - i, 1));
                }
            }

            return retvalue;
        }

        /// <summary>
        /// Obtains DriveMe Message and deletes its file
        /// </summary>
        public string[] checkDriveMeMessage(string fileID)
        {

            // Reads the six stored lines and deletes the file only after a successful read; if
            // opening or reading fails it returns null and the file stays.
            Logger.WriteLine(LogZone.Info, "DriveMe:checkDriveMeMessage()");


            /* create an array of 6 members to store the information for DriveMe Message */
            string[] driveMeMessage = new String[6];


            try
            {
                string path = StartingDirectory + driveMePersistentDir + "\\" + fileID + ".dat";
                FileStream testFileStream = null;
                // FileShare.None makes the open fail while another handle has the file open, which
                // lands in the catch.
                testFileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None);

                StreamReader testStreamReader = new StreamReader(testFileStream);

                driveMeMessage[0] = testStreamReader.ReadLine();

                driveMeMessage[1] = testStreamReader.ReadLine();

                driveMeMessage[2] = testStreamReader.ReadLine();

                driveMeMessage[3] = testStreamReader.ReadLine();

                driveMeMessage[4] = testStreamReader.ReadLine();

                driveMeMessage[5] = testStreamReader.ReadLine();

                testFileStream.Close();
                testStreamReader.Close();
                // Both streams are closed first, so the delete is not blocked by this method's own
                // handle.
                deleteDriveMeFile(fileID);
            }
            catch (Exception e)
            {
                Logger.WriteLine(LogZone.Info, "DriveMe:getDriveMeMessage() ERROR: Flie already open! " + 
                                                                                               e.Message);
                return null;
            }

            return driveMeMessage;

        }

        /// <summary>
        /// Obtains DriveMe Message
        /// </summary>
        public string[] getDriveMeMessage(string fileID)
        {

            /* create an array of 6 members to store the information for DriveMe Message */
            string[] driveMeMessage = new String[6];
            try
            {
                Logger.WriteLine(LogZone.Info, "DriveMe:getDriveMeMessage()");
                
                string path = StartingDirectory + driveMePersistentDir + "\\" + fileID + ".dat";

                // Opened for reading without deleting afterwards, so findDriveMeMessages can
                // replay the same records again later.
                FileStream testFileStream = File.Open(path, FileMode.Open, FileAccess.Read);

                StreamReader testStreamReader = new StreamReader(testFileStream);

                // ReadLine returns null past the end of the stream, so a file with fewer than six
                // lines leaves the later entries null.
                driveMeMessage[0] = testStreamReader.ReadLine();

                driveMeMessage[1] = testStreamReader.ReadLine();

                driveMeMessage[2] = testStreamReader.ReadLine();

                driveMeMessage[3] = testStreamReader.ReadLine();

                driveMeMessage[4] = testStreamReader.ReadLine();

                driveMeMessage[5] = testStreamReader.ReadLine();


                testFileStream.Close();
                testStreamReader.Close();
            }
            catch (Exception e)
            {
                Logger.WriteLine(LogZone.Info, "DriveMe:getDriveMeMessage() ERROR: Flie already open!" + e.Message);
                return null;
            }

            return driveMeMessage;
        }

        /// <summary>
        /// Function to delete the file with the given fileID
        /// </summary>
        /// <param name="fileId"> id of the file to delete </param>
        private void deleteDriveMeFile(string fileId)
        {
            string filePath = StartingDirectory + "\\" + driveMePersistentDir + "\\" + fileId + ".dat";
            

            // A missing file is only logged, not thrown.
            if (File.Exists(filePath))
            {
                Logger.WriteLine(LogZone.Info, "DriveMe:deleteDriveMeFile():Delete");
                File.Delete(filePath);
            }
            else
            {
                Logger.WriteLine(LogZone.Info, "DriveMe:deleteDriveMeFile() ERROR: Flie does not exist");
            }
        }
    }
}
