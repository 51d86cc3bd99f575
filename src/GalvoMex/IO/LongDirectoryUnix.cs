/*
 * Implements ILongDirectory for Unix by passing each call straight to System.IO.Directory, with no
 * path rewriting. The encryption calls throw. Delete and Move always return true, and failures
 * arrive as exceptions from System.IO.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GalvoMex.IO
{
    /// <summary>
    /// Reached through LongDirectoryUnix.Instance; the private constructor keeps other code from
    /// creating more instances.
    /// </summary>
    internal class LongDirectoryUnix : Singleton<LongDirectoryUnix>, ILongDirectory
    {
        private LongDirectoryUnix()
        {
        }

        void ILongDirectory.CreateDirectory(string directory)
        {
            Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// Encrypt and Decrypt always throw PlatformNotSupportedException. Code shared with Windows
        /// must catch it or check LongPath.IsUnix first.
        /// </summary>
        void ILongDirectory.Decrypt(string path)
        {
            throw new PlatformNotSupportedException("This operation is not supported on Linux");
        }

        /// <summary>
        /// Non-recursive: Directory.Delete throws IOException when the directory is not empty. True
        /// is returned only after a deletion that did not throw.
        /// </summary>
        bool ILongDirectory.Delete(string path)
        {
            Directory.Delete(path);
            return true;
        }

        /// <summary>
        /// With recursive set, the contents are removed as well; the result is never false, so
        /// every failure is an exception.
        /// </summary>
        bool ILongDirectory.Delete(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
            return true;
        }

        void ILongDirectory.Encrypt(string path)
        {
            throw new PlatformNotSupportedException("This operation is not supported on Linux");
        }

        bool ILongDirectory.Exists(string dir)
        {
            return Directory.Exists(dir);
        }

        /// <summary>
        /// Local-time getter; the Utc variant below returns the same instant without conversion to
        /// the local zone.
        /// </summary>
        DateTime ILongDirectory.GetCreationTime(string dir)
        {
            return Directory.GetCreationTime(dir);
        }

        DateTime ILongDirectory.GetCreationTimeUtc(string path)
        {
            return Directory.GetCreationTimeUtc(path);
        }

        string[] ILongDirectory.GetDirectories(string dir)
        {
            return Directory.GetDirectories(dir);
        }

        string[] ILongDirectory.GetDirectories(string dir, string searchPattern)
        {
            return Directory.GetDirectories(dir, searchPattern);
        }

        string[] ILongDirectory.GetDirectories(string dir, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetDirectories(dir, searchPattern, searchOption);
        }

        /// <summary>
        /// The Enumerate methods return sequences that Directory fills as they are iterated, while
        /// the Get methods build the whole array before returning.
        /// </summary>
        IEnumerable<string> ILongDirectory.EnumerateDirectories(string path)
        {
            return Directory.EnumerateDirectories(path);
        }

        IEnumerable<string> ILongDirectory.EnumerateDirectories(string path, string searchPattern)
        {
            return Directory.EnumerateDirectories(path, searchPattern);
        }

        IEnumerable<string> ILongDirectory.EnumerateDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.EnumerateDirectories(path, searchPattern, searchOption);
        }

        string[] ILongDirectory.GetFiles(string dir)
        {
            return Directory.GetFiles(dir);
        }

        string[] ILongDirectory.GetFiles(string dir, string searchPattern)
        {
            return Directory.GetFiles(dir, searchPattern);
        }

        string[] ILongDirectory.GetFiles(string dir, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetFiles(dir, searchPattern, searchOption);
        }

        IEnumerable<string> ILongDirectory.EnumerateFiles(string path)
        {
            return Directory.EnumerateFiles(path);
        }

        IEnumerable<string> ILongDirectory.EnumerateFiles(string path, string searchPattern)
        {
            return Directory.EnumerateFiles(path, searchPattern);
        }

        IEnumerable<string> ILongDirectory.EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.EnumerateFiles(path, searchPattern, searchOption);
        }

        DateTime ILongDirectory.GetLastAccessTime(string dir)
        {
            return Directory.GetLastAccessTime(dir);
        }

        DateTime ILongDirectory.GetLastAccessTimeUtc(string path)
        {
            return Directory.GetLastAccessTimeUtc(path);
        }

        DateTime ILongDirectory.GetLastWriteTime(string dir)
        {
            return Directory.GetLastWriteTime(dir);
        }

        DateTime ILongDirectory.GetLastWriteTimeUtc(string path)
        {
            return Directory.GetLastWriteTimeUtc(path);
        }

        /// <summary>
        /// Takes the text before the last separator, so /home/user/docs gives /home/user. For a
        /// root such as /, GetDirectoryName returns null, and the LongDirectoryInfo constructor
        /// then throws ArgumentNullException.
        /// </summary>
        LongDirectoryInfo ILongDirectory.GetParent(string path)
        {
            return new LongDirectoryInfo(Path.GetDirectoryName(path));
        }

        /// <summary>
        /// Directory.Move throws if the destination already exists, so true means the move
        /// happened.
        /// </summary>
        bool ILongDirectory.Move(string source, string destination)
        {
            Directory.Move(source, destination);
            return true;
        }

        /// <summary>
        /// Each setter passes the time through unchanged: the plain variants take local time and
        /// the Utc variants take UTC.
        /// </summary>
        void ILongDirectory.SetCreationTime(string path, DateTime time)
        {
            Directory.SetCreationTime(path, time);
        }

        void ILongDirectory.SetCreationTimeUtc(string path, DateTime time)
        {
            Directory.SetCreationTimeUtc(path, time);
        }

        void ILongDirectory.SetLastAccessTime(string path, DateTime time)
        {
            Directory.SetLastAccessTime(path, time);
        }

        void ILongDirectory.SetLastAccessTimeUtc(string path, DateTime time)
        {
            Directory.SetLastAccessTimeUtc(path, time);
        }

        void ILongDirectory.SetLastWriteTime(string path, DateTime time)
        {
            Directory.SetLastWriteTime(path, time);
        }

        void ILongDirectory.SetLastWriteTimeUtc(string path, DateTime time)
        {
            Directory.SetLastWriteTimeUtc(path, time);
        }

        /// <summary>
        /// Entries include both files and subdirectories; each result is the given path joined with
        /// an entry name.
        /// </summary>
        string[] ILongDirectory.GetFileSystemEntries(string path)
        {
            return Directory.GetFileSystemEntries(path);
        }

        string[] ILongDirectory.GetFileSystemEntries(string path, string searchPattern)
        {
            return Directory.GetFileSystemEntries(path, searchPattern);
        }

        string[] ILongDirectory.GetFileSystemEntries(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetFileSystemEntries(path, searchPattern, searchOption);
        }

        /// <summary>
        /// Attributes are set through File.SetAttributes rather than a Directory method, and the
        /// value replaces the existing set.
        /// </summary>
        void ILongDirectory.SetAttributes(string path, FileAttributes attributes)
        {
            File.SetAttributes(path, attributes);
        }
    }
}
