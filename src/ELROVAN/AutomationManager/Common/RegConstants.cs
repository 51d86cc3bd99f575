namespace ELROVAN.AutomationManager.Common
{
    public static class RegConstants
    {
        /// <summary>
        /// Registry path with application-wide settings.
        /// </summary>
        public const string DISPATCHER_REGKEY = @"SOFTWARE\ELROVAN\AutomationManager\Dispatcher";

        /// <summary>
        /// Registry path with application-wide settings about logging.
        /// </summary>
        public const string REGISTRYKEY_SOFTWARE_ELROVAN_LOGGINGOPTIONS = @"Software\ELROVAN\LoggingOptions";

        public const string CONSOLE_REGKEY = @"SOFTWARE\ELROVAN\AutomationManager\WMC";

        /// <summary>
        /// Registry key to store the resource cache path where states will be copied.
        /// </summary>
        public const string REG_VALUENAME_RESOURCECACHEPATH = "ResourceCachePath";

        /// <summary>
        /// Registry key to store the dispatcher port for the master cache.
        /// </summary>
        public const string REG_VALUENAME_MASTERCACHE_DISPATCHERPORT = "MasterCacheDispatcherPort";

        /// <summary>
        /// Registry key to store the dispatcher list for the master cache.
        /// </summary>
        public const string REG_VALUENAME_MASTERCACHE_DISPATCHERLIST = "MasterCacheDispatcherList";

        /// <summary>
        /// Registry key to store the path where transactions will be stored.
        /// </summary>
        public const string REG_VALUENAME_TRANSACTIONSPATH = "TransactionsPath";

        /// <summary>
        /// Registry key to store the segment length for messages.
        /// </summary>
        public const string REG_VALUENAME_SEGMENTLENGTH = "SegmentLength";

        /// <summary>
        /// Registry key to store the maximum simultaneous management connections allowed.
        /// </summary>
        public const string REG_VALUENAME_MAXCONNECTIONS = "MaxConnections";

        /// <summary>
        /// Registry key to store the port used by the dispatcher.
        /// </summary>
        public const string REG_VALUENAME_DISPATCHERPORT = "DispatcherPort";

        /// <summary>
        /// Registry key to store the WebAPI.
        /// </summary>
        public const string REG_VALUENAME_WEBAPI = "WebAPI";

        /// <summary>
        /// Registry key to store the MessagesLoggingFlag.
        /// </summary>
        public const string REG_VALUENAME_SAVEMESSAGESLOG = "SaveMessagesLog";

        /// <summary>
        /// Registry key to store the licensing collection interval.
        /// </summary>
        public const string REG_VALUENAME_LICENSING_COLLECTION_INTERVAL = "LicensingCollectionInterval";

        /// <summary>
        /// Registry key to store the licensing test connection interval.
        /// </summary>
        public const string REG_VALUENAME_LICENSING_TEST_CONNECTION_INTERVAL = "LicensingTestConnectionInterval";
    }
}
