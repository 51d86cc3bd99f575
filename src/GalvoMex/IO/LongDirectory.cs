/*
 * Forwards each directory call to one ILongDirectory implementation: the Unix one on Unix systems
 * and the Windows one elsewhere.
 */
using System.Collections.Generic;
using GalvoMex.IO.Windows;

namespace GalvoMex.IO
{
    /// <summary>
    /// Long-path directory operations: <see cref="LongDirectoryUnix"/> (System.IO) on Unix, <see cref="LongDirectoryWindows"/> elsewhere.
    /// </summary>
    public static class LongDirectory
    {
        /// <summary>
        /// Chosen once when the class is first used; LongPath.IsUnix is not consulted again, so
        /// every later call goes to the same instance.
        /// </summary>
        private static readonly ILongDirectory _Real = LongPath.IsUnix
            ? (ILongDirectory)LongDirectoryUnix.Instance
            : LongDirectoryWindows.Instance;

        public static void CreateDirectory(string path)
        {
            _Real.CreateDirectory(path);
        }

        /// <summary>
        /// The bool comes from the implementation; on Unix it is always true, and failures surface
        /// as exceptions from Directory.Delete.
        /// </summary>
        public static bool Delete(string path, bool recursive)
        {
            return _Real.Delete(path, recursive);
        }

        public static bool Exists(string path)
        {
            return _Real.Exists(path);
        }

        public static bool Move(string source, string destination)
        {
            return _Real.Move(source, destination);
        }

        public static IEnumerable<string> EnumerateDirectories(string path)
        {
            return _Real.EnumerateDirectories(path);
        }

        public static IEnumerable<string> EnumerateFiles(string path)
        {
            return _Real.EnumerateFiles(path);
        }
    }
}
