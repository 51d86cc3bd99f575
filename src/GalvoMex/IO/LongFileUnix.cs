/*
 * Implements the long-file interface on Unix by passing each call straight to System.IO.File, so
 * long paths get no special handling here. The Open, OpenRead, OpenText and OpenWrite overloads
 * pick their own access and sharing modes where the caller gives none. The timestamp setters first
 * clamp the time to the Unix epoch through one shared helper. Delete and Move report failure by
 * letting the exception escape, not by returning false. Decrypt, Encrypt and EncryptFile always
 * throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GalvoMex.IO
{
    internal class LongFileUnix : Singleton<LongFileUnix>, ILongFile
    {
        /// <summary>
        /// The lower bound for every timestamp setter, both local and UTC. It is built with
        /// DateTimeKind.Unspecified, and the comparison in EnsureMinimumTimeBound ignores Kind.
        /// </summary>
        private static readonly DateTime UNIX_MIN_DATE = new DateTime(1970, 1, 1);

        /// <summary>
        /// Being private, the constructor stops other code from creating instances with new.
        /// </summary>
        private LongFileUnix()
        {
        }

        void ILongFile.AppendAllText(string path, string contents)
        {
            File.AppendAllText(path, contents);
        }

        void ILongFile.AppendAllText(string path, string contents, Encoding encoding)
        {
            File.AppendAllText(path, contents, encoding);
        }

        StreamWriter ILongFile.AppendText(string path)
        {
            return File.AppendText(path);
        }

        void ILongFile.Copy(string source, string destination, bool overwrite)
        {
            File.Copy(source, destination, overwrite);
        }

        FileStream ILongFile.Create(string path)
        {
            return File.Create(path);
        }

        FileStream ILongFile.Create(string path, int buffersize)
        {
            return File.Create(path, buffersize);
        }

        FileStream ILongFile.Create(string path, int buffersize, FileOptions options)
        {
            return File.Create(path, buffersize, options);
        }

        StreamWriter ILongFile.CreateText(string path)
        {
            return File.CreateText(path);
        }

        /// <summary>
        /// Callers reaching Decrypt, Encrypt or EncryptFile on this platform must catch
        /// NotImplementedException or take another path.
        /// </summary>
        void ILongFile.Decrypt(string path)
        {
            throw new NotImplementedException("This operation is not supported on Linux"); ;
        }

        bool ILongFile.Delete(string path)
        {
            // File.Delete does not throw when the file is missing, so true also comes back when
            // nothing was deleted. Other failures surface as exceptions.
            File.Delete(path);
            return true;
        }

        void ILongFile.Encrypt(string path)
        {
            throw new NotImplementedException("This operation is not supported on Linux"); ;
        }

        bool ILongFile.Exists(string path)
        {
            return File.Exists(path);
        }

        FileAttributes ILongFile.GetAttributes(string path)
        {
            return File.GetAttributes(path);
        }

        DateTime ILongFile.GetCreationTime(string path)
        {
            return File.GetCreationTime(path);
        }

        DateTime ILongFile.GetCreationTimeUtc(string path)
        {
            return File.GetCreationTimeUtc(path);
        }

        DateTime ILongFile.GetLastAccessTime(string path)
        {
            return File.GetLastAccessTime(path);
        }

        DateTime ILongFile.GetLastAccessTimeUtc(string path)
        {
            return File.GetLastAccessTimeUtc(path);
        }

        DateTime ILongFile.GetLastWriteTime(string path)
        {
            return File.GetLastWriteTime(path);
        }

        DateTime ILongFile.GetLastWriteTimeUtc(string path)
        {
            return File.GetLastWriteTimeUtc(path);
        }

        bool ILongFile.EncryptFile(string path)
        {
            throw new NotImplementedException("This operation is not supported on Linux"); ;
        }



        bool ILongFile.Move(string source, string destination)
        {
            // This two-argument File.Move throws if the destination already exists, so true is
            // reached only after a real move.
            File.Move(source, destination);
            return true;
        }

        FileStream ILongFile.Open(string path, FileMode mode)
        {
            // With only a mode given, the stream is read-write, and other handles may read the
            // file but not write it.
            return File.Open(path, mode, FileAccess.ReadWrite, FileShare.Read);
        }

        FileStream ILongFile.Open(string path, FileMode mode, FileAccess access)
        {
            return File.Open(path, mode, access, FileShare.Read);
        }

        FileStream ILongFile.Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return File.Open(path, mode, access, share);
        }

        FileStream ILongFile.OpenRead(string path)
        {
            // Other handles may both read and write while this read stream is open, which suits
            // files that another process is still writing.
            return File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite); ;
        }

        StreamReader ILongFile.OpenText(string path)
        {
            // The reader owns the FileStream, so disposing the reader also closes the file.
            return new StreamReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8);
        }

        FileStream ILongFile.OpenWrite(string path)
        {
            // OpenOrCreate does not truncate the file. If fewer bytes are written than the old
            // length, the old tail stays. FileShare.None blocks every other open until this stream
            // is closed.
            return File.Open(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
        }

        byte[] ILongFile.ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        string[] ILongFile.ReadAllLines(string path)
        {
            return File.ReadAllLines(path);
        }

        string[] ILongFile.ReadAllLines(string path, Encoding encoding)
        {
            return File.ReadAllLines(path, encoding);
        }

        IEnumerable<string> ILongFile.ReadLines(string path)
        {
            return File.ReadLines(path);
        }

        string ILongFile.ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        string ILongFile.ReadAllText(string path, Encoding encoding)
        {
            return File.ReadAllText(path, encoding);
        }

        void ILongFile.SetAttributes(string path, FileAttributes fileattributes)
        {
            File.SetAttributes(path, fileattributes);
        }

        void ILongFile.SetCreationTime(string path, DateTime time)
        {
            // The clamp runs before the File call, so a time earlier than 1970 is stored as the
            // epoch and not passed on to the file system.
            EnsureMinimumTimeBound(ref time);
            File.SetCreationTime(path, time);
        }

        void ILongFile.SetCreationTimeUtc(string path, DateTime time)
        {
            EnsureMinimumTimeBound(ref time);
            File.SetCreationTimeUtc(path, time);
        }

        void ILongFile.SetLastAccessTime(string path, DateTime time)
        {
            EnsureMinimumTimeBound(ref time);
            File.SetLastAccessTime(path, time);
        }

        void ILongFile.SetLastAccessTimeUtc(string path, DateTime time)
        {
            EnsureMinimumTimeBound(ref time);
            File.SetLastAccessTimeUtc(path, time);
        }

        void ILongFile.SetLastWriteTime(string path, DateTime time)
        {
            EnsureMinimumTimeBound(ref time);
            File.SetLastWriteTime(path, time);
        }

        void ILongFile.SetLastWriteTimeUtc(string path, DateTime time)
        {
            EnsureMinimumTimeBound(ref time);
            File.SetLastWriteTimeUtc(path, time);
        }

        /// <summary>
        /// Raises any earlier time to UNIX_MIN_DATE in place and leaves other times as they are.
        /// Example: 1965-06-01 becomes 1970-01-01 00:00, while 1999-03-04 passes through unchanged.
        /// </summary>
        private void EnsureMinimumTimeBound(ref DateTime time)
        {
            time = time < UNIX_MIN_DATE ? UNIX_MIN_DATE : time;
        }

        void ILongFile.WriteAllBytes(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }

        void ILongFile.WriteAllLines(string path, string[] contents)
        {
            File.WriteAllLines(path, contents);
        }

        void ILongFile.WriteAllLines(string path, string[] contents, Encoding encoding)
        {
            File.WriteAllLines(path, contents, encoding);
        }

        /// <summary>
        /// Without an encoding argument, File.WriteAllText writes UTF-8 with no byte order mark. It
        /// replaces any existing content.
        /// </summary>
        void ILongFile.WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }

        void ILongFile.WriteAllText(string path, string contents, Encoding encoding)
        {
            File.WriteAllText(path, contents, encoding);
        }
    }
}
