/*
 * Keeps a dispatcher component's registration and runtime state in the database: loading its
 * stored details, logging on and off, refreshing status, cache size and UTC offset, activating
 * agents, switching protocol encryption, deleting it, and deciding which dispatcher provides a
 * shared role such as garbage or telemetry collection. Most operations come in pairs: one overload
 * borrows a client from ClientPool, releases it in a finally block and delegates to an overload
 * that takes the caller's IDbClient. Exceptions are passed to ExceptionHandler and turned into a
 * FailedResult, so callers get a Result instead of an exception. Entity, NetInfo, ConnectionInfo
 * and LoggedOn are shared between calls; TryLogon sets LoggedOn, and TryLogoff only writes to the
 * database when it is set. The static role methods work only on the dispatcher id passed in, not
 * on instance state.
 */
namespace ELROVAN.AutomationManager.ObjectModel.Components
{
    using GalvoMex;
    using GalvoMex.DataAccess;
    using DataAccess.Common;
    using DataAccess.Components;
    using static ELROVAN.DataAccess.Datastore;
    using ELROVAN.DataAccess.DbClient;
    using Entities;
    using Entities.Communication;
    using Entities.Components;
    using Enums;
    using OperatingSystem.Networking;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Identification;
    using ObjectModel.Auditing;
    using SystemInfo = ELROVAN.AutomationManager.Entities.Components.SystemInfo;
   
    public partial class Dispatcher : AutomationComponent
    {
        #region Constructor(s)
   
        /// <summary>
        /// Builds the identity from the local machine and from the database name, server and
        /// executable name, then starts logged off and not unloading, with an empty entity that
        /// TryLoadFromDB or TryLogon fill in later.
        /// </summary>
        public Dispatcher()
        {
            ID = new ComponentIdentity(new Identification.LocalMachineIdentityProvider(Name), new DatabaseIdentityProvider(DatabaseName, Server, ProductExecutableFileName));
            LoggedOn = false;
            IsUnloading = false;
            Entity = new DispatcherEntity();
        }

        /// <summary>
        /// Uses the supplied identity as it is; the starting state is the same as in the default
        /// constructor.
        /// </summary>
        public Dispatcher(ComponentIdentity id)
        {
            ID = id;
            LoggedOn = false;
            IsUnloading = false;
            Entity = new DispatcherEntity();
        }
   
        #endregion

        #region Property(ies)

        /// <summary>
        /// Derived from ID on every read, so each database call below is keyed by the identity's
        /// component id.
        /// </summary>
        public Guid DispatcherID => ID.ComponentID;

        public DispatcherEntity Entity { get; private set; }

        protected override ComponentType ComponentType => ComponentType.Dispatcher;

        /// <summary>
        /// Set by TryLogon from the caller's machine info and replaced by TrySetStatus with freshly
        /// detected values; it is sent along with inserts, updates and status writes.
        /// </summary>
        public NetworkInterfaceInfo NetInfo { get; private set; }

        /// <summary>
        /// Assigned only in TrySetStatus, from the caller's argument, just before the status is
        /// written.
        /// </summary>
        public ConnectionInfo ConnectionInfo { get; private set; }

        public bool IsUnloading { get; set; }

        #endregion

        #region Method(s)

        #region Public

        /// <summary>
        /// Copies only Name, Domain and Version from the stored row into the existing Entity; other
        /// fields keep their values. If no row is found the entity is unchanged and the read result
        /// is returned with no records affected.
        /// </summary>
        public Result TryLoadFromDB(IDbClient dbClient)
        {
            Result result;

            try
            {
                DispatcherEntity entity;

                result = DispatcherDataAccess.TryGetData(dbClient, DispatcherID, out entity);

                if (result.HasRecordsAffected)
                {
                    Entity.Name = entity.Name;
                    Entity.Domain = entity.Domain;
                    Entity.Version = entity.Version;
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                // The failure is logged through ExceptionHandler and returned as a result, so the
                // caller never sees the exception.
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        /// <summary>
        /// The audit entry uses Entity.Name as it is at call time, so an audit written before a
        /// load or logon carries the empty entity's name.
        /// </summary>
        public override Result TryAudit(IDbClient dbClient, AuditAction auditAction, string actionDescription, string actionObject)
        {
            return Auditor.TryAudit(dbClient, AuditClass.DispatcherComponent, DispatcherID.ToELROVANString(), this.Entity.Name, auditAction, actionDescription, actionObject);
        }

        /// <summary>
        /// Method to register or relogon com component to allow the monitoring of this
        /// com.
        /// </summary>
        internal Result TryLogon(DispatcherMachineInfoEntity info)
        {
            Result returnValue;
            IDbClient dbClient = null;

            try
            {
                // If no client can be obtained, the pool's failed result is returned and no logon
                // is tried.
                returnValue = ClientPool.TryGetClient(out dbClient);

                if (returnValue)
                {
                    returnValue = TryLogon(dbClient, info);
                }
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Runs even when getting the client failed or the logon threw; dbClient is passed
                // by ref so the pool receives whatever variable it handed out.
                ClientPool.ReturnClient(ref dbClient);
            }
            return returnValue;
        }

        /// <summary>
        /// Verifies the identity, reads the stored status to decide between insert and update,
        /// writes the entity, and on success records the network name setting, fires the list
        /// trigger and writes audit entries.
        /// </summary>
        public Result TryLogon(IDbClient dbClient, DispatcherMachineInfoEntity info)
        {
            Result returnValue;

            try
            {
                // When verification fails nothing else runs and LoggedOn keeps the value it had
                // before.
                returnValue = ID.TryVerify(dbClient);

                if (returnValue)
                {
                    bool alreadyRegistered = false;
                    int status;
                    returnValue = DispatcherDataAccess.TryGetStatus(dbClient, DispatcherID, out status);

                    if (returnValue)
                    {
                        bool updateEntity = true;

                        // A row means the dispatcher is already registered. A stored status of 3
                        // skips the entity refresh and the write, so LoggedOn keeps its earlier
                        // value: a fresh instance with status 3 stays logged off and returns the
                        // successful status read.
                        if (returnValue.HasRecordsAffected)
                        {
                            updateEntity = !status.Equals(3);
                            alreadyRegistered = true;
                        }

                        if (updateEntity)
                        {
                            // Identity and machine details come from the caller's info; NetInfo is
                            // kept apart from the entity but written together with it.
                            Entity.IdentityInfo.ComponentId = DispatcherID;
                            Entity.IdentityInfo.UniqueId = ID.UniqueID;
                            Entity.OSInfo = info.OSInfo;
                            Entity.Domain = info.Domain;
                            Entity.SystemInfo = info.SystemInfo;
                            NetInfo = info.NetInfo;
                            Entity.Name = info.Name;

                            // First-time registration inserts a row; a known dispatcher has its
                            // row updated.
                            if (!alreadyRegistered)
                            {
                                returnValue = DispatcherDataAccess.TryInsert(dbClient, Entity, NetInfo);
                            }
                            else
                            {
                                returnValue = DispatcherDataAccess.TryUpdate(dbClient, Entity, NetInfo);
                            }

                            // LoggedOn follows the success of the insert or update through the
                            // Result-to-bool conversion.
                            this.LoggedOn = returnValue;
                        }

                        // These follow-up steps run whenever LoggedOn is true, including when a
                        // status of 3 skipped the write but an earlier logon set it. Their results
                        // are ignored, so returnValue stays the result of the insert or update.
                        if (LoggedOn)
                        {
                            ID.SaveIdentificationMethod();

                            // The dispatcher-list trigger is touched on logon, logoff, a status
                            // change to starting, and delete, which are the points where the
                            // dispatcher list changes.
                            SettingDataAccess.TryUpdateTrigger(dbClient, SettingType.DISPATCHERLISTGUID);

                            // The network name is built from the client's database name and server
                            // and saved as a setting keyed by this dispatcher; TryDelete removes
                            // that same setting.
                            string netName = string.Format(Strings.DispatcherNetworkName, dbClient.DatabaseName, dbClient.Server);

                            SettingDataAccess.TrySaveSetting(dbClient, SettingType.DISPATCHERNETNAME, netName, DispatcherID);

                            // A Register audit is written only after the first insert; a Logon
                            // audit, with the entity version, is written on every successful
                            // logon.
                            if (!alreadyRegistered)
                            {
                                this.TryAudit(dbClient, AuditAction.Register, string.Empty, DispatcherID.ToELROVANString());
                            }

                            this.TryAudit(dbClient, AuditAction.Logon, string.Format(Strings.DispatcherAuditLog, Entity.Version), DispatcherID.ToELROVANString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }                  
            return returnValue;
        }

        public Result TryLogoff()
        {
            Result returnValue;
            IDbClient dbClient = null;

            try
            {
                // Same pooled-client pattern as the logon overload: the pool's failure is returned
                // as it is, and the client is released in finally.
                returnValue = ClientPool.TryGetClient(out dbClient);

                if (returnValue)
                {
                    returnValue = TryLogoff(dbClient);
                }
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return returnValue;
        }

        /// <summary>
        /// Writes the logoff only while LoggedOn is set; otherwise it returns DataOKResult(0)
        /// without touching the database.
        /// </summary>
        public Result TryLogoff(IDbClient dbClient)
        {
            Result returnValue;

            try
            {
                if (LoggedOn)
                {
                    returnValue = DispatcherDataAccess.TryLogoff(dbClient, DispatcherID);
                    
                    if (returnValue)
                    {
                        // LoggedOn is cleared only after a successful database logoff, so a failed
                        // logoff leaves the dispatcher logged on and the call can be retried.
                        LoggedOn = false;

                        SettingDataAccess.TryUpdateTrigger(dbClient, SettingType.DISPATCHERLISTGUID);

                        this.TryAudit(dbClient, AuditAction.Logoff, string.Empty, DispatcherID.ToELROVANString());
                    }
                }
                else
                {
                    returnValue = new DataOKResult(0);
                }                
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }            
            return returnValue;
        }        

        /// <summary>
        /// Static and keyed by the given id, so it can be run for any dispatcher, not only this
        /// instance.
        /// </summary>
        public static Result TrySetAsGarbageCollector(Guid dispatcherId, out bool isSet)
        {
            Result returnValue;

            isSet = false;

            IDbClient dbClient = null;

            try
            {
                returnValue = ClientPool.TryGetClient(out dbClient);

                if (returnValue)
                {
                    returnValue = TrySetAsGarbageCollector(dbClient, dispatcherId, out isSet);
                }
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }
                
            return returnValue;
        }

        public static Result TrySetAsGarbageCollector(IDbClient dbClient, Guid dispatcherId, out bool isSet)
        {
            // Garbage collection uses the GARBAGECOLLECTOR setting to name the provider and fires
            // GARBAGECOLLECTORCHANGEGUID when the role is taken over.
            return TrySetAsRoleServiceProvider(dbClient, dispatcherId, DispatcherRoleType.GarbageCollector, SettingType.GARBAGECOLLECTOR, SettingType.GARBAGECOLLECTORCHANGEGUID, out isSet);
        }

        /// <summary>
        /// Loads the dispatchers assigned the role and the setting naming the current provider,
        /// decides whether the given dispatcher should take over, keep or release the role, and
        /// writes the takeover. isSet reports whether the given dispatcher ends up as provider.
        /// </summary>
        public static Result TrySetAsRoleServiceProvider(IDbClient dbClient, Guid dispatcherId, DispatcherRoleType role, SettingType settingType, SettingType trigger, out bool isSet)
        {
            Result returnValue;
            DispatcherList dispatcherList;
            RoleProviderActionType actionType = RoleProviderActionType.NoActionRequired;
            bool existentRoleProviderInSetting = false;

            isSet = false;

            try
            {
                Setting setting = null;

                returnValue = DispatcherDataAccess.TryGetDispatchersWithRole(dbClient, role, out dispatcherList);
                if (returnValue)
                {
                    // The garbage-collector setting is read as a single setting with an empty key,
                    // and its existence comes from HasRecordsAffected; other role settings are
                    // read as a list.
                    if (settingType == SettingType.GARBAGECOLLECTOR)
                    {
                        returnValue = SettingDataAccess.TryGetSetting(dbClient, settingType, Guid.Empty, false, out setting);

                        if (returnValue)
                        {
                            existentRoleProviderInSetting = returnValue.HasRecordsAffected;
                        }
                    }
                    else
                    {
                        //this function returns all the settings available, though we are expecting just 1
                        List<Setting> settings;
                        returnValue = SettingDataAccess.TryGetSettingsByType(dbClient, settingType, false, out settings);

                        if (returnValue)
                        {
                            if (settings.Count > 0)
                            {
                                // Only the first setting of the list is used.
                                setting = settings[0];
                                existentRoleProviderInSetting = true;
                            }
                            else
                            {
                                // A placeholder setting is built so that setting is not null
                                // below; existentRoleProviderInSetting stays false, which the
                                // takeover write receives.
                                setting = new Setting()
                                {
                                    SettingType = settingType,
                                    Value = string.Empty
                                };
                            }
                        }
                    }
                }

                // If any read above failed, actionType stays NoActionRequired, and that branch of
                // the switch keeps the failed result instead of replacing it.
                if (returnValue)
                {
                    bool activeDispatcherIsOnline;
                    bool activeDispatcherIsOffline = false;
                    bool verifyInDatabase;

                    // The current provider id is parsed from the setting value; a value that
                    // IsValid rejects counts as having no active provider.
                    Guid activeDispatcherId = setting.Value.ToGuid();

                    bool hasValidActiveDispatcher = activeDispatcherId.IsValid();
                    if (hasValidActiveDispatcher)
                    {
                        // When another dispatcher holds the role, its online state comes from the
                        // role list if it is there, or otherwise from the database. If no row is
                        // found it counts as offline; if the database check itself fails, it is
                        // not treated as offline and returnValue carries that failure.
                        if (activeDispatcherId != dispatcherId)
                        {
                            verifyInDatabase = true;

                            if (dispatcherList.Count > 0)
                            {
                                var entity = dispatcherList.FirstOrDefault(d => d.DispatcherID.Equals(activeDispatcherId));

                                if (entity != null)
                                {
                                    activeDispatcherIsOffline = !entity.Online;
                                    verifyInDatabase = false;
                                }
                            }

                            if (verifyInDatabase)
                            {
                                //this verification covers the situation when setting has the Guid of a not running dispatcher, but it is
                                //the only one in database with assignment for the role provider
                                returnValue = DispatcherDataAccess.TryCheckIsOnline(dbClient, activeDispatcherId, out activeDispatcherIsOnline);
                                if (returnValue.IsOk)
                                {
                                    if (returnValue.HasRecordsAffected)
                                    {
                                        activeDispatcherIsOffline = !activeDispatcherIsOnline;
                                    }
                                    else
                                    {
                                        activeDispatcherIsOffline = true;
                                    }
                                }
                            }
                        }
                    }

                    // Without a valid or online provider, the given dispatcher takes over if it is
                    // assigned the role, or if no assigned dispatcher is online. Example: list {A
                    // online, B offline} and an empty setting: C, not in the list, takes no action
                    // because A is online; B, being in the list, takes over.
                    if (!hasValidActiveDispatcher || activeDispatcherIsOffline)
                    {
                        if (IsDispatcherContainedInList(dispatcherId, dispatcherList))
                        {
                            actionType = RoleProviderActionType.TakeOverRoleServices;
                        }
                        else if (IsAnyDispatcherInListOnline(dispatcherList))
                        {
                            actionType = RoleProviderActionType.NoActionRequired;
                        }
                        else
                        {
                            actionType = RoleProviderActionType.TakeOverRoleServices;
                        }
                    }
                    else
                    {
                        // The setting already names this dispatcher, so isSet starts true. It
                        // releases the role only when it is no longer assigned the role and some
                        // assigned dispatcher is online; otherwise it keeps it without any write.
                        if (activeDispatcherId == dispatcherId)
                        {
                            isSet = true;

                            if (!IsDispatcherContainedInList(dispatcherId, dispatcherList))
                            {
                                if (IsAnyDispatcherInListOnline(dispatcherList))
                                {
                                    actionType = RoleProviderActionType.ReleaseRoleServices;
                                }
                            }
                        }
                    }
                }

                switch (actionType)
                {
                    case RoleProviderActionType.TakeOverRoleServices:
                    {
                        // The takeover write gets the previous setting value and whether the
                        // setting existed. isSet becomes true only when rows were affected, and
                        // the trigger is touched only when its value is above zero.
                        returnValue = DispatcherDataAccess.TrySetAsRoleServiceProvider(dbClient, dispatcherId, setting.Value, settingType, existentRoleProviderInSetting);
                        if (returnValue.HasRecordsAffected)
                        {
                            isSet = true;

                            if (trigger > 0)
                            {
                                SettingDataAccess.TryUpdateTrigger(dbClient, trigger);
                            }
                        }
                    }
                    break;

                    case RoleProviderActionType.ReleaseRoleServices:
                    {
                        // Releasing writes nothing to the database; isSet false with a count of 1
                        // is returned, while the no-action branch returns a count of 0.
                        isSet = false;

                        returnValue = new DataOKResult(1);
                    }
                    break;

                    case RoleProviderActionType.NoActionRequired:
                    {
                        // A successful decision with no action returns DataOKResult(0); a failed
                        // read earlier keeps its failure.
                        if (returnValue)
                        {
                            returnValue = new DataOKResult(0);
                        }
                    }
                    break;
                }                
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Telemetry collection uses the TELEMETRY_COLLECTOR setting, which is read through the
        /// settings-list branch, and passes SettingType.UNKNOWN as the trigger.
        /// </summary>
        public static Result TrySetAsTelemetryCollector(Guid dispatcherId, out bool isSet)
        {
            Result returnValue;

            isSet = false;

            IDbClient dbClient = null;

            try
            {
                returnValue = ClientPool.TryGetClient(out dbClient);

                if (returnValue)
                {
                    returnValue = TrySetAsRoleServiceProvider(dbClient, dispatcherId, DispatcherRoleType.TelemetryCollector, SettingType.TELEMETRY_COLLECTOR, SettingType.UNKNOWN, out isSet);
                }
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns false for an empty list, and true when at least one dispatcher in it is marked
        /// online.
        /// </summary>
        private static bool IsAnyDispatcherInListOnline(DispatcherList dispatcherList)
        {
            var isOnline = false;

            if (dispatcherList.Count > 0)
            {
                isOnline = dispatcherList.Any(d => d.Online);
            }

            return isOnline;
        }

        /// <summary>
        /// newStatus stays -1 when no client can be obtained or an exception is thrown before the
        /// status is read.
        /// </summary>
        public Result TrySetStatus(ConnectionInfo connectionInfo, out int newStatus)
        {
            Result returnValue;

            newStatus = -1;

            IDbClient dbClient = null;

            try
            {
                returnValue = ClientPool.TryGetClient(out dbClient);

                if (returnValue)
                {
                    returnValue = TrySetStatus(dbClient, connectionInfo, out newStatus);
                }
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return returnValue;
        }

        /// <summary>
        /// Reads the stored status and rewrites it together with fresh network info and the given
        /// connection info. A stored 0 is written as 1 and fires the dispatcher-list trigger; a
        /// stored 2 is rewritten as 2 without the trigger; zero or negative values after that step,
        /// or a missing row, write nothing.
        /// </summary>
        public Result TrySetStatus(IDbClient dbClient, ConnectionInfo connectionInfo, out int newStatus)
        {
            Result returnValue;

            newStatus = -1;

            try
            {
                ELROVANDiagnostics.Trace(Strings.DEBUG_CRASH_GET_DISP_STATUS_DB);

                returnValue = DispatcherDataAccess.TryGetStatus(dbClient, DispatcherID, out newStatus);

                if (returnValue.HasRecordsAffected)
                {
                    bool setStarting = false;

                    if (newStatus.Equals(0))
                    {
                        newStatus = 1;
                        setStarting = true;
                    }

                    if (newStatus > 0)
                    {
                        // Network info is detected again on every status update, replacing what
                        // TryLogon stored.
                        NetInfo = NetworkInterfaceDetector.GetNetworkInterfaceInfo();

                        ConnectionInfo = connectionInfo;

                        returnValue = DispatcherDataAccess.TryUpdateStatus(dbClient, DispatcherID, newStatus, NetInfo, ConnectionInfo);
                        // The list trigger fires only when the 0-to-1 write actually affected
                        // rows.
                        if (returnValue.HasRecordsAffected && setStarting)
                        {
                            SettingDataAccess.TryUpdateTrigger(dbClient, SettingType.DISPATCHERLISTGUID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }            
            return returnValue;
        }

        /// <summary>
        /// Goes through the static overload, which borrows its own client from the pool and uses
        /// this dispatcher's id.
        /// </summary>
        public Result TrySetCacheSize(int currentCacheSize, long freeCacheSpace)
        {            
            return TrySetCacheSize(DispatcherID, currentCacheSize, freeCacheSpace);            
        }

        /// <summary>
        /// Writes the cache figures for this dispatcher through a client the caller already holds.
        /// </summary>
        private Result TrySetCacheSize(IDbClient dbClient, int currentCacheSize, long freeCacheSpace)
        {            
            return DispatcherDataAccess.TrySetCacheSize(dbClient, DispatcherID, currentCacheSize, freeCacheSpace);
        }

        /// <summary>
        /// Borrows a pooled client, writes the cache figures for the given id, and releases the
        /// client in finally.
        /// </summary>
        private static Result TrySetCacheSize(Guid dispatcherId, int currentCacheSize, long freeCacheSpace)
        {
            Result returnValue;

            IDbClient dbClient = null;

            try
            {
                returnValue = ClientPool.TryGetClient(out dbClient);

                if (returnValue)
                {
                    returnValue = DispatcherDataAccess.TrySetCacheSize(dbClient, dispatcherId, currentCacheSize, freeCacheSpace);
                }
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return returnValue;
        }
        
        /// <summary>
        /// With updateDatabase false no client is borrowed, and null is passed to the inner
        /// overload, which then only updates the entity.
        /// </summary>
        public Result TrySetUtcOffset(int utcOffSet, bool updateDatabase = true)
        {
            Result returnValue;
            IDbClient dbClient = null;

            try
            {
                if (updateDatabase)
                {
                    returnValue = ClientPool.TryGetClient(out dbClient);

                    if (returnValue)
                    {
                        returnValue = TrySetUtcOffset(dbClient, utcOffSet, updateDatabase);
                    }
                }
                else
                {
                    returnValue = TrySetUtcOffset(null, utcOffSet, updateDatabase);
                }
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return returnValue;
        }
        
        /// <summary>
        /// Updates the entity's offset and, if asked, the database, but only when the value
        /// changes. Example: stored 60 and new 60 returns DataOKResult(0) with no write; new 120 is
        /// set on the entity and then written.
        /// </summary>
        public Result TrySetUtcOffset(IDbClient dbClient, int utcOffSet, bool updateDatabase = true)
        {
            Result returnValue;

            try
            {
                // SystemInfo is created if missing before WTCOffset is read or written.
                if (Entity.SystemInfo == null)
                {
                    Entity.SystemInfo = new SystemInfo();
                }

                if (!utcOffSet.Equals(Entity.WTCOffset))
                {
                    // The entity changes before the database write, so if the write fails, a
                    // repeat call with the same value sees no change and does not write again.
                    Entity.WTCOffset = utcOffSet;                
                    
                    if (updateDatabase)
                    {
                        returnValue = DispatcherDataAccess.TryUpdateWtcOffset(dbClient, DispatcherID, Entity.WTCOffset);
                    }
                    else
                    {
                        returnValue = new DataOKResult(0);
                    }
                }
                else
                {
                    returnValue = new DataOKResult(0);
                }
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            return returnValue;
        }

        /// <summary>
        /// If no client can be obtained, every requested activation is returned as failed, in a new
        /// list, so the caller can keep them for later; after an exception, failedActivations stays
        /// null.
        /// </summary>
        public Result TryActivateAgents(List<AgentActivationInfo> agentActivations, out IEnumerable<AgentActivationInfo> failedActivations)
        {
            failedActivations = null;

            Result returnValue;
            IDbClient dbClient = null;

            try
            {
                returnValue = ClientPool.TryGetClient(out dbClient);

                if (returnValue)
                {
                    returnValue = TryActivateAgents(dbClient, agentActivations, out failedActivations);
                }
                else
                {
                    failedActivations = new List<AgentActivationInfo>(agentActivations);
                }
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return returnValue;
        }

        /// <summary>
        /// Activates each agent in turn; a failure does not stop the loop, and the failed item is
        /// collected. A non-empty list returns DataOKResult with the number requested, failures
        /// included: 3 requests with 1 failure gives DataOKResult(3) and one failed item. An empty
        /// list returns Result.OKResult.
        /// </summary>
        public Result TryActivateAgents(IDbClient dbClient, List<AgentActivationInfo> agentActivations, out IEnumerable<AgentActivationInfo> failedActivations)
        {
            failedActivations = null;

            Result returnValue;
            List<AgentActivationInfo> theFailedActivations = new List<AgentActivationInfo>();

            try
            {
                returnValue = Result.OKResult;

                if (agentActivations.Count > 0)
                {
                    foreach (var activation in agentActivations)
                    {
                        returnValue = AgentDataAccess.TryActivate(dbClient, DispatcherID, activation);

                        if (!returnValue)
                        {
                            //backup failed activation to return for caching to be added at a later time
                            theFailedActivations.Add(activation);
                        }
                    } // each activation                    
                }

                if (agentActivations.Count > 0)
                {
                    returnValue = new DataOKResult(agentActivations.Count);
                }
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            // Set after the catch, so failures gathered before an exception are still handed back;
            // null means none failed.
            if (theFailedActivations.Count > 0)
            {
                failedActivations = theFailedActivations;
            }
            return returnValue;
        }

        public Result TryUpdateProtocolEncryption(ObjectModel.ComponentProperties.ProtocolEncryptionDispatcherType newProtocolEncryption)
        {
            Result returnValue;
            IDbClient dbClient = null;

            try
            {
                returnValue = ClientPool.TryGetClient(out dbClient);

                if (returnValue)
                {
                    // Only ENABLED maps to true; any other value turns encryption off.
                    bool enabled = newProtocolEncryption == ObjectModel.ComponentProperties.ProtocolEncryptionDispatcherType.ENABLED;
                    returnValue = DispatcherDataAccess.TryUpdateProtocolEncryption(dbClient, DispatcherID, enabled);
                }
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return returnValue;
        }
        
        /// <summary>
        /// The network-name setting is removed first, and the dispatcher row is deleted only if
        /// that succeeds. The Unregister audit and the list trigger follow a successful row delete,
        /// and their results are ignored.
        /// </summary>
        public Result TryDelete(IDbClient dbClient)
        {
            Result returnValue;

            try
            {
                returnValue = SettingDataAccess.TryDeleteSetting(dbClient, SettingType.DISPATCHERNETNAME, DispatcherID);
                if (returnValue)
                {
                    returnValue = DispatcherDataAccess.TryDelete(dbClient, DispatcherID);
                    if (returnValue)
                    {
                        this.TryAudit(dbClient, AuditAction.Unregister, string.Empty, DispatcherID.ToELROVANString());

                        SettingDataAccess.TryUpdateTrigger(dbClient, SettingType.DISPATCHERLISTGUID);
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            return returnValue;
        }

        /// <summary>
        /// True only when the status query succeeds and finds no row; a failed query or an
        /// exception returns false, so failure looks the same as an existing dispatcher.
        /// </summary>
        public bool IsNew(IDbClient dbClient)
        {
            bool isNew = false;

            Result result;

            try
            {
                int currentDispatcherStatus;
                result = DispatcherDataAccess.TryGetStatus(dbClient, DispatcherID, out currentDispatcherStatus);

                if (result)
                {
                    if (!result.HasRecordsAffected)
                    {
                        isNew = true;
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return isNew;
        }
      
        #endregion

        #endregion

        /// <summary>
        /// The outcome of the role decision in TrySetAsRoleServiceProvider, which selects what its
        /// switch does.
        /// </summary>
        private enum RoleProviderActionType
        {
            NoActionRequired = 0,
            TakeOverRoleServices = 1,
            ReleaseRoleServices = 2,
        }
    }
}
