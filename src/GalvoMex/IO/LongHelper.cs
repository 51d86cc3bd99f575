using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
namespace GalvoMex.IO
{
    internal class LongHelper
    {
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        private const uint CREATE_ALWAYS = 2;
        private const int ERROR_FILE_EXISTS = 80;

        /// <summary>
        /// Converts a DateTime to a Windows FILETIME structure.
        /// </summary>
        /// <param name="dateTime">The System.DateTime to convert.</param>
        /// <returns>A FILETIME structure.</returns>
        public static Interop.FILETIME ConvertDateTimeToFileTime(DateTime dateTime)
        {
            var systemTime = new Interop.SYSTEMTIME(dateTime);
            Interop.FILETIME fileTime;
            Interop.SystemTimeToFileTime(ref systemTime, out fileTime);

            return fileTime;
        }

        /// <summary>
        /// Converts a FILETIME structure to a DateTime.
        /// </summary>
        /// <param name="fileTime">The FILETIME structure.</param>
        /// <param name="kind">The DateTimeKind.</param>
        /// <returns>A System.DateTime.</returns>
        public static DateTime ConvertFileTimeToDateTime(Interop.FILETIME fileTime, DateTimeKind kind = DateTimeKind.Utc)
        {
            Interop.SYSTEMTIME systemTime;
            Interop.FileTimeToSystemTime(ref fileTime, out systemTime);

            return systemTime.ToDateTime(kind);
        }

        /// <summary>
        /// Converts the values of two System.Int32 to a System.Int64.
        /// </summary>
        /// <param name="high">High 32-bit.</param>
        /// <param name="low">Low 32-bit.</param>
        /// <returns>A System.Int64.</returns>
        public static long ConvertToLongFromHighLow(long high, long low)
        {
            if (low < 0)
            {
                return (high << 32) + (low & 0xFFFFFFFF);
            }

            return (high << 32) + low;
        }

        /// <summary>
        /// Creates a file for writing, overwriting an existing one.
        /// </summary>
        /// <param name="path">The name of the file to be created.</param>
        /// <returns>An open handle to the specified file.</returns>
        /// <exception cref="System.ComponentModel.Win32Exception">Thrown if the file cannot be created.</exception>
        public static SafeFileHandle CreateFile(string path)
        {
            var handle = Interop.CreateFile(GetLongWin32Path(path), Interop.GENERIC_WRITE, 0, IntPtr.Zero, CREATE_ALWAYS, 0, IntPtr.Zero);
            if (handle.IsInvalid)
            {
                ThrowExceptionForHR();

                return new SafeFileHandle(IntPtr.Zero, ownsHandle: true);
            }

            return handle;
        }

        /// <summary>
        /// Creates or opens a file, directory, or I/O device with the specified FileAccess and FileShare modes.
        /// </summary>
        /// <param name="path">The name of the file or device to be created or opened.</param>
        /// <param name="access">The access right for the opened file.</param>
        /// <param name="share">The share right for the opened file.</param>
        /// <param name="mode">The mode for opening.</param>
        /// <returns>An open handle to the specified file.</returns>
        /// <exception cref="System.ComponentModel.Win32Exception">Thrown if the file cannot be opened.</exception>
        public static SafeFileHandle CreateFile(string path, FileAccess access, FileShare share, FileMode mode)
        {
            return CreateFile(path, access, share, mode, 0);
        }

        /// <summary>
        /// Creates or opens a file, directory, or I/O device with the specified FileAccess and FileShare flags.
        /// </summary>
        /// <param name="path">The name of the file or device to be created or opened.</param>
        /// <param name="access">The access right for the opened file.</param>
        /// <param name="share">The share right for the opened file.</param>
        /// <param name="mode">The mode for opening.</param>
        /// <param name="dwFlagsAndAttributes">Flags and attributes for the opened file or device.</param>
        /// <returns>An open handle to the specified file.</returns>
        /// <exception cref="System.ComponentModel.Win32Exception">Thrown if the file cannot be opened.</exception>
        public static SafeFileHandle CreateFile(string path, FileAccess access, FileShare share, FileMode mode, uint dwFlagsAndAttributes)
        {
            var isAppendMode = mode == FileMode.Append;
            if (isAppendMode)
            {
                mode = FileMode.OpenOrCreate;
            }

            var handle = Interop.CreateFile(GetLongWin32Path(path), (uint)access, (uint)share, IntPtr.Zero, (uint)mode, dwFlagsAndAttributes, IntPtr.Zero);
            if (handle.IsInvalid)
            {
                ThrowExceptionForHR(LongPath.GetNormalPath(path), ERROR_FILE_EXISTS);

                return new SafeFileHandle(IntPtr.Zero, ownsHandle: true);
            }

            if (isAppendMode)
            {
                Interop.SetFilePointer(handle, 0, IntPtr.Zero, Win32Consts.FILE_END);
            }

            return handle;
        }

        /// <summary>
        /// Creates a new file in a particular directory.
        /// </summary>
        /// <param name="path">The name of the file to be created.</param>
        /// <exception cref="System.ComponentModel.Win32Exception">Thrown if the file could not be created.</exception>
        public static void CreateTempFileForType(string path)
        {
            using (var handle = CreateFile(path))
            using (var streamWriter = new FileStream(handle, FileAccess.ReadWrite))
            {
                var typeName = Encoding.ASCII.GetBytes($"\u007fELF");
                streamWriter.Write(typeName, 0, typeName.Length);
            }
        }

        /// <summary>
        /// Decrypts a file or directory that was encrypted using the System.IO.File.Encrypt(System.String)() method.
        /// </summary>
        /// <param name="path">The path, which must be uniquely identifiable, of the file or directory to decrypt.</param>
        /// <returns>true if the operation is successful; otherwise, false.</returns>
        /// <exception cref="System.ComponentModel.Win32Exception">Thrown if the file or directory cannot be decrypted.</exception>
        public static bool DecryptFile(string path)
        {
            var success = Interop.DecryptFile(path, 0);
            if (!success)
            {
                ThrowExceptionForHR(LongPath.GetNormalPath(path));
            }

            return success;
        }

        /// <summary>
        /// Returns an enumerable collection of file and directory information that matches a search pattern and a search option.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <param name="searchPattern">The search pattern to use to match directory and/or file names.</param>
        /// <param name="searchOption">
        /// <para>One of the SearchOption values that indicate whether the search operation should include only the current directory or should include all subdirectories.</para>
        /// <para>The default value is TopDirectoryOnly.</para>
        /// </param>
        /// <param name="searchForFolders">Sets if the enumeration should include folders.</param>
        /// <param name="searchForFiles">Sets if the enumeration should include files.</param>
        /// <returns>An enumerable list of file and directory information that matches the specified search criteria.</returns>
        public static IEnumerable<Interop.FileDirectoryInfo> FindDirectoriesOrFiles(string folder, string searchPattern, SearchOption searchOption, bool searchForFolders, bool searchForFiles)
        {
            using (var enumerator = new FileSystemEnumerator(folder, searchPattern, searchForFolders, searchForFiles))
            {
                foreach (var directoryOrFile in enumerator)
                {
                    yield return directoryOrFile;
                }
            }

            if (searchOption == SearchOption.AllDirectories)
            {
                using (var subDirectories = new FileSystemEnumerator(folder, "*", true, false))
                {
                    foreach (var subDirectory in subDirectories)
                    {
                        foreach (var directoryOrFile in FindDirectoriesOrFiles(subDirectory.Path, searchPattern, searchOption, searchForFolders, searchForFiles))
                        {
                            yield return directoryOrFile;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an enumerable collection of directory names that match a search pattern.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <returns>An enumerable list of System.String that are the full paths of a directory that matches the specified search criteria.</returns>
        public static IEnumerable<string> FindDirectories(string folder)
        {
            return FindDirectories(folder, "*", SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Returns an enumerable collection of directory names that match a search pattern.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <param name="searchPattern">The search pattern to use to match directory names.</param>
        /// <returns>An enumerable list of System.String that are the full paths of a directory that matches the specified search criteria.</returns>
        public static IEnumerable<string> FindDirectories(string folder, string searchPattern)
        {
            return FindDirectories(folder, searchPattern, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Returns an enumerable collection of directory names that match a search pattern and a search option.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <param name="searchPattern">The search pattern to use to match directory names.</param>
        /// <param name="searchOption">
        /// <para>One of the SearchOption values that indicate whether the search operation should include only the current directory or should include all subdirectories.</para>
        /// <para>The default value is TopDirectoryOnly.</para>
        /// </param>
        /// <returns>An enumerable list of System.String that are the full paths of a directory that matches the specified search criteria.</returns>
        public static IEnumerable<string> FindDirectories(string folder, string searchPattern, SearchOption searchOption)
        {
            return FindDirectoriesOrFiles(folder, searchPattern, searchOption, searchForFolders: true, searchForFiles: false).Select(directoryInfo => directoryInfo.Path);
        }

        /// <summary>
        /// Returns an enumerable collection of file names in a specified path.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <returns>An enumerable list of the full names (including paths) for the files in the directory specified by path.</returns>
        public static IEnumerable<string> FindFiles(string folder)
        {
            return FindFiles(folder, "*", SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Returns an enumerable collection of file names that match a search pattern in a specified path.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <param name="searchPattern">The search string to match against the names of files in path. 
        /// This parameter can contain a combination of valid literal and wildcard characters 
        /// (because the value specified in path is not case-sensitive, it does not support regular expressions).
        /// </param>
        /// <returns>An enumerable list of the full names (including paths) for the files in the directory specified by path and that match the specified search pattern.</returns>
        public static IEnumerable<string> FindFiles(string folder, string searchPattern)
        {
            return FindFiles(folder, searchPattern, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Returns an enumerable collection of file names that match a search pattern in a specified path, and optionally searches subdirectories.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <param name="searchPattern">The search string to match against the names of files in path. 
        /// This parameter can contain a combination of valid literal and wildcard characters 
        /// (because the value specified in path is not case-sensitive, it does not support regular expressions).
        /// </param>
        /// <param name="searchOption">
        /// One of the SearchOption values that indicate whether the search operation should include only the current directory or should include all subdirectories.
        /// The default value is TopDirectoryOnly.
        /// </param>
        /// <returns>An enumerable list of the full names (including paths) for the files in the directory specified by path and that match the specified search pattern.</returns>
        public static IEnumerable<string> FindFiles(string folder, string searchPattern, SearchOption searchOption)
        {
            return FindDirectoriesOrFiles(folder, searchPattern, searchOption, searchForFolders: false, searchForFiles: true).Select(fileInfo => fileInfo.Path);
        }

        /// <summary>
        /// Returns an enumerable collection of directory names that matches a search pattern.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <returns>An enumerable list of LongDirectoryInfo that are the directory information of a directory that matches the specified search criteria.</returns>
        public static IEnumerable<LongDirectoryInfo> FindDirectoriesInfos(string folder)
        {
            return FindDirectoriesInfos(folder, "*", SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Returns an enumerable collection of directory names that matches a search pattern.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <param name="searchPattern">The search pattern to use to match directory names.</param>
        /// <returns>An enumerable list of LongDirectoryInfo that are the directory information of a directory that matches the specified search criteria.</returns>
        public static IEnumerable<LongDirectoryInfo> FindDirectoriesInfos(string folder, string searchPattern)
        {
            return FindDirectoriesInfos(folder, searchPattern, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Returns an enumerable collection of directory names that matches a search pattern.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <param name="searchPattern">The search pattern to use to match directory names.</param>
        /// <param name="searchOption">
        /// One of the SearchOption values that indicate whether the search operation should include only the current directory or should include all subdirectories.
        /// The default value is TopDirectoryOnly.
        /// </param>
        /// <returns>An enumerable list of LongDirectoryInfo that are the directory information of a directory that matches the specified search criteria.</returns>
        public static IEnumerable<LongDirectoryInfo> FindDirectoriesInfos(string folder, string searchPattern, SearchOption searchOption)
        {
            return FindDirectoriesOrFiles(folder, searchPattern, searchOption, searchForFolders: true, searchForFiles: false).Select(directoryInfo => new LongDirectoryInfo(directoryInfo.Path));
        }

        /// <summary>
        /// Returns an enumerable collection of file names in a specified path.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <returns>An enumerable list of LongFileInfo of the directory information of a directory that matches the specified search criteria.</returns>
        public static IEnumerable<LongFileInfo> FindFilesInfos(string folder)
        {
            return FindFilesInfos(folder, "*", SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Returns an enumerable collection of file names that match a search pattern in a specified path.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <param name="searchPattern">The search string to match against the names of files in path. 
        /// This parameter can contain a combination of valid literal and wildcard characters 
        /// (because the value specified in path is not case-sensitive, it does not support regular expressions).
        /// </param>
        /// <returns>An enumerable list of LongFileInfo of the directory information of a directory that matches the specified search criteria.</returns>
        public static IEnumerable<LongFileInfo> FindFilesInfos(string folder, string searchPattern)
        {
            return FindFilesInfos(folder, searchPattern, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Returns an enumerable collection of file names that match a search pattern in a specified path, and optionally searches subdirectories.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <param name="searchPattern">The search string to match against the names of files in path. 
        /// This parameter can contain a combination of valid literal and wildcard characters 
        /// (because the value specified in path is not case-sensitive, it does not support regular expressions).
        /// </param>
        /// <param name="searchOption">
        /// One of the SearchOption values that indicate whether the search operation should include only the current directory or should include all subdirectories.
        /// The default value is TopDirectoryOnly.
        /// </param>
        /// <returns>An enumerable list of LongFileInfo of the directory information of a directory that matches the specified search criteria.</returns>
        public static IEnumerable<LongFileInfo> FindFilesInfos(string folder, string searchPattern, SearchOption searchOption)
        {
            return FindDirectoriesOrFiles(folder, searchPattern, searchOption, searchForFolders: false, searchForFiles: true).Select(fileInfo => new LongFileInfo(fileInfo.Path));
        }

        /// <summary>
        /// Returns an enumerable collection of file and directory information that is immediately in a specific folder.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <returns>An enumerable list of file system entries for the immediate directory.</returns>
        public static IEnumerable<string> FindFileSystemEntries(string folder)
        {
            return FindFileSystemEntries(folder, "*", SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Returns an enumerable collection of file system entries in the specified directory and its subdirectories.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <param name="searchPattern">The search string to match against the names of a file system entries in path. 
        /// This parameter can contain a combination of valid literal and wildcard characters 
        /// (because the value specified in path is not case-sensitive, it does not support regular expressions).
        /// </param>
        /// <returns>An enumerable list of file system entries in the immediate directory that matches the specified search pattern.</returns>
        public static IEnumerable<string> FindFileSystemEntries(string folder, string searchPattern)
        {
            return FindFileSystemEntries(folder, searchPattern, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Returns an enumerable collection of file system entries in the specified directory and its subdirectories.
        /// </summary>
        /// <param name="folder">The directory to search for.</param>
        /// <param name="searchPattern">The search string to match against the names of a file system entries in path. 
        /// This parameter can contain a combination of valid literal and wildcard characters 
        /// (because the value specified in path is not case-sensitive, it does not support regular expressions).
        /// </param>
        /// <param name="searchOption">
        /// One of the SearchOption values that indicate whether the search operation should include only the current directory or should include all subdirectories.
        /// The default value is TopDirectoryOnly.
        /// </param>
        /// <returns>An enumerable list of file system entries in the immediate directory that matches the specified search pattern.</returns>
        public static IEnumerable<string> FindFileSystemEntries(string folder, string searchPattern, SearchOption searchOption)
        {
            return FindDirectoriesOrFiles(folder, searchPattern, searchOption, searchForFolders: true, searchForFiles: true).Select(fileSystemEntry => fileSystemEntry.Path);
        }

        /// <summary>
        /// Gets information about an individual file or directory.
        /// </summary>
        /// <param name="path">The path to the file or directory to get information for.</param>
        /// <returns>
        /// An WIN32_FIND_DATAW object that contains the file or directory description, the last time the file or directory
        /// was written to, the alternate name of the file or directory and more.
        /// </returns>
        public static Interop.WIN32_FIND_DATAW GetFileInformation(string path)
        {
            var handle = Interop.FindFirstFileW(GetLongWin32Path(path), out var findData);
            if (handle != INVALID_HANDLE_VALUE)
            {
                Interop.FindClose(handle);
            }

            return findData;
        }

        /// <summary>
        /// Gets the first free folder name based on the given path, "New folder" is the default choice.
        /// Otherwise, the folder name that is returned will look something like this: "New folder(2)".
        /// </summary>
        /// <param name="path">The path that is used to determine the first free folder name.</param>
        /// <returns>A collision free folder name.</returns>
        public static string GetFirstFreeNewFolder(string path)
        {
            var counter = 2;
            var name = default(string);

            while (true)
            {
                if (Directory.Exists(LongPath.Combine(path, "New folder")))
                {
                    name = $"New folder({counter++})";

                    if (Directory.Exists(LongPath.Combine(path, name)) == false)
                    {
                        return name;
                    }

                    continue;
                }

                return "New folder";
            }
        }

        /// <summary>
        /// Throws an Win32Exception exception if a function call failed, which has set an HR.
        /// </summary>
        /// <param name="acceptedErrorCodes">List of error codes that should be ignored, for example because the caller already handled them.</param>
        public static void ThrowExceptionForHR(params int[] acceptedErrorCodes)
        {
            ThrowExceptionForHR(null, acceptedErrorCodes);
        }

        /// <summary>
        /// Throws an Win32Exception exception if a function call failed, which has set an HR.
        /// </summary>
        /// <param name="exceptionMessage">Friendly error message which should be displayed in the exception.</param>
        /// <param name="acceptedErrorCodes">List of error codes that should be ignored.</param>
        public static void ThrowExceptionForHR(string exceptionMessage, params int[] acceptedErrorCodes)
        {
            var lastError = Marshal.GetLastWin32Error();
            if (lastError != Interop.ERROR_SUCCESS && acceptedErrorCodes.Contains(lastError) == false)
            {
                if (!string.IsNullOrWhiteSpace(exceptionMessage))
                {
                    throw new Win32Exception(lastError, string.Format(PathResources.MsgPathTooLongExtention, new Win32Exception(lastError).Message, exceptionMessage));
                }

                throw new Win32Exception(lastError);
            }
        }

        /// <summary>
        /// Returns the specified path string in long-path format if necessary.
        /// </summary>
        /// <param name="dir">The directory path that needs to be set to the right Win32 format.</param>
        /// <returns>The specified directory path, but with applied native win32 change requests.</returns>
        public static string GetLongWin32Path(string dir)
        {
            if (dir.IndexOf(@"\\?\", StringComparison.Ordinal) == 0)
            {
                return dir;
            }

            if (dir.IndexOf(@"\\", StringComparison.Ordinal) == 0)
            {
                return @"\\?\UNC\" + dir.Substring(2, dir.Length - 2);
            }

            return @"\\?\" + dir;
        }

        /// <summary>
        /// Returns the specified path string in Win32-path format if necessary.
        /// </summary>
        /// <param name="dir">The directory path that needs to be set to the right native win32 format.</param>
        /// <returns>The specified directory path, but with applied non-native win32 change requests.</returns>
        public static string GetNormalPath(string dir)
        {
            if (dir.IndexOf(@"\\?\UNC\", StringComparison.Ordinal) == 0)
            {
                return @"\\" + dir.Substring(8, dir.Length - 8);
            }

            if (dir.IndexOf(@"\\?\", StringComparison.Ordinal) == 0)
            {
                return dir.Substring(4, dir.Length - 4);
            }

            return dir;
        }

        /// <summary>
        /// Determines whether the given path refers to an existing file.
        /// </summary>
        /// <param name="path">File or directory path to test for existence.</param>
        /// <returns>true if path refers to an existing file; false if the path exists but refers to a directory or invalid file.</returns>
        public static bool IsFile(string path)
        {
            var findData = GetFileInformation(path);
            if (string.IsNullOrEmpty(findData.cFileName))
            {
                ThrowExceptionForHR(GetNormalPath(path));
            }

            return (findData.dwFileAttributes & Win32Consts.FILE_ATTRIBUTE_DIRECTORY) != Win32Consts.FILE_ATTRIBUTE_DIRECTORY;
        }

        /// <summary>
        /// Determines whether the given path refers to an existing folder.
        /// </summary>
        /// <param name="path">Folder path to test for existence.</param>
        /// <returns>true if path refers to an existing folder; false if the path exists but refers to a file or invalid folder.</returns>
        public static bool IsFolder(string path)
        {
            var findData = GetFileInformation(path);
            if (string.IsNullOrEmpty(findData.cFileName))
            {
                ThrowExceptionForHR(GetNormalPath(path));
            }

            return (findData.dwFileAttributes & Win32Consts.FILE_ATTRIBUTE_DIRECTORY) == Win32Consts.FILE_ATTRIBUTE_DIRECTORY;
        }

        /// <summary>
        /// Determines whether the given path refers to an existing file or directory.
        /// </summary>
        /// <param name="path">File or directory path to test for existence.</param>
        /// <returns>true if path refers to an existing file or directory; false if neither a file nor a directory exists with the specified name.</returns>
        public static bool PathExists(string path)
        {
            var handle = Interop.FindFirstFileW(GetLongWin32Path(path), out var findData);
            if (handle == INVALID_HANDLE_VALUE)
            {
                return false;
            }

            Interop.FindClose(handle);
            return true;
        }

        internal static Interop.FileDirectoryInfo ProcessDirectoryOrFile(string source, Interop.WIN32_FIND_DATAW structFindData, bool bfiles, bool bfolders)
        {
            if (!structFindData.cFileName.Equals(".") && !structFindData.cFileName.Equals(".."))
            {
                if (bfiles)
                {
                    var filePath = default(string);
                    if (source.Substring(source.Length - 1, 1).Equals(@"\"))
                    {
                        filePath = source + structFindData.cFileName;
                    }
                    else
                    {
                        filePath = source + @"\" + structFindData.cFileName;
                    }

                    if ((structFindData.dwFileAttributes & Win32Consts.FILE_ATTRIBUTE_DIRECTORY) != Win32Consts.FILE_ATTRIBUTE_DIRECTORY)
                    {
                        return new Interop.FileDirectoryInfo
                        {
                            IsFolder = false,
                            FindData = structFindData,
                            IsFile = true,
                            Path = GetNormalPath(filePath),
                        };
                    }
                }

                if (bfolders)
                {
                    var folderPath = default(string);
                    if (source.Substring(source.Length - 1, 1).Equals(@"\"))
                    {
                        folderPath = source + structFindData.cFileName;
                    }
                    else
                    {
                        folderPath = source + @"\" + structFindData.cFileName;
                    }

                    if ((structFindData.dwFileAttributes & Win32Consts.FILE_ATTRIBUTE_DIRECTORY) == Win32Consts.FILE_ATTRIBUTE_DIRECTORY)
                    {
                        return new Interop.FileDirectoryInfo
                        {
                            IsFolder = true,
                            FindData = structFindData,
                            IsFile = false,
                            Path = GetNormalPath(folderPath),
                        };
                    }
                }
            }

            return new Interop.FileDirectoryInfo();
        }


        public static string ReadFile(string path)
        {
            using (var handle = Interop.CreateFile(
                GetLongWin32Path(path),
                Interop.GENERIC_READ,
                Interop.FILE_SHARE_READ,
                IntPtr.Zero,
                Interop.OPEN_EXISTING,
                0,
                IntPtr.Zero))
            {
                if (handle.IsInvalid == false)
                {
                    var bufferSize = Interop.GetFileSize(handle, IntPtr.Zero);
                    var buffer = new byte[bufferSize];

                    var success = Interop.ReadFile(handle, buffer, bufferSize, out var bytesRead, IntPtr.Zero);
                    handle.Close();
                    handle.Dispose();

                    return Convert.ToBase64String(buffer);
                }

                LongHelper.ThrowExceptionForHR($"{PathResources.MsgErrorCouldNotReadFile}{GetNormalPath(path)}");
            }

            return null;
        }

        /// <summary>
        /// Sets the attributes of a specified file or directory.
        /// </summary>
        /// <param name="path">The path to the file or directory.</param>
        /// <param name="attributes">The file attributes to be set.</param>
        /// <returns>true if the file attributes were successfully set; otherwise, false.</returns>
        public static bool SetFileAttributes(string path, uint attributes)
        {
            var success = Interop.SetFileAttributes(GetLongWin32Path(path), attributes);
            if (!success)
            {
                ThrowExceptionForHR(GetNormalPath(path));
            }

            return success;
        }

        public static bool SetFileTime(string path, DateTime creationtimeUtc, DateTime accesstimeUtc, DateTime writetimeUtc)
        {
            using (var handle =
                Interop.CreateFile(GetLongWin32Path(path), Interop.GENERIC_WRITE, Interop.FILE_SHARE_READ, IntPtr.Zero, Interop.OPEN_EXISTING, Win32Consts.FILE_WRITE_ATTRIBUTES | Interop.FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero))
            {
                if (!handle.IsInvalid)
                {
                    var creationTimeFileTime = new Interop.FILETIME();
                    if (!creationtimeUtc.Equals(DateTime.MinValue))
                    {
                        creationTimeFileTime = ConvertDateTimeToFileTime(creationtimeUtc);
                    }

                    var lastAccessTimeFileTime = new Interop.FILETIME();
                    if (!accesstimeUtc.Equals(DateTime.MinValue))
                    {
                        lastAccessTimeFileTime = ConvertDateTimeToFileTime(accesstimeUtc);
                    }

                    var lastWriteTimeFileTime = new Interop.FILETIME();
                    if (!writetimeUtc.Equals(DateTime.MinValue))
                    {
                        lastWriteTimeFileTime = ConvertDateTimeToFileTime(writetimeUtc);
                    }

                    var success = Interop.SetFileTime(handle, ref creationTimeFileTime, ref lastAccessTimeFileTime, ref lastWriteTimeFileTime);

                    handle.Close();
                    handle.Dispose();

                    if (!success)
                    {
                        ThrowExceptionForHR(LongPath.GetNormalPath(path));
                    }

                    return success;
                }

                ThrowExceptionForHR(LongPath.GetNormalPath(path));
            }

            return false;
        }

        /// <summary>
        /// Converts the specified path to its long form.
        /// </summary>
        /// <param name="shortName">A string that contains the name to convert.</param>
        /// <returns>Returns a reference to a string that contains the long form of the specified path.</returns>
        public static string ToLongPathName(string shortName)
        {
            if (shortName == null)
            {
                throw new ArgumentNullException(PathResources.MsgExceptionPathNotSupported);
            }

            if (shortName.Contains("~") == false)
            {
                return shortName;
            }

            var buffer = new StringBuilder(32767);
            var capacity = (uint)buffer.Capacity;

            if (Interop.GetLongPathName(shortName, buffer, capacity) == 0)
            {
                ThrowExceptionForHR(shortName);
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Converts the specified path to its short form.
        /// </summary>
        /// <param name="longName">A string that contains the name to convert.</param>
        /// <returns>Returns a reference to a string that contains the short path form of the specified path.</returns>
        public static string ToShortPathName(string longName)
        {
            if (longName == null)
            {
                throw new ArgumentNullException(PathResources.MsgExceptionPathNotSupported);
            }

            var buffer = new StringBuilder(256);
            var capacity = buffer.Capacity;
            uint length;

            while ((length = Interop.GetShortPathName(longName, buffer, (uint)capacity)) > capacity)
            {
                capacity = (int)length;
                buffer.EnsureCapacity(capacity);
            }

            if (length == 0)
            {
                ThrowExceptionForHR(longName);
            }

            return buffer.ToString();
        }
        private static class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern uint GetFullPathName(string lpFileName, uint nBufferLength, [Out] StringBuilder lpBuffer, IntPtr lpFilePart);
        }

        public static string GetFullPath(string path)
        {
            var longPath = GetLongWin32Path(path);

            var length = longPath.Length + 1;
            var capacity = (uint)length;

            while (true)
            {
                var currentDirectory = new StringBuilder((int)capacity);

                var result = NativeMethods.GetFullPathName(longPath, capacity, currentDirectory, IntPtr.Zero);
                if (result <= capacity)
                {
                    if (result > 0)
                    {
                        return GetNormalPath(currentDirectory.ToString());
                    }

                    return path;
                }

                capacity = result;
            }
        }

        internal class FileSystemEnumerator : IDisposable, IEnumerable<Interop.FileDirectoryInfo>
        {
            private readonly string _folder;
            private readonly string _searchPattern;
            private readonly bool _searchForFolders;
            private readonly bool _searchForFiles;
            private volatile IntPtr _hFindFile;

            public FileSystemEnumerator(string folder, string searchPattern, bool searchForFolders, bool searchForFiles)
            {
                _folder = GetLongWin32Path(folder);
                _searchPattern = searchPattern;
                _searchForFolders = searchForFolders;
                _searchForFiles = searchForFiles;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public IEnumerator<Interop.FileDirectoryInfo> GetEnumerator()
            {
                var path = _folder;
                if (_folder.Substring(_folder.Length - 1, 1).Equals(@"\"))
                {
                    path += _searchPattern;
                }
                else
                {
                    path += @"\" + _searchPattern;
                }

                Interop.WIN32_FIND_DATAW findData;
                _hFindFile = Interop.FindFirstFileW(path, out findData);
                if (_hFindFile == INVALID_HANDLE_VALUE)
                {
                    if (Marshal.GetLastWin32Error() != Interop.ERROR_FILE_NOT_FOUND)
                    {
                        ThrowExceptionForHR(GetNormalPath(path));
                    }

                    CloseFind();
                    yield break;
                }

                var fileDirectory = ProcessDirectoryOrFile(_folder, findData, _searchForFiles, _searchForFolders);
                if (fileDirectory.Path != null)
                {
                    yield return fileDirectory;
                }

                while (Interop.FindNextFileW(_hFindFile, out findData))
                {
                    fileDirectory = ProcessDirectoryOrFile(_folder, findData, _searchForFiles, _searchForFolders);
                    if (fileDirectory.Path != null)
                    {
                        yield return fileDirectory;
                    }
                }

                CloseFind();
            }

            private void CloseFind()
            {
                if (_hFindFile != IntPtr.Zero)
                {
                    lock (this)
                    {
                        if (_hFindFile != IntPtr.Zero)
                        {
                            Interop.FindClose(_hFindFile);
                            _hFindFile = IntPtr.Zero;
                        }
                    }
                }
            }

            ~FileSystemEnumerator()
            {
                Dispose();
            }

            public void Dispose()
            {
                CloseFind();
                GC.SuppressFinalize(this);
            }
        }
    }
}
