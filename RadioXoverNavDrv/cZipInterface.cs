namespace RadioXoverNavDrv
{
    using System;
    using System.IO;
    using ICSharpCode.SharpZipLib.Zip;
    using Microsoft.Automotive.Diagnostics;

    internal class cZipInterface
    {
        /// <summary>
        /// Returns the stream placed on the entry whose name matches exactly (case-sensitive); the
        /// caller reads that entry and must close it. A missing entry or any error closes the
        /// archive and gives null.
        /// </summary>
        public static Stream GetStreamFromZipArchive(string srtArchiveFile, string strFile, string strPwd = null)
        {
            ZipInputStream zipOut = null;
            try
            {
                zipOut = new ZipInputStream(File.OpenRead(srtArchiveFile));
                // The password must be set before the first GetNextEntry so encrypted entries can
                // be read.
                zipOut.Password = strPwd;
                ZipEntry entry;
                while ((entry = zipOut.GetNextEntry()) != null)
                {
                    if (strFile.CompareTo(entry.Name) == 0)
                    {
                        Logger.WriteLine(LogZone.Error, "SMS:ZipInt:GetZipStream()  file found: " + entry.Name);
                        // The stream is returned open on purpose; closing it here would leave the
                        // caller with nothing to read.
                        return zipOut;
                    }
                }
                zipOut.Close();
            }
            catch (Exception exception)
            {
                if (zipOut != null)
                    zipOut.Close();
                Logger.WriteLine(LogZone.Error, "SMS_R:cZipInterface:GetStreamFromZipArchive()  Exception: " + exception.ToString());
                return null;
            }
            return null;
        }


        /// <summary>
        /// Overwrites the archive with a single entry holding all of inStream, copied from its
        /// current position in 512-byte blocks; errors close the archive and are only logged.
        /// </summary>
        public static void WriteStreamToZipAchive(string srtArchiveFile, string strFileName, string strPwd, Stream inStream)
        {
            ZipOutputStream zipIn = null;
            try
            {
                zipIn = new ZipOutputStream(File.Create(srtArchiveFile));
                zipIn.Password = strPwd;
                ZipEntry entryIn = new ZipEntry(strFileName);
                zipIn.PutNextEntry(entryIn);

                byte[] buffer = new byte[512];
                int numBytes = inStream.Read(buffer, 0, 512);
                while (numBytes > 0)
                {
                    zipIn.Write(buffer, 0, numBytes);
                    numBytes = inStream.Read(buffer, 0, 512);
                }
                // Finish writes the central directory; without it the archive could not be opened.
                zipIn.Finish();
                zipIn.Close();
            }
            catch (Exception exception)
            {
                if (zipIn != null)
                    zipIn.Close();
                Logger.WriteLine(LogZone.Error, "SMS_R:cZipInterface:WriteStreamToZipAchive()  Exception: " + exception.ToString());
            }
        }
    }
}
