using System.Linq;

namespace ELROVAN.AutomationManager.Common
{
    /// <summary>
    /// Conversions of raw data to text.
    /// </summary>
    internal static class DataFunctions
    {
        /// <summary>
        /// Writes the bytes as two-digit hex values joined by <paramref name="separator"/> (e.g. "0A, FF").
        /// </summary>
        internal static string ByteArrayToString(byte[] bytes, string separator)
        {
            return string.Join(separator, bytes.Select(b => b.ToString("X2")));
        }
    }
}
