namespace ELROVAN.AutomationManager.ObjectModel
{
    /// <summary>
    /// Setting names of dispatchers (the same nodes as the global settings they inherit from) and texts of the object model.
    /// </summary>
    public static class Strings
    {
        public const string ID_SPEED_WDS2WAS = "SpeedWDS2WAS";
        public const string ID_SPEED_DB2WDS = "SpeedDB2WDS";
        public const string ID_EXCLUDE_FOR_DEVICES = "ExcludeFromDispatcherList";
        public const string ID_DISPATCHER_CACHE_TIMING = "DispatcherCacheTiming";
        public const string ID_DISPATCHER_CACHE_AVAILABILITY = "DispatcherCacheAvailability";
        public const string ID_DISPATCHER_CACHE_DURATION = "DispatcherCacheDuration";
        public const string ID_PROTOCOL_ENCRYPTION_DISPATCHER = "ProtocolEncryptionDispatcher";
        public const string ID_WEB_API_STATE = "WebApiState";
        public const string ID_WEB_API_USE_SSL = "WebApiUseSSL";
        public const string ID_WEB_API_PORT = "WebApiPort";
        public const string ID_WEB_API_BASE_ADDRESS = "WebApiBaseAddress";
        public const string ID_FEATURE_WEB_API = ComponentProperties.Consts.Settings.WebApi;

        /// <summary>Network name of a dispatcher: {0} database, {1} server.</summary>
        public const string DispatcherNetworkName = "{0}@{1}";
        public const string DispatcherAuditLog = "Dispatcher (version {0}) logged on";
        public const string DEBUG_CRASH_GET_DISP_STATUS_DB = "Failed to get the dispatcher status from the database";

        /// <summary>
        /// Gets a numbered text.
        /// </summary>
        public static string Get(int id)
        {
            switch (id)
            {
                case 176:
                    return "This setting is required for the modules";
                default:
                    return string.Empty;
            }
        }
    }
}
