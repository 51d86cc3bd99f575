namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties.Logic
{
    /// <summary>
    /// Special values of the dispatcher cache duration (hours:minutes:seconds).
    /// </summary>
    public static class Defines
    {
        /// <summary>Default: no valid duration set on the dispatcher.</summary>
        public const string INVALID_DURATION_SPAN = "-1";
        /// <summary>Inherit the duration of the global settings.</summary>
        public const string GLOBAL_DURATION_SPAN = "";
    }
}
