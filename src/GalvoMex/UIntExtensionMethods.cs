using System;

namespace GalvoMex
{
    /// <summary>
    /// Static class for performing <see cref="uint"/>-based extension methods.
    /// </summary>
    public static class UIntExtensionMethods
    {
        /// <summary>
        /// Converts the specified <see cref="uint"/> to an <see cref="int"/>.
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        public static int ToInt(this uint original)
        {
            return BitConverter.ToInt32(BitConverter.GetBytes(original), 0);
        }
    }
}
