/*
 * Handles an agent's lifecycle in the database: logon with first-time registration or update of a
 * known agent, scheduling of new-agent and every-boot jobs, loading the agent's effective
 * properties, and uninstalling or deleting its records. Public entry points either take an
 * IDbClient from the caller or borrow one from ClientPool, return it in a finally block, and
 * delegate to the client-taking overload. Methods report through a Result: exceptions inside the
 * try blocks are turned into FailedResult and passed to ExceptionHandler, while the argument
 * checks placed before them throw to the caller. Steps are chained so each runs only while the
 * previous Result succeeds, and the first failing Result is what the caller gets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.Files;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Licensing;
using ELROVAN.AutomationManager.Licensing.Count;
using ELROVAN.AutomationManager.ObjectModel.Auditing;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Cache;
using ELROVAN.AutomationManager.DataAccess.Jobs.Lockdown;
using ELROVAN.AutomationManager.ObjectModel.Lockdown;
using ELROVAN.AutomationManager.Transactions.Components.LockdownTransactions;
using ELROVAN.AutomationManager.Workflows.Schedulers;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Components.LockdownTransactionHandlers;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using GalvoMex;
using GalvoMex.DataAccess;
using GalvoMex.DataAccess.CommandTextEscaping.Javascript;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.DataAccess.DbClient.Exceptions;

namespace ELROVAN.AutomationManager.Workflows
{
    public static partial class AgentWorkflows
    {
        /// <summary>
        /// Logon on a caller-supplied client with no preferred communication GUID; passing
        /// Guid.Empty means a new GUID is generated if the agent has to be registered.
        /// </summary>
        public static Result TryLogon(IDbClient dbClient, FullAgent agent, Guid dispatcherId, string dispatcherName, bool isSsl, LicenseSummary licenseSummary, CryptoType cryptoType, out Guid communicationGUID)
        {
            return TryLogOn(dbClient, agent, dispatcherId, dispatcherName, isSsl, licenseSummary, cryptoType, Guid.Empty, out communicationGUID);
        }

        /// <summary>
        /// Logon on a caller-supplied client; a non-empty agentCommunicationGuid becomes the
        /// agent's communication GUID when a new registration is inserted.
        /// </summary>
        public static Result TryLogon(IDbClient dbClient, FullAgent agent, Guid dispatcherId, string dispatcherName, bool isSsl, LicenseSummary licenseSummary, CryptoType cryptoType, Guid agentCommunicationGuid, out Guid communicationGUID)
        {
            return TryLogOn(dbClient, agent, dispatcherId, dispatcherName, isSsl, licenseSummary, cryptoType, agentCommunicationGuid, out communicationGUID);
        }

        /// <summary>
        /// Pooled variant: borrows a client, runs the shared logon logic and always hands the
        /// client back. communicationGUID stays Guid.Empty if no client is obtained.
        /// </summary>
        public static Result TryLogOn(Guid dispatcherId, FullAgent agent, string dispatcherName, bool isSsl, LicenseSummary licenseSummary, CryptoType cryptoType, Guid agentCommunicationGuid, out Guid communicationGUID)
        {
            // Checked before the try block, so a null summary throws to the caller instead of
            // becoming a FailedResult, and no pooled client is borrowed.
            if (licenseSummary == null)
            {
                throw new ArgumentNullException("licenseSummary");
            }

            Result logonResult;
            IDbClient dbClient = null;
            communicationGUID = Guid.Empty;
            try
            {
                logonResult = ClientPool.TryGetClient(out dbClient);
                if (logonResult)
                {
                    logonResult = TryLogOn(dbClient, agent, dispatcherId, dispatcherName, isSsl, licenseSummary, cryptoType, agentCommunicationGuid, out communicationGUID);
                }
            }
            catch (Exception ex)
            {
                logonResult = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Runs on every path so a borrowed client goes back to the pool even after an
                // exception.
                ClientPool.ReturnClient(ref dbClient);
            }

            return logonResult;
        }

        /// <summary>
        /// Verifies the agent's ID, reads its deployment status, then either registers it (insert,
        /// boundary lookup, agent-changed trigger, Register audit, new-agent jobs) or updates the
        /// existing row and raises the logon-status trigger. A successful logon in either branch
        /// ends with a Logon audit entry.
        /// </summary>
        private static Result TryLogOn(IDbClient dbClient, FullAgent agent, Guid dispatcherId, string dispatcherName, bool isSsl, LicenseSummary licenseSummary, CryptoType cryptoType, Guid agentCommunicationGuid, out Guid communicationGUID)
        {
            bool unregistered = false;


            if (licenseSummary == null)
            {
                throw new ArgumentNullException("licenseSummary");
            }

            communicationGUID = Guid.Empty;

            Result logonResult;
            try
            {
                if (agent.IsValid)
                {
                    // If verification fails nothing else runs and its Result is returned as is.
                    logonResult = agent.ID.TryVerify(dbClient);
                    if (logonResult)
                    {
                        // Also fills communicationGUID with the value stored for the agent; the
                        // registered branch reuses it and the new-registration branch overwrites
                        // it.
                        logonResult = AgentDataAccess.TryGetDeploymentStatus(dbClient, agent.AgentId, out bool registered, out bool pullOnce, out string mainBrokerAddress, out communicationGUID);

                        if (logonResult)
                        {
                            // Only for pull-once deployments does an empty broker address fall
                            // back to the dispatcher's name; otherwise the stored address is used
                            // as read, even if empty.
                            if (pullOnce)
                            {
                                if (string.IsNullOrEmpty(mainBrokerAddress))
                                {
                                    mainBrokerAddress = dispatcherName;
                                }
                            }
                            agent.FullEntity.FirstDispatcher = mainBrokerAddress;
                            if (!registered)
                            {
                                // The count type chooses which boundary the summary reports:
                                // OEMCSC for that one system type, Regular for all others.
                                LicenseCountType cantCountType = LicenseCountType.Regular;
                                if (agent.FullEntity.SystemInfo.SystemType == SystemType.OEMCranberrySmartClient)
                                {
                                    cantCountType = LicenseCountType.OEMCSC;
                                }
                                string licenseBoundary = licenseSummary.GetLicenseBoundary(cantCountType);
                                // The flag passed to TryInsert as unregistered is false only when
                                // the boundary equals exactly "Grey" or "Red" (ordinal,
                                // case-sensitive); any other string makes it true. A null boundary
                                // throws here and ends as a FailedResult.
                                unregistered = !(licenseBoundary.Equals("Grey") || licenseBoundary.Equals("Red"));

                                // Identity fields are copied from the verified ID before the row
                                // is written, in both branches.
                                agent.FullEntity.IdentityInfo.ComponentId = agent.AgentId;
                                agent.FullEntity.IdentityInfo.UniqueId = agent.ID.UniqueID;
                                // Example: the first TryLogon overload passes Guid.Empty, so a
                                // fresh GUID is generated; a caller passing a non-empty GUID gets
                                // that same GUID back in communicationGUID.
                                communicationGUID = agentCommunicationGuid.Equals(Guid.Empty) ? Guid.NewGuid() : agentCommunicationGuid;

                                logonResult = AgentDataAccess.TryInsert(dbClient, agent.FullEntity, dispatcherId, isSsl, unregistered, communicationGUID, cryptoType);
                                if (logonResult)
                                {
                                    // The boundary is read after the insert and its Result decides
                                    // the outcome; the trigger, audit and job-scheduling calls
                                    // below have their Results ignored.
                                    logonResult = agent.TryGetBoundary(dbClient);
                                    if (logonResult)
                                    {
                                        // Processed or queued under ProcessOrQueueStrategy; a
                                        // failure here does not change logonResult.
                                        UpdateTriggerTransaction settingTransaction = new UpdateTriggerTransaction(SettingType.AGENTCHANGEDGUID);
                                        TransactionProcessor.TryProcessTransaction(dbClient, settingTransaction, TransactionProcessor.ProcessOrQueueStrategy);
                                        agent.TryAudit(dbClient, AuditAction.Register, string.Empty, dispatcherId.ToELROVANString());
                                        // Only a newly registered agent gets the new-agent master
                                        // jobs scheduled.
                                        TryCreateNewAgentJobs(dbClient, agent.AgentId, agent.Name);
                                    }
                                }
                            }
                            else
                            {
                                // For a known agent the boundary is loaded first because the
                                // licence check below takes it as input.
                                logonResult = agent.TryGetBoundary(dbClient);
                                if (logonResult)
                                {
                                    // fromCSC is true when the summary does not license the agent
                                    // for its boundary and system type; TryUpdate stores it.
                                    bool fromCSC = !licenseSummary.IsAgentLicensed(agent.AgentBoundary, agent.FullEntity.SystemInfo.SystemType);

                                    agent.FullEntity.IdentityInfo.ComponentId = agent.AgentId;
                                    agent.FullEntity.IdentityInfo.UniqueId = agent.ID.UniqueID;
                                    // When the agent was unregistered and then deleted,
                                    // the cryptineAgentCommunicationTable's row wasn't deleted.
                                    // We need to insert new communicationGuid
                                    if (communicationGUID.Equals(Guid.Empty))
                                    {
                                        communicationGUID = Guid.NewGuid();
                                    }
                                    // Uses the stored GUID, or the one generated just above when
                                    // the stored row had none.
                                    logonResult = AgentDataAccess.TryUpdate(dbClient, agent.FullEntity, dispatcherId, isSsl, fromCSC, communicationGUID, cryptoType);
                                    // Called after the update whatever its Result; its own
                                    // failures are only logged, so it never changes logonResult.
                                    LogonStatusChanged(dbClient);
                                }
                            }
                        }
                        // Also reached after a failed deployment-status read, but then logonResult
                        // is false and no audit is written.
                        if (logonResult)
                        {
                            // Produces text of the form Version "…" with the agent's version
                            // between double quotes.
                            string version = string.Format("Version \"{0}\"", agent.FullEntity.Version);
                            agent.TryAudit(dbClient, AuditAction.Logon, version, dispatcherId.ToELROVANString());
                        }
                    }
                }
                else
                {
                    // Invalid agent data fails without touching the database.
                    logonResult = new FailedResult("Invalid agent logon data");
                }
            }
            catch (Exception ex)
            {
                logonResult = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            return logonResult;
        }

        /// <summary>
        /// For a newly registered agent, loads a NewAgentJobScheduler targeting that agent for each
        /// master job returned by the new-agent query and schedules or queues its next job. The
        /// loop stops at the first failing Result and the last Result is returned; the logon path
        /// ignores it.
        /// </summary>
        private static Result TryCreateNewAgentJobs(IDbClient dbClient, Guid agentId, string agentName)
        {
            NewAgentJobScheduler scheduler;
            WhoSettings whoSettings;
            Result result;
            IDataReader reader = null;
            try
            {
                List<Guid> masterJobIds;
                result = MasterJobDataAccess.TryGetNewAgentMasterJobIds(dbClient, out masterJobIds);
                // HasRecordsAffected is required, so an empty list returns the lookup's own Result
                // and schedules nothing.
                if (result.HasRecordsAffected)
                {
                    foreach (Guid masterJobId in masterJobIds)
                    {
                        // A fresh WhoSettings per master job, naming only this agent.
                        whoSettings = new WhoSettings(agentId, agentName, false);
                        result = NewAgentJobScheduler.TryLoad(dbClient, masterJobId, whoSettings, out scheduler);
                        // A master job that loads no records is skipped; the loop only stops when
                        // result is a failure, so a successful load with no records moves on to
                        // the next master job.
                        if (result.HasRecordsAffected)
                        {
                            Guid jobId;
                            result = scheduler.TryScheduleOrQueueNextJob(dbClient, out jobId, TransactionProcessor.ProcessOrQueueStrategy);
                        }
                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Schedules the agent's every-boot jobs, but only when none of its earlier every-boot jobs
        /// is still unfinished. The dbClient check throws before the try, so it reaches the caller.
        /// </summary>
        public static Result TryCreateBootJobs(IDbClient dbClient, Guid agentId, string agentName, bool resumed)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException("dbClient");
            }

            Result result;
            try
            {
                // When hasNotFinishedEveryBootJobs is true nothing is scheduled and the successful
                // check Result is returned.
                result = AgentDataAccess.TryCheckHasNotFinishedEveryBootJobs(dbClient, agentId, out bool hasNotFinishedEveryBootJobs);
                if (result)
                {
                    if (!hasNotFinishedEveryBootJobs)
                    {
                        List<Guid> masterJobList;
                        // resumed is passed to the query, which decides how it affects the
                        // returned master job list.
                        result = AgentDataAccess.TryGetEveryBootJobs(dbClient, agentId, resumed, out masterJobList);
                        if (result.HasRecordsAffected)
                        {
                            // One WhoSettings is shared by every scheduler in the loop, all
                            // targeting this agent.
                            WhoSettings whoSettings = new WhoSettings(agentId, agentName, false);
                            foreach (Guid masterJobId in masterJobList)
                            {
                                EveryBootJobScheduler scheduler;
                                result = EveryBootJobScheduler.TryCreate(dbClient, masterJobId, whoSettings, out scheduler);
                                if (result.HasRecordsAffected)
                                {
                                    Guid nextJobId;
                                    // Uses ProcessOnlyStrategy, where the new-agent path uses
                                    // ProcessOrQueueStrategy.
                                    result = scheduler.TryScheduleOrQueueNextJob(dbClient, out nextJobId, TransactionProcessor.ProcessOnlyStrategy);
                                    // The break sits inside the loaded branch, so a scheduler that
                                    // fails to load does not stop the loop; only a failed
                                    // scheduling does, and a later iteration can overwrite an
                                    // earlier load failure.
                                    if (!result)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Pooled variant of the properties lookup; agentProperties stays null unless the inner
        /// call sets it.
        /// </summary>
        public static Result TryGetProperties(Guid agentId, out AgentProperties agentProperties)
        {
            agentProperties = null;
            IDbClient dbClient = null;
            Result result;
            try
            {
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    result = TryGetProperties(dbClient, agentId, out agentProperties);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// Resolves an agent's properties: TeamProperties.TryLoad receives the cached global
        /// properties, and AgentProperties.TryLoad receives either the primary team's properties
        /// or, without a usable team, the global ones.
        /// </summary>
        public static Result TryGetProperties(IDbClient dbClient, Guid agentId, out AgentProperties agentProperties)
        {
            agentProperties = null;
            Result result;
            try
            {
                Guid primaryTeamId;
                result = AgentDataAccess.TryGetPrimaryTeamId(dbClient, agentId, out primaryTeamId);
                if (result)
                {
                    GlobalProperties globalProperties;
                    result = CachedDataProvider.Instance.GlobalProperties.TryGet(dbClient, out globalProperties);
                    // If the cache returns no global properties, nothing more is loaded and
                    // agentProperties stays null while result may still be successful.
                    if (result.HasRecordsAffected)
                    {
                        // Example: an agent with no primary team gets an invalid id here and loads
                        // directly from the global properties.
                        if (primaryTeamId.IsValid())
                        {
                            TeamProperties teamProperties;
                            result = TeamProperties.TryLoad(dbClient, primaryTeamId, globalProperties, out teamProperties);
                            if (result)
                            {
                                // A team that loads successfully but finds no record falls back to
                                // the global properties, the same as having no team.
                                if (result.HasRecordsAffected)
                                {
                                    result = AgentProperties.TryLoad(dbClient, agentId, teamProperties, out agentProperties);
                                }
                                else
                                {
                                    result = AgentProperties.TryLoad(dbClient, agentId, globalProperties, out agentProperties);
                                }
                            }
                        }
                        else
                        {
                            result = AgentProperties.TryLoad(dbClient, agentId, globalProperties, out agentProperties);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Deletes an agent's records while keeping its history, then writes an Unregister audit
        /// and raises the agent-changed trigger. The audit and trigger Results are ignored; the
        /// delete Result is returned.
        /// </summary>
        public static Result TryUninstall(Guid agentId, string agentName, Guid dispatcherId)
        {
            IDbClient dbClient = null;
            Result uninstallResult;
            try
            {
                // An invalid id needs no database access, so no client is borrowed.
                if (agentId.IsValid())
                {
                    uninstallResult = ClientPool.TryGetClient(out dbClient);
                    if (uninstallResult)
                    {
                        // deleteHistory is false, so job stats, query results, query images, logs,
                        // jobs, change sets and snapshot audit trails remain.
                        uninstallResult = TryDelete(dbClient, agentId, false);
                        if (uninstallResult)
                        {
                            Auditor.TryAudit(dbClient, AuditClass.AgentComponent, agentId.ToELROVANString(), agentName, AuditAction.Unregister, string.Empty, dispatcherId.ToELROVANString());
                            UpdateTriggerTransaction settingTransaction = new UpdateTriggerTransaction(SettingType.AGENTCHANGEDGUID);
                            TransactionProcessor.TryProcessTransaction(dbClient, settingTransaction, TransactionProcessor.ProcessOrQueueStrategy);
                        }
                    }
                }
                else
                {
                    // Treat no ID as being already uninstalled
                    uninstallResult = new DataOKResult(0);
                }
            }
            catch (Exception ex)
            {
                uninstallResult = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return uninstallResult;
        }

        /// <summary>
        /// Removes an agent's data in a fixed order, each step running only while the previous one
        /// succeeded, so the first failure stops the chain and is returned. The agent row is
        /// deleted last, after team membership, properties and settings. Steps already done are not
        /// undone here when a later one fails.
        /// </summary>
        public static Result TryDelete(IDbClient dbClient, Guid agentId, bool deleteHistory)
        {
            Result agentDeletedResult;

            try
            {
                // Starting from OKResult lets the shared steps below run when deleteHistory is
                // false.
                agentDeletedResult = Result.OKResult;
                // History is removed only on request; TryUninstall passes false.
                if (deleteHistory)
                {
                    agentDeletedResult = JobStatsDataAccess.TryDeleteJobStatsForAgent(dbClient, agentId);
                    if (agentDeletedResult)
                    {
                        agentDeletedResult = QueryResultsDataAccess.TryDeleteQueryResultsForAgent(dbClient, agentId);
                    }
                    if (agentDeletedResult)
                    {
                        agentDeletedResult = QueryImageDataAccess.TryDeleteQueryImagesForAgent(dbClient, agentId);
                    }
                    if (agentDeletedResult)
                    {
                        agentDeletedResult = LogsDataAccess.TryDeleteForAgent(dbClient, agentId);
                    }
                    if (agentDeletedResult)
                    {
                        agentDeletedResult = JobsDataAccess.TryDeleteForAgent(dbClient, agentId);
                    }
                    if (agentDeletedResult)
                    {
                        agentDeletedResult = ChangeSetsDataAccess.TryDeleteForAgent(dbClient, agentId);
                    }
                    if(agentDeletedResult)
                    {
                        agentDeletedResult = AuditsDataAccess.TryDeleteSnapshotDetectedAuditTrailForAgent(dbClient, agentId);
                    }
                }
                if (agentDeletedResult)
                {
                    agentDeletedResult = TryRemoveFromTeams(dbClient, agentId);
                }
                if (agentDeletedResult)
                {
                    agentDeletedResult = PropertiesDataAccess.TryDeleteForAgent(dbClient, agentId);
                }
                if (agentDeletedResult)
                {
                    agentDeletedResult = SettingDataAccess.TryDeleteSettingsForAgent(dbClient, agentId);
                }

                if (agentDeletedResult)
                {
                    agentDeletedResult = AgentDataAccess.TryDelete(dbClient, agentId);
                }
            }
            catch (Exception ex)
            {
                agentDeletedResult = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return agentDeletedResult;
        }

        /// <summary>
        /// Raises the agent-logon-status trigger, borrowing a pooled client only when none is given
        /// and returning only a client it borrowed. Failures are logged and swallowed, and the
        /// method returns nothing.
        /// </summary>
        public static void LogonStatusChanged(IDbClient dbClient)
        {
            bool getClient = false;
            Result result;
            try
            {
                if (dbClient == null)
                {
                    result = ClientPool.TryGetClient(out dbClient);
                    if (!result)
                    {
                        // The finally block still runs, but getClient is false so nothing goes
                        // back to the pool.
                        return;
                    }

                    // Set only after a successful borrow, so a caller's own client is never
                    // returned to the pool.
                    getClient = true;
                }

                UpdateTriggerTransaction updateTriggerTransaction = new UpdateTriggerTransaction(SettingType.AGENTLOGONSTATUSCHANGED);
                TransactionProcessor.TryProcessTransaction(dbClient, updateTriggerTransaction, TransactionProcessor.ProcessOrQueueStrategy);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                if (getClient)
                {
                    ClientPool.ReturnClient(ref dbClient);
                }
            }
        }
    }
}
