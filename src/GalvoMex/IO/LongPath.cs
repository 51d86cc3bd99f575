/*
 * Gathers path helpers. GetNormalPath always goes through LongHelper and GetFullPath does so only
 * off Unix; the rest call System.IO.Path, some after normalizing.
 */
using System;
using System.IO;

namespace GalvoMex.IO
{
    /// <summary>
    /// Path helpers for the long-path operations; accepts paths with the \\?\ prefix.
    /// </summary>
    public static class LongPath
    {
        /// <summary>
        /// Leading token (upper case) of a path whose second part names an <see cref="Environment.SpecialFolder"/>.
        /// </summary>
        public const string AppDataEnvironmentVariableAllUpper = "%APPDATA%";

        public static readonly char DirectorySeparatorChar = Path.DirectorySeparatorChar;

        public static readonly char AltDirectorySeparatorChar = Path.AltDirectorySeparatorChar;

        /// <summary>
        /// Read anew on every access rather than cached, while LongFile and LongDirectory each
        /// store their choice once.
        /// </summary>
        internal static bool IsUnix
        {
            get { return Environment.OSVersion.Platform.IsUnix(); }
        }

        public static string GetNormalPath(string path)
        {
            return LongHelper.GetNormalPath(path);
        }

        public static string GetFullPath(string path)
        {
            return IsUnix ? Path.GetFullPath(path) : LongHelper.GetFullPath(path);
        }

        /// <summary>
        /// GetPathRoot and GetDirectoryName both normalize with GetNormalPath before handing the
        /// path to System.IO.Path.
        /// </summary>
        public static string GetPathRoot(string path)
        {
            return Path.GetPathRoot(GetNormalPath(path));
        }

        public static string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(GetNormalPath(path));
        }

        /// <summary>
        /// No normalization here: both parts go to Path.Combine as given, and a rooted path2
        /// replaces path1.
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public static string GetTempPath()
        {
            return Path.GetTempPath();
        }

        public static string GetTempFileName()
        {
            // Path.GetTempFileName creates an empty file on disk and returns its name; the caller
            // has to delete it.
            return Path.GetTempFileName();
        }
    }
}
