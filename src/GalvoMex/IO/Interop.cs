/*
 * Declares the Win32 calls from kernel32, advapi32 and shlwapi, with the constants, structures and
 * message formats used around them. Every import sets SetLastError, so after a failing return the
 * error code can be read with Marshal.GetLastWin32Error. FILETIME and SYSTEMTIME carry times
 * between the native calls and DateTime, and a search handle from FindFirstFileW has to be closed
 * with FindClose.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace GalvoMex.IO
{
    /// <summary>
    /// Win32 declarations of the file and long-path operations.
    /// </summary>
    internal static class Interop
    {
        /// <summary>
        /// Win32 error codes: 0 means the last call succeeded and 2 that the named file was not
        /// found.
        /// </summary>
        internal const int ERROR_SUCCESS = 0;
        internal const int ERROR_FILE_NOT_FOUND = 2;

        /// <summary>
        /// Values passed to CreateFile; the backup-semantics flag is what lets CreateFile open a
        /// handle to a directory.
        /// </summary>
        internal const uint GENERIC_READ = 0x80000000;
        internal const uint GENERIC_WRITE = 0x40000000;
        internal const uint FILE_SHARE_READ = 0x00000001;
        internal const uint OPEN_EXISTING = 3;
        internal const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

        internal static class FileAttributes
        {
            internal const uint Normal = 0x00000080;
        }

        /// <summary>
        /// Sequential layout keeps the native field order; the two halves form one 64-bit count of
        /// 100-nanosecond intervals since 1601 UTC.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct FILETIME
        {
            public uint dwLowDateTime;
            public uint dwHighDateTime;
        }

        /// <summary>
        /// Calendar form of a time; the eight ushort fields must keep this order to match the
        /// native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;

            /// <summary>
            /// Copies the calendar fields only, so the Kind of dateTime is dropped and the fields
            /// stay in whatever zone dateTime was in. Anything below a millisecond is truncated:
            /// 10:15:30.1239 becomes wMilliseconds 123.
            /// </summary>
            public SYSTEMTIME(DateTime dateTime)
            {
                wYear = (ushort)dateTime.Year;
                wMonth = (ushort)dateTime.Month;
                wDayOfWeek = (ushort)dateTime.DayOfWeek;
                wDay = (ushort)dateTime.Day;
                wHour = (ushort)dateTime.Hour;
                wMinute = (ushort)dateTime.Minute;
                wSecond = (ushort)dateTime.Second;
                wMilliseconds = (ushort)dateTime.Millisecond;
            }

            /// <summary>
            /// Rebuilds a DateTime with the Kind the caller names, because the structure records
            /// none. wDayOfWeek is ignored, and out-of-range fields such as month 0 make the
            /// constructor throw ArgumentOutOfRangeException.
            /// </summary>
            public DateTime ToDateTime(DateTimeKind kind)
            {
                return new DateTime(wYear, wMonth, wDay, wHour, wMinute, wSecond, wMilliseconds, kind);
            }
        }

        /// <summary>
        /// Unicode layout of the native find record; cFileName holds up to MAX_PATH characters and
        /// cAlternateFileName the short 8.3 name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct WIN32_FIND_DATAW
        {
            public uint dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            /// <summary>
            /// High and low 32-bit halves of the file size, which is high times 2^32 plus low. So
            /// high 1 and low 5 mean 4294967301 bytes.
            /// </summary>
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        /// <summary>
        /// A file or folder found by <see cref="LongHelper.FindDirectoriesOrFiles"/>; Path is null for entries that were skipped.
        /// </summary>
        internal struct FileDirectoryInfo
        {
            public bool IsFile;
            public bool IsFolder;
            public string Path;
            /// <summary>
            /// Raw find record of the entry, kept so callers can test its attribute bits, such as
            /// the reparse-point bit, without another lookup.
            /// </summary>
            public WIN32_FIND_DATAW FindData;
        }

        /// <summary>
        /// Returns a SafeFileHandle, so the handle is closed when the wrapper is disposed or
        /// finalized; an invalid handle signals failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern uint SetFilePointer(SafeFileHandle hFile, int lDistanceToMove, IntPtr lpDistanceToMoveHigh, uint dwMoveMethod);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern uint GetFileSize(SafeFileHandle hFile, IntPtr lpFileSizeHigh);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool ReadFile(SafeFileHandle hFile, [Out] byte[] lpBuffer, uint nNumberOfBytesToRead, out uint lpNumberOfBytesRead, IntPtr lpOverlapped);

        /// <summary>
        /// Needs a handle opened with FILE_WRITE_ATTRIBUTES access.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetFileTime(SafeFileHandle hFile, ref FILETIME lpCreationTime, ref FILETIME lpLastAccessTime, ref FILETIME lpLastWriteTime);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool FileTimeToSystemTime(ref FILETIME lpFileTime, out SYSTEMTIME lpSystemTime);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SystemTimeToFileTime(ref SYSTEMTIME lpSystemTime, out FILETIME lpFileTime);

        /// <summary>
        /// Returns a raw IntPtr rather than a SafeHandle, so it must be released with FindClose; an
        /// invalid handle value means no match or an error.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr FindFirstFileW(string lpFileName, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool FindNextFileW(IntPtr hFindFile, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool FindClose(IntPtr hFindFile);

        /// <summary>
        /// bFailIfExists is the negation of an overwrite flag: true makes the copy fail when the
        /// destination exists.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CopyFile(string lpExistingFileName, string lpNewFileName, bool bFailIfExists);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool MoveFile(string lpExistingFileName, string lpNewFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool DeleteFile(string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CreateDirectory(string lpPathName, IntPtr lpSecurityAttributes);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool RemoveDirectory(string lpPathName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetFileAttributes(string lpFileName, uint dwFileAttributes);

        /// <summary>
        /// Both path conversions write into the StringBuilder and return the length written, or the
        /// needed buffer length when cchBuffer is too small, or 0 on error.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint GetLongPathName(string lpszShortPath, StringBuilder lpszLongPath, uint cchBuffer);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, uint cchBuffer);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool EncryptFile(string lpFileName);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool DecryptFile(string lpFileName, uint dwReserved);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool PathFindOnPath([In, Out] StringBuilder pszFile, [In] string[] ppszOtherDirs);
    }

    /// <summary>
    /// Win32 constants used beside <see cref="Interop"/>.
    /// </summary>
    internal static class Win32Consts
    {
        internal const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        internal const uint FILE_WRITE_ATTRIBUTES = 0x00000100;
        internal const uint FILE_END = 2;
    }

    internal static class NativeConstants
    {
        internal const int MAX_PATH = 260;
    }

    internal static class PathResources
    {
        /// <summary>
        /// In FileNotFound, {0} takes the path; MsgPathTooLongExtention takes a message in {0} and
        /// the path in {1}.
        /// </summary>
        internal const string FileNotFound = "Could not find file '{0}'.";
        internal const string MsgPathTooLongExtention = "{0} Path: {1}";
        internal const string MsgErrorCouldNotReadFile = "Could not read file: ";
        internal const string MsgExceptionPathNotSupported = "The path is not supported.";
    }
}
