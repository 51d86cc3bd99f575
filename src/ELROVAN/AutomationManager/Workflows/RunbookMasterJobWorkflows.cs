/*
 * Runs runbook master jobs: starts an ad-hoc run, writes the caller's credentials onto the runbook
 * task XML, aborts a master job along with its pending runbook and agent jobs, and deletes
 * selected master jobs. TryInvokeRunbook takes a database client from the pool and loads the
 * runbook. It then resolves the target agent and builds a job template with an immediate trigger.
 * Inside one transaction it creates a scheduler and schedules or queues the next job, then maps
 * the new master job to its runbook job id. TryAbort chains the master-job abort with
 * TryAbortNotActiveRunbookJobs, which relies on TryGetRunbookJobs to load the scheduled runbook
 * jobs.
 */
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Entities.Security;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using ELROVAN.AutomationManager.Workflows.Schedulers;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace ELROVAN.AutomationManager.Workflows
{
    public static partial class RunbookMasterJobWorkflows
    {
        #region Public Methods

        /// <summary>
        /// Invoke a runbook with the given parameters. This will create a job.
        /// </summary>
        /// <param name="runbookId">Id of the runbook whose job template is to be invoked.</param>
        /// <param name="runbookWho">the target for the runbook</param>
        /// <param name="inputParams">Xml representation of the input parameter nodes.</param>
        /// <param name="jobInvoker">Type of invoker calling this runbook.</param>
        /// <param name="schedulerInfo">Credentials added to the runbook for its target</param>
        /// <param name="jobId">the job created</param>
        /// <returns>An appropriate <see cref="Result"/> depending on success or failure
        /// </returns>
        public static Result TryInvokeRunbook(Guid runbookId, string runbookWho, XmlDocument inputParams,
                                              JobInvokerType jobInvoker, AuthenticationEntity schedulerInfo, out Guid jobId)
        {
            // jobId is cleared first, so every early return, failure or lookup that finds no
            // runbook job leaves it as Guid.Empty.
            jobId = Guid.Empty;

            #region Check if this product edition supports this invoker

            Result result;
            // The edition check runs before any client is taken from the pool, so an unsupported
            // invoker fails without touching the database.
            if (!ProductEdition.InvokerIsSupported(jobInvoker, out var retInvokerType))
            {
                result = new FailedResult(retInvokerType);
                return result;
            }
            #endregion Check if this product edition supports this invoker

            // True only while a transaction is open and not yet committed or rolled back; the
            // finally block reads it to undo work interrupted by an exception.
            var needsRollback = false;

            // Declared outside the try so the finally block can return it to the pool on every
            // path.
            IDbClient dbClient = null;
            try
            {
                // If no client is obtained, the body is skipped and this failed result is
                // returned.
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    #region Load Up the Parameters
                    var callerInputBag = new JobInputParameterList(inputParams, true);
                    #endregion Load Up the Parameters

                    #region Create Runbook Reference
                    result = WhatRunbook.TryLoad(dbClient, runbookId, callerInputBag, out var runbookRef);
                    if (!result)
                    {
                        return result;
                    }

                    //If there is no such a runbook
                    if (!result.HasRecordsAffected)
                    {
                        // A successful load with no records means the runbook id does not exist;
                        // that result goes back as a success with jobId still empty.
                        return result;
                    }
                    #endregion Create Runbook Reference

                    #region Create Trigger & Schedule
                    var immediateTriggerTemplate = new WhenImmediate(false);
                    #endregion Create Trigger & Schedule

                    // The default WhoSettings stays in place unless runbookWho is non-empty and
                    // the metadata lookup returns a record, so an unknown agent does not fail the
                    // call.
                    var entityInfo = new WhoSettings();
                    if (!string.IsNullOrEmpty(runbookWho))
                    {
                        // Text that parses as a Guid is looked up by agent id; any other text uses
                        // the string overload of TryGetMetaData.
                        if (Guid.TryParse(runbookWho, out var agentId))
                        {
                            result = AgentDataAccess.TryGetMetaData(dbClient, agentId, out var agentMetaData);
                            if (!result)
                            {
                                return result;
                            }
                            if (result.HasRecordsAffected)
                                entityInfo = new WhoSettings(agentMetaData);
                        }
                        else 
                        { 
                            result = AgentDataAccess.TryGetMetaData(dbClient, runbookWho, out var agentMetaData);
                            if (!result)
                            {
                                return result;
                            }
                            if (result.HasRecordsAffected)
                                entityInfo = new WhoSettings(agentMetaData);
                        }
                    }
                    var invoker = new JobInvoker(jobInvoker);


                    #region Create Master Job Template
                    // The description is formatted with the current culture; a runbook named
                    // "Backup" gives "Ad-Hoc Invocation: Backup".
                    var description = string.Format(CultureInfo.CurrentCulture, "Ad-Hoc Invocation: {0}",
                                                     runbookRef.WhatName);
                    // The credentials are written into runbookRef.Tasks before the template is
                    // built, so the job template carries them; an exception thrown here is caught
                    // by the outer catch.
                    AddCredentialsForRunbookWho(dbClient, schedulerInfo, runbookRef.Tasks);
                    var jobTemplate = new JobTemplate(description, invoker, runbookRef, immediateTriggerTemplate,
                                                      entityInfo, MasterJobFlags.None);
                    #endregion Create Master Job Template

                    #region Create the scheduler so we can get the list of jobs
                    // Scheduler creation and job scheduling share one transaction, so a failure in
                    // either one undoes both.
                    result = dbClient.TryBeginTransaction();
                    if (result)
                    {
                        needsRollback = true;
                        var newJobId = Guid.Empty;
                        // If creation succeeds with no records, this result is committed as is and
                        // newJobId stays empty, so no jobId is returned.
                        result = SchedulerFactory.TryCreateScheduler(dbClient, jobTemplate, out var jobScheduler);
                        if (result.HasRecordsAffected)
                        {
                            result = jobScheduler.TryScheduleOrQueueNextJob(dbClient, out newJobId, TransactionProcessor.ProcessOnlyStrategy);
                        }

                        // Commit or rollback the transaction
                        if (result)
                            result = dbClient.TryCommitTransaction();
                        else
                            dbClient.RollbackTransaction();

                        // Cleared after the commit or rollback attempt so the finally block does
                        // not roll back a second time, even when the commit itself failed.
                        needsRollback = false;

                        if (result)
                        {
                            // The scheduler returns the master job id, but callers receive the
                            // runbook job id stored on that job; a failed load here is returned,
                            // while the committed job remains.
                            if (newJobId.IsValid())
                            {
                                result = MasterJob.TryLoad(dbClient, newJobId, false, out var newJob);
                                if (result.HasRecordsAffected)
                                {
                                    if (newJob.IsRunBookJob)
                                    {
                                        var runbookJobId = newJob.RunBookJobGuid;
                                        if (runbookJobId != null)
                                        {
                                            jobId = runbookJobId.Value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion Create the scheduler so we can get the list of jobs
                }
            }
            catch (Exception exception)
            {
                // Exceptions become a FailedResult and go to the handler instead of propagating;
                // the finally block still runs.
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                // Reached with the flag set only when an exception came after TryBeginTransaction
                // and before the commit or rollback.
                if (needsRollback)
                    dbClient.RollbackTransaction();
                // The client is returned to the pool on every path, including early returns from
                // inside the try.
                ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// Writes runbook-level credential attributes onto the task document's root element, but
        /// only when at least one enabled task loads as a RunbookJob with UseRunbookParam; a null
        /// document or root leaves it unchanged.
        /// </summary>
        public static void AddCredentialsForRunbookWho(IDbClient dbClient, AuthorizationEntity authorization, XmlDocument tasks)
        {
            try
            {
                if (tasks == null)
                    return;

                var runbookNode = tasks.DocumentElement;
                if (runbookNode == null)
                    return;

                var foundMultipleAssignRunbookJob = false;
                // The scan stops at the first qualifying task; tasks whose enabled tag is missing
                // count as disabled and are skipped.
                foreach (XmlNode tnode in runbookNode.ChildNodes)
                {
                    // Make sure the component (tnode) is enabled, if not skip it.
                    if (XmlOperations.GetBoolNodeValue(tnode, NodeConstants.EnabledTag, false))
                    {
                        // Tasks that do not load as a runbook job are ignored rather than treated
                        // as errors.
                        if (RunbookJob.TryLoadFromJob(dbClient, tnode, out var runBook) && runBook.UseRunbookParam)
                        {
                            foundMultipleAssignRunbookJob = true;
                            break;
                        }
                    }
                }

                if (!foundMultipleAssignRunbookJob) 
                    return;

                // The type attribute is always written; the switch then sets the matching user
                // attribute, and any other type writes an empty string to the Wisdom user
                // attribute.
                XmlOperations.SetAttributeValue(runbookNode, RunbookConstants.RunbookWhoType, authorization.AuthenticationType.ToString(CultureInfo.InvariantCulture));
                switch (authorization.AuthenticationType)
                {
                    case AuthorizationEntity.AuthenticationTypes.Windows:
                        XmlOperations.SetAttributeValue(runbookNode, RunbookConstants.RunbookWhoWindowsUser,
                            authorization.WindowsUser.Name);
                        break;
                    case AuthorizationEntity.AuthenticationTypes.Wisdom:
                        XmlOperations.SetAttributeValue(runbookNode, RunbookConstants.RunbookWhoWisdomUser,
                            authorization.WisdomUser);
                        break;
                    default:
                        XmlOperations.SetAttributeValue(runbookNode, RunbookConstants.RunbookWhoWisdomUser, "");
                        break;
                }

            }
            catch (Exception ex)
            {
                new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
                // The exception is rethrown after handling with its stack intact, so
                // TryInvokeRunbook's catch turns it into its FailedResult.
                throw;
            }

        }

        /// <summary>
        /// The master job is aborted first, and its runbook jobs are aborted only if that succeeds;
        /// a failure is traced with the job id and error, then returned.
        /// </summary>
        public static Result TryAbort(IDbClient dbClient, MasterJobSchema runbookMasterJob)
        {
            var result = MasterJobSchemaDataAccess.TryAbort(dbClient, runbookMasterJob.JobID, runbookMasterJob.Tasks);
            if (result)
            {
                // Abort all the runbook jobs that are not active
                result = TryAbortNotActiveRunbookJobs(dbClient, runbookMasterJob.JobID);
            }
            else
                ELROVANDiagnostics.Trace(string.Format(CultureInfo.CurrentCulture, "Most of the Runbook '{0}' jobs are not aborted: {1}",
                        runbookMasterJob.JobID.ToELROVANString(), result.Error));
            return result;
        }

        #endregion Public Methods

        #region Abort runbook master job helper methods

        /// <summary>
        /// Aborts the runbook jobs of an aborted runbook master job that have not started yet.
        /// </summary>
        private static Result TryAbortNotActiveRunbookJobs(IDbClient dbClient, Guid runbookMasterJobId)
        {
            // Only runbook jobs still in Scheduled status are aborted; a failure, or a result with
            // no records, is returned without further work.
            Result result = TryGetRunbookJobs(dbClient, runbookMasterJobId, JobStatusType.Scheduled, out IEnumerable<MasterJob> runbookJobs);
            if (result.HasRecordsAffected)
            {
                foreach (MasterJob runbookJob in runbookJobs)
                {
                    // The loop stops at the first job whose abort or agent-job abort fails and
                    // returns that failure, leaving later jobs untouched; otherwise the last job's
                    // result is returned.
                    result = MasterJobDataAccess.TryAbort(dbClient, runbookJob.JobID, JobStatusType.Scheduled);
                    if (result)
                    {
                        result = MasterJobWorkflows.TryAbortNotActiveAgentJobs(dbClient, runbookJob.JobID);
                    }

                    if (!result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        private static Result TryGetRunbookJobs(IDbClient dbClient, Guid runbookMasterJobId, JobStatusType status, out IEnumerable<MasterJob> runbookJobs)
        {
            // Stays null unless the whole load succeeds, so callers must check the result before
            // using the list.
            runbookJobs = null;
            Result result;
            try
            {
                // Get the runbook jobs with the given status which this master job has created
                result = MasterJobSchemaDataAccess.TryGetRunbookJobs(dbClient, runbookMasterJobId, status, out var jobs);
                // When no runbook job ids match, this result is returned and runbookJobs stays
                // null.
                if (result.HasRecordsAffected)
                {
                    var rbJobs = new List<MasterJob>();
                    foreach (var rbJobId in jobs)
                    {
                        // Load the runbook job
                        result = MasterJob.TryLoad(dbClient, rbJobId, false, out var rbJob);
                        // An id whose load finds no record is skipped, and a failed load ends the
                        // loop; ids A, B, C with B missing give a list of A and C and a
                        // DataOKResult of 2.
                        if (result.HasRecordsAffected)
                            rbJobs.Add(rbJob);
                        else
                        {
                            if (!result)
                                break; // if load is not successful break the loop
                        }
                    }

                    // This checks the result of the last load, so a successful but empty final
                    // load still counts as success.
                    if (result)
                    {
                        runbookJobs = rbJobs;
                        result = new DataOKResult(rbJobs.Count);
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
        #endregion

        #region Cleanup Runbook Master Jobs

        /// <summary>
        /// Deletes the runbook master jobs listed in the temp table; history chooses whether their
        /// history goes too and which trace and activity wording is used. The start and end traces
        /// wrap the work, with the end trace in finally.
        /// </summary>
        public static Result TryCleanupSelectedRunbookMasterJobs(IDbClient dbClient, Guid executingJobId, string tempTableName, bool history)
        {
            if (history)
                ELROVANDiagnostics.TraceInfo("TryCleanupRunbookMasterJobHistory - Start at {0}", DateTime.Now.ToString(CultureInfo.InvariantCulture));
            else
                ELROVANDiagnostics.TraceInfo("TryCleanupRunbookMasterJobs - Start at {0}", DateTime.Now.ToString(CultureInfo.InvariantCulture));

            Result result;
            try
            {
                result = MasterJobSchemaDataAccess.TryDeleteSelectedInTempTable(dbClient, tempTableName, history);
                if (result)
                {
                    // The activity update reports the deleted row count, and its own result is
                    // ignored, so the deletion result is what gets returned.
                    if (history)
                        AgentJobWorkflows.TryUpdateCurrentActivity(dbClient, executingJobId, string.Format("The runbook master job and all its history which are deleted: {0}", result.RecordsAffected));
                    else
                        AgentJobWorkflows.TryUpdateCurrentActivity(dbClient, executingJobId, string.Format("The runbook master job, excluding its history which are deleted: {0}", result.RecordsAffected));
                }
            }
            catch (Exception exception)
            {
                // An exception in the delete or the activity update becomes a FailedResult; the
                // end trace still runs.
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                if (history)
                    ELROVANDiagnostics.TraceInfo("TryCleanupRunbookMasterJobHistory - End at {0}", DateTime.Now.ToString(CultureInfo.InvariantCulture));
                else
                    ELROVANDiagnostics.TraceInfo("TryCleanupRunbookMasterJobs - End at {0}", DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }

            return result;
        }
        #endregion
    }
}
