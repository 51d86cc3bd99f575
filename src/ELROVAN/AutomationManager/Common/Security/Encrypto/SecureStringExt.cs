using System;
using System.Security;
using System.Text;
using GalvoMex;

namespace ELROVAN.AutomationManager.Common.Security.Encrypto
{
    public static class SecureStringExt
    {
        /// <summary>
        /// This method extends the SecureString Class and Converts a SecureString to a byte array with unicode encoding.
        /// </summary>
        /// <param name="input">SecureString to convert.</param>
        /// <returns>Byte[] with unicode encoding.</returns>
        public static byte[] ToByteArray(this SecureString input)
        {
            byte[] rVal = null;
            char[] unmanagedString = null;
            try
            {
                unmanagedString = input.ToChars();
                rVal = Encoding.Unicode.GetBytes(unmanagedString);
            }
            catch
            {
                rVal = null;
            }
            finally
            {
                if (unmanagedString != null)
                    Array.Clear(unmanagedString, 0, unmanagedString.Length);
            }
            return rVal;
        }
    }
}
