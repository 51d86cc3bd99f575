/*
 * Forwards a subset of ILongFile calls to one implementation: the Unix one on Unix systems and the
 * Windows one elsewhere.
 */
using System.IO;
using GalvoMex.IO.Windows;

namespace GalvoMex.IO
{
    /// <summary>
    /// Long-path file operations: <see cref="LongFileUnix"/> (System.IO) on Unix, <see cref="LongFileWindows"/> elsewhere.
    /// </summary>
    public static class LongFile
    {
        /// <summary>
        /// Picked once when the class is first used, so the platform check runs a single time for
        /// all later calls.
        /// </summary>
        private static readonly ILongFile _Real = LongPath.IsUnix
            ? (ILongFile)LongFileUnix.Instance
            : LongFileWindows.Instance;

        /// <summary>
        /// overwrite decides whether an existing destination may be replaced.
        /// </summary>
        public static void Copy(string source, string destination, bool overwrite)
        {
            _Real.Copy(source, destination, overwrite);
        }

        /// <summary>
        /// The bool result is whatever the implementation reports; this facade adds no checks of
        /// its own.
        /// </summary>
        public static bool Delete(string path)
        {
            return _Real.Delete(path);
        }

        public static bool EncryptFile(string path)
        {
            return _Real.EncryptFile(path);
        }

        public static bool Exists(string path)
        {
            return _Real.Exists(path);
        }

        public static FileAttributes GetAttributes(string path)
        {
            return _Real.GetAttributes(path);
        }

        public static void SetAttributes(string path, FileAttributes attributes)
        {
            _Real.SetAttributes(path, attributes);
        }

        public static bool Move(string source, string destination)
        {
            return _Real.Move(source, destination);
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it to release the file.
        /// </summary>
        public static FileStream Open(string path, FileMode mode, FileAccess access)
        {
            return _Real.Open(path, mode, access);
        }

        public static byte[] ReadAllBytes(string path)
        {
            return _Real.ReadAllBytes(path);
        }
    }
}
