/*
 * Declares file operations shaped like the static System.IO.File methods, each taking the path as
 * a string. LongFile holds one implementation picked by platform when the class is first used, and
 * forwards a subset of these calls to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GalvoMex.IO
{
    /// <summary>
    /// File operations that support paths of any length; see <see cref="LongFile"/>.
    /// </summary>
    public interface ILongFile
    {
        /// <summary>
        /// The overload without an encoding leaves the choice of encoding to the implementation.
        /// </summary>
        void AppendAllText(string path, string contents);
        void AppendAllText(string path, string contents, Encoding encoding);
        StreamWriter AppendText(string path);
        void Copy(string source, string destination, bool overwrite);
        FileStream Create(string path);
        /// <summary>
        /// buffersize is the stream buffer size in bytes; the next overload adds FileOptions such
        /// as write-through or asynchronous access.
        /// </summary>
        FileStream Create(string path, int buffersize);
        FileStream Create(string path, int buffersize, FileOptions options);
        StreamWriter CreateText(string path);
        /// <summary>
        /// Decrypt and Encrypt return nothing, while EncryptFile reports its outcome as a bool.
        /// </summary>
        void Decrypt(string path);
        /// <summary>
        /// Delete and Move return bool; what false means is left to each implementation.
        /// </summary>
        bool Delete(string path);
        void Encrypt(string path);
        bool EncryptFile(string path);
        bool Exists(string path);
        FileAttributes GetAttributes(string path);
        DateTime GetCreationTime(string path);
        DateTime GetCreationTimeUtc(string path);
        DateTime GetLastAccessTime(string path);
        DateTime GetLastAccessTimeUtc(string path);
        DateTime GetLastWriteTime(string path);
        DateTime GetLastWriteTimeUtc(string path);
        bool Move(string source, string destination);
        FileStream Open(string path, FileMode mode);
        FileStream Open(string path, FileMode mode, FileAccess access);
        FileStream Open(string path, FileMode mode, FileAccess access, FileShare share);
        FileStream OpenRead(string path);
        StreamReader OpenText(string path);
        FileStream OpenWrite(string path);
        byte[] ReadAllBytes(string path);
        string[] ReadAllLines(string path);
        string[] ReadAllLines(string path, Encoding encoding);
        /// <summary>
        /// Unlike ReadAllLines, this returns a sequence rather than an array.
        /// </summary>
        IEnumerable<string> ReadLines(string path);
        string ReadAllText(string path);
        string ReadAllText(string path, Encoding encoding);
        /// <summary>
        /// fileattributes replaces the whole attribute set; there is no add or remove variant.
        /// </summary>
        void SetAttributes(string path, FileAttributes fileattributes);
        void SetCreationTime(string path, DateTime time);
        void SetCreationTimeUtc(string path, DateTime time);
        void SetLastAccessTime(string path, DateTime time);
        void SetLastAccessTimeUtc(string path, DateTime time);
        void SetLastWriteTime(string path, DateTime time);
        void SetLastWriteTimeUtc(string path, DateTime time);
        void WriteAllBytes(string path, byte[] bytes);
        void WriteAllLines(string path, string[] contents);
        void WriteAllLines(string path, string[] contents, Encoding encoding);
        void WriteAllText(string path, string contents);
        void WriteAllText(string path, string contents, Encoding encoding);
    }
}
