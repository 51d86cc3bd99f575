namespace ELROVAN.AutomationManager.ObjectModel.Expressions
{
    /// <summary>
    /// Kind of operand of an expression (the "Type" node of an expression).
    /// </summary>
    public enum ExpressionOperandType
    {
        Generic,
        Registry,
        OS,
        LinuxOS,
        MacOS,
        OSType,
        DateTime,
        EnvironmentVariable,
        ProcessorArchitecture,
        BitVersion,
        ComputerFunction,
        Parameter,
        FQDN,
        OSSuite,
        FileVersion,
        FileExists,
        FolderExists,
        IP,
        MacAddress,
        PreviousTaskStatus,
        FirstDispatcherAccess,
        Evaluator
    }

    /// <summary>Operators of the OS, bit version, computer function and first dispatcher expressions.</summary>
    public static class CompareOperator
    {
        public const string EQUALS = "Matches";
        public const string NOTEQUALS = "DoesntMatch";
        public const string LIKE = "ILike";
        public const string NOTLIKE = "ILike2";
    }

    /// <summary>Operating system keys of agents (upper case) and messages of the expressions.</summary>
    public static class MagicStrings
    {
        public const string MAC_OS = ELROVAN.AutomationManager.Common.ConfigConstants.WellKnownOsType.Mac;
        public const string ANY_OS = ELROVAN.AutomationManager.Common.ConfigConstants.WellKnownOsType.Unknown;
        public const string LINUX_SUSE = ELROVAN.AutomationManager.Common.ConfigConstants.WellKnownOsType.Linuxsuse;
        public const string LINUX_REDHAT = ELROVAN.AutomationManager.Common.ConfigConstants.WellKnownOsType.Linuxredhat;
        public const string LINUX_AIX = ELROVAN.AutomationManager.Common.ConfigConstants.WellKnownOsType.Aix;
        public const string LINUX_UBUNTU = ELROVAN.AutomationManager.Common.ConfigConstants.WellKnownOsType.Linuxubuntu;
        public const string LINUX_SUN_OS = ELROVAN.AutomationManager.Common.ConfigConstants.WellKnownOsType.Sunos;
        public const string INVALID_COMPUTER_FUNCTION_NAME_FOUND = "Invalid computer function name found";
    }
}
