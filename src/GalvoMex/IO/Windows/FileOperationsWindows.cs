namespace GalvoMex.IO.Windows
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Permissions;
    using System.Text;
    using System.Windows.Forms;
    using GalvoMex.IO;

    /// <summary>
    /// File operations for Windows based upon the <see cref="System.IO"/> classes.
    /// </summary>
    public class FileOperationsWindows : Singleton<FileOperationsWindows>, IFileOperations
    {
        // Disable construction outside the generict type.
        private FileOperationsWindows() : base()
        {
        }

        private static bool IsIllegalPathCharacter(char character)
        {
            switch (character)
            {
                case '"':
                case '+':
                case '<':
                case '>':
                case '?':
                case '|':
                case (char)0:
                case (char)1:
                case (char)2:
                case (char)3:
                case (char)4:
                case (char)5:
                case (char)6:
                case (char)7:
                case (char)8:
                case (char)9:
                case (char)10:
                case (char)11:
                case (char)12:
                case (char)13:
                case (char)14:
                case (char)15:
                case (char)16:
                case (char)17:
                case (char)18:
                case (char)19:
                case (char)20:
                case (char)21:
                case (char)22:
                case (char)23:
                case (char)24:
                case (char)25:
                case (char)26:
                case (char)27:
                case (char)28:
                case (char)29:
                case (char)30:
                case (char)31:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces any of <see cref="Path.GetInvalidFileNameChars"/> with the specified string.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="replacement">The replacement string.</param>
        /// <returns>A string with any of <see cref="Path.GetInvalidFileNameChars"/> replaced by the specified <paramref name="replacement"/>.</returns>
        public string ReplaceInvalidFileNameChars(string fileName, string replacement)
        {
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            for (int i = 0; i < invalidFileNameChars.Length; i++)
            {
                char invalidChar = invalidFileNameChars[i];
                fileName = fileName.Replace(invalidChar.ToString(CultureInfo.InvariantCulture), replacement);
            }

            return fileName;
        }

        /// <summary>
        /// Determines if the provided file name contains any invalid characters (<see cref="Path.GetInvalidFileNameChars"/>).
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns><c>true</c> if the file name contains any invalid character; <c>false</c> if not.</returns>
        public bool ContainsInvalidFileNameChars(string fileName)
        {
            return fileName.IndexOfAny(Path.GetInvalidFileNameChars()) > -1;
        }

        /// <summary>
        /// Determines if the provided file path contains any invalid characters (<see cref="Path.GetInvalidPathChars"/> and <see cref="Path.GetInvalidFileNameChars"/>).
        /// </summary>
        /// <param name="filePath">The file path</param>
        /// <returns><c>true</c> if the file path contains any invalid character; <c>false</c> if not.</returns>
        public bool ContainsInvalidFilePathChars(string filePath)
        {
            bool result = false;
            string[] parts = filePath.Split(Path.DirectorySeparatorChar);
            if (parts.Length == 0)
            {
                return result;
            }

            int startIndex = 0;

            // Skip UNC share path.
            if (StringLike.Like(parts[0], @"\\?*"))
            {
                startIndex = 1;
            }
            else if (parts[0].Length == 2 && parts[0][1] == Path.VolumeSeparatorChar)
            {
                // Skip drive part.
                startIndex = 1;
            }

            for (int i = startIndex; i < parts.Length; i++)
            {
                // Check file name part.
                if (ContainsInvalidFileNameChars(parts[i]))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces any of <see cref="Path.GetInvalidPathChars"/> with the specified string.
        /// </summary>
        /// <param name="filePath">The file path</param>
        /// <param name="replacement">the replacement string</param>
        /// <returns>A string with any of <see cref="Path.GetInvalidPathChars"/> replaced by the specified <paramref name="replacement"/></returns>
        public string ReplaceInvalidFilePathChars(string filePath, string replacement)
        {
            string result = null;
            string[] parts = filePath.Split(Path.DirectorySeparatorChar);
            if (parts.Length != 0)
            {
                int startIndex = 0;

                // Skip UNC share path.
                if (StringLike.Like(parts[0], @"\\?*"))
                {
                    parts[0] = string.Format(@"{0}{0}{1}", parts[0], Path.DirectorySeparatorChar);
                    startIndex = 1;
                }
                else if (parts[0].Length == 2 && parts[0][1] == Path.VolumeSeparatorChar)
                {
                    // Skip drive part.
                    parts[0] = parts[0] + Path.DirectorySeparatorChar;
                    startIndex = 1;
                }

                for (int i = startIndex; i < parts.Length; i++)
                {
                    //  Replace invalid chars in file name.
                    parts[i] = ReplaceInvalidFileNameChars(parts[i], replacement);
                }
            }

            result = Path.Combine(parts);

            // If it was a UNC share path or a rooted path then we need to manually restore the leading separators.
            int leadingSeparators = filePath.Length - filePath.TrimStart(Path.DirectorySeparatorChar).Length;
            if (leadingSeparators > 0)
            {
                result = new string(Path.DirectorySeparatorChar, leadingSeparators) + result;
            }
            return result;
        }

        /// <summary>
        /// Expands any environment variable in the provided file path. Also, encapsulated date folders of 'CommonApplicationData', 'ProgramFilesX86' and 'System' are replaced with the proper folders.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <returns>The expanded file path.</returns>
        public string ExpandEnvironmentVariablesSpecial(string path)
        {
            string result = path;

            // Args
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            string[] parts = path.Split(Path.DirectorySeparatorChar);

            // Try to handle environment variables as special folders first (that have folder options).
            try
            {
                if (parts.Length > 1 && parts[0].ToUpper().Equals(FileOperations.EnvironmentVariables))
                {
                    if (Enum.TryParse(parts[1], out Environment.SpecialFolder substitution))
                    {
                        result = Environment.GetFolderPath(substitution, Environment.SpecialFolderOption.DoNotVerify);
                        result = Path.Combine(result, string.Join(Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture), parts, 2, parts.Length - 2));
                    }
                    else
                    {
                        // Fallback to regular environment variables expansion.
                        result = Environment.ExpandEnvironmentVariables(path);
                    }
                }
                else
                {
                    // Fallback to regular environment variables expansion.
                    result = Environment.ExpandEnvironmentVariables(path);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Failed to expand environment variables in path {0}.", path);
                result = path;
            }

            return result;
        }

        /// <summary>
        /// Tries getting the file information.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="fileInfo">The file information.</param>
        /// <returns><c>true</c> if successful; <c>false</c> if not.</returns>
        public bool TryGetFileInfo(string filePath, out LongFileInfo fileInfo)
        {
            throw new InvalidOperationException("Use TryGetFileInfo(string filePath, out FileInfo fileInfo) as functionality here is based upon the System.IO.FileInfo class.");
        }

        /// <summary>
        /// Tries getting the file information.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="fileInfo">The file information.</param>
        /// <returns><c>true</c> if successful; <c>false</c> if not.</returns>
        public bool TryGetFileInfo(string filePath, out FileInfo fileInfo)
        {
            bool result = false;
            fileInfo = null;
            try
            {
                fileInfo = new FileInfo(filePath);
                if (fileInfo != null)
                {
                    result = true;
                }
            }
            catch
            {
                // Deliberately swallow any exception at this point.
            }

            return result;
        }

        /// <summary>
        /// Determines whether the specified file exists.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns><c>true</c> if the file exists, otherwise; <c>false</c>.</returns>
        public bool FileExists(string filePath)
        {
            bool result = false;
            try
            {
                result = File.Exists(filePath);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Gets the length of the file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The length of the file in bytes.</returns>
        public long FileLength(string filePath)
        {
            long result = 0;
            try
            {
                FileInfo fileInfo;
                if (this.TryGetFileInfo(filePath, out fileInfo))
                {
                    result = fileInfo.Length;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Gets full file attributes.
        /// </summary>
        /// <param name="filePath">The path of the file.</param>
        /// <returns>The file attributes.</returns>
        public FileAttributes GetFileAttributes(string filePath)
        {
            FileAttributes result;
            var tryGetFileAttributesResult = this.TryGetFileAttributes(filePath, out result);
            if (!tryGetFileAttributesResult)
            {
                ExceptionHandler.HandleException((tryGetFileAttributesResult as FailedResult).Exception);
            }

            return result;
        }

        public Result TryGetFileAttributes(string filePath, out FileAttributes fileAttributes)
        {
            fileAttributes = default(FileAttributes);
            try
            {
                fileAttributes = File.GetAttributes(filePath);
                return Result.OKResult;
            }
            catch (Exception ex)
            {
                return new FailedResult(ex);
            }
        }

        /// <summary>
        /// Sets full file attributes.
        /// </summary>
        /// <param name="filePath">The path of the file.</param>
        /// <param name="attributes">The desired attributes.</param>
        /// <param name="handleException">If set to <c>true</c> (default) exceptions will be handled here in this method; if <c>false</c> any exceptions are only returned in the result.</param>
        public Result SetFileAttributes(string filePath, FileAttributes attributes, bool handleException = true)
        {
            Result result = null;
            try
            {
                var settable = this.GetSettableAttributes(attributes);
                File.SetAttributes(filePath, settable);
                result = Result.OKResult;
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                if (handleException)
                {
                    ExceptionHandler.HandleException(exception);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the attributes settable/gettable from .NET. I.e. not-settable/not-gettable attributes
        /// that might be in the provided fileAttributes are filtered out. This is necessary in 
        /// .NET as you'll get a DirectoryNotFoundException if you attempt to set one of the FS_xxx
        /// file attributes not supported by Windows.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        private FileAttributes GetSettableAttributes(FileAttributes attributes)
        {
            FileAttributes result = new FileAttributes();
            if (attributes.HasFlag(FileAttributes.Archive))
            {
                result = result | FileAttributes.Archive;
            }

            if (attributes.HasFlag(FileAttributes.Hidden))
            {
                result = result | FileAttributes.Hidden;
            }

            if (attributes.HasFlag(FileAttributes.Normal))
            {
                result |= FileAttributes.Normal;
            }

            if (attributes.HasFlag(FileAttributes.NotContentIndexed))
            {
                result |= FileAttributes.NotContentIndexed;
            }

            if (attributes.HasFlag(FileAttributes.Offline))
            {
                result |= FileAttributes.Offline;
            }

            if (attributes.HasFlag(FileAttributes.ReadOnly))
            {
                result |= FileAttributes.ReadOnly;
            }

            if (attributes.HasFlag(FileAttributes.System))
            {
                result |= FileAttributes.System;
            }

            if (attributes.HasFlag(FileAttributes.Temporary))
            {
                result |= FileAttributes.Temporary;
            }

            return result;
        }

        /// <summary>
        /// Deletes a file. If the file has attributes that doesn't allow deletion (like read-only),
        /// these attributes will be changed to normal before attempting to delete the file.
        /// </summary>
        /// <param name="filePath">The file path of the file to delete.</param>
        /// <returns><c>true</c> if the file was deleted; <c>false</c> if not.</returns>
        public bool DeleteFile(string filePath)
        {
            bool result = false;
            try
            {
                if (File.Exists(filePath))
                {
                    // This is necessary as FileInfo().Delete() fails if the file is read-only.
                    // This doesn't seem to happen with File.Delete() but doing this anyway to mimic it.
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    File.Delete(filePath);
                }

                result = true;
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError("Failed to delete file '{0}': {1}", filePath, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Copies a file.
        /// </summary>
        /// <param name="sourceFileName">Name of the source file.</param>
        /// <param name="destinationFileName">Name of the destination file.</param>
        /// <param name="overwriteDestination">If set to <c>true</c> and the destination file exists it will be overwritten; otherwise, if <c>false</c> any existing destination file will be untouched and a failed result is returned.</param>
        public Result CopyFile(string sourceFileName, string destinationFileName, bool overwriteDestination = true)
        {
            Result result = null;
            try
            {
                File.Copy(sourceFileName, destinationFileName, overwriteDestination);
                result = Result.OKResult;
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ELROVANDiagnostics.TraceError("Failed to copy file '{0}' to '{1}': {2}", sourceFileName, destinationFileName, exception.Message);
            }

            return result;
        }

        /// <summary>
        /// Moves a file.
        /// </summary>
        /// <param name="sourceFileName">Name of the source file.</param>
        /// <param name="destinationFileName">Name of the destination file.</param>
        public bool MoveFile(string sourceFileName, string destinationFileName)
        {
            bool result = false;
            try
            {
                if (FileOperations.FileExists(sourceFileName))
                {
                    if (FileOperations.DeleteFile(destinationFileName))
                    {
                        // The file didn't exist or we could delete it; now we should be able to move it without issues.
                        File.Move(sourceFileName, destinationFileName);
                        result = true;
                    }
                }
                else
                {
                    throw new FileNotFoundException("Could not find file to move.");
                }
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError("Failed to move file '{0}' to '{1}': {2}", sourceFileName, destinationFileName, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Renames a file.
        /// </summary>
        /// <param name="sourceFileName">Name of the source file.</param>
        /// <param name="destinationFileName">Name of the destination file.</param>
        public bool RenameFile(string sourceFileName, string destinationFileName)
        {
            bool result = false;
            try
            {
                File.Move(sourceFileName, destinationFileName);
                result = true;
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError("Failed to rename file '{0}' to '{1}': {2}", sourceFileName, destinationFileName, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reads the entire file and returns the resulting string.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The contents of the file; <c>null</c> if an exception occured reading the file.</returns>
        public string ReadFile(string filePath)
        {
            byte[] bytes;
            string result = null;
            try
            {
                bytes = File.ReadAllBytes(filePath);
                result = Encoding.Unicode.GetString(bytes);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Gets a temporary file, that is a file with a name likely not used.
        /// </summary>
        public string GetTempFile()
        {
            string result = string.Empty;
            try
            {
                result = Path.GetTempFileName();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Gets a temporary folder.
        /// </summary>
        public string GetTempPath()
        {
            string result = string.Empty;
            try
            {
                result = Path.GetTempPath();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Gets the path part of a full or partial file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>A string with the file path part of a file path; or <see cref="string.Empty"/> if something went wrong.</returns>
        public string GetPath(string filePath)
        {
            string result = string.Empty;
            try
            {
                int splitAt = filePath.LastIndexOf(Path.DirectorySeparatorChar);
                if (splitAt > 0)
                {
                    result = filePath.Substring(0, splitAt);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Gets the file (name) part of a full or partial file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>A string with the file (name) part of a file path; or <see cref="string.Empty"/> if something went wrong.</returns>
        public string GetFile(string filePath)
        {
            string result = string.Empty;
            try
            {
                int splitAt = filePath.LastIndexOf(Path.DirectorySeparatorChar);
                if (splitAt >= 0)
                {
                    // Set the file name after the last path part.
                    result = filePath.Substring(splitAt + 1);
                }
                else
                {
                    result = filePath;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Execute a file with no additional options for the process to use than the provided arguments.
        /// </summary>
        /// <param name="filePath">The full path of the file to execute.</param>
        /// <param name="arguments">Arguments to use.</param>
        /// <param name="workingDirectory">The working directory to use.</param>
        /// <param name="windowStyle">The window style to use.</param>
        /// <param name="waitForIdleInput">If <c>true</c> wait for the process to be idle for user input.</param>
        /// <param name="exitCode">The exit code.</param>
        /// <param name="forceRunElevated">If <c>true</c> the Process will be forced to run elevated.</param>
        /// <returns>A <see cref="Result"/> object indicating success or error.</returns>
        public Result Execute(string filePath, string arguments, string workingDirectory, ProcessWindowStyle windowStyle, bool waitForIdleInput, out int exitCode, bool forceRunElevated = false)
        {
            // "True" is just a formality as we will be waiting for exit.
            return this.Execute(filePath, arguments, workingDirectory, windowStyle, waitForIdleInput, true, out exitCode, forceRunElevated);
        }

        /// <summary>
        /// Execute a file with no additional options for the process to use than the provided arguments.
        /// </summary>
        /// <param name="filePath">The full path of the file to execute.</param>
        /// <param name="arguments">Arguments to use or <c>string. Empty</c>.</param>
        /// <param name="workingDirectory">The working directory to use or <c>string. Empty</c>.</param>
        /// <param name="windowStyle">The window style to use.</param>
        /// <param name="waitForIdleInput">If <c>true</c> wait for the process to be idle for user input.</param>
        /// <param name="waitForExit">If <c>true</c> we will wait for the process to exit; if <c>false</c> we are only launching the process and exit.</param>
        /// <param name="forceRunElevated">If <c>true</c> the Process will be forced to run elevated.</param>
        /// <returns>A <see cref="Result"/> object indicating success or error.</returns>        
        public Result Execute(string filePath, string arguments, string workingDirectory, ProcessWindowStyle windowStyle, bool waitForIdleInput, bool waitForExit, bool forceRunElevated = false)
        {
            int exitCode;
            return this.Execute(filePath, arguments, workingDirectory, windowStyle, waitForIdleInput, waitForExit, out exitCode, forceRunElevated);
        }

        /// <summary>
        /// Execute a file with no additional options for the process to use than the provided arguments.
        /// </summary>
        /// <param name="filePath">The full path of the file to execute.</param>
        /// <param name="arguments">Arguments to use or <c>string. Empty</c>.</param>
        /// <param name="workingDirectory">The working directory to use or <c>string. Empty</c>.</param>
        /// <param name="windowStyle">The window style to use.</param>
        /// <param name="waitForIdleInput">If <c>true</c> wait for the process to be idle for user input.</param>
        /// <param name="waitForExit">If <c>true</c> we will wait for the process to exit; if <c>false</c> we are only launching the process and exit.</param>
        /// <param name="exitCode">The exit code.</param>
        /// <param name="forceRunElevated">If <c>true</c> the Process will be forced to run elevated.</param>
        /// <returns>A <see cref="Result"/> object indicating success or error.</returns>
        public Result Execute(string filePath, string arguments, string workingDirectory, ProcessWindowStyle windowStyle, bool waitForIdleInput, bool waitForExit, out int exitCode, bool forceRunElevated = false)
        {
            Process process = null;
            exitCode = 0;
            Result result;
            try
            {
                result = this.Execute(filePath, arguments, workingDirectory, windowStyle, waitForIdleInput, out process, forceRunElevated);
                if (result)
                {
                    if (waitForExit && process != null)
                    {
                        exitCode = this.WaitForProcessExit(process);
                    }
                }
            }
            catch (Exception x)
            {
                result = new FailedResult(x);
                ExceptionHandler.HandleException(x);
            }
            finally
            {
                if (process != null)
                {
                    process.Dispose();
                }
            }

            return result;
        }

        // Wait for a process to exit with the help of the Windows Forms application (to not hang).
        private int WaitForProcessExit(Process process)
        {
            do
            {
                // Wait.
                Application.DoEvents();
            }
            while (!process.WaitForExit(25));

            return process.ExitCode;
        }

        /// <summary>
        /// Execute a file with no additional options for the process to use than the provided arguments.
        /// </summary>
        /// <param name="filePath">The full path of the file to execute.</param>
        /// <param name="arguments">Arguments to use or <c>string. Empty</c>.</param>
        /// <param name="workingDirectory">The working directory to use or <c>string. Empty</c>.</param>
        /// <param name="windowStyle">The window style to use.</param>
        /// <param name="waitForIdleInput">If <c>true</c> wait for the process to be idle for user input.</param>
        /// <param name="process">The new process that was spawned from execution.</param>
        /// <param name="forceRunElevated">If <c>true</c> the Process will be forced to run elevated.</param>
        /// <returns>A <see cref="Result"/> object indicating success or error.</returns>
        public Result Execute(string filePath, string arguments, string workingDirectory, ProcessWindowStyle windowStyle, bool waitForIdleInput, out Process process, bool forceRunElevated = false)
        {
            process = null;
            Result result;
            try
            {
                var processStart = new ProcessStartInfo(filePath, arguments)
                {
                    UseShellExecute = true,
                    WindowStyle = windowStyle,
                    WorkingDirectory = workingDirectory,
                };

                if (forceRunElevated)
                {
                    processStart.Verb = "runas";
                }

                result = this.Execute(processStart, waitForIdleInput, out process);
            }
            catch (Exception x)
            {
                result = new FailedResult(x);
                ExceptionHandler.HandleException(x);
            }

            return result;
        }

        /// <summary>
        /// Execute a file with the provided <see cref="ProcessStartInfo"/> object.
        /// </summary>
        /// <param name="processStart">The <see cref="ProcessStartInfo"/> object to use.</param>
        /// <param name="waitForIdleInput">If <c>true</c> wait for the process to be idle for user input.</param>
        /// <param name="process">The new process that was spawned from execution.</param>
        /// <returns>A <see cref="Result"/> object indicating success or error.</returns>
        public Result Execute(ProcessStartInfo processStart, bool waitForIdleInput, out Process process)
        {
            process = null;
            Result result;
            try
            {
                try
                {
                    process = Process.Start(processStart);
                }
                catch (Exception x)
                {
                    // Uncommon exceptions.
                    result = new FailedResult(x);
                    return result;
                }

                if (waitForIdleInput)
                {
                    if (process != null)
                    {
                        process.WaitForInputIdle(10000);
                    }
                }

                result = Result.OKResult;
            }
            catch (Exception x)
            {
                result = new FailedResult(x);
                ExceptionHandler.HandleException(x);
            }

            if (!result && process != null)
            {
                process.Dispose();
                process = null;
            }

            return result;
        }

        /// <summary>
        /// Execute using the provided <see cref="ProcessStartInfo"/> waiting for process exit code.
        /// </summary>
        /// <param name="processStart">The process start.</param>
        /// <param name="waitForIdleInput">If <c>true</c> wait for the process to be idle for user input.</param>
        /// <param name="waitForExit">If <c>true</c> we will wait for the process to exit; if <c>false</c> we are only launching the process and exit.</param>
        /// <param name="exitCode">The exit code.</param>
        /// <returns>A <see cref="Result"/> object indicating success or error.</returns>
        public Result Execute(ProcessStartInfo processStart, bool waitForIdleInput, bool waitForExit, out int exitCode)
        {
            exitCode = 0;

            Process process = null;
            Result result;
            try
            {
                result = this.Execute(processStart, waitForIdleInput, out process);
                if (result)
                {
                    if (waitForExit && process != null)
                    {
                        exitCode = this.WaitForProcessExit(process);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            if (process != null)
            {
                process.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Opens a file for write access, creating the file if it doesn't exist yet.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="fileStream">The file stream.</param>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        public bool OpenFileForWrite(string filePath, out FileStream fileStream)
        {
            bool result = false;
            fileStream = null;
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    try
                    {
                        fileStream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        result = true;
                    }
                    catch
                    {
                        // Sink failure.
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Attempts to find the entire file path.
        /// </summary>
        /// <param name="filePath">The file path to search for.</param>
        /// <param name="fullFilePath">The fully qualified file path as an out parameter.</param>
        /// <returns>Result</returns>
        public Result TryFindFullFilePath(string filePath, out string fullFilePath)
        {
            return this.TryFindFullFilePath(filePath, null, out fullFilePath);
        }

        /// <summary>
        /// Attempts to find the entire file path.
        /// </summary>
        /// <param name="filePath">The file path to search for.</param>
        /// <param name="additionalFoldersToScan">The additional folders to scan.</param>
        /// <param name="fullFilePath">The fully qualified file path as an out parameter.</param>
        /// <returns>Result</returns>
        public Result TryFindFullFilePath(string filePath, string[] additionalFoldersToScan, out string fullFilePath)
        {
            Result result = null;
            fullFilePath = null;

            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            if (filePath.Length > NativeConstants.MAX_PATH)
            {
                throw new ArgumentOutOfRangeException("filePath", "Length of filePath exceeds maximum path length of 260 characters.");
            }

            filePath = Environment.ExpandEnvironmentVariables(filePath);
            if (Path.IsPathRooted(filePath))
            {
                fullFilePath = Path.GetFullPath(filePath);
                return Result.OKResult;
            }

            if (additionalFoldersToScan == null)
            {
                additionalFoldersToScan = new string[] { Environment.CurrentDirectory, null };
            }
            else
            {
                additionalFoldersToScan = new string[] { Environment.CurrentDirectory }.Union(additionalFoldersToScan).Union(new string[] { null }).ToArray<string>();
            }

            try
            {
                StringBuilder fullPath = new StringBuilder(filePath, NativeConstants.MAX_PATH);
                if (Interop.PathFindOnPath(fullPath, additionalFoldersToScan))
                {
                    fullFilePath = fullPath.ToString().Trim();
                    result = Result.OKResult;
                }
                else
                {
                    result = new FailedResult(string.Format("Failed to find full file path for partial file path {0}.", filePath));
                }
            }
            catch (Exception x)
            {
                ExceptionHandler.HandleException(x);
                result = new FailedResult(x);
            }

            return result;
        }

        /// <summary>
        /// Gets long file path from a short native path.
        /// </summary>
        /// <param name="shortFilePath">The short native file path.</param>
        /// <returns>The long file path</returns>
        public string GetLongFilePath(string shortFilePath)
        {
            return LongHelper.ToLongPathName(shortFilePath);
        }

        /// <summary>
        /// Gets short file path from a long native path.
        /// </summary>
        /// <param name="longFilePath">The long native file path.</param>
        /// <returns>The short file path in the form X:\short~X</returns>
        public string GetShortFilePath(string longFilePath)
        {
            return LongHelper.ToShortPathName(longFilePath);
        }
    }
}
