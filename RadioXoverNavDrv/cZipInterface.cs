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
        public static Stream GetStreamFromZipArchive(string strArchiveFile, string strFile, string strPwd = null)
        {
            ZipInputStream zipIn = null;
            try
            {
                zipIn = new ZipInputStream(File.OpenRead(strArchiveFile));
                // The password must be set before the first GetNextEntry so encrypted entries can
                // be read.
                zipIn.Password = strPwd;
                ZipEntry entry;
                while ((entry = zipIn.GetNextEntry()) != null)
                {
                    if (strFile.CompareTo(entry.Name) == 0)
                    {
                        Logger.WriteLine(LogZone.Error, "SMS:ZipInt:GetZipStream()  file found: " + entry.Name);
                        // The stream is returned open on purpose; closing it here would leave the
                        // caller with nothing to read.
                        return zipIn;
                    }
                }
                zipIn.Close();
            }
            catch (Exception exception)
            {
                if (zipIn != null)
                    zipIn.Close();
                Logger.WriteLine(LogZone.Error, "SMS_R:cZipInterface:GetStreamFromZipArchive()  Exception: " + exception.ToString());
                return null;
            }
            return null;
        }


        /// <summary>
        /// Overwrites the archive with a single entry holding all of inStream, copied from its
        /// current position in 512-byte blocks; errors close the archive and are only logged.
        /// </summary>
        public static void WriteStreamToZipArchive(string strArchiveFile, string strFileName, string strPwd, Stream inStream)
        {
            ZipOutputStream zipOut = null;
            try
            {
                zipOut = new ZipOutputStream(File.Create(strArchiveFile));
                zipOut.Password = strPwd;
                ZipEntry entryIn = new ZipEntry(strFileName);
                zipOut.PutNextEntry(entryIn);

                byte[] buffer = new byte[512];
                int numBytes = inStream.Read(buffer, 0, 512);
                while (numBytes > 0)
                {
                    zipOut.Write(buffer, 0, numBytes);
                    numBytes = inStream.Read(buffer, 0, 512);
                }
                // Finish writes the central directory; without it the archive could not be opened.
                zipOut.Finish();
                zipOut.Close();
            }
            catch (Exception exception)
            {
                if (zipOut != null)
                    zipOut.Close();
                Logger.WriteLine(LogZone.Error, "SMS_R:cZipInterface:WriteStreamToZipArchive()  Exception: " + exception.ToString());
            }
        }
    }
}
