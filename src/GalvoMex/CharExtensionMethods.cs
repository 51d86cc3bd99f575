/*
 * Copies a SecureString's contents into a char array by marshalling it to an unmanaged BSTR and
 * passing that pointer to PtrToCharsBSTR.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace GalvoMex
{
    /// <summary>
    /// Static class for performing <see cref="char"/>-based extension methods.
    /// </summary>
    public static partial class CharExtensionMethods
    {
        public static char[] ToChars(this SecureString input)
        {
            // Null input returns null at once, before any unmanaged memory is allocated.
            return input is null ? null : PtrToCharsBSTR(SecureStringToBSTR(input));
        }

        private static IntPtr SecureStringToBSTR(SecureString ss)
        {
            return Marshal.SecureStringToBSTR(ss);
        }
    }
}
