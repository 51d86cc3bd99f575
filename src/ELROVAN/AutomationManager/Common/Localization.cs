namespace ELROVAN.AutomationManager.Common
{
    /// <summary>
    /// Task type and setting names that <see cref="ProductEdition"/> checks for the PoSh edition.
    /// </summary>
    public static class Localization
    {
        public const string ScriptingShellTaskType = "ExecutePowerShellScript";
        public const string RunSettingsSaveCredentialsInReport = "SaveCredentialsInReport";
        public const string LogToFileParentDir = "LogToFileParentDir";
        public const string RunSettingsSubDir = "RunSettingsSubDir";
    }
}

namespace ELROVAN.AutomationManager.Common
{
    /// <summary>
    /// Common message texts.
    /// </summary>
    internal static class LanguageStrings
    {
        internal const string COMMON_INVALID_ARGUMENT = "Invalid argument.";
    }
}
