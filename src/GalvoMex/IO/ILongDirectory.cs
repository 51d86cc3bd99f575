/*
 * Declares directory operations on paths of any length, mirroring the shape of
 * System.IO.Directory. It covers creation, deletion, moves, encryption and decryption, listing,
 * time stamps and attributes. The listing methods come in eager and lazy forms, and each accepts
 * an optional search pattern and SearchOption. Callers depend on this contract and so can be
 * handed any implementation.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GalvoMex.IO
{
    /// <summary>
    /// Directory operations that support paths of any length; see <see cref="LongDirectory"/>.
    /// </summary>
    public interface ILongDirectory
    {
        void CreateDirectory(string directory);
        void Decrypt(string path);
        /// <summary>
        /// Delete and Move report their outcome as a bool rather than returning nothing.
        /// </summary>
        bool Delete(string path);
        bool Delete(string path, bool recursive);
        void Encrypt(string path);
        bool Exists(string dir);
        /// <summary>
        /// Each time stamp has a local and a UTC getter, and each has matching setters further
        /// down.
        /// </summary>
        DateTime GetCreationTime(string dir);
        DateTime GetCreationTimeUtc(string path);
        /// <summary>
        /// The Get methods return complete arrays, while the matching Enumerate methods return
        /// sequences of the same entries.
        /// </summary>
        string[] GetDirectories(string dir);
        string[] GetDirectories(string dir, string searchPattern);
        string[] GetDirectories(string dir, string searchPattern, SearchOption searchOption);
        IEnumerable<string> EnumerateDirectories(string path);
        IEnumerable<string> EnumerateDirectories(string path, string searchPattern);
        IEnumerable<string> EnumerateDirectories(string path, string searchPattern, SearchOption searchOption);
        string[] GetFiles(string dir);
        string[] GetFiles(string dir, string searchPattern);
        string[] GetFiles(string dir, string searchPattern, SearchOption searchOption);
        IEnumerable<string> EnumerateFiles(string path);
        IEnumerable<string> EnumerateFiles(string path, string searchPattern);
        IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption);
        DateTime GetLastAccessTime(string dir);
        DateTime GetLastAccessTimeUtc(string path);
        DateTime GetLastWriteTime(string dir);
        DateTime GetLastWriteTimeUtc(string path);
        /// <summary>
        /// The parent comes back as a LongDirectoryInfo, not as a System.IO.DirectoryInfo.
        /// </summary>
        LongDirectoryInfo GetParent(string path);
        bool Move(string source, string destination);
        void SetCreationTime(string path, DateTime time);
        void SetCreationTimeUtc(string path, DateTime time);
        void SetLastAccessTime(string path, DateTime time);
        void SetLastAccessTimeUtc(string path, DateTime time);
        void SetLastWriteTime(string path, DateTime time);
        void SetLastWriteTimeUtc(string path, DateTime time);
        string[] GetFileSystemEntries(string path);
        string[] GetFileSystemEntries(string path, string searchPattern);
        string[] GetFileSystemEntries(string path, string searchPattern, SearchOption searchOption);
        void SetAttributes(string path, FileAttributes attributes);
    }
}
