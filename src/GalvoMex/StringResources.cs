/*
 * Holds the library's fixed message texts, formatted with the invariant culture.
 */
namespace GalvoMex
{
    using System.Globalization;

    /// <summary>
    /// Messages of the GalvoMex library.
    /// </summary>
    internal static class StringResources
    {
        public const string MustBeEnum = "The type argument must be an enumeration type.";

        /// <summary>
        /// Formats the invariant-culture message for a missing file.
        /// </summary>
        public static string FileDoesNotExist(string filePath)
        {
            return string.Format(CultureInfo.InvariantCulture, "The file '{0}' does not exist.", filePath);
        }
    }
}
