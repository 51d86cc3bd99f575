namespace ELROVAN.AutomationManager.Common.OperatingSystem
{
    using System;
    using System.Net.NetworkInformation;
    using GalvoMex;
    using SystemInterop;

    public static partial class OSManager
    {
        /// <summary>
        /// Gets the domain (or workgroup) of this computer: the NetBIOS domain on Windows, the DNS domain elsewhere,
        /// and <see cref="Environment.UserDomainName"/> when neither is known. Does not throw.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetComputerDomainName()
        {
            try
            {
                if (Environment.OSVersion.Platform.IsWindows())
                {
                    var netBiosDomain = Netapi32.GetMachineNetBiosDomain();
                    if (!string.IsNullOrEmpty(netBiosDomain))
                    {
                        return netBiosDomain;
                    }
                }

                var dnsDomain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                if (!string.IsNullOrEmpty(dnsDomain) && dnsDomain != "(none)")
                {
                    return dnsDomain;
                }

                return Environment.UserDomainName;
            }
            catch (Exception e)
            {
                ELROVANDiagnostics.TraceWarning("GetComputerDomainName failed: {0}", e.Message);
                return Environment.MachineName;
            }
        }

        /// <summary>
        /// Gets the Windows version this computer runs (<see cref="OSVersionType.EarlierVersion"/> where it is not Windows).
        /// </summary>
        /// <returns>OSVersionType.</returns>
        public static OSVersionType GetOSVersionType()
        {
            var osVersion = Kernel32.GetOSVersionInfoEx();
            var isWorkstation = osVersion.wProductType == VER_NT_WORKSTATION;
            var version = osVersion.dwMajorVersion * 10 + osVersion.dwMinorVersion;

            switch (version)
            {
                case 50:
                    return OSVersionType.MicrosoftWindows2000;
                case 51:
                    return OSVersionType.MicrosoftWindowsXP;
                case 52:
                    if (isWorkstation)
                        return OSVersionType.MicrosoftWindowsXP; // XP x64
                    return Win32Interop.GetSystemMetric(Win32Interop.SM_SERVER2) != 0
                        ? OSVersionType.MicrosoftWindowsServer2003R2
                        : OSVersionType.MicrosoftWindowsServer2003;
                case 60:
                    return isWorkstation ? OSVersionType.MicrosoftWindowsVista : OSVersionType.MicrosoftWindowsServer2008;
                case 61:
                    return isWorkstation ? OSVersionType.MicrosoftWindows7 : OSVersionType.MicrosoftWindowsServer2008R2;
                case 62:
                    return isWorkstation ? OSVersionType.MicrosoftWindows8 : OSVersionType.MicrosoftWindowsServer2012;
                case 63:
                    return isWorkstation ? OSVersionType.MicrosoftWindows81 : OSVersionType.MicrosoftWindowsServer2012R2;
                case 100:
                    return isWorkstation ? OSVersionType.MicrosoftWindows10 : OSVersionType.MicrosoftWindowsServer2016;
            }

            return version > 100 ? OSVersionType.LaterVersion : OSVersionType.EarlierVersion;
        }

        /// <summary>
        /// Gets the Windows version named by a key: a name of <see cref="GetOSVersionName"/> or of the enumeration (case ignored).
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>OSVersionType; <see cref="OSVersionType.EarlierVersion"/> for an unknown key.</returns>
        public static OSVersionType GetOSVersion(string key)
        {
            var description = key.Trim().ToUpper();

            foreach (OSVersionType versionType in Enum.GetValues(typeof(OSVersionType)))
            {
                if (GetOSVersionName(versionType).ToUpper() == description || versionType.ToString().ToUpper() == description)
                {
                    return versionType;
                }
            }

            return OSVersionType.EarlierVersion;
        }
    }
}
