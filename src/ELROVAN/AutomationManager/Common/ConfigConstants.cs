namespace ELROVAN.AutomationManager.Common
{
    /// <summary>
    /// WMI, registry and naming constants of <see cref="OperatingSystem.OSManager"/>.
    /// </summary>
    public static class ConfigConstants
    {
        public const string OperatingSystemQuery = "SELECT * FROM Win32_OperatingSystem";
        public const string OSName = "Name";
        public const string OSVersion = "Version";
        public const string BuildNumber = "BuildNumber";
        public const string ServicePackMajorVersion = "ServicePackMajorVersion";
        public const string Caption = "Caption";
        public const string RegisteredUser = "RegisteredUser";
        public const string Organization = "Organization";
        public const string SerialNumber = "SerialNumber";
        public const string Language = "OSLanguage";

        public const string RegistryNetFrameworkKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
        public const string RegistryFullVersionValue = "Release";
        public const string ErrorGetDotNetVersionFromRegistry = "Failed to read the .NET Framework release from the registry: {0}";

        public const string HexadecimalFormat = "X";
        public const string SystemUserName = "system";
        public const string LocalHost = "localhost";

        public const string OSClientType = "Client";
        public const string OSServerType = "Server";
        public const string OSUnknownType = "Unknown";

        /// <summary>
        /// OS type keys (upper case) reported by non-Windows agents.
        /// </summary>
        public static class WellKnownOsType
        {
            public const string Linuxsuse = "LINUXSUSE";
            public const string Linuxredhat = "LINUXREDHAT";
            public const string Linuxubuntu = "LINUXUBUNTU";
            public const string Aix = "AIX";
            public const string Sunos = "SUNOS";
            public const string Mac = "MACOS";
            public const string Unknown = "ANY";
        }

        /// <summary>
        /// Display names of <see cref="OperatingSystem.OSVersionType"/>.
        /// </summary>
        public static class OsVersion
        {
            public const string MicrosoftWindows2000 = "Microsoft Windows 2000";
            public const string MicrosoftWindowsXp = "Microsoft Windows XP";
            public const string MicrosoftWindowsServer2003 = "Microsoft Windows Server 2003";
            public const string MicrosoftWindowsServer2003R2 = "Microsoft Windows Server 2003 R2";
            public const string MicrosoftWindowsVista = "Microsoft Windows Vista";
            public const string MicrosoftWindows7 = "Microsoft Windows 7";
            public const string MicrosoftWindowsServer2008 = "Microsoft Windows Server 2008";
            public const string MicrosoftWindowsServer2008R2 = "Microsoft Windows Server 2008 R2";
            public const string MicrosoftWindows8 = "Microsoft Windows 8";
            public const string MicrosoftWindowsServer2012 = "Microsoft Windows Server 2012";
            public const string MicrosoftWindows81 = "Microsoft Windows 8.1";
            public const string MicrosoftWindowsServer2012R2 = "Microsoft Windows Server 2012 R2";
            public const string MicrosoftWindows10 = "Microsoft Windows 10";
            public const string MicrosoftWindowsServer2016 = "Microsoft Windows Server 2016";
            public const string AnyVersion = "Any version";
            public const string NotDefined = "Not defined";
        }
    }
}
