using System;
using System.IO;
using Microsoft.Automotive.Diagnostics;
using System.Xml.Serialization;

namespace RadioXoverNavDrv
{
    /// <summary>
    /// Represents the values of the settings.
    /// </summary>
    public class cUserSettingsValue
    {
        /// <summary>
        /// true = privacy on ; false = privacy off
        /// </summary>
        public bool bPrivacyIsEnalbed;
    }

    /// <summary>
    /// Keeps the settings of one user at a time, one XML file per user in a subdirectory of the
    /// given path, named after the user string.
    /// </summary>
    public class cUserSettings
    {
        /// <summary>
        /// Contains all user settings
        /// </summary>
        public cUserSettingsValue oSettingsValue;

        /// <summary>
        /// Holds the current user.
        /// </summary>
        private string strCurrentUser;

        private string sPath;

        private string sUserSettingsSubDir = "RXN_userSettings";

        /// <summary>
        /// Constructor
        /// </summary>
        public cUserSettings(string path)
        {
            oSettingsValue = new cUserSettingsValue();
            sPath = path;
            // The path is joined to the subdirectory name without a separator, so the caller must
            // pass a path that already ends in a backslash.
            if (!Directory.Exists(sPath + sUserSettingsSubDir))
            {
                Directory.CreateDirectory(sPath + sUserSettingsSubDir);
            }
        }

        /// <summary>
        /// Load settings from an xml file stored locally.
        /// </summary>
        /// <param name="user"> BTaddr of the current user </param>
        public bool loadUserSettings(string user)
        {
            // The user is remembered before any file access, so a later save writes to this user's
            // file even if this load fails.
            strCurrentUser = user;

            //set user defaults
            oSettingsValue.bPrivacyIsEnalbed = false;
            // Defaults are set first, so a missing or unreadable file leaves privacy off and the
            // method returns false.
            XmlSerializer deserializer = new XmlSerializer(typeof(cUserSettingsValue));

            string path = sPath + sUserSettingsSubDir + @"\" + strCurrentUser + ".xml";
            Stream testFileStream = null;

            try
            {
                testFileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);

                if (!testFileStream.CanRead)
                {
                    // close the file
                    testFileStream.Close();
                    Logger.WriteLine(LogZone.Info, "RXN:cUserSettings:loadUserSettings()  ERROR: cannot read data from file");
                    return false;
                }

                // A successful read replaces the whole settings object, so any field missing from
                // the file takes its field default.
                oSettingsValue = (cUserSettingsValue)deserializer.Deserialize(testFileStream);

                // close the file
                testFileStream.Close();
            }
            catch (System.Exception e)
            {
                if (testFileStream != null)
                {
                    testFileStream.Close();
                }
                Logger.WriteLine(LogZone.Info, "RXN:cUserSettings:loadUserSettings() Exception: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Function saves the settings of the current user to an xml file
        /// </summary>
        public void saveUserSettings()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(cUserSettingsValue));
            // This path puts a backslash between the base path and the subdirectory, unlike the
            // constructor and the load path.
            string path = sPath + @"\" + sUserSettingsSubDir + @"\" + strCurrentUser + ".xml";
            Stream testFileStream = null;

            // FileMode.Create truncates an existing file before serializing. Exceptions are not
            // caught here and pass to the caller, once the file is closed.
            testFileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
            if (!testFileStream.CanWrite)
            {
                testFileStream.Close();
                Logger.WriteLine(LogZone.Info, "RXN:cUserSettings:saveUserSettings()  ERROR: cannot write data to file");
                return;
            }

            try
            {
                serializer.Serialize(testFileStream, oSettingsValue);
            }
            finally
            {
                testFileStream.Close();
            }
        }

        /// <summary>
        /// Function to delete old stored user data, form the storage path
        /// </summary>
        /// <param name="devices"> paired devices whose settings are kept </param>
        public void RemoveOldFiles(QUAVIRIX.PhoneLib.BTPair.PairDeviceInfo[] devices)
        {
            DirectoryInfo dinfo;
            dinfo = new DirectoryInfo(sPath + sUserSettingsSubDir);

            FileInfo[] files;
            files = dinfo.GetFiles();

            bool bDelete;
            foreach (FileInfo file in files)
            {
                // A null device list deletes every stored settings file.
                if (devices == null)
                {
                    file.Delete();
                }
                else
                {
                    bDelete = true;
                    for (int i = 0; i < devices.Length; i++)
                    {
                        // A file is kept if its name contains the device's Bluetooth address
                        // formatted as uppercase hex. One match among the devices is enough to
                        // keep it.
                        if (file.Name.IndexOf(devices[i].BtAddr.ToString("X2")) != -1)
                        {
                            bDelete = false;
                        }
                    }

                    if (bDelete)
                    {
                        file.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the settings directory and everything in it. Errors are logged and not rethrown.
        /// </summary>
        public void DeleteUserSettingsDir()
        {
            try
            {
                if (Directory.Exists(sPath + sUserSettingsSubDir))
                {
                    Directory.Delete(sPath + sUserSettingsSubDir, true);
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(LogZone.Info, "RXN:cUserSettings:DeleteUserSettingsDir()  Exception deleting settings dir: " + e.Message);
            }

        }
    }
}
