/*
 * Static workflows for master jobs. TryInvokeProject resolves an id as a project, module or
 * runbook, builds an immediate job template for one agent, and schedules it inside a transaction
 * on a pooled client. Other methods assign an agent, activate queued jobs, abort jobs and their
 * waiting agent jobs, and queue finish and notification transactions, all on the caller's client.
 * The export family writes a master job, its agent jobs, task overviews, trace details, parameters
 * and embedded log content into one XML document, in that order. The cleanup methods delete rows
 * listed in a temp table and report the counts to the executing job's current activity. Methods
 * report through Result: truthiness means success, and HasRecordsAffected separates "found or
 * changed something" from an empty success.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.Files;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Entities.Query;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Auditing;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Tasks;
using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows.Schedulers;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.ZLib;
using GuidExtensionMethods = GalvoMex.GuidExtensionMethods;
using JobStatusType = ELROVAN.AutomationManager.Enums.JobStatusType;

#endregion

namespace ELROVAN.AutomationManager.Workflows
{
    /// <summary>
    /// The class holds no state, so every piece of context travels through parameters. Only
    /// TryInvokeProject takes a client from the pool and returns it. Every other method works on
    /// the IDbClient its caller passes in and does not return it. TryActivate opens its own
    /// transaction on that client. TryAssignAgent, TryAbort and the cleanup methods begin no
    /// transaction of their own.
    /// </summary>
    public static class MasterJobWorkflows
    {
        /// <summary>
        /// The id is tried as a Project, then as a Module, then as a Runbook, and the first load
        /// that affects records decides the kind. The matching What settings, with parameters taken
        /// from jobParams, are combined with immediate timing and a Who for the agent. The
        /// resulting template is then scheduled and committed. agentJobId is filled only when a job
        /// was scheduled and an agent job could be found for it. Otherwise it stays Guid.Empty,
        /// even when the method reports success.
        /// </summary>
        public static Result TryInvokeProject(Guid projectId, Guid agentId, string agentName, XmlDocument jobParams,
            JobInvokerType jobInvoker, out Guid agentJobId)
        {
            // The out value is set before any early return, so every exit path leaves it defined,
            // and empty unless the final lookup succeeds.
            agentJobId = Guid.Empty;

            string notSupportedMessage;
            // The edition check runs before a client is taken from the pool. An unsupported
            // invoker therefore costs no database access and returns the edition's own message as
            // a failure.
            if (!ProductEdition.InvokerIsSupported(jobInvoker, out notSupportedMessage))
            {
                Result notSupportedResult = new FailedResult(notSupportedMessage);
                return notSupportedResult;
            }

            // transactionOpen is true only between a successful begin and the explicit commit or
            // rollback. The finally block reads it to roll back a transaction that an exception
            // left open.
            bool transactionOpen = false;
            IDbClient dbClient = null;
            Result result;

            try
            {
                // The client comes from the pool, and the finally block returns it on every exit,
                // early returns included.
                result = ClientPool.TryGetClient(out dbClient);
                if (!result)
                {
                    return result;
                }

                // whatSettings stays null when no project, module or runbook exists for the id. It
                // also stays null when the What load for the found item affects no records. Both
                // cases end at the null check further down.
                WhatSettings whatSettings = null;

                result = Project.TryLoad(dbClient, projectId, out var project);
                if (!result)
                {
                    return result;
                }

                // A successful load with no records means "no project with this id", and only then
                // is the module load tried. A failed load returns at once without trying the other
                // kinds.
                if (result.HasRecordsAffected)
                {
                    // A project flagged LimitInvoke fails with NotSchedulable. The module and
                    // runbook loads are not tried for it.
                    if (!project.LimitInvoke)
                    {
                        // The project and module branches build the parameter list with
                        // GetJobInputParamerterList. The runbook branch uses the
                        // JobInputParameterList constructor instead.
                        JobInputParameterList parameters = JobInputParameterList.GetJobInputParamerterList(project, jobParams);

                        result = WhatProject.TryLoad(dbClient, projectId, parameters, out var whatProject);
                        if (!result)
                        {
                            return result;
                        }

                        if (result.HasRecordsAffected)
                        {
                            whatSettings = whatProject;
                        }
                    }
                    else
                    {
                        return new FailedResult(CannotExecuteReason.NotSchedulable);
                    }
                }
                else
                {
                    // The module lookup runs only when no project record was found. Its
                    // LimitInvoke handling mirrors the project branch.
                    result = Module.TryLoad(dbClient, projectId, out var module);
                    if (!result)
                    {
                        return result;
                    }

                    if (result.HasRecordsAffected)
                    {
                        if (!module.LimitInvoke)
                        {
                            JobInputParameterList parameters = JobInputParameterList.GetJobInputParamerterList(module, jobParams);

                            result = WhatModule.TryLoad(dbClient, projectId, parameters, out var whatModule);
                            if (!result)
                            {
                                return result;
                            }

                            if (result.HasRecordsAffected)
                            {
                                whatSettings = whatModule;
                            }
                        }
                        else
                        {
                            return new FailedResult(CannotExecuteReason.NotSchedulable);
                        }
                    }
                    else
                    {
                        // The runbook is the last kind tried. If it is missing too, result is a
                        // success with no records and whatSettings stays null.
                        result = Runbook.TryLoad(dbClient, projectId, out var runbook);
                        if (!result)
                        {
                            return result;
                        }

                        if (result.HasRecordsAffected)
                        {
                            if (!runbook.LimitInvoke)
                            {
                                JobInputParameterList parameters = new JobInputParameterList(runbook, jobParams);
                        
                                result = WhatRunbook.TryLoad(dbClient, projectId, parameters, out var whatRunbook);
                                if (!result)
                                {
                                    return result;
                                }

                                if (result.HasRecordsAffected)
                                {
                                    whatSettings = whatRunbook;
                                }
                            }
                            else
                            {
                                return new FailedResult(CannotExecuteReason.NotSchedulable);
                            }
                        }
                    }
                }

                // This returns the last load's result, normally a success with no records
                // affected. The caller sees success, but agentJobId stays empty.
                if (whatSettings == null)
                {
                    return result;
                }

                // Invocation uses immediate timing instead of the item's own schedule settings.
                WhenSettings whenSettings = new WhenImmediate(false);

                // The agent name is looked up only when the caller passed a blank one. If no
                // metadata record exists, the blank name is kept and still used for the Who
                // settings.
                if (string.IsNullOrWhiteSpace(agentName))
                {
                    result = AgentDataAccess.TryGetMetaData(dbClient, agentId, out var agentMetaData);
                    if (!result)
                    {
                        return result;
                    }

                    if (result.HasRecordsAffected)
                    {
                        agentName = agentMetaData.Name;
                    }
                }

                WhoSettings whoSetttings = new WhoSettings(agentId, agentName, false);
                // The description is the What type and name joined by one space. For example, a
                // Type rendering as Module with WhatName Backup gives "Module Backup".
                string newDesc = $"{whatSettings.Type} {whatSettings.WhatName}";
                JobInvoker newInvoker = new JobInvoker(jobInvoker);
                JobTemplate newTemplate = new JobTemplate(newDesc, newInvoker, whatSettings, whenSettings, whoSetttings, MasterJobFlags.NoFlags);

                // Only scheduler creation and scheduling run inside the transaction. The loads
                // above read outside it.
                result = dbClient.TryBeginTransaction();
                if (!result)
                {
                    return result;
                }

                transactionOpen = true;

                Guid scheduledJobId = Guid.Empty;

                // Scheduling runs only when a scheduler was created with records affected. If
                // creation succeeds without records, result is still truthy, so the empty
                // transaction is committed and scheduledJobId stays Guid.Empty.
                result = SchedulerFactory.TryCreateScheduler(dbClient, newTemplate, out JobScheduler scheduler);
                if (result.HasRecordsAffected)
                {
                    result = scheduler.TryScheduleOrQueueNextJob(dbClient, out scheduledJobId, TransactionProcessor.ProcessOnlyStrategy);
                }

                // A successful path commits and any failure rolls back. transactionOpen is cleared
                // afterwards either way, so the finally block does not roll back a second time.
                if (result)
                {
                    result = dbClient.TryCommitTransaction();
                }
                else
                {
                    dbClient.RollbackTransaction();
                }

                transactionOpen = false;

                // A failed schedule or a failed commit returns here, and agentJobId stays empty.
                if (!result)
                {
                    return result;
                }

                // The agent job is searched only when scheduling produced a valid master job id.
                if (scheduledJobId.IsValid())
                {
                    // The lookup first runs with the flag false. Only if that finds no record is
                    // it repeated with the flag true, and the second lookup's result becomes the
                    // method's result.
                    result = JobsDataAccess.TryFindJob(dbClient, scheduledJobId, agentId, false, out agentJobId);
                    
                    if (!result.HasRecordsAffected)
                    {
                        result = JobsDataAccess.TryFindJob(dbClient, scheduledJobId, agentId, true, out agentJobId);
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception becomes a FailedResult after it is passed to the exception handler.
                // The finally block still rolls back any open transaction and returns the client.
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                // This rollback runs only when an exception escaped between begin and the explicit
                // commit or rollback above.
                if (transactionOpen)
                {
                    dbClient.RollbackTransaction();
                }
                ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// The agent id and name are written onto the master job. The agent's schedule guid is
        /// refreshed only when that update changed a row. With no row changed, the update result is
        /// returned unchanged. This method has no try/catch, so exceptions reach the caller, and no
        /// transaction of its own.
        /// </summary>
        public static Result TryAssignAgent(IDbClient dbClient, Guid masterJobId, IAgentMetaData agent)
        {
            Result result = MasterJobDataAccess.TryUpdateAgent(dbClient, masterJobId, agent.Id, agent.Name);

            if (result.HasRecordsAffected)
            {
                result = AgentWorkflows.TryUpdateAgentScheduleGuid(dbClient, new WhoSettings(agent.Id, agent.Name, false));
            }

            return result;
        }

        /// <summary>
        /// Only a Queued master job is activated. Any other status returns DataOKResult(0), and
        /// resultStatus holds the status that was read. For a queued job, a transaction marks it
        /// active, loads its scheduler and lets the scheduler activate it. resultStatus becomes
        /// Active only after the commit succeeds.
        /// </summary>
        public static Result TryActivate(IDbClient dbClient, Guid masterJobId, out JobStatusType resultStatus)
        {
            resultStatus = JobStatusType.Unknown;
            bool transactionOpen = false;
            Result result;
            
            try
            {
                // resultStatus takes the stored status directly, so early returns report the
                // status the job actually had. A missing job returns the lookup result, which has
                // no records.
                result = MasterJobDataAccess.TryGetJobStatus(dbClient, masterJobId, out resultStatus);

                if (!result.HasRecordsAffected)
                {
                    return result;
                }

                JobStatusType jobStatus = resultStatus;

                if (jobStatus != JobStatusType.Queued)
                {
                    // A zero-record success tells the caller "nothing was activated" without
                    // signalling an error.
                    return new DataOKResult(0);
                }

                result = dbClient.TryBeginTransaction();
                if (!result)
                {
                    return result;
                }

                transactionOpen = true;

                // The scheduler is loaded only when the activate update touched a row.
                // TryLoadScheduler returns a success with no records when the job has neither a
                // runbook nor a usable recurring schedule. In that case the scheduler step is
                // skipped, yet the commit still happens and Active is reported.
                result = MasterJobDataAccess.TryActivate(dbClient, masterJobId);

                if (result.HasRecordsAffected)
                {
                    result = TryLoadScheduler(dbClient, masterJobId, out var masterJobScheduler);

                    if (result.HasRecordsAffected)
                    {
                        result = masterJobScheduler.TryActivateJob(dbClient, masterJobId);
                    }
                }

                // A truthy result commits the transaction, including an empty success from a job
                // without a scheduler, and a failed result rolls it back.
                if (result)
                {
                    result = dbClient.TryCommitTransaction();

                    // The flag is cleared right after the commit attempt, so the finally block
                    // never rolls back a commit that was already tried. A failed commit returns
                    // with resultStatus still Queued.
                    transactionOpen = false;

                    if (!result)
                    {
                        return result;
                    }

                    resultStatus = JobStatusType.Active;
                }
                else
                {
                    // On failure the transaction is rolled back here, and resultStatus keeps the
                    // Queued value read earlier.
                    dbClient.RollbackTransaction();

                    transactionOpen = false;
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                // This rollback is reached only if an exception was thrown while the transaction
                // was open.
                if (transactionOpen)
                {
                    dbClient.RollbackTransaction();
                }
            }

            return result;
        }

        /// <summary>
        /// The method returns OK without further work only when the completion check succeeds and
        /// reports no dependent runbook. A failed check, or one that reports a dependent runbook,
        /// queues a FinishMasterJobTransaction. Its third argument is true exactly when the check
        /// failed. lastExecutedTasks may be null, as TryAbortNotActiveAgentJobs passes it.
        /// </summary>
        public static Result TryFinishIfCompleted(IDbClient dbClient, Guid masterJobId, XmlDocument lastExecutedTasks)
        {
            Result result = MasterJobDataAccess.TryCheckCompleted(dbClient, masterJobId, out var hasDependentRunbook);

            if (result && !hasDependentRunbook)
            {
                return Result.OKResult;
            }

            FinishMasterJobTransaction finishTransaction = new FinishMasterJobTransaction(masterJobId, lastExecutedTasks, !result);

            // QueueOnlyStrategy is passed here, whereas TryInvokeProject schedules with
            // ProcessOnlyStrategy.
            result = TransactionProcessor.TryProcessTransaction(dbClient, finishTransaction, TransactionProcessor.QueueOnlyStrategy);

            return result;
        }

        /// <summary>
        /// The scheduler kind is chosen from the master job's stored scheduler data. A runbook
        /// scheduler wins when a runbook job guid is valid and the job is flagged as a runbook job.
        /// Otherwise a recurring scheduler is built when a recurring guid is valid and the schedule
        /// time is a real time. Any other case returns DataOKResult(0) with a null scheduler, so
        /// callers must test HasRecordsAffected before using it.
        /// </summary>
        internal static Result TryLoadScheduler(IDbClient dbclient, Guid masterJobId, out BluePrintJobScheduler scheduler)
        {
            scheduler = null;

            Result result = MasterJobDataAccess.TryGetSchedulerData(dbclient, masterJobId, out MasterJobSchedulerEntity jobData);

            if (!result.HasRecordsAffected)
            {
                return result;
            }

            // A missing guid is turned into Guid.Empty, so it goes through the same IsValid check
            // as any stored value.
            Guid runbookJobGuid = jobData.RunBookJobGuid ?? Guid.Empty;

            if (runbookJobGuid.IsValid() && jobData.IsRunBookJob)
            {
                // The runbook branch returns right away, so the recurring data is ignored for
                // runbook jobs even when it is present.
                result = RunbookJobScheduler.TryLoad(dbclient, runbookJobGuid, out RunbookJobScheduler runbookJobScheduler);

                scheduler = runbookJobScheduler;

                return result;
            }

            Guid recurringJobGuid = jobData.RecurringJobGuid ?? Guid.Empty;

            // A recurring scheduler needs a schedule time that is neither of the two sentinel
            // times, THE_BEGINNING_OF_TIME or THE_END_OF_TIME.
            if (recurringJobGuid.IsValid()
                && !jobData.ScheduleDateTime.Equals(Constants.Schedulers.THE_BEGINNING_OF_TIME)
                && !jobData.ScheduleDateTime.Equals(Constants.Schedulers.THE_END_OF_TIME))
            {
                // The stored schedule time is converted with the current local time passed to
                // ToDate, and that value seeds the recurring scheduler.
                result = RecurringJobScheduler.TryCreate(dbclient, recurringJobGuid, jobData.ScheduleDateTime.ToDate(DateTime.Now), out RecurringJobScheduler recurringScheduler);

                scheduler = recurringScheduler;

                return result;
            }

            return new DataOKResult(0);
        }

        /// <summary>
        /// A runbook master job is refused with ActionNotSupported before the database is touched.
        /// Only a job that is Queued or Active is aborted. Any other status returns the status
        /// query's own result. The abort runs on the caller's client without a transaction of its
        /// own.
        /// </summary>
        public static Result TryAbort(IDbClient dbClient, MasterJob masterJob)
        {
            Result result;

            if (masterJob.IsRunbook)
                return new FailedResult(UserMessages.ActionNotSupported); 

            try
            {
                // A master job whose status cannot be read leaves result without records, and
                // nothing else happens.
                result = MasterJobDataAccess.TryGetJobStatus(dbClient, masterJob.JobID, out JobStatusType masterStatus);

                if (result.HasRecordsAffected)
                {
                    if (masterStatus == JobStatusType.Queued || masterStatus == JobStatusType.Active)
                    {
                        result = MasterJobDataAccess.TryAbort(dbClient, masterJob.JobID, masterStatus);

                        if (result)
                        {
                            // The status is read again after the abort, and the audit and
                            // agent-job aborts run only if the job really moved to Aborting.
                            result = MasterJobDataAccess.TryGetJobStatus(dbClient, masterJob.JobID, out masterStatus);

                            if (result.HasRecordsAffected && masterStatus == JobStatusType.Aborting)
                            {
                                // The audit result is not checked, so a failed audit does not stop
                                // the agent-job aborts. The detail text takes the form "Scheduled
                                // Time: " followed by the job's StartDateTime.
                                Auditor.TryAudit(dbClient, AuditClass.CurrentActivity, masterJob.JobID,
                                    masterJob.Description, AuditAction.Abort,
                                    $"Scheduled Time: {masterJob.StartDateTime}", string.Empty);

                                result = TryAbortNotActiveAgentJobs(dbClient, masterJob.JobID);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// If the master job is Aborting, each of its agent jobs fetched with the Scheduled status
        /// filter is aborted in turn, stopping at the first failure. Afterwards, a master status
        /// that passes InActiveState leads to TryFinishIfCompleted. masterStatus is not re-read, so
        /// that check uses the status read at the start.
        /// </summary>
        public static Result TryAbortNotActiveAgentJobs(IDbClient dbClient, Guid masterJobId)
        {
            Result result;

            try
            {
                result = MasterJobDataAccess.TryGetJobStatus(dbClient, masterJobId, out JobStatusType masterStatus);

                // This tests plain success rather than HasRecordsAffected. A lookup that finds no
                // row still reaches the status checks, which then use whatever status the data
                // access returned.
                if (result)
                {
                    if (masterStatus == JobStatusType.Aborting)
                    {
                        result = MasterJobDataAccess.TryGetAgentJobs(dbClient, masterJobId, false, true, JobStatusType.Scheduled,
                            out List<JobEntity> jobEntities);

                        // Without any matching agent jobs the loop is skipped, and result stays
                        // the truthy lookup result.
                        if (result.HasRecordsAffected)
                        {
                            foreach (JobEntity jobEntity in jobEntities)
                            {
                                result = AgentJobWorkflows.TryAbort(dbClient, jobEntity);
                                if (!result)
                                    break;
                            }
                        }
                    }

                    // The finish step is skipped when an agent-job abort failed, so that failure
                    // is what the caller receives.
                    if (result)
                    {
                        if (masterStatus.InActiveState())
                        {
                            // No executed-task document exists on this path, so null is passed to
                            // the finish transaction.
                            result = TryFinishIfCompleted(dbClient, masterJobId, null);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// Global properties come from the cached data provider. enabled is true when the overload
        /// below counts at least one channel for the status. If the properties cannot be loaded, or
        /// an exception occurs, enabled stays false.
        /// </summary>
        private static Result TryCheckNotificationsEnabledForFinalStatus(IDbClient dbClient, JobStatusType finalStatus, out bool enabled)
        {
            enabled = false;

            Result result;

            try
            {
                result = Singleton<Cache.CachedDataProvider>.Instance.GlobalProperties.TryGet(dbClient, out var globalProperties);

                if (result.HasRecordsAffected)
                {
                    // Only the channel count matters here, so both per-channel flags are
                    // discarded.
                    result = TryCheckNotificationsEnabledForFinalStatus(globalProperties, finalStatus, out _, out _);
                    enabled = result.HasRecordsAffected;
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// A channel counts when its notification settings exist and are valid for finalStatus. The
        /// count becomes the result's records figure. For example, with SMTP valid and SNMP
        /// missing, sendSmtp is true, sendSnmp is false and the result is DataOKResult(1), so
        /// HasRecordsAffected is true.
        /// </summary>
        internal static Result TryCheckNotificationsEnabledForFinalStatus(GlobalProperties globalProperties,
            JobStatusType finalStatus, out bool sendSmtp, out bool sendSnmp)
        {
            sendSmtp = false;
            sendSnmp = false;

            Result result;

            try
            {
                sendSmtp = globalProperties.JobNotificationSMTP != null && globalProperties.JobNotificationSMTP.IsValid(finalStatus);
                sendSnmp = globalProperties.JobNotificationSNMP != null && globalProperties.JobNotificationSNMP.IsValid(finalStatus);
                
                var sum = (sendSmtp ? 1 : 0) + (sendSnmp ? 1 : 0);

                result = new DataOKResult(sum);
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// A notification transaction is queued unless a successful check shows no channel is
        /// enabled. A failed check does not stop queuing. Only a truthy result with enabled false
        /// returns early.
        /// </summary>
        internal static Result TryQueueMasterJobFinishedNotifications(IDbClient dbClient, Guid masterJobId,
            JobStatusType finalStatus)
        {
            Result result = TryCheckNotificationsEnabledForFinalStatus(dbClient, finalStatus, out bool enabled);

            if (result && !enabled)
            {
                return result;
            }

            FinishedMasterJobNotificationsTransaction notificationsTransaction =
                new FinishedMasterJobNotificationsTransaction(masterJobId, finalStatus);

            result = TransactionProcessor.TryProcessTransaction(dbClient, notificationsTransaction,
                TransactionProcessor.QueueOnlyStrategy);

            return result;
        }


        /// <summary>
        /// A single agent job is wrapped into a one-item list. A null agent job becomes a null
        /// list, which makes TryExportMasterJob stop after the master job and team sections.
        /// </summary>
        public static Result TryExport(IDbClient dbClient, bool includeOverview, bool includeDetailed, MasterJob masterJob,
            AgentJob agentJob, out XmlDocument exportDocument)
        {
            List<AgentJob> agentJobList = null;
            
            if (agentJob != null)
            {
                agentJobList = new List<AgentJob>();
                agentJobList.Add(agentJob);
            }

            return TryExport(dbClient, includeOverview, includeDetailed, masterJob, agentJobList, out exportDocument);
        }

        /// <summary>
        /// The caller supplies the agent jobs. For a runbook master job, TryExportMasterJob runs
        /// twice on the same document: first with no agent jobs, then with the given list. Each run
        /// adds its own main-information section. A non-runbook job gets one section. This overload
        /// has no try/catch of its own.
        /// </summary>
        public static Result TryExport(IDbClient dbClient, bool includeOverview, bool includeDetailed,
            MasterJob masterJob, List<AgentJob> agentJobs, out XmlDocument exportDocument)
        {
            const string startElement = "ExportMasterJob";

            // If the document cannot be created, the method fails with the MasterJobNotSpecified
            // message, and exportDocument is null.
            exportDocument = XmlOperations.CreateDocument(startElement, XmlEncodingType.UTF_16);

            if (exportDocument == null)
            {
                return new FailedResult(UserMessages.MasterJobNotSpecified);
            }

            Result result = masterJob.IsRunBook
                ? TryExportMasterJob(dbClient, includeOverview, includeDetailed, masterJob, null, exportDocument)
                : Result.OKResult;

            if (result)
            {
                // ToList makes a separate list for the export, and the null-conditional call keeps
                // a null list null.
                result = TryExportMasterJob(dbClient, includeOverview, includeDetailed, masterJob, agentJobs?.ToList(), exportDocument);
            }

            return result;
        }

        /// <summary>
        /// The agent jobs are loaded from the datastore here, using the Unknown status filter. For
        /// a runbook master job, the runbook itself is exported without agent jobs. Then every
        /// finished runbook job is loaded and exported with its agent jobs into the same document.
        /// The loop does not stop on a failure, and result is overwritten on each pass, so the
        /// returned result reflects the last job processed.
        /// </summary>
        public static Result TryExport(IDbClient dbClient, bool includeOverview, bool includeDetailed,
            MasterJob masterJob, out XmlDocument exportDocument)
        {
            const string startElement = "ExportMasterJob";

            // exportDocument starts as null, so an exception before creation leaves the caller
            // with no document.
            exportDocument = null;
            List<Guid> jobGuids = null;

            Result result;

            try
            {
                exportDocument = XmlOperations.CreateDocument(startElement, XmlEncodingType.UTF_16);

                if (exportDocument == null)
                {
                    return new FailedResult(UserMessages.MasterJobNotSpecified);
                }

                if (masterJob.IsRunBook)
                {
                    result = TryExportMasterJob(dbClient, includeOverview, includeDetailed, masterJob, null, exportDocument);

                    if (result)
                    {
                        result = MasterJobSchemaDataAccess.TryGetFinishedRunbookJobs(dbClient, masterJob.JobID, out jobGuids);
                    }

                    if (result && jobGuids != null)
                    {
                        foreach (var jobGuid in jobGuids)
                        {
                            // A job guid that loads no master job is skipped. Its agent jobs are
                            // not requested and nothing is exported for it.
                            result = MasterJob.TryLoad(dbClient, jobGuid, true, out var eventJob);

                            if (result.HasRecordsAffected)
                            {
                                result = MasterJob.TryGetAgentJobs(dbClient, jobGuid, JobStatusType.Unknown, true,
                                    out var eventAgentJobs);

                                if (result)
                                {
                                    result = TryExportMasterJob(dbClient, includeOverview, includeDetailed, eventJob,
                                        eventAgentJobs.ToList(), exportDocument);
                                }
                            }
                        }
                    }
                }
                else
                {
                    result = MasterJob.TryGetAgentJobs(dbClient, masterJob.JobID, JobStatusType.Unknown, true, out var jobs);

                    if (result)
                    {
                        result = TryExportMasterJob(dbClient, includeOverview, includeDetailed, masterJob, jobs.ToList(), exportDocument);
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// Each call appends a new main-information group under the document element, so repeated
        /// calls for one document produce sibling sections. The steps run in this order: custom
        /// properties, master job info, team members, the agents group, task loading, agent
        /// entries, overview results and finally details. A null agent list stops after the empty
        /// agents group. Every successful path returns DataOKResult(1).
        /// </summary>
        private static Result TryExportMasterJob(IDbClient dbClient, bool includeOverview, bool includeDetailed,
            MasterJob masterJob, List<AgentJob> agentJobs, XmlDocument exportDocument)
        {
            Result result;

            try
            {
                // Global custom properties are loaded first. A failure here returns before
                // anything is added to the document.
                result = GlobalWorkflows.TryLoadCustomProperties(dbClient, out XmlDocument xmlGlobalCustomProperties);

                if (!result)
                {
                    return result;
                }

                XmlNode nd = XmlOperations.CreateNode(exportDocument.DocumentElement, MasterJobFields.GROUP_MAIN_INFORMATION);

                XmlNode masterJobNode = ExportMasterJobInfo(masterJob, nd);

                // ExportMasterJobInfo creates its node before it can fail, so a null node means
                // the node itself could not be created. That case still ends in a success.
                if (masterJobNode == null)
                {
                    return new DataOKResult(1);
                }

                // Team members are exported only when the Who settings name a team. A failure
                // there ends the export of this section.
                if (masterJob.Who.IsTeam)
                {
                    result = TryExportTeamsInfo(dbClient, masterJob, xmlGlobalCustomProperties, masterJobNode);
                    if (!result)
                    {
                        return result;
                    }
                }

                XmlNode agentsNode = XmlOperations.CreateNode(masterJobNode, MasterJobFields.GROUP_AGENTS_INFORMATION);

                if (agentJobs == null)
                {
                    return new DataOKResult(1);
                }

                // Task documents are fetched only when the overview or details will read them.
                if (includeOverview || includeDetailed)
                {
                    result = TryFillJobTasksFromDatastore(dbClient, agentJobs);
                    if (!result)
                    {
                        return result;
                    }
                }

                foreach (AgentJob agj in agentJobs)
                {
                    // The result of ExportAgentsInfo is ignored. That method logs its own
                    // exceptions, so a bad agent entry does not fail the export.
                    ExportAgentsInfo(agj, xmlGlobalCustomProperties, agentsNode); 
                }

                if (includeOverview)
                {
                    result = TryExportOverviewResults(dbClient, masterJob.JobID, agentJobs.ToList(), nd);

                    if (!result)
                    {
                        return result;
                    }
                }

                // Without detailed output, the method finishes here, after the overview.
                if (!includeDetailed)
                {
                    return new DataOKResult(1);
                }

                result = TryExportJobDetails(dbClient, agentJobs.ToList(), nd);
                if (!result)
                {
                    return result;
                }

                result = new DataOKResult(1);
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

        /// <summary>
        /// The job's Who settings are resolved into team members. Each member node gets its id,
        /// name and description plus its own deep copy of the global custom properties root. If
        /// resolution finds no members, the empty team group stays in the document and the lookup
        /// result is returned.
        /// </summary>
        private static Result TryExportTeamsInfo(IDbClient dbClient, MasterJob masterJob,
            XmlDocument xmlGlobalCustomProperties, XmlNode parentNode)
        {
            Result result;

            try
            {
                XmlNode teamNode = XmlOperations.CreateNode(parentNode, MasterJobFields.GROUP_TEAM_INFORMATION);

                result = WhoResolver.TryResolve(dbClient, masterJob.Who, out var members);

                if (!result.HasRecordsAffected)
                {
                    return result;
                }

                foreach (ITeamMember rtm in members)
                {
                    XmlNode memberNode = XmlOperations.CreateNode(teamNode, MasterJobFields.TEAM_MEMBER_INFO);

                    XmlOperations.SetGuidNodeValue(memberNode, MemberFields.ID, rtm.MemberID);
                    XmlOperations.SetNodeValue(memberNode, MemberFields.NAME, rtm.Name);
                    XmlOperations.SetNodeValue(memberNode, MemberFields.DESCRIPTION, rtm.Description);

                    if (xmlGlobalCustomProperties != null)
                    {
                        if (xmlGlobalCustomProperties.DocumentElement != null)
                        {
                            // A fresh clone is needed for every member because one XmlNode can
                            // have only one parent.
                            XmlOperations.ImportXmlNode(memberNode, xmlGlobalCustomProperties.DocumentElement.CloneNode(true));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// Tasks are filled job by job, stopping at the first failure, which becomes the result. An
        /// empty sequence yields OKResult.
        /// </summary>
        private static Result TryFillJobTasksFromDatastore(IDbClient dbClient, IEnumerable<AgentJob> agentJobs)
        {
            Result result;

            try
            {
                result = Result.OKResult;

                foreach (AgentJob agentJob in agentJobs)
                {
                    result = TryFillJobTasksFromDatastore(dbClient, agentJob);
                    if (!result)
                        break;
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// Only a non-null agent job whose Tasks is still null is loaded. The first query runs with
        /// the flag false. The flag-true query is tried only when the first returns no records,
        /// whether it succeeded or failed. The second query's result is returned even if it also
        /// found nothing. A job that already has tasks returns DataOKResult(0).
        /// </summary>
        private static Result TryFillJobTasksFromDatastore(IDbClient dbClient, AgentJob agentJob)
        {
            Result result;

            try
            {
                if (agentJob != null)
                {
                    if (agentJob.Tasks == null)
                    {
                        XmlDocument nd_Tasks;

                        result = JobsDataAccess.TryGetTasks(dbClient, agentJob.JobID, false, out nd_Tasks);

                        if (result.HasRecordsAffected)
                        {
                            // The loaded task document is stored on the agent job's entity.
                            agentJob.Entity.Tasks = nd_Tasks;
                            return result;
                        }
                        else
                        {
                            result = JobsDataAccess.TryGetTasks(dbClient, agentJob.JobID, true, out nd_Tasks);

                            if (result.HasRecordsAffected)
                            {
                                agentJob.Entity.Tasks = nd_Tasks;
                            }

                            return result;
                        }
                    }
                }

                result = new DataOKResult(0);
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// The node is created outside the try, so an exception while filling it still returns the
        /// partly filled node. The exception is only passed to the handler and never fails the
        /// export. Start and stop dates appear only when set, in DefaultDateFormat.
        /// </summary>
        private static XmlNode ExportMasterJobInfo(MasterJob masterJob, XmlNode parentNode)
        {
            XmlNode nd = XmlOperations.CreateNode(parentNode, MasterJobFields.MASTERJOB_INFO);

            try
            {
                XmlOperations.SetGuidNodeValue(nd, MasterJobFields.JOBGUID, masterJob.JobID);
                XmlOperations.SetNodeValue(nd, DescribedFields.DESCRIPTION, masterJob.Description);

                if (masterJob.StartDateTime != null)
                {
                    XmlOperations.SetNodeValue(nd, MasterJobFields.ST_DATE, masterJob.StartDateTime.Value.ToString(DataEntityConstants.DefaultDateFormat));
                }

                if (masterJob.StopDateTime != null)
                {
                    XmlOperations.SetNodeValue(nd, MasterJobFields.SP_DATE, masterJob.StopDateTime.Value.ToString(DataEntityConstants.DefaultDateFormat));
                }

                // The status is written twice: as readable text in the element and as an
                // enum-valued STATE_ID attribute on it.
                XmlNode stateNode = XmlOperations.SetNodeValue(nd, JobFields.STATE, Job.GetStatusText(masterJob.Status));
                XmlOperations.SetEnumAttributeValue(stateNode, JobFields.STATE_ID, masterJob.Status);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return nd;
        }

        /// <summary>
        /// The agent node is built in the same way as the master job node. Here the STATE_ID
        /// attribute holds the status cast to int. Each agent also gets its own clone of the global
        /// custom properties root. Exceptions are logged, and the partly filled node is still
        /// returned.
        /// </summary>
        private static XmlNode ExportAgentsInfo(AgentJob agentJob, XmlDocument xmlGlobalCustomProperties, XmlNode parentNode)
        {
            XmlNode nd = XmlOperations.CreateNode(parentNode, AgentJobFields.AGENT);

            try
            {
                XmlOperations.SetGuidNodeValue(nd, AgentJobFields.ID, agentJob.AgentId);
                XmlOperations.SetNodeValue(nd, AgentJobFields.NAME, agentJob.AgentName);

                if (agentJob.StartDateTime != null)
                {
                    XmlOperations.SetNodeValue(nd, MasterJobFields.ST_DATE, agentJob.StartDateTime.Value.ToString(DataEntityConstants.DefaultDateFormat));
                }

                if (agentJob.StopDateTime != null)
                {
                    XmlOperations.SetNodeValue(nd, MasterJobFields.SP_DATE, agentJob.StopDateTime.Value.ToString(DataEntityConstants.DefaultDateFormat));
                }

                XmlNode stateNode = XmlOperations.SetNodeValue(nd, JobFields.STATE, Job.GetStatusText(agentJob.Status));
                XmlOperations.SetIntAttributeValue(stateNode, JobFields.STATE_ID, (int)agentJob.Status);

                if (xmlGlobalCustomProperties != null)
                {
                    if (xmlGlobalCustomProperties.DocumentElement != null)
                    {
                        XmlOperations.ImportXmlNode(nd, xmlGlobalCustomProperties.DocumentElement.CloneNode(true));
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return nd;
        }

        //---------------------------------------------------------------------
        private static Result TryExportOverviewResults(IDbClient dbClient, Guid masterjobId, List<AgentJob> agentJobs, XmlNode parentNode)
        {
            Result result;

            try
            {
                if ((agentJobs.Count > 0) && (parentNode != null))
                {
                    XmlNode nd = XmlOperations.CreateNode(parentNode, QueryResultFields.GROUP_VALUES);

                    foreach (AgentJob agentJob in agentJobs)
                    {
                        result = TryExportOverviewResults(dbClient, masterjobId, agentJob, nd);
                        if (!result)
                            return result;
                    }
                }

                result = Result.OKResult;
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        //---------------------------------------------------------------------
        private static Result TryExportOverviewResults(IDbClient dbClient, Guid masterjobId, AgentJob agentJob, XmlNode parentNode)
        {
            // This XPath finds an existing task description whose GUID child equals the
            // placeholder value. {0} is filled with the task guid in its ELROVAN string form.
            string xPathTask = MasterJobFields.TASK_DESC + "[" + BuildingBlockFields.GUID + "='{0}']";

            try
            {
                if (agentJob.Tasks != null)
                {
                    if (agentJob.Tasks.DocumentElement != null)
                    {
                        foreach (XmlNode nd in agentJob.Tasks.DocumentElement.ChildNodes)
                        {
                            Task tk = new Task(nd);
                            // Nodes without a type or without a valid guid cannot be keyed or
                            // classified, so they are skipped.
                            if (string.IsNullOrEmpty(tk.Type))
                            {
                                continue;
                            }

                            if (tk.Guid.IsValid() == false)
                            {
                                continue;
                            }

                            // The type tests use StartsWith, so any type beginning with either
                            // invoke-agent prefix goes to the query-results branch.
                            if ((tk.Type.StartsWith(AMTypes.SYS_TYPE_INVOKE_AGENT) == false) &&
                                (tk.Type.StartsWith(AMTypes.SYS_TYPE_INVOKE_AGENT_FROM_ADD_IN) == false))
                            {
                                // The task entry is looked up before it is created, so a task seen
                                // for a second agent job reuses the entry made for the first.
                                XmlNode taskNode =
                                    parentNode.SelectSingleNode(string.Format(xPathTask, tk.Guid.ToELROVANString()));

                                if (taskNode == null)
                                {
                                    taskNode = XmlOperations.CreateNode(parentNode, MasterJobFields.TASK_DESC);

                                    XmlOperations.CreateGuidNode(taskNode, BuildingBlockFields.GUID, tk.Guid);
                                    XmlOperations.CreateNode(taskNode, CommonFields.TYPE, tk.Type);
                                    XmlOperations.CreateNode(taskNode, TaskFields.DESCRIPTION, tk.Description);
                                    XmlOperations.CreateNode(taskNode, TaskFields.COMMENT, tk.Comments);
                                }

                                XmlNode agentsResultNode = taskNode.SelectSingleNode(AgentJobFields.GROUP_JOB_AGENTS_RESULT);

                                if (agentsResultNode == null)
                                {
                                    agentsResultNode = XmlOperations.CreateNode(taskNode, AgentJobFields.GROUP_JOB_AGENTS_RESULT);
                                }

                                // The agent entry is also found by agent id, so a repeated agent
                                // reuses its entry.
                                XmlNode agentNode = agentsResultNode.SelectSingleNode(string.Format(MasterJobFields.GROUP_JOB_AGENT_SEARCH, agentJob.AgentId.ToELROVANString()));

                                if (agentNode == null)
                                {
                                    agentNode = XmlOperations.CreateNode(agentsResultNode, AgentJobFields.GROUP_JOB_AGENT);

                                    XmlOperations.CreateGuidNode(agentNode, AgentJobFields.ID, agentJob.AgentId);
                                    XmlOperations.CreateNode(agentNode, AgentJobFields.NAME, agentJob.AgentName);
                                }

                                // A new summary is added on every visit, even when no state ends
                                // up written into it.
                                XmlNode summaryNode = XmlOperations.CreateNode(agentNode, AgentJobFields.GROUP_JOB_AGENT_SUMMARY);

                                if (agentJob.Tasks == null)
                                {
                                    continue;
                                }

                                if (agentJob.Tasks.DocumentElement == null)
                                {
                                    continue;
                                }

                                // The status is taken from the first task node with the same guid.
                                // With unique guids, that node is the current task itself. An
                                // Unknown status leaves the summary empty.
                                foreach (XmlNode param in agentJob.Tasks.DocumentElement.ChildNodes)
                                {
                                    Task matchingTask = new Task(param);
                                    if (matchingTask.Guid == tk.Guid)
                                    {
                                        if (matchingTask.Status != JobStatusType.Unknown)
                                        {
                                            XmlOperations.CreateNode(summaryNode, JobFields.STATE, Job.GetStatusText(matchingTask.Status));
                                        }

                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // A failed query-results lookup ends the whole overview. A
                                // successful lookup with no rows skips this task without creating
                                // a query-info entry.
                                Result result = MasterJobDataAccess.TryGetQueryResults(dbClient, masterjobId, tk.Guid, new List<Guid>() { agentJob.AgentId }, out List<QueryResultEntity> datarows);

                                if (!result)
                                {
                                    return result;
                                }

                                if (!result.HasRecordsAffected)
                                {
                                    continue;
                                }

                                foreach (QueryResultEntity drow in datarows)
                                {
                                    // The query-info entry is looked up again for every row, so
                                    // only the first row creates it. Later rows add to it.
                                    XmlNode queryInfoNode = parentNode.SelectSingleNode(string.Format(MasterJobFields.QUERY_INFO_XPATH, tk.Guid.ToELROVANString()));

                                    if (queryInfoNode == null)
                                    {
                                        queryInfoNode = XmlOperations.CreateNode(parentNode, MasterJobFields.GROUP_QUERY_INFO);

                                        XmlOperations.CreateGuidNode(queryInfoNode, BuildingBlockFields.GUID, tk.Guid);
                                        XmlOperations.CreateNode(queryInfoNode, CommonFields.TYPE, tk.Type);
                                        XmlOperations.CreateNode(queryInfoNode, TaskFields.DESCRIPTION, tk.Description);
                                        XmlOperations.CreateNode(queryInfoNode, TaskFields.COMMENT, tk.Comments);
                                    }

                                    XmlNode queryAgentsResultNode = queryInfoNode.SelectSingleNode(AgentJobFields.GROUP_JOB_AGENTS_RESULT);

                                    if (queryAgentsResultNode == null)
                                    {
                                        queryAgentsResultNode = XmlOperations.CreateNode(queryInfoNode, AgentJobFields.GROUP_JOB_AGENTS_RESULT);
                                    }

                                    // The agent entry here is keyed by the row's own AgentID and
                                    // named from the row, not from the agent job being exported.
                                    XmlNode queryAgentNode = queryAgentsResultNode.SelectSingleNode(string.Format(MasterJobFields.GROUP_JOB_AGENT_SEARCH, drow.AgentID.ToELROVANString()));

                                    if (queryAgentNode == null)
                                    {
                                        queryAgentNode = XmlOperations.CreateNode(queryAgentsResultNode, AgentJobFields.GROUP_JOB_AGENT);

                                        XmlOperations.CreateGuidNode(queryAgentNode, AgentJobFields.ID, drow.AgentID);
                                        XmlOperations.CreateNode(queryAgentNode, AgentJobFields.NAME, drow.AgentName);
                                    }

                                    // Each row adds one summary holding its variable name and
                                    // value.
                                    XmlNode querySummaryNode = XmlOperations.CreateNode(queryAgentNode, AgentJobFields.GROUP_JOB_AGENT_SUMMARY);

                                    XmlOperations.CreateNode(querySummaryNode, MasterJobFields.VALUE_VAR, drow.Var);
                                    XmlOperations.CreateNode(querySummaryNode, MasterJobFields.VALUE_VAL, drow.Val);
                                }
                            }
                        }
                    }
                }

                return Result.OKResult;
            }
            catch (Exception exception)
            {
                Result result = new FailedResult(exception);

                ExceptionHandler.HandleException(exception);

                return result;
            }
        }

        /// <summary>
        /// Two sibling groups are created under the parent, the trace log and the parameters. Then
        /// each agent job's detailed results and parameters are added in that order. The first
        /// failure returns at once. An empty collection or a null parent adds nothing.
        /// </summary>
        private static Result TryExportJobDetails(IDbClient dbClient, ICollection<AgentJob> agentJobs, XmlNode parentNode)
        {
            try
            {
                if ((agentJobs.Count > 0) && (parentNode != null))
                {
                    XmlNode nd = XmlOperations.CreateNode(parentNode, MasterJobFields.GROUP_JOBS_TRACELOG);
                    XmlNode parametersNode = XmlOperations.CreateNode(parentNode, MasterJobFields.GROUP_JOBS_PARAMETER);

                    using (IEnumerator<AgentJob> enumerator = agentJobs.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            AgentJob agentJob = enumerator.Current;

                            var result = TryExportDetailedResults(dbClient, agentJob, nd);
                            if (!result)
                                return result;

                            result = TryExportParameters(agentJob, parametersNode);
                            if (!result)
                                return result;
                        }
                    }
                }

                return Result.OKResult;
            }
            catch (Exception exception)
            {
                var result = new FailedResult(exception);

                ExceptionHandler.HandleException(exception);

                return result;
            }
        }

        /// <summary>
        /// Each task node of one agent job is routed into the shared trace-log group. Typed tasks
        /// that are not invoke-agent tasks become task-trace entries with type-specific log
        /// content. Untyped and invoke-agent tasks become task-log entries. Hidden tasks are not
        /// exported, but they set the parent and required guids stamped onto later new entries.
        /// Finally, the query images referenced by query-log ids are embedded.
        /// </summary>
        private static Result TryExportDetailedResults(IDbClient dbClient, AgentJob agentJob, XmlNode parentNode)
        {
            // Both guids start empty and are never reset within the call. A value set by one
            // hidden task therefore applies to every entry created after it for this agent job.
            Guid valueOfRequiredGuid = new Guid();
            Guid valueOfParentGuid = new Guid();

            try
            {
                if (agentJob.Tasks != null)
                {
                    if (agentJob.Tasks.DocumentElement != null)
                    {
                        foreach (XmlNode xmlNode in agentJob.Tasks.DocumentElement.ChildNodes)
                        {
                            Task task = new Task(xmlNode);

                            // Hidden tasks only update the remembered guids. A deleted one sets
                            // the parent guid, and a required one sets the required guid.
                            if (task.IsHidden)
                            {
                                if (XmlOperations.GetBoolAttributeValue(xmlNode, XstBaseFields.ATTRIBUTE_ISDELETED))
                                {
                                    valueOfParentGuid = XmlOperations.GetGuidNodeValue(xmlNode,
                                        BuildingBlockFields.PARENT_TASK_GUID);
                                }

                                if (XmlOperations.GetBoolAttributeValue(xmlNode, BuildingBlockFields.ATTRIBUTE_ISREQUIRED))
                                {
                                    valueOfRequiredGuid = XmlOperations.GetGuidNodeValue(xmlNode,
                                        BuildingBlockFields.REQUIRED_TASK_GUID);
                                }

                                continue;
                            }

                            if (!task.Guid.IsValid())
                            {
                                continue;
                            }

                            // Only tasks with a non-empty type that is not an invoke-agent type
                            // take the trace path. All others fall through to the task-log path
                            // below.
                            if (!string.IsNullOrEmpty(task.Type) &&
                                (task.Type.StartsWith(AMTypes.SYS_TYPE_INVOKE_AGENT) == false) &&
                                (task.Type.StartsWith(AMTypes.SYS_TYPE_INVOKE_AGENT_FROM_ADD_IN) == false))
                            {
                                // The trace entry is looked up by task guid, so several agent jobs
                                // share one entry. The remembered guids are attached only when the
                                // entry is first created.
                                XmlNode taskTraceNode =
                                    parentNode.SelectSingleNode(
                                        string.Format(MasterJobFields.TASK_TRACE_XPATH, task.Guid.ToELROVANString()));

                                if (taskTraceNode == null)
                                {
                                    taskTraceNode = XmlOperations.CreateNode(parentNode, MasterJobFields.TASK_TRACE);

                                    if (valueOfParentGuid != Guid.Empty)
                                    {
                                        XmlOperations.SetGuidAttributeValue(taskTraceNode,
                                            MasterJobFields.TaskTrace.PARENT_GUID, valueOfParentGuid);
                                    }

                                    if (valueOfRequiredGuid != Guid.Empty)
                                    {
                                        XmlOperations.SetGuidAttributeValue(taskTraceNode,
                                            MasterJobFields.TaskTrace.REQUIRED_GUID, valueOfRequiredGuid);
                                    }

                                    XmlOperations.CreateGuidNode(taskTraceNode, BuildingBlockFields.GUID, task.Guid);
                                    XmlOperations.CreateNode(taskTraceNode, CommonFields.TYPE, task.Type);
                                    XmlOperations.CreateNode(taskTraceNode, TaskFields.DESCRIPTION, task.Description);
                                    XmlOperations.CreateNode(taskTraceNode, TaskFields.COMMENT, task.Comments);
                                }

                                XmlNode agentsResultNode = taskTraceNode.SelectSingleNode(AgentJobFields.GROUP_JOB_AGENTS_RESULT);

                                if (agentsResultNode == null)
                                {
                                    agentsResultNode = XmlOperations.CreateNode(taskTraceNode, AgentJobFields.GROUP_JOB_AGENTS_RESULT);
                                }

                                // Unlike the overview, the agent entry is always new, so each
                                // agent job adds its own entry under the task.
                                XmlNode agentNode = XmlOperations.CreateNode(agentsResultNode, AgentJobFields.GROUP_JOB_AGENT);

                                XmlOperations.CreateGuidNode(agentNode, AgentJobFields.ID, agentJob.AgentId);
                                XmlOperations.CreateNode(agentNode, AgentJobFields.NAME, agentJob.AgentName);

                                XmlNode taskDetailNode = XmlOperations.CreateNode(agentNode, TaskDetailFields.GROUP_TASK_DETAIL);

                                // The state recorded here is the agent job's status, not the
                                // individual task's status.
                                if (agentJob.Status != JobStatusType.Unknown)
                                {
                                    XmlOperations.CreateNode(taskDetailNode, JobFields.STATE,
                                        Job.GetStatusText(agentJob.Status));
                                }

                                // The task node's detail text is copied into a child of the same
                                // name inside the new detail group.
                                string nodeValue = XmlOperations.GetNodeValue(xmlNode, TaskDetailFields.GROUP_TASK_DETAIL);

                                XmlOperations.CreateNode(taskDetailNode, TaskDetailFields.GROUP_TASK_DETAIL, nodeValue);

                                // Stop-test and stop-warning tasks export their message, the query
                                // result and the log entry. When a complete path is present, they
                                // also export a result group holding that path and the content
                                // stored under RESULT_ID. Any failing log export ends the whole
                                // details export.
                                if ((task.Type == AMTypes.SYS_TYPE_STOP_TEST) ||
                                    (task.Type == AMTypes.SYS_TYPE_STOP_WARNING))
                                {
                                    string message =
                                        XmlOperations.GetNodeValue(xmlNode, TaskDetailFields.MESSAGE);

                                    XmlOperations.CreateNode(taskDetailNode, TaskDetailFields.RESULT, message);

                                    Result result = TryExportLogFileContent(dbClient, taskDetailNode, TaskDetailFields.QUERY_RESULT,
                                        XmlOperations.GetGuidNodeValue(xmlNode, TaskDetailFields.QUERY_ID));
                                    if (!result)
                                        return result;

                                    result = TryExportLogFileContent(dbClient, taskDetailNode, TaskDetailFields.LOG_ENTRY,
                                        XmlOperations.GetGuidNodeValue(xmlNode, TaskDetailFields.LOG_ENTRY_ID));
                                    if (!result)
                                        return result;

                                    string completePath =
                                        XmlOperations.GetNodeValue(xmlNode, TaskDetailFields.COMPLETE_PATH);
                                    if (string.IsNullOrEmpty(completePath) == false)
                                    {
                                        XmlNode resultNode = XmlOperations.CreateNode(taskDetailNode, TaskDetailFields.GROUP_RESULT);

                                        XmlOperations.CreateNode(resultNode, CommonFields.VALUE, completePath);

                                        result = TryExportLogFileContent(dbClient, resultNode, CommonFields.CONTENT,
                                            XmlOperations.GetGuidNodeValue(xmlNode, TaskDetailFields.RESULT_ID));
                                        if (!result)
                                            return result;
                                    }
                                }
                                else if ((task.Type == AMTypes.SYS_TYPE_MAIL) ||
                                         (task.Type == AMTypes.SYS_TYPE_CALC) ||
                                         (task.Type == AMTypes.SYS_TYPE_SET_LICENSE) ||
                                         (task.Type == AMTypes.SYS_TYPE_CLR_LICENSE) ||
                                         (task.Type == AMTypes.SYS_TYPE_NTSERVICE) ||
                                         (task.Type == AMTypes.SYS_TYPE_REGISTRY) ||
                                         (task.Type == AMTypes.SYS_TYPE_WTSJOB_QUERY) ||
                                         (task.Type == AMTypes.SYS_TYPE_WTSPROCESS_QUERY) ||
                                         (task.Type == AMTypes.SYS_TYPE_LDAP_QUERY) ||
                                         (task.Type == AMTypes.SYS_TYPE_NTSERVICE_QUERY) ||
                                         (task.Type == AMTypes.SYS_TYPE_ODBC_QUERY) ||
                                         (task.Type == AMTypes.SYS_TYPE_OLE_QUERY) ||
                                         (task.Type == AMTypes.SYS_TYPE_WMI_QUERY))
                                {
                                    // The mail, calc, license, service, registry and query types
                                    // listed above embed only the content referenced by QUERY_ID.
                                    Result result = TryExportLogFileContent(dbClient, taskDetailNode, TaskDetailFields.QUERY_RESULT,
                                        XmlOperations.GetGuidNodeValue(xmlNode, TaskDetailFields.QUERY_ID));

                                    if (!result)
                                        return result;
                                }
                                else if (task.Type == AMTypes.SYS_TYPE_SQL_QUERY)
                                {
                                    // SQL query tasks embed the query result and the log entry.
                                    Result result = TryExportLogFileContent(dbClient, taskDetailNode, TaskDetailFields.QUERY_RESULT,
                                        XmlOperations.GetGuidNodeValue(xmlNode, TaskDetailFields.QUERY_ID));

                                    if (!result)
                                        return result;

                                    result = TryExportLogFileContent(dbClient, taskDetailNode, TaskDetailFields.LOG_ENTRY,
                                        XmlOperations.GetGuidNodeValue(xmlNode, TaskDetailFields.LOG_ENTRY_ID));

                                    if (!result)
                                        return result;
                                }
                                else if ((task.Type == AMTypes.SYS_TYPE_COMMANDLINE) ||
                                         (task.Type == AMTypes.SYS_TYPE_WSHELL))
                                {
                                    // Command-line and WSHELL tasks place standard output under
                                    // QUERY_RESULT and error output under LOG_ENTRY. When result
                                    // text exists, it is added as a result group whose content
                                    // comes from RESULT_OUTPUT_ID.
                                    Result result = TryExportLogFileContent(dbClient, taskDetailNode, TaskDetailFields.QUERY_RESULT,
                                        XmlOperations.GetGuidNodeValue(xmlNode, TaskDetailFields.OUTPUT_ID));
                                    if (!result)
                                        return result;

                                    result = TryExportLogFileContent(dbClient, taskDetailNode, TaskDetailFields.LOG_ENTRY,
                                        XmlOperations.GetGuidNodeValue(xmlNode, TaskDetailFields.ERROR_OUTPUT_ID));
                                    if (!result)
                                        return result;

                                    string resultText =
                                        XmlOperations.GetNodeValue(xmlNode, TaskDetailFields.RESULT_TEXT);
                                    if (string.IsNullOrEmpty(resultText) == false)
                                    {
                                        XmlNode resultNode = XmlOperations.CreateNode(taskDetailNode, TaskDetailFields.GROUP_RESULT);

                                        XmlOperations.CreateNode(resultNode, CommonFields.VALUE, resultText);

                                        result = TryExportLogFileContent(dbClient, resultNode, CommonFields.CONTENT,
                                            XmlOperations.GetGuidNodeValue(xmlNode, TaskDetailFields.RESULT_OUTPUT_ID));
                                        if (!result)
                                            return result;
                                    }
                                }
                                else if (task.Type == AMTypes.SYS_TYPE_DCLICK_MISSING)
                                {
                                    // Content stored under RESULT_ID is exported with the
                                    // QUERY_RESULT element name.
                                    Result result = TryExportLogFileContent(dbClient, taskDetailNode, TaskDetailFields.QUERY_RESULT,
                                        XmlOperations.GetGuidNodeValue(xmlNode, TaskDetailFields.RESULT_ID));
                                    if (!result)
                                        return result;
                                }
                                else if (task.Type == AMTypes.SYS_TYPE_INVOKE_NEXT_RUNBOOKJOB)
                                {
                                    // Tasks that invoke the next runbook job embed every log
                                    // referenced by this agent job and task.
                                    Result result = TryExportLoggings(dbClient, taskDetailNode, agentJob.JobID, task.Guid);
                                    if (!result)
                                        return result;
                                }

                                // Trace-path tasks stop here and never reach the task-log path.
                                continue;
                            }

                            XmlNode taskLogNode = parentNode.SelectSingleNode(
                                string.Format(MasterJobFields.TASK_LOG_XPATH, task.Guid.ToELROVANString()));

                            // Log entries follow the same find-or-create rule as trace entries,
                            // and the remembered guids are stamped only when an entry is first
                            // created.
                            if (taskLogNode == null)
                            {
                                taskLogNode = XmlOperations.CreateNode(parentNode, MasterJobFields.TASK_LOG);

                                if (valueOfParentGuid != Guid.Empty)
                                {
                                    XmlOperations.SetGuidAttributeValue(taskLogNode,
                                        MasterJobFields.TaskTrace.PARENT_GUID, valueOfParentGuid);
                                }

                                if (valueOfRequiredGuid != Guid.Empty)
                                {
                                    XmlOperations.SetGuidAttributeValue(taskLogNode,
                                        MasterJobFields.TaskTrace.REQUIRED_GUID, valueOfRequiredGuid);
                                }

                                XmlOperations.CreateGuidNode(taskLogNode, BuildingBlockFields.GUID, task.Guid);
                                XmlOperations.CreateNode(taskLogNode, CommonFields.TYPE, task.Type);
                                XmlOperations.CreateNode(taskLogNode, TaskFields.DESCRIPTION, task.Description);
                                XmlOperations.CreateNode(taskLogNode, TaskFields.COMMENT, task.Comments);
                            }

                            XmlNode logAgentsResultNode = taskLogNode.SelectSingleNode(AgentJobFields.GROUP_JOB_AGENTS_RESULT);

                            if (logAgentsResultNode == null)
                            {
                                logAgentsResultNode = XmlOperations.CreateNode(taskLogNode, AgentJobFields.GROUP_JOB_AGENTS_RESULT);
                            }

                            XmlNode logAgentNode = XmlOperations.CreateNode(logAgentsResultNode, AgentJobFields.GROUP_JOB_AGENT);

                            XmlOperations.CreateGuidNode(logAgentNode, AgentJobFields.ID, agentJob.AgentId);
                            XmlOperations.CreateNode(logAgentNode, AgentJobFields.NAME, agentJob.AgentName);

                            XmlNode logTaskDetailNode = XmlOperations.CreateNode(logAgentNode, TaskDetailFields.GROUP_TASK_DETAIL);

                            // The query log id is written only as a placeholder child. The pass
                            // after the loop replaces it with the stored query image.
                            Guid queryLogGuid = XmlOperations.GetGuidNodeValue(xmlNode, TaskTraceFields.QUERY_LOG_GUID);
                            if (queryLogGuid.IsValid())
                            {
                                XmlOperations.CreateGuidNode(logTaskDetailNode, TaskTraceFields.QUERY_LOG_ID, queryLogGuid);
                            }

                            // Only save-attributes tasks continue past this point, to embed their
                            // stored attribute content.
                            if (!(task.Type == AMTypes.SYS_TYPE_SAVE_ATTRIBUTES))
                            {
                                continue;
                            }

                            Guid saveAttributesId =
                                XmlOperations.GetGuidNodeValue(xmlNode, TaskTraceFields.SAVE_ATTRIBUTES_ID);
                            
                            if (!saveAttributesId.IsValid())
                            {
                                continue;
                            }
                            
                            // A failed export of the saved attributes ends the whole details
                            // export. A success moves on to the next task.
                            var saveAttributesResult = TryExportLogFileContent(dbClient, logTaskDetailNode, TaskTraceFields.SAVE_ATTRIBUTES_ID, saveAttributesId);

                            if (saveAttributesResult)
                            {
                                continue;
                            }

                            return saveAttributesResult;
                        }
                    }

                }

                // This pass runs over the whole trace-log group, so nodes added for earlier agent
                // jobs are visited again. For each selected node, the query-log id child is
                // removed first, so it never stays in the output. Then the matching query image
                // root is imported and appended as a child.
                XmlNodeList nl = parentNode.SelectNodes(MasterJobFields.TO_REMOVE_ON_IMPORT_XPATH);

                if (nl != null)
                {
                    foreach (XmlNode nd in nl)
                    {
                        Guid hasGuid = XmlOperations.GetGuidNodeValue(nd, TaskTraceFields.QUERY_LOG_ID);
                        XmlOperations.RemoveNode(nd, TaskTraceFields.QUERY_LOG_ID);

                        if (!hasGuid.IsValid())
                        {
                            continue;
                        }

                        // A failed image lookup ends the export. A missing image, an empty image
                        // or a node outside a document is skipped.
                        var result = QueryImageDataAccess.TryGetQueryImage(dbClient, hasGuid, out var doc);

                        if (!result)
                        {
                            return result;
                        }

                        if (!result.HasRecordsAffected)
                        {
                            continue;
                        }

                        if ((doc == null) || (doc.DocumentElement == null) || (nd.OwnerDocument == null))
                        {
                            continue;
                        }

                        // ImportNode is required because the image belongs to a different
                        // XmlDocument. A node cannot be appended across documents without
                        // importing it first.
                        var newNode = nd.OwnerDocument.ImportNode(doc.DocumentElement, true);
                        nd.AppendChild(newNode);
                    }
                }

                return Result.OKResult;
            }
            catch (Exception exception)
            {
                var result = new FailedResult(exception);

                ExceptionHandler.HandleException(exception);
                return result;
            }
        }

        /// <summary>
        /// Nothing is exported unless both the job guid and the task guid are valid, and that case
        /// returns OKResult. A task-logging group is created only after the reference lookup
        /// succeeds. Each referenced log is then embedded in order, and the loop stops at the first
        /// failure. Exceptions here become a FailedResult without a call to the exception handler.
        /// </summary>
        private static Result TryExportLoggings(IDbClient dbClient, XmlNode parentNode, Guid jobGuid, Guid taskGuid)
        {
            Result result;
            try
            {
                if (jobGuid.IsValid() && taskGuid.IsValid())
                {
                    result =
                        LogsDataAccess.TryGetLogReferenceIds(dbClient, jobGuid, taskGuid, out var logRefs);

                    if (result)
                    {
                        var taskLogNode = XmlOperations.CreateNode(parentNode, TaskDetailFields.TASK_LOGGING);

                        foreach (Guid logId in logRefs)
                        {
                            result = TryExportLogFileContent(dbClient, taskLogNode, TaskDetailFields.TASK_LOG_ENTRYID, logId);
                            if (!result)
                                break;
                        }
                    }
                }
                else
                {
                    result = Result.OKResult;
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
            }

            return result;
        }

        /// <summary>
        /// An invalid id adds nothing and returns OKResult. Otherwise the stored log is restored
        /// into memory, decompressed to text and wrapped in a CDATA section inside a new element
        /// named nodeName. A failed restore returns before the element is made. A restore that
        /// finds nothing still adds the element, with empty CDATA.
        /// </summary>
        private static Result TryExportLogFileContent(IDbClient dbClient, XmlNode parentNode, string nodeName, Guid logFileId)
        {
            Result result;

            try
            {
                if (logFileId.IsValid())
                {
                    string logFileContent = string.Empty;

                    using (MemoryStream ms = new MemoryStream())
                    {
                        result = LogsDataAccess.TryRestoreLogFile(dbClient, ms, logFileId);

                        ms.Flush();

                        if (result.HasRecordsAffected)
                        {
                            // The stream is rewound so decompression reads from the start of the
                            // restored bytes.
                            ms.Position = 0;
                            logFileContent = ms.UncompressFile();
                        }

                        ms.Close();
                    }

                    if (!result)
                    {
                        return result;
                    }
                    XmlNode nd = XmlOperations.CreateNode(parentNode, nodeName);

                    if (parentNode.OwnerDocument != null)
                    {
                        // CDATA keeps the log text as written, without escaping characters such as
                        // < and &.
                        XmlCDataSection cData = parentNode.OwnerDocument.CreateCDataSection(logFileContent);
                        nd.AppendChild(cData);
                    }
                }
                else
                {
                    result = Result.OKResult;
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// Copies the parameters of a task into the export node.
        /// </summary>
        private static Result TryAddParameters(XmlNode parentNode, XmlNode parametersNode)
        {
            // A missing parameter group is not an error. DataOKResult(0) reports that nothing was
            // copied, and DataOKResult(1) reports one copied group. TryExportParameters ignores
            // both results.
            if (parametersNode == null || parentNode.OwnerDocument == null)
            {
                return new DataOKResult(0);
            }

            parentNode.AppendChild(parentNode.OwnerDocument.ImportNode(parametersNode, true));
            return new DataOKResult(1);
        }

        /// <summary>
        /// Only hidden tasks are exported here. The agent entry is created on the first hidden
        /// task, so agent jobs without hidden tasks add nothing. A deleted task adds an entry under
        /// one shared deleted group. A required task adds an entry under a required group. That
        /// group sits inside the latest deleted entry if one exists, otherwise directly under the
        /// agent entry.
        /// </summary>
        private static Result TryExportParameters(AgentJob agentJob, XmlNode parentNode)
        {
            XmlNode requiredParametersNode = null;
            XmlNode deletedParametersNode = null;
            XmlNode agentNode = null;
            XmlNode param_del = null;
            
            try
            {
                if (agentJob.Tasks != null)
                {
                    if (agentJob.Tasks.DocumentElement != null)
                    {
                        foreach (XmlNode param in agentJob.Tasks.DocumentElement.ChildNodes)
                        {
                            Task tk = new Task(param);

                            if (!tk.IsHidden)
                            {
                                continue;
                            }

                            if (agentNode == null)
                            {
                                agentNode = XmlOperations.CreateNode(parentNode, AgentJobFields.AGENT);

                                XmlOperations.CreateGuidNode(agentNode, AgentJobFields.ID, agentJob.AgentId);
                                XmlOperations.CreateNode(agentNode, AgentJobFields.NAME, agentJob.AgentName);
                            }

                            // For example, hidden task A is deleted and required, and hidden task
                            // B is only required. A creates the deleted group, its own deleted
                            // entry, and a required group inside that entry. B reuses that
                            // required group, so it also nests under A. A later deleted task C
                            // resets the group, and required tasks after C nest inside C's entry.
                            if (XmlOperations.GetBoolAttributeValue(param, XstBaseFields.ATTRIBUTE_ISDELETED))
                            {
                                requiredParametersNode = null;

                                if (deletedParametersNode == null)
                                {
                                    deletedParametersNode = XmlOperations.CreateNode(agentNode, ParametersField.GROUP_PARAMETERS_DELETED);
                                }

                                param_del = XmlOperations.CreateNode(deletedParametersNode, ParametersField.PARAMETER_DELETED);

                                XmlOperations.CreateNode(param_del, BuildingBlockFields.GUID, XmlOperations.GetNodeValue(param, BuildingBlockFields.PARENT_TASK_GUID));
                                XmlOperations.CreateNode(param_del, CommonFields.NAME, XmlOperations.GetNodeValue(param, BuildingBlockFields.PARENT_TASK_NAME));
                                // Deleted entries copy the group selected by
                                // ParametersField.GROUP_PARAMETERS. Required entries below copy
                                // the group selected by InputParameterFields.GROUP_PARAMETERS.
                                TryAddParameters(param_del, param.SelectSingleNode(ParametersField.GROUP_PARAMETERS));
                            }

                            if (!XmlOperations.GetBoolAttributeValue(param, BuildingBlockFields.ATTRIBUTE_ISREQUIRED))
                            {
                                continue;
                            }

                            if (requiredParametersNode == null)
                            {
                                if (param_del != null)
                                {
                                    requiredParametersNode = XmlOperations.CreateNode(param_del, ParametersField.GROUP_PARAMETERS_REQUIRED);
                                }
                                else
                                {
                                    requiredParametersNode = XmlOperations.CreateNode(agentNode, ParametersField.GROUP_PARAMETERS_REQUIRED);
                                }
                            }

                            XmlNode param_req = XmlOperations.CreateNode(requiredParametersNode, ParametersField.PARAMETER_REQUIRED);

                            XmlOperations.CreateNode(param_req, BuildingBlockFields.GUID, XmlOperations.GetNodeValue(param, BuildingBlockFields.REQUIRED_TASK_GUID));
                            XmlOperations.CreateNode(param_req, CommonFields.NAME, XmlOperations.GetNodeValue(param, BuildingBlockFields.REQUIRED_TASK_NAME));
                            TryAddParameters(param_req, param.SelectSingleNode(InputParameterFields.GROUP_PARAMETERS));
                        }

                    }
                }

                return Result.OKResult;
            }
            catch (Exception exception)
            {
                var result = new FailedResult(exception);

                ExceptionHandler.HandleException(exception);

                return result;
            }
        }

        /// <summary>
        /// The history flag picks the start trace message and is passed on to the data access. Up
        /// to batchSize master jobs are selected into the temp table. On success, the affected
        /// count is reported to the executing job's current activity, and the result of that update
        /// is ignored. The finish trace runs in the finally block, so it is logged even after an
        /// exception.
        /// </summary>
        public static Result TrySelectMasterJobsToDelete(IDbClient dbClient, Guid executingJobId, string tempTableName, int batchSize, bool history)
        {
            if (history)
            {
                ELROVANDiagnostics.TraceInfo(DiagnosticsInfoMessages.HistoryCleanupSelectionMasterjobsStarted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                ELROVANDiagnostics.TraceInfo(DiagnosticsInfoMessages.StateDataCleanupSelectionMasterjobsStarted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }

            Result result;
            try
            {
                result = MasterJobDataAccess.TrySelectIntoTempTable(dbClient, tempTableName, batchSize, history);

                if (result)
                {
                    AgentJobWorkflows.TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(ActivityMonitorInformation.DATABASE_OPERATION, result.RecordsAffected));
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                ELROVANDiagnostics.TraceInfo(DiagnosticsInfoMessages.CleanupSelectionMasterjobsFinished, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }

            return result;
        }

        /// <summary>
        /// The master jobs named in the temp table are deleted. The history flag picks the trace
        /// messages and the activity text: history objects removed, or outdated state data removed.
        /// Each message is formatted with the number of affected records. The finish trace always
        /// runs.
        /// </summary>
        public static Result TryCleanupSelectedMasterJobs(IDbClient dbClient, Guid executingJobId, string tempTableName, bool history)
        {
            if (history)
            {
                ELROVANDiagnostics.TraceInfo(DiagnosticsInfoMessages.HistoryCleanupClearingMasterjobsStarted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                ELROVANDiagnostics.TraceInfo(DiagnosticsInfoMessages.StateDataCleanupClearingMasterjobsStarted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }

            Result result;
            try
            {
                result = MasterJobDataAccess.TryDeleteSelectedInTempTable(dbClient, tempTableName, history);

                if (result)
                {
                    if (history)
                    {
                        AgentJobWorkflows.TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(ActivityMonitorInformation.HISTORY_OBJECTS_REMOVED, result.RecordsAffected));
                    }
                    else
                    {
                        AgentJobWorkflows.TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(ActivityMonitorInformation.OUTDATED_STATE_DATA_REMOVED, result.RecordsAffected));
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                if (history)
                {
                    ELROVANDiagnostics.TraceInfo(DiagnosticsInfoMessages.CleanupClearingHistoryMasterjobsFinished, DateTime.Now.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    ELROVANDiagnostics.TraceInfo(DiagnosticsInfoMessages.CleanupClearingOutdatedStateMasterjobsFinished, DateTime.Now.ToString(CultureInfo.InvariantCulture));
                }
            }

            return result;
        }

        /// <summary>
        /// Team jobs listed in the temp table are deleted and the count is reported to the
        /// executing job's activity, following the same pattern as the master-job cleanup.
        /// </summary>
        public static Result TryCleanupSelectedTeamJobs(IDbClient dbClient, Guid executingJobId, string tempTableName)
        {
            ELROVANDiagnostics.TraceInfo(DiagnosticsInfoMessages.JobsCleanupClearingTeamjobsStarted, DateTime.Now.ToString(CultureInfo.InvariantCulture));

            Result result;
            try
            {
                result = TeamJobsDataAccess.TryDeleteSelectedInTempTable(dbClient, tempTableName);

                if (result)
                {
                    AgentJobWorkflows.TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(ActivityMonitorInformation.JOBS_CLEANUP_TEAM_JOBS, result.RecordsAffected));
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                ELROVANDiagnostics.TraceInfo(DiagnosticsInfoMessages.JobsCleanupClearingTeamjobsFinished, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }

            return result;
        }

        /// <summary>
        /// Query results listed in the temp table are deleted, with start and finish traces and the
        /// affected count sent to the executing job's activity.
        /// </summary>
        public static Result TryCleanupSelectedQueryResults(IDbClient dbClient, Guid executingJobId, string tempTableName)
        {
            ELROVANDiagnostics.TraceInfo(DiagnosticsInfoMessages.JobsCleanupClearingQueryResultsStarted, DateTime.Now.ToString(CultureInfo.InvariantCulture));

            Result result;
            try
            {
                result = QueryResultsDataAccess.TryDeleteSelectedInTempTable(dbClient, tempTableName);

                if (result)
                {
                    AgentJobWorkflows.TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(ActivityMonitorInformation.JOBS_CLEANUP_QUERY_RESULTS, result.RecordsAffected));
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                ELROVANDiagnostics.TraceInfo(DiagnosticsInfoMessages.JobsCleanupClearingQueryResultsFinished, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }

            return result;
        }

        /// <summary>
        /// Query images listed in the temp table are deleted. The activity update reports the
        /// count, and the finish trace is written even when an exception occurs.
        /// </summary>
        public static Result TryCleanupSelectedQueryImages(IDbClient dbClient, Guid executingJobId, string tempTableName)
        {
            ELROVANDiagnostics.TraceInfo(DiagnosticsInfoMessages.JobsCleanupClearingQueryImagesStarted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            
            Result result;
            try
            {
                result = QueryImageDataAccess.TryDeleteSelectedInTempTable(dbClient, tempTableName);
                
                if (result)
                {
                    AgentJobWorkflows.TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(ActivityMonitorInformation.JOBS_CLEANUP_QUERY_IMAGES, result.RecordsAffected));
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                ELROVANDiagnostics.TraceInfo(DiagnosticsInfoMessages.JobsCleanupClearingQueryImagesFinished, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }

            return result;
        }
    }
}
