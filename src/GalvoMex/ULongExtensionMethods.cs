using System;

namespace GalvoMex
{
    /// <summary>
    /// Static class for performing <see cref="ulong"/>-based extension methods.
    /// </summary>
    public static class ULongExtensionMethods
    {
        /// <summary>
        /// Converts the specified <see cref="ulong"/> to an <see cref="long"/>.
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        public static long ToLong(this ulong original)
        {
            return BitConverter.ToInt64(BitConverter.GetBytes(original), 0);
        }
    }
}
