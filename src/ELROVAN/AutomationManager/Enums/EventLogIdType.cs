/*
 * Event log ids grouped by thousands: agent events from 1000, agent offline events from 2000,
 * dispatcher events from 3001.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum EventLogIdType
    {
        #region Agent related events
        /// <summary>
        /// Agent events run 1000 to 1017 in order, with no gaps.
        /// </summary>
        AgentSuccesfullyLoggedOn = 1000,
        AgentDidNotLogOn = 1001,
        AgentJobStarted = 1002,
        AgentProjectStarted = 1003,
        AgentModuleStarted = 1004,
        AgentJobFinishedSuccess = 1005,
        AgentJobFinishedFailed = 1006,
        AgentJobFinishedCancelled = 1007,
        AgentPoshMode = 1008,
        AgentFullMode = 1009,
        AgentConnectedToDispatcher = 1010,
        AgentGotChangesFromDispatcher = 1011,
        AgentUpdateStarted = 1012,
        AgentDiscoveryEnded = 1013,
        AgentLoggedOff = 1014,
        AgentProjectEnded = 1015,
        AgentModuleEnded = 1016,
        AgentJobFinishedAborted = 1017,

        // OfflineFor events use 2000 + hours offline, e.g. 2001 = AgentOfflineFor1Hour    
        AgentOfflineFor0Hour = 2000,
        AgentOfflineFor1Hour = 2001,
        AgentOfflineFor2Hours = 2002,
        /// <summary>
        /// Only selected hour counts have members; 3 hours would give 2003, which names no value.
        /// </summary>
        AgentOfflineFor4Hours = 2004,
        AgentOfflineFor8Hours = 2008,
        AgentOfflineFor24Hours = 2024,
        /// <summary>
        /// 48 hours gives 2048; the scheme stays below 3000 only up to 999 hours.
        /// </summary>
        AgentOfflineFor48Hours = 2048,

        #endregion Agent related events

        #region Dispatcher related events

        /// <summary>
        /// Dispatcher ids start at 3001 rather than 3000 and run without gaps to 3012.
        /// </summary>
        DispatcherUnableToInitializeDatastore = 3001,
        DispatcherConnectedToDatastore = 3002,
        DispatcherUnableToConnectToDatastore = 3003,
        DispatcherUnableToDownloadResourceFromDatastore = 3004,
        DispatcherStarted = 3005,
        DispatcherDatastoreConnectionRestored = 3006,
        DispatcherDatastoreConnectionFailed = 3007,
        DispatcherStartedSocketListener = 3008,
        DispatcherFailedToStartSocketListener = 3009,
        DispatcherUnableUpdateRoleStatusDisablingRole = 3010,
        DispatcherUpdatedRoleStatus = 3011,
        /// <summary>
        /// New dispatcher ids after this member need a comma added to it.
        /// </summary>
        DispatcherFailedToStartSchedulingService = 3012

        #endregion Dispatcher related events

    }
}
