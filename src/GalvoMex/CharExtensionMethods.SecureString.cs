using System;
using System.Runtime.InteropServices;
using System.Security;

namespace GalvoMex
{
    public static partial class CharExtensionMethods
    {
        /// <summary>
        /// Copies the characters into a new <see cref="SecureString"/> and then clears the array.
        /// </summary>
        public static SecureString ToSecureStringAndClear(this char[] chars, bool makeReadOnly)
        {
            if (chars == null)
                return null;

            var secure = new SecureString();
            try
            {
                foreach (var c in chars)
                    secure.AppendChar(c);
            }
            finally
            {
                Array.Clear(chars, 0, chars.Length);
            }

            if (makeReadOnly)
                secure.MakeReadOnly();

            return secure;
        }

        // Copies the characters of a BSTR and then zeroes and frees it.
        private static char[] PtrToCharsBSTR(IntPtr bstr)
        {
            if (bstr == IntPtr.Zero)
                return null;

            try
            {
                var chars = new char[Marshal.ReadInt32(bstr, -4) / sizeof(char)];
                Marshal.Copy(bstr, chars, 0, chars.Length);
                return chars;
            }
            finally
            {
                Marshal.ZeroFreeBSTR(bstr);
            }
        }
    }
}
