/*
 * Wraps Win32 queries about the host machine and the current process in static methods, most of
 * which just forward to the Kernel32, Netapi32 and Wtsapi32 helpers. Processor architecture is
 * read directly through P/Invoke into SYSTEM_INFO. OS version data is fetched once under a lock
 * and cached, and the product type and Terminal Services flag are both derived from that cached
 * copy. The WoW64 flag is also computed on first read and then reused, so callers need no setup
 * call before using any member.
 */
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace ELROVAN.AutomationManager.SystemInterop
{
    public static class Win32Interop
    {
        public const int SM_SERVER2 = 89;
        public const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
        public const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
        public const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;
        public const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 65535;
        /// <summary>
        /// Guards the one-time fill of _OsVersion and _versionInitialized so two threads cannot
        /// both fetch and write them.
        /// </summary>
        private static object _lock = new object();
        private static bool _versionInitialized;
        private static Common.OperatingSystem.OSVERSIONINFOEX _OsVersion;
        private const int VER_SUITE_TERMINAL = 16;
        /// <summary>
        /// Null until IsWoW64Process first runs. That getter takes no lock, so concurrent first
        /// reads may each compute and store the value.
        /// </summary>
        private static bool? _IsWoW64Process;

        [DllImport("kernel32.dll", EntryPoint = "GetSystemInfo")]
        internal static extern void GetSystemInfo(ref Win32Interop.SYSTEM_INFO lpSystemInfo);

        [DllImport("kernel32.dll", EntryPoint = "GetNativeSystemInfo")]
        internal static extern void GetNativeSystemInfo(ref Win32Interop.SYSTEM_INFO lpSystemInfo);

        [DllImport("user32", EntryPoint = "GetSystemMetrics")]
        internal static extern int GetSystemMetrics(int index);

        public static int GetSystemMetric(int index)
        {
            return Win32Interop.GetSystemMetrics(index);
        }

        public static ushort GetProcessorArchitecture()
        {
            Win32Interop.SYSTEM_INFO lpSystemInfo = new Win32Interop.SYSTEM_INFO();
            // GetNativeSystemInfo is used from version 5.1 on and reports the real architecture
            // even inside WoW64. For example, 6.1 passes through Major > 5, while 5.0 fails both
            // tests and falls back to GetSystemInfo.
            if (Environment.OSVersion.Version.Major > 5 || Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1)
                Win32Interop.GetNativeSystemInfo(ref lpSystemInfo);
            else
                Win32Interop.GetSystemInfo(ref lpSystemInfo);
            // Compare this with the PROCESSOR_ARCHITECTURE_* constants above, for example 9 for
            // AMD64 or 65535 for unknown.
            return lpSystemInfo.wProcessorArchitecture;
        }

        public static string GetMachineNetBiosDomain()
        {
            return Netapi32.GetMachineNetBiosDomain();
        }

        private static Common.OperatingSystem.OSVERSIONINFOEX OSVersion
        {
            get
            {
                lock (Win32Interop._lock)
                {
                    // The flag is set only after the struct is stored. If GetOSVersionInfoEx
                    // throws, the flag stays false and the next read retries.
                    if (!Win32Interop._versionInitialized)
                    {
                        Win32Interop._OsVersion = Kernel32.GetOSVersionInfoEx();
                        Win32Interop._versionInitialized = true;
                    }
                    return Win32Interop._OsVersion;
                }
            }
        }

        public static Win32Interop.ProductType GetProductType()
        {
            // The raw wProductType is cast without checking, so a value outside 0 to 3 becomes an
            // unnamed ProductType.
            return (Win32Interop.ProductType)Win32Interop.OSVersion.wProductType;
        }

        public static bool GetTerminalServicesEnabled()
        {
            // Tests bit 16 of the suite mask. For example, a mask of 0x110 gives 0x110 & 16 = 16,
            // so the result is true.
            return (Win32Interop.OSVersion.wSuiteMask & VER_SUITE_TERMINAL) == VER_SUITE_TERMINAL;
        }

        /// <summary>
        /// Flags are passed through as a plain int, so combined EventAccessRight values reach the
        /// native call unchanged.
        /// </summary>
        public static SafeWaitHandle OpenEvent(Win32Interop.EventAccessRight desiredAccess, bool inheritHandle, string name)
        {
            return Kernel32.OpenEvent((int)desiredAccess, inheritHandle, name);
        }

        public static string GetWTSListenerName()
        {
            return Wtsapi32.GetWinStationName();
        }

        public static bool GetWTSConnectionState()
        {
            return Wtsapi32.GetWTSConnectionState();
        }

        public static string GetWTSClientName()
        {
            return Wtsapi32.GetClientName();
        }

        public static string GetLastConsoleUserName()
        {
            return Wtsapi32.GetLastConsoleUserName();
        }

        public static IPAddress GetClientAddress()
        {
            return Wtsapi32.GetClientAddress();
        }

        public static bool IsWoW64Process
        {
            get
            {
                if (!Win32Interop._IsWoW64Process.HasValue)
                {
                    bool flag = false;
                    // Looks up the export first, so on a kernel32 without IsWow64Process the flag
                    // stays false instead of the call failing.
                    if (Kernel32.GetProcAddress(Kernel32.GetModuleHandle("kernel32.dll"), "IsWow64Process") != IntPtr.Zero)
                    {
                        // ownsHandle is false, so the wrapper never closes the current process
                        // handle. Only the out value is used.
                        Kernel32.IsWow64Process(new SafeWaitHandle(Process.GetCurrentProcess().Handle, false), out flag);
                    }
                    Win32Interop._IsWoW64Process = new bool?(flag);
                }
                return Win32Interop._IsWoW64Process.Value;
            }
        }

        /// <summary>
        /// Filled by reference from native code, so field order must match the native SYSTEM_INFO.
        /// The IntPtr and UIntPtr fields make its size depend on pointer width.
        /// </summary>
        internal struct SYSTEM_INFO
        {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        }

        public enum ProductType
        {
            VER_UNKNOWN = 0,
            VER_NT_WORKSTATION = 1,
            VER_NT_DOMAIN_CONTROLLER = 2,
            VER_NT_SERVER = 3,
        }

        public enum WTSProtocol
        {
            Unknown = -1, // 0xFFFFFFFF
            Console = 0,
            ICA = 1,
            RDP = 2,
        }

        [Flags]
        public enum StandardAccessRight
        {
            DELETE = 65536, // 0x00010000
            READ_CONTROL = 131072, // 0x00020000
            SYNCHRONIZE = 1048576, // 0x00100000
            WRITE_DAC = 262144, // 0x00040000
            WRITE_OWNER = 524288, // 0x00080000
        }

        [Flags]
        public enum EventAccessRight
        {
            EVENT_MODIFY_STATE = 2,
            /// <summary>
            /// This is all five StandardAccessRight bits (0x1F0000) plus 0x3, which includes the
            /// EVENT_MODIFY_STATE bit.
            /// </summary>
            EVENT_ALL_ACCESS = 2031619, // 0x001F0003
        }
    }
}
