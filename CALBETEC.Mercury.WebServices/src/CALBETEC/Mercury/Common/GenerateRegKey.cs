using System;
using System.Runtime.InteropServices;
using System.Text;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Common
{
    /// <summary>
    /// Wraps the native key generator; the managed code adds only the buffer copy and per-byte
    /// shift.
    /// </summary>
    internal class GenerateRegKey
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public GenerateRegKey() {}

        [DllImport("InternetConnection.dll", EntryPoint="GenerateRegistrationKey")]
        private static extern int GenerateRegistrationKey(string moduleName, 
            string memberCode, int value, [In, Out, MarshalAs (UnmanagedType.LPArray)] byte[] retEncryptBuffer);


        /// <summary>
        /// Generates security code (Registration Key)
        /// </summary>
        /// <param name="modName">a string that contains the module name</param>
        /// <param name="value">an integer value that contains the day since this product came to existance</param>
        /// <param name="shopCode">a string that contains the member code, for example 39-2236AA</param>
        /// <returns>a string that contains the security code</returns>
        public static string GenerateSecurityCode(string modName, int value, string shopCode)
        {
            string returnValue = string.Empty;
            int retValue;
            // The native call writes into this fixed 28-byte buffer, so a return count above 28
            // would index past it in the copy loop.
            byte [] retEncryptBuffer = new byte[28];
            try
            {
                retValue = GenerateRegistrationKey(modName, shopCode, value, retEncryptBuffer);

                // A return of zero or below yields an empty string rather than an exception.
                if ( retValue > 0 )
                {
                    byte [] returnBuffer = new byte[retValue];

                    for ( int i = 0; i < retValue; i++)
                    {
                        returnBuffer[i] = retEncryptBuffer[i];
                        int temp = (int)returnBuffer[i];
                        // Each byte is shifted down by 150 and truncated to a byte, so 200 becomes
                        // 50 and 100 wraps to 206.
                        returnBuffer[i] = (byte)(temp - (int)150);
                    }

                    returnValue = ASCIIEncoding.ASCII.GetString(returnBuffer);
                }
            }
            catch (System.Exception e)
            {
                returnValue = string.Empty;
                // Any failure, including a missing native library, surfaces as MercuryException
                // with the original as inner exception.
                throw new MercuryException("An error occurred while generating security code.", e);
            }
            return returnValue;
        }
    }
}
