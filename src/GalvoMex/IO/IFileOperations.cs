/*
 * Declares the file operations the program reaches through one contract. These range from checking
 * and replacing invalid characters in names and paths, and expanding environment variables,
 * through existence, length, attribute, copy, move, rename, read, temp-file and write access. A
 * caller can be given either implementation.
 */
using System.IO;

namespace GalvoMex.IO
{
    /// <summary>
    /// File operations behind <see cref="FileOperations"/> (System.IO based) and <see cref="LongFileOperations"/> (long paths).
    /// </summary>
    public interface IFileOperations
    {
        string ReplaceInvalidFileNameChars(string fileName, string replacement);

        string ReplaceInvalidFilePathChars(string filePath, string replacement);

        bool ContainsInvalidFileNameChars(string fileName);

        bool ContainsInvalidFilePathChars(string filePath);

        string ExpandEnvironmentVariablesSpecial(string path);

        /// <summary>
        /// The two TryGetFileInfo overloads differ only in the out type, and the compiler picks one
        /// from the declared variable.
        /// </summary>
        bool TryGetFileInfo(string filePath, out LongFileInfo fileInfo);

        bool TryGetFileInfo(string filePath, out FileInfo fileInfo);

        bool FileExists(string filePath);

        long FileLength(string filePath);

        FileAttributes GetFileAttributes(string filePath);

        /// <summary>
        /// These three report their outcome as a Result, while the other operations return a bool
        /// or a plain value.
        /// </summary>
        Result TryGetFileAttributes(string filePath, out FileAttributes fileAttributes);

        Result SetFileAttributes(string filePath, FileAttributes attributes, bool handleException = true);

        bool DeleteFile(string filePath);

        Result CopyFile(string sourceFileName, string destinationFileName, bool overwriteDestination = true);

        bool MoveFile(string sourceFileName, string destinationFileName);

        bool RenameFile(string sourceFileName, string destinationFileName);

        string ReadFile(string filePath);

        string GetTempFile();

        string GetTempPath();

        string GetPath(string filePath);

        string GetFile(string filePath);

        bool OpenFileForWrite(string filePath, out FileStream fileStream);
    }
}
