namespace GalvoMex
{
    /// <summary>
    /// Static class for performing <see cref="bool"/>-based extension methods.
    /// </summary>
    public static class BoolExtensionMethods
    {
        /// <summary>
        /// Converts the specified <see cref="bool"/> to an <see cref="int"/>.
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        public static int ToInt(this bool original)
        {
            return original ? 1 : 0;
        }
    }
}
