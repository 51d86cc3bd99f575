using System.Globalization;
using System.IO;

namespace GalvoMex.Security
{
    /// <summary>
    /// File time stamps in the form stored in packages and the database.
    /// </summary>
    public static class FileTimeHelper
    {
        /// <summary>
        /// Gets creation, last access and last write time (UTC FILETIMEs) of a file as 48 hex digits:
        /// for each time the high and then the low 32 bits, 8 digits each.
        /// </summary>
        public static string GetFileTimes(string path)
        {
            return ToHex(File.GetCreationTimeUtc(path).ToFileTimeUtc())
                + ToHex(File.GetLastAccessTimeUtc(path).ToFileTimeUtc())
                + ToHex(File.GetLastWriteTimeUtc(path).ToFileTimeUtc());
        }

        private static string ToHex(long fileTime)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:X8}{1:X8}", (uint)(fileTime >> 32), (uint)fileTime);
        }
    }
}
