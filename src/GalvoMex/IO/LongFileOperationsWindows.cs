using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using GalvoMex.IO.Windows;

namespace GalvoMex.IO
{
    /// <summary>
    /// The LongFileOperationsWindows class holds the Windows specific implementation for the LongFileOperation interface.
    /// When calls are made through this interface, the system calls will be passed to the Windows specific implementation of LongFile.cs 
    /// </summary>
    internal class LongFileOperationsWindows : IFileOperations
    {
        public string ReplaceInvalidFileNameChars(string fileName, string replacement)
        {
            return FileOperationsWindows.Instance.ReplaceInvalidFileNameChars(fileName, replacement);
        }

        public bool ContainsInvalidFileNameChars(string fileName)
        {
            return FileOperationsWindows.Instance.ContainsInvalidFileNameChars(fileName);
        }

        public bool ContainsInvalidFilePathChars(string filePath)
        {
            return FileOperationsWindows.Instance.ContainsInvalidFilePathChars(filePath);
        }

        public string ReplaceInvalidFilePathChars(string filePath, string replacement)
        {
            return FileOperationsWindows.Instance.ReplaceInvalidFilePathChars(filePath, replacement);
        }

        /// <summary>
        /// Expands the environment variables in a path. When the path starts with the app data variable followed by
        /// the name of a special folder, that folder is resolved without checking that it exists on the file system
        /// and the remaining parts of the path are appended to it.
        /// </summary>
        public string ExpandEnvironmentVariablesSpecial(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            var parts = path.Split(LongPath.DirectorySeparatorChar);

            string outPath;
            try
            {
                if (parts.Length > 1 && parts[0].ToUpper().Equals(LongPath.AppDataEnvironmentVariableAllUpper))
                {
                    if (Enum.TryParse(parts[1], out Environment.SpecialFolder specialFolder))
                    {
                        outPath = Environment.GetFolderPath(specialFolder, Environment.SpecialFolderOption.DoNotVerify);
                        outPath = LongPath.Combine(outPath, string.Join(LongPath.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture), parts, 2, parts.Length - 2)); // After we can combine the app data path, we can combine it with the rest.
                    }
                    else
                    {
                        outPath = Environment.ExpandEnvironmentVariables(path);
                    }
                }
                else
                {
                    outPath = Environment.ExpandEnvironmentVariables(path);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "Failed to expand environment variables for path: " + path);
                outPath = path;
            }

            return outPath;
        }

        public bool TryGetFileInfo(string filePath, out LongFileInfo fileInfo)
        {
            bool success = false;

            fileInfo = null;
            try
            {
                fileInfo = new LongFileInfo(filePath);
                if (fileInfo != null)
                {
                    success = true;
                }
            }
            catch
            {
                // Nothing to do here.
            }

            return success;
        }

        public bool TryGetFileInfo(string filePath, out FileInfo fileInfo)
        {
            throw new InvalidOperationException("FileInfo should not be used.");
        }

        public bool FileExists(string filePath)
        {
            bool exists = false;
            try
            {
                exists = LongFile.Exists(filePath);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return exists;
        }

        public long FileLength(string filePath)
        {
            long length = 0;
            try
            {
                if (TryGetFileInfo(filePath, out LongFileInfo fileInfo))
                {
                    length = fileInfo.Length;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return length;
        }

        public FileAttributes GetFileAttributes(string filePath)
        {
            Result result = TryGetFileAttributes(filePath, out FileAttributes fileAttributes);
            if (result is FailedResult failed)
            {
                ExceptionHandler.HandleException(failed.Exception);
            }

            return fileAttributes;
        }

        public Result TryGetFileAttributes(string filePath, out FileAttributes fileAttributes)
        {
            fileAttributes = default(FileAttributes);
            try
            {
                fileAttributes = LongFile.GetAttributes(filePath);
                return Result.OKResult;
            }
            catch (Exception ex)
            {
                return new FailedResult(ex);
            }
        }

        public Result SetFileAttributes(string filePath, FileAttributes attributes, bool handleException = true)
        {
            Result result = default(Result);
            try
            {
                var settableAttributes = GetSettableAttributes(attributes);
                LongFile.SetAttributes(filePath, settableAttributes);

                result = Result.OKResult;
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                if (handleException)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }

            return result;
        }

        /* From Microsoft documentation:
         * Some of the enumeration values are mutually exclusive and therefore must not be specified together.
         * The following list shows the enumeration members that are not mutually exclusive with all other members:
         *   FILE_ATTRIBUTE_ARCHIVE value identifies files that are candidates for backup or removal.
         *   FILE_ATTRIBUTE_HIDDEN value specifies that a file or directory is hidden. It is not included in an ordinary directory listing.
         *   FILE_ATTRIBUTE_NOT_CONTENT_INDEXED value prevents the file from being included in the content indexing service that the operating system provides.
         *   FILE_ATTRIBUTE_OFFLINE value specifies that the data of the file is not immediately available.
         *   FILE_ATTRIBUTE_READONLY value specifies that a file is read only. Applications can read the file, but cannot write to it or delete it.
         *   FILE_ATTRIBUTE_SYSTEM value specifies that a file or directory is used partly or exclusively by the operating system.
         *   FILE_ATTRIBUTE_TEMPORARY value specifies that a file is being used for temporary storage.
         *
         * The docs were not clear on whether or not the SetFileAttributes() method will treat mutually exclusive attributes as an error
         * so we decided to play it safe and filter these attributes.
         *
         * A user has the permission to set any file attribute as long as he/she is the file owner or a member of the
         * Administrator's group; otherwise, the user must have the File_Write_Attribute permission.
         */
        private FileAttributes GetSettableAttributes(FileAttributes attributes)
        {
            var settableAttributes = default(FileAttributes);

            if (attributes.HasFlag(FileAttributes.Archive))
            {
                settableAttributes |= FileAttributes.Archive;
            }

            if (attributes.HasFlag(FileAttributes.Hidden))
            {
                settableAttributes |= FileAttributes.Hidden;
            }

            if (attributes.HasFlag(FileAttributes.Normal))
            {
                settableAttributes |= FileAttributes.Normal;
            }

            if (attributes.HasFlag(FileAttributes.NotContentIndexed))
            {
                settableAttributes |= FileAttributes.NotContentIndexed;
            }

            if (attributes.HasFlag(FileAttributes.Offline))
            {
                settableAttributes |= FileAttributes.Offline;
            }

            if (attributes.HasFlag(FileAttributes.ReadOnly))
            {
                settableAttributes |= FileAttributes.ReadOnly;
            }

            if (attributes.HasFlag(FileAttributes.System))
            {
                settableAttributes |= FileAttributes.System;
            }

            if (attributes.HasFlag(FileAttributes.Temporary))
            {
                settableAttributes |= FileAttributes.Temporary;
            }

            return settableAttributes;
        }

        public bool DeleteFile(string filePath)
        {
            bool success = false;
            try
            {
                success = LongFile.Delete(filePath);
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError("LongFileOperations.DeleteFile has failed: {0}, {1}", filePath, ex.Message);
            }

            return success;
        }

        public Result CopyFile(string sourceFileName, string destinationFileName, bool overwriteDestination = true)
        {
            Result result;

            try
            {
                LongFile.Copy(sourceFileName, destinationFileName, overwriteDestination);
                result = Result.OKResult;
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ELROVANDiagnostics.TraceError("LongFileOperations.CopyFile has failed: {0}, {1} - {2}", sourceFileName, destinationFileName, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Moves a file from one location to another. This method will first attempt to delete the destinaiton file before performing the move.
        /// </summary>
        public bool MoveFile(string sourceFileName, string destinationFileName)
        {
            bool success = false;
            try
            {
                if (LongFileOperations.FileExists(sourceFileName))
                {
                    if (LongFileOperations.DeleteFile(destinationFileName))
                    {
                        LongFile.Move(sourceFileName, destinationFileName);
                        success = true;
                    }
                }
                else
                {
                    throw new FileNotFoundException("The file was not found.");
                }
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError("LongFileOperations.MoveFile has failed: {0}, {1} - {2}", sourceFileName, destinationFileName, ex.Message);
            }

            return success;
        }

        public bool RenameFile(string sourceFileName, string destinationFileName)
        {
            bool success = false;
            try
            {
                LongFile.Move(sourceFileName, destinationFileName);
                success = true;
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError("LongFileOperations.RenameFile has failed: {0}, {1} - {2}", sourceFileName, destinationFileName, ex.Message);
            }

            return success;
        }

        public string ReadFile(string filePath)
        {
            string content = null;
            try
            {
                var bytes = LongFile.ReadAllBytes(filePath);
                content = System.Text.Encoding.Unicode.GetString(bytes);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return content;
        }

        /// <summary>
        /// Gets a temporary file name through LongPath.GetTempFileName(); returns an empty string when that fails.
        /// </summary>
        public string GetTempFile()
        {
            string tempFilePath = string.Empty;
            try
            {
                tempFilePath = LongPath.GetTempFileName();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return tempFilePath;
        }

        public string GetTempPath()
        {
            string tempFilePath = string.Empty;
            try
            {
                tempFilePath = LongPath.GetTempPath();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return tempFilePath;
        }

        public string GetPath(string filePath)
        {
            string path = string.Empty;
            try
            {
                var pos = filePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                if (pos > 0)
                {
                    path = filePath.Substring(0, pos);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return path;
        }

        public string GetFile(string filePath)
        {
            string file = string.Empty;
            try
            {
                var pos = filePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                if (pos > 0)
                {
                    file = filePath.Substring(pos + 1);
                }
                else if (pos < 0)
                {
                    file = filePath;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return file;
        }

        public bool OpenFileForWrite(string filePath, out FileStream fileStream)
        {
            bool success = false;

            fileStream = null;
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    try
                    {
                        fileStream = LongFile.Open(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        success = true;
                    }
                    catch
                    {
                        // Nothing to do here.
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return success;
        }
    }
}
