using System;

namespace GalvoMex
{
    /// <summary>
    /// Static class for performing <see cref="long"/>-based extension methods.
    /// </summary>
    public static class LongExtensionMethods
    {
        /// <summary>
        /// Converts the specified <see cref="long"/> to an <see cref="ulong"/>.
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        public static ulong ToULong(this long original)
        {
            return BitConverter.ToUInt64(BitConverter.GetBytes(original), 0);
        }
    }
}
