/*
 * Gathers facts about the local machine and its user for the automation agent: computer and domain
 * names, group membership, OS product type and version, OS and .NET release details, folder sizes,
 * free disk space and file time stamps. Each public method is an independent static call into
 * Win32 wrappers, WMI, the registry or the .NET environment, so no call order is required and no
 * mutable state is shared. The private VER_* constants decode the product type and suite mask
 * returned by the version query. Most failures are absorbed and turned into neutral results such
 * as 0, an empty string or an unknown value rather than passed to the caller.
 */
namespace ELROVAN.AutomationManager.Common.OperatingSystem
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Management;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Threading.Tasks;
    using Core;
    using Entities.Components;
    using Inventory;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using ELROVAN.AutomationManager.Enums;
    using SystemInterop;

    public static partial class OSManager
    {
        #region Constants

        /// <summary>
        /// The vertype nt workstation
        /// </summary>
        private const int VER_NT_WORKSTATION = 0x0000001;

        /// <summary>
        /// The vertype nt domain controller
        /// </summary>
        private const int VER_NT_DOMAIN_CONTROLLER = 0x0000002;

        /// <summary>
        /// The vertype nt server
        /// </summary>
        private const int VER_NT_SERVER = 0x0000003;

        /// <summary>
        /// The versuite terminal
        /// </summary>
        private const int VER_SUITE_TERMINAL = 0x00000010;

        /// <summary>
        /// The versuite embeddednt
        /// </summary>
        private const int VER_SUITE_EMBEDDEDNT = 0x00000040;

        /// <summary>
        /// The versuite singleusersession
        /// </summary>
        private const int VER_SUITE_SINGLEUSERTS = 0x00000100;

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the name of the computer.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetComputerName()
        {
            // Uses the NetBIOS name held by the runtime, so no interop call is made here.
            return Environment.MachineName;
        }

        /// <summary>
        /// Gets the machine info.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public static int GetMachineInfo()
        {
            // Passes the wrapper's integer result through unchanged; its meaning is defined by
            // Netapi32, not here.
            return Netapi32.GetMachineInfo();
        }

        /// <summary>
        /// Gets the type of the machine.
        /// </summary>
        /// <returns>ELROVAN.AutomationManager.Enums.SystemType.</returns>
        public static SystemType GetMachineType()
        {
            // Builds the extended version structure that GetVersionEx fills in below; its fields
            // are only read once that call reports success.
            var osVersion = Kernel32.GetOSVersionInfoEx();

            // A non-zero return means the structure was filled. On failure every check below is
            // skipped and Unknown is returned.
            if (Kernel32.GetVersionEx(ref osVersion) != 0)
            {
                // Workstation is tested first, so a workstation product type wins even when
                // terminal suite bits are set.
                if (OSManager.VER_NT_WORKSTATION == osVersion.wProductType)
                    return SystemType.Workstation;

                // The terminal bit alone does not mean a terminal server. The single-user bit must
                // also be clear, so a mask of 0x0010 gives TerminalServer while 0x0110 falls
                // through to the product-type checks.
                if ((osVersion.wSuiteMask & OSManager.VER_SUITE_TERMINAL) != 0)
                {
                    if ((osVersion.wSuiteMask & OSManager.VER_SUITE_SINGLEUSERTS) == 0)
                        return SystemType.TerminalServer;
                }

                // A server product type maps to Server. For example, type 3 with suite mask 0x0110
                // skips the terminal branch and returns here.
                if (OSManager.VER_NT_SERVER == osVersion.wProductType)
                    return SystemType.Server;

                // Domain controllers are reported as Server as well, so callers cannot tell the
                // two apart from this result.
                if (OSManager.VER_NT_DOMAIN_CONTROLLER == osVersion.wProductType)
                    return SystemType.Server;

                // This is an exact equality test, not a bit test, so it matches only when the
                // embedded bit (0x40) is the sole suite bit set. Any other combination falls
                // through to Unknown.
                if (osVersion.wSuiteMask == OSManager.VER_SUITE_EMBEDDEDNT)
                {
                    return SystemType.OEMCranberrySmartClient;
                }
            }

            return SystemType.Unknown;
        }

        /// <summary>
        /// Detects the os information.
        /// </summary>
        /// <returns>OSInfo.</returns>
        public static OSInfo DetectOSInfo()
        {
            // Holds the parsed language code. OSInfo.Language is assigned only when parsing
            // succeeds.
            var language = 0;

            var osInfo = new OSInfo();

            // Any failure, whether in the WMI query, a property read or the .NET lookup, is
            // swallowed. The caller then receives whatever fields were filled before the error.
            try
            {
                var searcher = new ManagementObjectSearcher(ConfigConstants.OperatingSystemQuery);
                var collection = searcher.Get();

                // Every returned instance overwrites the same fields, so if the query yields
                // several objects the last one wins.
                foreach (ManagementObject collectionItem in collection)
                {
                    // GetValue turns missing WMI properties into empty strings, so these
                    // assignments never store null.
                    osInfo.OSName = GetValue(collectionItem[ConfigConstants.OSName]);
                    osInfo.Version = GetValue(collectionItem[ConfigConstants.OSVersion]);
                    osInfo.Build = GetValue(collectionItem[ConfigConstants.BuildNumber]);
                    osInfo.ServicePack = GetValue(collectionItem[ConfigConstants.ServicePackMajorVersion]);
                    osInfo.Type = GetValue(collectionItem[ConfigConstants.Caption]);
                    osInfo.RegisteredUser = GetValue(collectionItem[ConfigConstants.RegisteredUser]);
                    osInfo.RegisteredOrganisation = GetValue(collectionItem[ConfigConstants.Organization]);
                    osInfo.Serial = GetValue(collectionItem[ConfigConstants.SerialNumber]);

                    // The language code arrives as text from WMI. A blank or non-numeric value
                    // leaves Language at its default.
                    if (int.TryParse(GetValue(collectionItem[ConfigConstants.Language]), out language))
                        osInfo.Language = language;
                }

                // This runs only when the WMI part completes without throwing, because it sits in
                // the same try block.
                osInfo.DotNetReleaseNumber = GetDotNetFrameworkVersion();
            }
            catch (Exception)
            {
            }


            return osInfo;
        }

        /// <summary>
        /// Gets the folder size.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="includeSubDirs">if set to <c>true</c> [include sub dirs].</param>
        /// <returns>System.Int32.</returns>
        public static int GetFolderSize(string path, bool includeSubDirs = true)
        {
            // Converts bytes to kilobytes and rounds with Math.Round's default to-even rule. For
            // example, 1536 bytes is 1.5 and becomes 2, while 2560 bytes is 2.5 and also becomes
            // 2.
            return (int)Math.Round(GetFolderSizeInBytes(path, includeSubDirs) / 1024d, 0);
        }

        /// <summary>
        /// Gets the size of the folder in bytes.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="includeSubDirs">if set to <c>true</c> [include sub dirs].</param>
        /// <returns>System.Int64.</returns>
        public static long GetFolderSizeInBytes(string path, bool includeSubDirs = true)
        {
            // The total is reset to 0 in the catch, so any failure at this level reports an empty
            // folder.
            long size = 0;

            try
            {
                // Only files directly in this folder are listed. Subfolders are handled further
                // down when includeSubDirs is true.
                var filesToClear = Directory.GetFiles(path);

                long filessize = 0;

                // Each worker keeps its own running subtotal, seeded with 0L. The localFinally
                // delegate merges each subtotal into filessize with Interlocked.Add, so the shared
                // counter is written only once per worker.
                Parallel.For(0, filesToClear.Length, () => 0L,
                    (i, loop, subtotal) =>
                    {
                        // Files that vanished since listing, and reparse points such as symbolic
                        // links, are skipped. This keeps linked content from being counted.
                        if (FileOperations.FileExists(filesToClear[i]) &&
                            (File.GetAttributes(filesToClear[i]) & FileAttributes.ReparsePoint) !=
                            FileAttributes.ReparsePoint)
                        {
                            subtotal += new FileInfo(filesToClear[i]).Length;

                            return subtotal;
                        }

                        return subtotal;
                    },
                    y => { Interlocked.Add(ref filessize, y); });

                // Parallel.For returns only after every localFinally has run, so filessize is
                // complete when it is read here.
                size = filessize;

                if (includeSubDirs)
                {
                    // Recurses into each subfolder in parallel, using the same subtotal-and-merge
                    // scheme as the file loop.
                    var subDirectoriesToClear = Directory.GetDirectories(path);

                    long foldersize = 0;

                    Parallel.For(0, subDirectoriesToClear.Length, () => 0L,
                        (i, loop, subtotal) =>
                        {
                            // Skipping reparse-point folders keeps junctions from leading the
                            // recursion into cycles or into trees counted elsewhere.
                            if (FolderOperations.FolderExists(subDirectoriesToClear[i]) &&
                                (File.GetAttributes(subDirectoriesToClear[i]) & FileAttributes.ReparsePoint) !=
                                FileAttributes.ReparsePoint)
                            {
                                // The recursive call uses the default includeSubDirs of true, so
                                // nested levels are always fully walked. A failure inside one
                                // subtree is caught by that call and counts as 0, so sibling
                                // folders still contribute.
                                subtotal += GetFolderSizeInBytes(subDirectoriesToClear[i]);

                                return subtotal;
                            }

                            return subtotal;
                        },
                        x => { Interlocked.Add(ref foldersize, x); });

                    size += foldersize;
                }
            }
            catch (Exception e)
            {
                // Exceptions at this level, including errors from the listing calls or the
                // parallel loops, are reported and reduce the whole result to 0.
                ExceptionHandler.HandleException(e);

                size = 0;
            }

            return size;
        }

        /// <summary>
        /// Gets the free disk space.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>System.Int64.</returns>
        public static long GetFreeDiskSpace(string path)
        {
            // Receives the first size value from the wrapper. It is used only when the call
            // reports success.
            long totalCap = default;

            long tempUserCap = 0;

            // A missing directory skips the query and returns 0.
            if (Directory.Exists(path))
            {
                // The wrapper's return value serves as the success flag. A zero result is returned
                // as-is.
                tempUserCap = Kernel32.GetDiskFreeSpaceEx(path, out totalCap, out _, out _);

                if (tempUserCap != 0)
                {
                    // Converts bytes to whole mebibytes by integer division. For example,
                    // 5,368,709,120 bytes gives 5120.
                    tempUserCap = totalCap / (1024 * 1024);
                }
            }

            return tempUserCap;
        }

        /// <summary>
        /// Gets the user domain name.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetUserDomainName()
        {
            // Delegates to the Netapi32 wrapper; no fallback is applied if it returns nothing.
            return Netapi32.GetLogonDomain();
        }

        /// <summary>
        /// Gets the name of the windows user.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetWindowsUserName()
        {
            // The system account is returned bare, without a domain prefix. Only the current name
            // is lowercased for the comparison, so it matches only if the constant is itself
            // lowercase.
            var userName = Environment.UserName;

            if (userName.ToLower().Equals(ConfigConstants.SystemUserName))
            {
                return userName;
            }

            var userDomain = Environment.UserDomainName;

            // Falls back from the user's domain to the machine name and then to the local-host
            // constant, so the prefix is never empty.
            string computerName = userDomain;
            if (string.IsNullOrEmpty(computerName))
            {
                computerName = Environment.MachineName;
            }

            if (string.IsNullOrEmpty(computerName))
            {
                computerName = ConfigConstants.LocalHost;
            }

            return $@"{computerName}\{userName}";
        }

        /// <summary>
        /// Gets the domain group member ship.
        /// </summary>
        /// <param name="logonDomainName">Name of the logon domain.</param>
        /// <param name="windowsUserName">Name of the windows user.</param>
        /// <returns>The group names.</returns>
        public static List<string> GetDomainGroupMemberShip(string logonDomainName, string windowsUserName)
        {
            // First resolves a domain controller for the logon domain, querying from the local
            // machine because the server argument is empty. It then asks that controller for the
            // user's global groups.
            return Netapi32.GetUserNetGroups(Netapi32.GetDCName(string.Empty,
                logonDomainName), windowsUserName);
        }

        /// <summary>
        /// Gets the local group member ship.
        /// </summary>
        /// <param name="domainUserName">Name of the domain user.</param>
        /// <returns>The group names.</returns>
        public static List<string> GetLocalGroupMemberShip(string domainUserName)
        {
            // Queries the local machine, signalled by the empty server name, for the local groups
            // of a domain-qualified user name. The final flag is passed through to the wrapper
            // unchanged.
            return Netapi32.GetUserNetLocalGroups(string.Empty, domainUserName, true);
        }

        /// <summary>
        /// Gets the local group member ship.
        /// </summary>
        /// <param name="logonDomainName">Name of the logon domain.</param>
        /// <param name="windowsUserName">Name of the windows user.</param>
        /// <returns>The group names.</returns>
        public static List<string> GetLocalGroupMemberShip(string logonDomainName, string windowsUserName)
        {
            // Same local-machine query as the single-argument overload, but the domain and user
            // name are passed separately.
            return Netapi32.GetUserNetLocalGroups(string.Empty,
                logonDomainName, windowsUserName, true);
        }

        /// <summary>
        /// Gets the os version information.
        /// </summary>
        /// <returns>OSVersionInfo.</returns>
        public static OSVersionInfo GetOSVersionInfo()
        {
            var osVersion = Kernel32.GetOSVersionInfoEx();

            // The success result is ignored. If the call fails, ServicePack comes from the
            // unfilled structure.
            Kernel32.GetVersionEx(ref osVersion);

            var osInfo = new OSVersionInfo();

            // Reports the bitness of the operating system, not of the current process, so a 32-bit
            // process on 64-bit Windows still gets 64.
            osInfo.BitVersion = Environment.Is64BitOperatingSystem ? 64 : 32;

            osInfo.ServicePack = osVersion.wServicePackMajor;

            // The version classification comes from a separate method rather than from the
            // structure read above.
            osInfo.Version = GetOSVersionType();

            return osInfo;
        }

        /// <summary>
        /// Gets the os version.
        /// </summary>
        /// <returns>System.Version.</returns>
        public static Version GetOSVersion()
        {
            // Uses the basic version structure rather than the extended one used elsewhere.
            var osVersionInfoEx = Kernel32.GetOSVersionInfo();

            Kernel32.GetVersionEx(ref osVersionInfoEx);

            // Builds major.minor.build. For example, 10, 0 and 19045 become 10.0.19045.
            return new Version(osVersionInfoEx.dwMajorVersion, osVersionInfoEx.dwMinorVersion,
                osVersionInfoEx.dwBuildNumber);
        }

        /// <summary>
        /// Gets the linux os version.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>LinuxOSVersionType.</returns>
        public static LinuxOSVersionType GetLinuxOSVersion(string key)
        {
            // Matching ignores case and surrounding spaces. A null key throws here instead of
            // returning UNKNOWN.
            var description = key.Trim().ToUpper();

            if (description == ConfigConstants.WellKnownOsType.Linuxsuse)
            {
                return LinuxOSVersionType.LinuxSuSe;
            }

            if (description == ConfigConstants.WellKnownOsType.Linuxredhat)
            {
                return LinuxOSVersionType.LinuxRedHat;
            }

            if (description == ConfigConstants.WellKnownOsType.Aix)
            {
                return LinuxOSVersionType.AIX;
            }

            if (description == ConfigConstants.WellKnownOsType.Linuxubuntu)
            {
                return LinuxOSVersionType.LinuxUbuntu;
            }

            if (description == ConfigConstants.WellKnownOsType.Sunos)
            {
                return LinuxOSVersionType.SunOS;
            }

            if (description == ConfigConstants.WellKnownOsType.Unknown)
            {
                // The constant for an unknown type maps to AnyVersion. Any text matching none of
                // the constants maps to UNKNOWN instead.
                return LinuxOSVersionType.AnyVersion;
            }

            return LinuxOSVersionType.UNKNOWN;
        }

        /// <summary>
        /// Gets the mac os version.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>MacOSVersionType.</returns>
        public static MacOSVersionType GetMacOSVersion(string key)
        {
            // Normalised the same way as the Linux lookup: trimmed and uppercased before
            // comparison.
            var description = key.Trim().ToUpper();

            if (description == ConfigConstants.WellKnownOsType.Mac)
            {
                return MacOSVersionType.Darwin;
            }

            // As in the Linux lookup, the unknown-type constant means any version, while unmatched
            // text means UNKNOWN.
            if (description == ConfigConstants.WellKnownOsType.Unknown)
            {
                return MacOSVersionType.AnyVersion;
            }

            return MacOSVersionType.UNKNOWN;
        }

        /// <summary>
        /// Gets the UTC file date time stamp.
        /// </summary>
        /// <param name="fileInfo">The file information.</param>
        /// <returns>System.String.</returns>
        public static string GetUTCFileDateTimeStamp(FileInfo fileInfo)
        {
            // Stays empty when the file is missing or the time query fails, so callers get an
            // empty string rather than an error.
            var fileTimestampUTC = string.Empty;

            if (fileInfo.Exists)
            {
                var fileHandle = IntPtr.Zero;

                FileTime creationTime = default;
                FileTime lastAccessTime = default;
                FileTime lastWriteTime = default;

                // The three FILETIME structures are filled only when this call reports success.
                if (Kernel32.GetFileTime(fileHandle, ref creationTime, ref lastAccessTime, ref lastWriteTime))
                {
                    // Each FILETIME is written as its high then low 32-bit halves, each as hex
                    // padded to 8 characters. Creation, last-access and last-write times give 6 ×
                    // 8 = 48 characters in total.
                    fileTimestampUTC =
                        creationTime.dwHighDateTime.ToString(ConfigConstants.HexadecimalFormat)
                            .PadLeft(8, '0') +
                        creationTime.dwLowDateTime.ToString(ConfigConstants.HexadecimalFormat)
                            .PadLeft(8, '0') +
                        lastAccessTime.dwHighDateTime.ToString(ConfigConstants.HexadecimalFormat)
                            .PadLeft(8, '0') +
                        lastAccessTime.dwLowDateTime.ToString(ConfigConstants.HexadecimalFormat)
                            .PadLeft(8, '0') +
                        lastWriteTime.dwHighDateTime.ToString(ConfigConstants.HexadecimalFormat)
                            .PadLeft(8, '0') +
                        lastWriteTime.dwLowDateTime.ToString(ConfigConstants.HexadecimalFormat)
                            .PadLeft(8, '0');
                }
            }

            return fileTimestampUTC;
        }

        /// <summary>
        /// Determines whether [is unix agent] [the specified ostype].
        /// </summary>
        /// <param name="ostype">The ostype.</param>
        /// <returns><c>true</c> if [is unix agent] [the specified ostype]; otherwise, <c>false</c>.</returns>
        public static bool IsUnixAgent(string ostype)
        {
            // Normalised like the Linux lookup, so case and surrounding spaces are ignored.
            var osType = ostype.Trim().ToUpper();

            // Only the SUSE, Red Hat, SunOS and AIX constants count as Unix agents. The Ubuntu and
            // Mac constants, and any other text, return false.
            if (osType == ConfigConstants.WellKnownOsType.Linuxsuse ||
                osType == ConfigConstants.WellKnownOsType.Linuxredhat ||
                osType == ConfigConstants.WellKnownOsType.Sunos ||
                osType == ConfigConstants.WellKnownOsType.Aix)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the processor architecture.
        /// </summary>
        /// <returns>The processor architecture.</returns>
        public static ushort GetProcessorArchitecture()
        {
            // Returns the raw architecture code from the interop layer. GetOSBitVersion interprets
            // the same value.
            return Win32Interop.GetProcessorArchitecture();
        }

        /// <summary>
        /// Gets the name of the os.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetOsType()
        {
            // Starts as the unknown label and keeps it when neither branch below matches.
            var osType = ConfigConstants.OSUnknownType;
            var osVersion = Kernel32.GetOSVersionInfoEx();

            try
            {
                // The terminal bit set with the single-user bit clear selects OSServerType. Only
                // when this fails is the product type checked.
                if ((osVersion.wSuiteMask & OSManager.VER_SUITE_TERMINAL) == OSManager.VER_SUITE_TERMINAL &&
                    (osVersion.wSuiteMask & OSManager.VER_SUITE_SINGLEUSERTS) == 0)
                {
                    osType = ConfigConstants.OSServerType;
                }
                else if (osVersion.wProductType == OSManager.VER_NT_SERVER ||
                    osVersion.wProductType == OSManager.VER_NT_DOMAIN_CONTROLLER)
                {
                    osType = ConfigConstants.OSClientType;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return osType;
        }

        /// <summary>
        /// Gets the os suite.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public static int GetOSSuite()
        {
            var osVersion = Kernel32.GetOSVersionInfoEx();

            try
            {
                // Returns the whole suite bit mask; callers test individual bits themselves.
                return osVersion.wSuiteMask;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return 0;
        }

        /// <summary>
        /// Gets the os bit version.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public static int GetOSBitVersion()
        {
            const int processorArchitectureAmd64 = 9;
            const int processorArchitectureIa64 = 6;

            // The AMD64 code 9 and the IA64 code 6 give 64; every other architecture code gives
            // 32.
            var arch = Win32Interop.GetProcessorArchitecture();

            if (arch == processorArchitectureAmd64 ||
                Win32Interop.GetProcessorArchitecture() == processorArchitectureIa64)
            {
                return 64;
            }

            return 32;
        }

        /// <summary>
        /// Gets the name of the os version.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>System.String.</returns>
        public static string GetOSVersionName(OSVersionType key)
        {
            // Maps each named enum member to its display constant. Members without a case fall
            // through to NotDefined.
            switch (key)
            {
                case OSVersionType.MicrosoftWindows2000:
                    return ConfigConstants.OsVersion.MicrosoftWindows2000;

                case OSVersionType.MicrosoftWindowsXP:
                    return ConfigConstants.OsVersion.MicrosoftWindowsXp;

                case OSVersionType.MicrosoftWindowsServer2003:
                    return ConfigConstants.OsVersion.MicrosoftWindowsServer2003;

                case OSVersionType.MicrosoftWindowsServer2003R2:
                    return ConfigConstants.OsVersion.MicrosoftWindowsServer2003R2;

                case OSVersionType.MicrosoftWindowsVista:
                    return ConfigConstants.OsVersion.MicrosoftWindowsVista;

                case OSVersionType.MicrosoftWindows7:
                    return ConfigConstants.OsVersion.MicrosoftWindows7;

                case OSVersionType.MicrosoftWindowsServer2008:
                    return ConfigConstants.OsVersion.MicrosoftWindowsServer2008;

                case OSVersionType.MicrosoftWindowsServer2008R2:
                    return ConfigConstants.OsVersion.MicrosoftWindowsServer2008R2;

                case OSVersionType.MicrosoftWindows8:
                    return ConfigConstants.OsVersion.MicrosoftWindows8;

                case OSVersionType.MicrosoftWindowsServer2012:
                    return ConfigConstants.OsVersion.MicrosoftWindowsServer2012;

                case OSVersionType.MicrosoftWindows81:
                    return ConfigConstants.OsVersion.MicrosoftWindows81;

                case OSVersionType.MicrosoftWindowsServer2012R2:
                    return ConfigConstants.OsVersion.MicrosoftWindowsServer2012R2;

                case OSVersionType.MicrosoftWindows10:
                    return ConfigConstants.OsVersion.MicrosoftWindows10;

                case OSVersionType.MicrosoftWindowsServer2016:
                    return ConfigConstants.OsVersion.MicrosoftWindowsServer2016;

                case OSVersionType.AnyVersion:
                    return ConfigConstants.OsVersion.AnyVersion;
            }

            return ConfigConstants.OsVersion.NotDefined;
        }

        /// <summary>
        /// Gets the service pack major.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public static int GetServicePackMajor()
        {
            // Reads the service pack field straight from the basic version structure returned by
            // the wrapper, with no separate GetVersionEx call.
            return Kernel32.GetOSVersionInfo().wServicePackMajor;
        }

        /// <summary>
        /// Gets the full qualified domain name.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetFullQualifiedDomainName()
        {
            // Joins host and domain with a dot. When the domain name is empty the result ends in a
            // dot, for example "host.".
            var properties = IPGlobalProperties.GetIPGlobalProperties();

            return $@"{properties.HostName}.{properties.DomainName}";
        }

        /// <summary>
        /// Checks the for45 dot version.
        /// </summary>
        /// <param name="releaseKey">The release key.</param>
        /// <returns>System.Version.</returns>
        private static Version CheckFor45DotVersion(int releaseKey)
        {
            // The thresholds are tested from highest to lowest, so the first match gives the
            // newest version. For example, 380000 passes 379893 but not 393273 and yields 4.5.2.
            // Keys below 378389 give null.
            if (releaseKey >= 393273)
            {
                return new Version(4, 6);
            }

            if (releaseKey >= 379893)
            {
                return new Version(4, 5, 2);
            }

            if (releaseKey >= 378675)
            {
                return new Version(4, 5, 1);
            }

            if (releaseKey >= 378389)
            {
                return new Version(4, 5);
            }

            return null;
        }

        /// <summary>
        /// Gets the dot net framework version.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public static int GetDotNetFrameworkVersion()
        {
            int releaseKey;

            try
            {
                // Reads through the 32-bit registry view. If the subkey is missing, ndpKey is null
                // and the GetValue call throws, which lands in the catch.
                using (var ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                    .OpenSubKey(ConfigConstants.RegistryNetFrameworkKey))
                {
                    // Convert.ToInt32 turns a missing value into 0, so a present key without the
                    // value reports 0 without an error.
                    releaseKey = Convert.ToInt32(ndpKey.GetValue(ConfigConstants.RegistryFullVersionValue));
                }
            }
            catch (Exception e)
            {
                // Every failure is traced and reported as 0, the same result as a missing value.
                ELROVANDiagnostics.TraceError(ConfigConstants.ErrorGetDotNetVersionFromRegistry, e);

                releaseKey = 0;
            }

            return releaseKey;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <returns>System.String.</returns>
        private static string GetValue(object property)
        {
            // Missing WMI properties come back as null. They are mapped to an empty string so
            // callers can assign or parse the result without null checks.
            if (property == null)
                return string.Empty;

            // Trimming removes padding that WMI can include in string properties.
            return property.ToString().Trim();
        }

        #endregion
    }
}
