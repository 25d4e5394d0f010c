using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Automotive.Diagnostics;
using Microsoft.Automotive.Security.Permissions;
using System.Security.Permissions;

namespace QUAVIRIX.PhoneLib.Crypto
{
    [System.Security.SuppressUnmanagedCodeSecurity]
    public sealed class CryptoService
    {
        private CryptoService() { }

        /// <summary>
        /// Hash a newtwork credential with the given salt and return it as a base64 string
        /// </summary>
        /// <param name="credentials">credentails to hash</param>
        /// <param name="salt">default hash parameters.  If null, its set to sixteen zero bytes</param>
        /// <returns>returns hashed credentials as a string</returns>
        // managed code that requires this permission to be demanded
        public static string GetHashedPassword(System.Net.NetworkCredential credentials, byte[] salt) {
            //input checks
            if (credentials == null) {
                Logger.WriteLine (LogZone.Warning, "Null credentials");
                return null;
            }
            byte[] saltUsed;
            if (salt == null || salt.Length == 0)
                saltUsed = new byte[16];
            else
                saltUsed = salt;

            // Enforce managed code permission level
            CredentialsPermission permission = new CredentialsPermission(CredentialsPermissionAccess.READ);
            permission.Demand();

            new SecurityPermission (SecurityPermissionFlag.UnmanagedCode).Assert ();
            try {
                //encode password into ascii
                ASCIIEncoding encoder = new ASCIIEncoding();
                byte[] passwordASCII = encoder.GetBytes (credentials.Password); 

                //create byte array to hold password and salt
                byte[] passwordAndSalt = new byte[passwordASCII.Length + saltUsed.Length];
            
                //copy in salt and characters
                Array.Copy (passwordASCII, passwordAndSalt, passwordASCII.Length);
                Array.Copy (saltUsed, 0, passwordAndSalt, passwordASCII.Length, saltUsed.Length);

                //hash and convert into string
                SHA1Managed hashProvider = new SHA1Managed();
                byte[] passwordHash = hashProvider.ComputeHash (passwordAndSalt);
                return Convert.ToBase64String (passwordHash);
            }
            catch (Exception ) {
                Logger.WriteLine (LogZone.Error, "Error computing hashed password");
            }
            
            return null;

        }
    };
}
