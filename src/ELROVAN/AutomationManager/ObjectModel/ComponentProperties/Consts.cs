namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    /// <summary>
    /// Names of edition dependent settings (see ProductEdition.SettingIsSupported).
    /// </summary>
    public static class Consts
    {
        public static class Settings
        {
            public const string WebApi = "WebApi";
            public const string RunbookWho = "RunbookWho";
        }
    }
}
