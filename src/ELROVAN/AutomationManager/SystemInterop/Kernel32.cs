using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using ELROVAN.AutomationManager.Common.OperatingSystem;

namespace ELROVAN.AutomationManager.SystemInterop
{
    /// <summary>
    /// kernel32 declarations and the small wrappers around them.
    /// </summary>
    public static class Kernel32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", EntryPoint = "GetVersionExW", CharSet = CharSet.Unicode)]
        private static extern int NativeGetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        [DllImport("ntdll.dll")]
        private static extern int RtlGetVersion(ref OSVERSIONINFOEX osVersionInfo);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GlobalMemoryStatusEx(out MEMORYSTATUSEX lpBuffer);

        [DllImport("kernel32.dll", EntryPoint = "GetDiskFreeSpaceExW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetDiskFreeSpaceEx(string lpDirectoryName, out long lpFreeBytesAvailable, out long lpTotalNumberOfBytes, out long lpTotalNumberOfFreeBytes);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetFileTime(IntPtr hFile, ref FileTime lpCreationTime, ref FileTime lpLastAccessTime, ref FileTime lpLastWriteTime);

        [DllImport("kernel32.dll", EntryPoint = "OpenEventW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern SafeWaitHandle OpenEvent(int dwDesiredAccess, bool bInheritHandle, string lpName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandleW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWow64Process(SafeWaitHandle hProcess, [MarshalAs(UnmanagedType.Bool)] out bool wow64Process);

        /// <summary>
        /// Fills the version information; returns non-zero on success and 0 where the call is not available (e.g. not Windows).
        /// RtlGetVersion is asked first: GetVersionEx reports 6.2 to applications without a compatibility manifest.
        /// </summary>
        public static int GetVersionEx(ref OSVERSIONINFOEX osVersionInfo)
        {
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            try
            {
                if (RtlGetVersion(ref osVersionInfo) == 0)
                {
                    return 1;
                }

                return NativeGetVersionEx(ref osVersionInfo);
            }
            catch (DllNotFoundException)
            {
                return 0;
            }
            catch (EntryPointNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the filled version information (all zero where not available).
        /// </summary>
        public static OSVERSIONINFOEX GetOSVersionInfoEx()
        {
            var osVersionInfo = new OSVERSIONINFOEX();
            GetVersionEx(ref osVersionInfo);
            return osVersionInfo;
        }

        /// <summary>
        /// Same as <see cref="GetOSVersionInfoEx"/>.
        /// </summary>
        public static OSVERSIONINFOEX GetOSVersionInfo()
        {
            return GetOSVersionInfoEx();
        }

        /// <summary>
        /// Gets a tick count in milliseconds from the system's monotonic high-resolution timer (does not wrap; portable).
        /// </summary>
        public static ulong GetCurrentTickCount()
        {
            return (ulong)(Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000.0));
        }
    }

    /// <summary>
    /// Win32 FILETIME: 100-nanosecond intervals since 1601-01-01 (UTC), split in two halves.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FileTime
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }
}
