using System;
using System.Collections.Generic;
using System.Xml;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using GalvoMex.DataAccess;

namespace ELROVAN.AutomationManager.Workflows.Schedulers
{
    #region Runbook Job Scheduler

    /// <summary>
    /// Helper class that manages the scheduling of runbook jobs.
    /// </summary>
    internal partial class RunbookJobScheduler : BluePrintJobScheduler
    {
        #region Properties

        private bool IsAborted { get; set; } = false; // used internally by TryGetNextJob.

        private Runbook Runbook { get; set; }

        #endregion // Properties

        #region Constructors

        static RunbookJobScheduler()
        {
            ELROVANDiagnostics.AddCategoryAssociation(typeof(RunbookJobScheduler), "AutomationManager.Runbooks"); // For consistency with other Runbook diagnostics.
        }


        /// <summary>
        /// Empty constructor.
        /// </summary>
        public RunbookJobScheduler()
        {
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="schema">The MasterJobSchema to be used for this instance.</param>
        private RunbookJobScheduler(MasterJobSchema schema) : base(schema)
        { }

        #endregion // Constructors


        #region Public Methods


        /// <summary>
        /// Tries to load a RunbookJobScheduler object, from the given database, for the given MasterJobSchema.
        /// </summary>
        /// <param name="dbClient">An IDbClient object representing a database connection.</param>
        /// <param name="schema">The MasterJobSchema of the runbook.</param>
        /// <param name="runbookJobScheduler">To be filled, if successful, with the newly created RunbookJobScheduler object.</param>
        /// <returns>A Result object indicating whether or not the operation was successful.</returns>
        private static Result TryLoad(IDbClient dbClient, MasterJobSchema schema, out RunbookJobScheduler runbookJobScheduler)
        {
            runbookJobScheduler = null;

            Runbook runbook;
            Result result = Runbook.TryLoadFromSchema(dbClient, schema, out runbook);

            if (result.HasRecordsAffected)
            {
                runbookJobScheduler = new RunbookJobScheduler(schema) { Runbook = runbook };
            }

            return result;
        }

        /// <summary>
        /// Tries to load a RunbookJobScheduler object, from the given database, from a MasterJobSchema, whose job ID is specified
        /// by the given Guid.
        /// </summary>
        /// <param name="dbClient">An IDbClient object representing a database connection.</param>
        /// <param name="runbookMasterJobId">The Guid ID of the desired master job.</param>
        /// <param name="runbookJobScheduler">To be filled, if successful, with the newly created RunbookJobScheduler object.</param>
        /// <returns>A Result object indicating whether or not the operation was successful.</returns>
        internal static Result TryLoad(IDbClient dbClient, Guid runbookMasterJobId, out RunbookJobScheduler runbookJobScheduler)
        {
            runbookJobScheduler = null;
            Result result;

            try
            {
                MasterJobSchema schema;

                result = MasterJobSchema.TryLoad(dbClient, runbookMasterJobId, out schema);

                if (result.HasRecordsAffected)
                {
                    if (schema.IsRunbook)
                    {
                        if (schema.IsRecurring)
                        {
                            string reason = string.Format("Master runbook job '{0}' described as '{1}' is flagged as recurring - it should be resolved to a set of bona-fide runbooks first.", schema.JobID.ToELROVANString(), schema.Description);
                            result = new FailedResult(reason);
                            ELROVANDiagnostics.TraceError(reason);
                        }
                        else
                        {
                            result = TryLoad(dbClient, schema, out runbookJobScheduler);
                        }
                    }
                    else
                    {
                        string reason = string.Format("Master runbook job '{0}' described as '{1}' is not flagged as a runbook - do not know how to handle.", schema.JobID.ToELROVANString(), schema.Description);
                        result = new FailedResult(reason);
                        ELROVANDiagnostics.TraceError(reason);
                    }
                }
                else
                {
                    ELROVANDiagnostics.TraceError("Master runbook job '{0}' could not be loaded.", runbookMasterJobId.ToELROVANString());
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        /// <summary>
        /// Tries to create a RunbookJobScheduler object, and write a copy of the corresponding MasterJobSchema to the DB with the 
        /// same parameters.
        /// </summary>
        /// <param name="dbClient">An IDbClient object representing a database connection.</param>
        /// <param name="newSchema">The MasterJobSchema to be used in order to create the scheduler.</param>
        /// <param name="scheduler">To be filled, if successful, with the newly created RunbookJobScheduler object.</param>
        /// <returns>A Result object indicating whether or not the operation was successful.</returns>
        internal static Result TryCreate(IDbClient dbClient, IJobTemplate newSchema, out RunbookJobScheduler scheduler)
        {
            scheduler = null;
            Result result;

            try
            {
                result = TryCreate<RunbookJobScheduler>(dbClient, newSchema, out scheduler);

                if (result.HasRecordsAffected)
                {
                    Runbook runbook;
                    result = Runbook.TryLoadFromSchema(dbClient, scheduler.BluePrint, out runbook);
                    if (result)
                    {
                        if (result.HasRecordsAffected)
                        {
                            scheduler.Runbook = runbook;
                        }

                        result = new DataOKResult(1);
                    }
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }


        /// <summary>
        /// Validates that the given job template describes a non-recurring runbook.
        /// </summary>
        /// <param name="schema">The job template to validate.</param>
        protected override void ValidateSchema(IJobTemplate schema)
        {
            if (!schema.What.IsRunbook)
            {
                throw new ArgumentException("The job template does not describe a runbook.");
            }

            if (schema.When.IsRecurring)
            {
                throw new ArgumentException("A runbook job template cannot be recurring.");
            }
        }


        /// <summary>
        /// Tries to finish the runbook that corresponds to the MasterJob whose ID is given.
        /// </summary>
        /// <param name="dbClient">An IDbClient object representing a database connection.</param>
        /// <param name="runbookJobId">The ID of the master job in question.</param>
        /// <param name="finishStatus">The JobStatusType that should be applied to the master job and all children.</param>
        /// <param name="lastExecutedTasks">An XmlDocument containing the tasks that were last executed.</param>
        /// <returns>A Result indicating if the method was successful or not.</returns>
        public override Result TryFinishJob(IDbClient dbClient, Guid runbookJobId, JobStatusType finishStatus, System.Xml.XmlDocument lastExecutedTasks)
        {
            Result result;

            TaskEcosystem eco = new TaskEcosystem();
            eco.AddMember(Runbook, ResolveOption.None);

            bool cancelRemainingJobs = false;

            // This variable is used to log whether or not the top level of the master
            // runbook job was updated during this method
            bool masterWasUpdated = false;

            RunbookJob lastTaskCompleted = null; // used to load last task that the BP finished on

            if (!(lastExecutedTasks == null) && lastExecutedTasks.DocumentElement != null)
            {
                lastTaskCompleted = RunbookJob.LoadFromTasks(lastExecutedTasks.DocumentElement);
            }
            else if (lastExecutedTasks == null)
            {
                result = RunbookJob.TryLoadLastCompletedTasks(dbClient, runbookJobId, out lastTaskCompleted);
                if (!result) return result;
            }

            ELROVANDiagnostics.Trace("Finishing Runbook.");

            foreach (RunbookJob job in Runbook.Jobs)
            {
                if (job.MasterJobGuid == runbookJobId)
                {
                    ELROVANDiagnostics.Trace("Found the top level child job that had its execution stopped. Master job Guid: '{0}', status: '{1}'.", runbookJobId.ToELROVANString(), finishStatus.ToString());

                    job.MasterJobStatus = finishStatus;

                    if (finishStatus != JobStatusType.Completed && job.OnError != ErrorActionType.Resume)
                    {
                        cancelRemainingJobs = true;
                    }

                    if ((lastTaskCompleted != null))
                    {
                        TaskEcosystem lastTaskEco = new TaskEcosystem();

                        lastTaskEco.AddMember(lastTaskCompleted, ResolveOption.None);

                        List<IParameter> allParams = new List<IParameter>(eco.AllParametersRecursive);
                        List<IParameter> searchParams = allParams.FindAll(j => j.Container.Parent.JobGuid.Equals(job.JobGuid));

                        foreach (IParameter pa in lastTaskEco.AllParametersRecursive)
                        {
                            IParameter searchParam = searchParams.Find(p => p.Name.Equals(pa.Name));

                            if (searchParam != null)
                            {
                                searchParam.Values = pa.Values;
                                searchParam.ValueProvider = pa.ValueProvider;
                                searchParam.ValueDirection = pa.ValueDirection;
                            }
                        }
                    }

                    masterWasUpdated = true;
                    break;
                }
            }

            if (cancelRemainingJobs)
            {
                foreach (RunbookJob job in Runbook.Jobs)
                {
                    if (job.MasterJobGuid == null)
                    {
                        job.MasterJobGuid = Guid.Empty;
                        job.MasterJobStatus = JobStatusType.Cancelled;
                    }
                }
            }

            if (masterWasUpdated)
            {
                ELROVANDiagnostics.Trace("Updated runbook blue print '{0}' successfully.", BluePrint.JobID);
                result = TryUpdateBluePrint(dbClient);
            }
            else
            {
                result = new DataOKResult(0);
            }

            return result;
        }

        #endregion // Public Methods            


        #region Private Methods

        private bool IsValid()
        {
            return BluePrint.IsRunbook && BluePrint.Enabled;
        }

        /// <summary>
        /// Method called by the !MasterJobRunner for an existing runbook job - it implements the core 
        /// logic to determine if the job should be scheduled.
        /// </summary>
        /// <param name="dbClient">An IDbClient object representing a database connection.</param>
        /// <param name="nextJob">To be filled with the template of the next job to schedule, if any.</param>
        /// <returns>A Result indicating whether or not a next job was found.</returns>
        protected override Result TryGetNextJob(IDbClient dbClient, out IJobTemplate nextJob)
        {
            return TryGetNextJob(dbClient, false, out nextJob);
        }

        /// <summary>
        /// Method called by the !MasterJobRunner for an existing runbook job - it implements the core 
        /// logic to determine if the job should be scheduled.
        /// </summary>
        /// <param name="dbClient">An IDbClient object representing a database connection.</param>
        /// <param name="stopRunbook">Whether the runbook should be stopped.</param>
        /// <param name="nextJob">To be filled with the template of the next job to schedule, if any.</param>
        /// <returns>A Result indicating whether or not a next job was found.</returns>
        private Result TryGetNextJob(IDbClient dbClient, bool stopRunbook, out IJobTemplate nextJob)
        {
            Result           result;
            JobStatusType    jobStatus = JobStatusType.Skipped;
            JobStatusType    masterJobStatus = JobStatusType.Completed;
            bool             ok = false;
            int              scheduledJobCount = 0; // Number of scheduled jobs, including the next one.
            RunbookJob       nextRunbookJob = null;  // The job that is to be scheduled.

            nextJob = null;

            if (!IsValid())
            {
                return new DataOKResult(0);
            }

            TaskEcosystem    fullEco = new TaskEcosystem();
            fullEco.AddMember(this.Runbook, ResolveOption.None);

            ELROVANDiagnostics.Trace("Trying to get next runbook job - Master Job status: '{0}'.", masterJobStatus.ToString());

            ok = false;
            IsAborted = false; // resets it, just in case
               
            if (!(BluePrint.Status == JobStatusType.Aborting || stopRunbook))
                ok = true;

            if (!ok)
            {
                ELROVANDiagnostics.Trace("Runbook was aborted.");
                IsAborted = true;
                foreach (RunbookJob job in Runbook.Jobs)
                {
                    // Jobs with a null guid were never started, so cancel those.
                    if ( job.MasterJobGuid == null && job.MasterJobStatus == JobStatusType.Unknown)
                    {
                        ELROVANDiagnostics.Trace("Job '{0}' was cancelled.", job.Name);
                        job.MasterJobGuid = Guid.Empty;
                        job.MasterJobStatus = JobStatusType.Cancelled;
                    }
                }
            }
            else
            {
                ok = false;
                bool skip = false;

                foreach (RunbookJob job in Runbook.Jobs)
                {
                    if (job.MasterJobGuid == null)
                    {
                        if (!skip) 
                        {
                            bool validToExecute = false;
                            bool errorOnJob = false;

                            validToExecute = job.Enabled ? true : validToExecute;

                            if (validToExecute)  // check the conditional job
                            {
                                if (job.IsConditional)
                                {  
                                    ConditionActionType actionType = job.Container.Condition.EvaluateAndTakeAction(out ok);
                                    switch (actionType)
                                    {
                                        case ConditionActionType.Skip: 
                                            validToExecute = false;
                                            break;
                                        case ConditionActionType.SkipAll: 
                                            validToExecute = false;
                                            skip = true;
                                            break;
                                        case ConditionActionType.Fail: 
                                            errorOnJob = true;
                                            if (job.OnError != ErrorActionType.Resume) // don't skip entire runbook on failure when resuming
                                            {
                                                skip = true;
                                                jobStatus = JobStatusType.Cancelled; 
                                            }
                                            break;
                                        case ConditionActionType.ExecuteButSkipRemaining: 
                                            skip = true; 
                                            validToExecute = true; // execute this one, skip the remaining jobs
                                            break;
                                    }
                                }
                            }

                            if ( !validToExecute) // not validated to be executed
                            {
                                job.MasterJobGuid = Guid.Empty;
                                job.MasterJobStatus = JobStatusType.Skipped;
                            } else if ( errorOnJob) // skip via on failure condition
                            {
                                job.MasterJobGuid = Guid.Empty;
                                job.MasterJobStatus = JobStatusType.Failed;
                            } else
                            {
                                ELROVANDiagnostics.Trace("Selected next runbook job, remaining jobs: '{0}'.", (skip) ? "skipping it" : "");
                                job.SkipRemainingJobs = skip;
                                nextRunbookJob = job;
                                scheduledJobCount++;
                            }
                        
                        }
                        else
                        {
                            job.MasterJobGuid = Guid.Empty;
                            job.MasterJobStatus = jobStatus;
                        }
                    }
                    else if (!job.MasterJobGuid.Value.Equals(Guid.Empty))
                    {
                        scheduledJobCount++;
                        job.SelectedForScheduling = true;
                        ELROVANDiagnostics.Trace("Job '{0}'.", (!job.SkipRemainingJobs) ? "" : "skipped");
                        if (job.SkipRemainingJobs) // hit a break condition
                        { 
                            skip = true;
                        }
                    }

                    if (nextRunbookJob != null)
                    {
                        break;
                    }
                }
            }

            if (nextRunbookJob == null)
            {
                return new DataOKResult(0);
            }

            //
            // 1. Check task resolution of the runbook job
            //
            bool runbookWhoEnhancedSecurityActive = false;
            GlobalProperties globalProperties = null;
            if (nextRunbookJob.UseRunbookParam) // use the RunbookWho parameter
            {
                ELROVANDiagnostics.Trace("Using RunbookWho CMS propety = {0}", nextRunbookJob.RunbookParamWho);
                // get CMS to check if RunbookWho IsActive & EnhancedSecuryIsActive is true for later securtiy Check
                if (loadGlobalProperties(dbClient, out globalProperties))
                {
                    runbookWhoEnhancedSecurityActive = isRunbookWhoEnhancedSecurityActive(globalProperties);
                }

                //Resolve RunbookWho CMS property to get the ID
                IParameter param = Runbook.Parameters.Find(p => p.ReferenceFormat.ToUpper().Equals(nextRunbookJob.RunbookParamWho.ToUpper()));
                string found_RunbookWho;
                if (param != null)
                {
                    bool resolvedThisIteration = false;
                    if (!param.IsResolved)
                    {
                        param.Resolve();
                        resolvedThisIteration = true;
                    }
                    found_RunbookWho = param.ResolvedValues.Value1;
                    if (resolvedThisIteration)
                    {
                        param.Unresolve();
                    }
                }
                else
                {
                    found_RunbookWho = nextRunbookJob.RunbookParamWho; //The RunbookWho CMS Property did not refer to a ID or a task parameter
                    ELROVANDiagnostics.TraceWarning("Could not find task parameter using reference format of '{0}'. Returning parameter format identifier as value.", nextRunbookJob.RunbookParamWho);
                }
                ELROVANDiagnostics.Trace("Resolving '{0}' property '{1}'.", nextRunbookJob.RunbookParamWho, found_RunbookWho);

                // Get the GUID from the Object JobConnectedObject
                if (!string.IsNullOrEmpty(found_RunbookWho))
                {
                    result = RunbookWhoResolver.TryGetRunbookWhoValues(dbClient, found_RunbookWho, nextRunbookJob.RunbookParamWhoBehaviour, out bool isNegated, out List<Guid> ids);
                    if (!result) return result;

                    if (result.HasRecordsAffected)
                    {
                        //cast to WhoItems
                        nextRunbookJob.Who = new WhoSettings(ids, isNegated);
                    }
                }
                else
                {
                    ELROVANDiagnostics.TraceError("Could not resolve RunbookWho (from CMS Property) into a valid GUID for parameter '{0}' ", nextRunbookJob.RunbookParamWho );
                }
            }
            else
            {
                if (!nextRunbookJob.Who.HasMembers)
                {
                    nextRunbookJob.Who = this.BluePrint.Who;
                }
            }

            result = nextRunbookJob.TrySplitOfflineJob(dbClient);
            if (!result)
                return result;


            if (nextRunbookJob.Who.HasMembers) // do we have anyone to run this task on?
            {
                if (runbookWhoEnhancedSecurityActive)
                {
                    string errorMessage = string.Empty;
                    bool isNegated;
                    List<WhoItem> whoItems;
                    bool securityCheck = checkAccessToWho(globalProperties, Runbook, nextRunbookJob.Who, out errorMessage, out isNegated, out whoItems);

                    if (!securityCheck)
                    {
                        return cancelThisJobAndGetNextJob(dbClient, nextRunbookJob, errorMessage, out nextJob);
                    }


                    if (!isNegated) // Refresh nextRunbookJobs's Who only if the WhoAndOr item collection was not already negated (so do not overwrite it with "Not any")
                    {
                        nextRunbookJob.Who = new WhoSettings(whoItems);
                    }
                }
            }
            else
            {
                return cancelThisJobAndGetNextJob(dbClient, nextRunbookJob, "Who was not found in who collection, who was not a valid GUID and was not of format XYZ.XYZ.", out nextJob);
            }

            if (fullEco.Stats.NumberOfTasks == 0)
            {
                return cancelThisJobAndGetNextJob(dbClient, nextRunbookJob, "the task ecosystem contains no members after performing task resolution.", out nextJob);
            }
            
            fullEco = new TaskEcosystem(); 
            fullEco.AddMember(this.Runbook, ResolveOption.MemberOnly_ParseSpecialFunctions);

            // Resolve member into a tasklist for parameter resolving error parsing
            TaskEcosystem tempEco = new TaskEcosystem();
            tempEco.AddMember(nextRunbookJob, ResolveOption.None);

            if (tempEco.Stats.NumberOfTasks == 0)
            {
                return cancelThisJobAndGetNextJob(dbClient, nextRunbookJob, "the task ecosystem contains no members after performing task resolution.", out nextJob);
            }
            tempEco.PersistParameterValues();

            // 3. Located next job to process, put it into the tasklist
            XmlDocument newTasks = XmlBuilder.CreateTasks(tempEco);

            WhatSettings whatSettings = new WhatSettings(nextRunbookJob.Key, nextRunbookJob.Name, newTasks, false, nextRunbookJob.IsProject);
            fullEco.UnresolveParameters();
            JobInvoker jobInvoker = new JobInvoker(JobInvokerType.InvokeRunBook, BluePrint.ModuleId);

            WhenSettings whenSettings;
            if (nextRunbookJob.NextBoot)
            {
                whenSettings = new WhenNextBoot(nextRunbookJob.Resume);
            }
            else if (scheduledJobCount == 1) // the first job of the runbook follows the runbook's schedule
            {
                if (BluePrint.IsNow)
                {
                    whenSettings = new WhenImmediate(nextRunbookJob.WakeOnLan);
                }
                else
                {
                    whenSettings = new WhenScheduled(BluePrint.ScheduleDateTime.ToDate(DateTime.Now), BluePrint.IsLocalTime, nextRunbookJob.WakeOnLan);
                }
            } else
            {
                whenSettings = new WhenImmediate(nextRunbookJob.WakeOnLan);
            }

            WhoSettings whoSettings = nextRunbookJob.Who;

            if (nextRunbookJob.SelectOneAgent)
            {
                if (BluePrint.IsNow)
                {
                    // 2. Resolve members to a resolved member list
                    result = WhoResolver.TryResolve(dbClient, nextRunbookJob.Who, out MemberList resolvedMemberList);
                    if (!result) return result;

                    result = resolvedMemberList.TryGetResultingAgents(dbClient, out AgentMemberList memberItems);
                    if (!result) return result;

                    result = memberItems.TryPickOne(dbClient, this.BluePrint.IsNow, out Agent found, out ClientStateType clientState);
                    if (!result) return result;

                    ITeamMember member = found;
                    if (member == null) // no agents were found, everything suggests that it was an "ANY" case
                    {
                        member = new SpecialAgent(Common.Constants.AAAGuid);
                    }
                    else if (Core.GuidExtensionMethods.IsValid(member.MemberID)) // single agent was chosen
                    {
                        // Check client state, if offline and we are not supposed to execute immediately, change type
                        nextRunbookJob.SelectedWho = member.MemberID;

                        if (clientState == ClientStateType.Offline && nextRunbookJob.OfflineAgentsNextBoot == true)
                            whenSettings = new WhenNextBoot(nextRunbookJob.Resume);
                    }
                    else
                    {
                        member = new SpecialAgent(Common.Constants.AAAGuid);
                    }

                    whoSettings = new WhoSettings(member);
                }
            }

            // 4. Schedule
            nextJob = new JobTemplate(
                nextRunbookJob.Name,
                jobInvoker,
                whatSettings,
                whenSettings,
                whoSettings,
                BluePrint.Flags,
                BluePrint.JobID,
                null,
                nextRunbookJob.SelectOneAgent,
                nextRunbookJob.Timeout,
                this.Runbook.ScheduleInParallel
            );

            nextRunbookJob.MasterJobStatus = JobStatusType.Scheduled;
            nextRunbookJob.MasterJobGuid = nextJob.MasterJobId;
            nextRunbookJob.SelectedForScheduling = true;

            result = new DataOKResult(1);

            return result;
        }
        
        /// <summary>
        /// Tries to schedule or queue the next job in the runbook.
        /// </summary>
        /// <param name="dbClient">An IDbClient object representing a database connection.</param>
        /// <param name="jobTemplate">ATask IJobTemplate object for the next job.</param>
        /// <param name="strategy">The ITransactionProcessStrategy object to use for transaction processor.</param>
        /// <returns>Result indicating the result of the operation.</returns>
        protected override Result TryScheduleOrQueueNextJob(IDbClient dbClient, IJobTemplate jobTemplate, ITransactionProcessStrategy strategy)
        {
            CreateRunbookJobTransaction transaction = new CreateRunbookJobTransaction(jobTemplate, this.BluePrint.Tasks);

            return TransactionProcessor.TryProcessTransaction(dbClient, transaction, strategy);
        }

        /// <summary>
        /// Tries to clean up from the runbook job, sets its status to Finished.
        /// </summary>
        /// <param name="dbClient">An IDbClient object representing a database connection.</param>
        /// <param name="strategy">The ITransactionProcessStrategy object to use for transaction processor.</param>
        /// <returns>Result indicating the result of the operation.</returns>
        protected override Result TryFinish(IDbClient dbClient, ITransactionProcessStrategy strategy)
        {
            JobStatusType calculateFinishStatus = this.CalculateFinishStatus();
            FinishRunbookMasterJobTransaction transaction = new FinishRunbookMasterJobTransaction(
                this.BluePrint.JobID, this.BluePrint.Tasks, calculateFinishStatus,  this.CheckScheduleOk() );

            return TransactionProcessor.TryProcessTransaction(dbClient, transaction, strategy);
        }


        /// <summary>
        /// Tries to update the blue print's status (and the status of its children).
        /// </summary>
        /// <param name="dbClient">An IDbClient object representing a database connection.</param>
        /// <returns>A Result indicating whether or not the operation succeeded.</returns>
        private Result TryUpdateBluePrint(IDbClient dbClient)
        {
            Result result;

            try
            {
                // Wipe scheduled start date and time out if it's not already started
                bool clearScheduledStartTime = false;
                DateTime? startDate = BluePrint.StartDateTime;
                
                if (BluePrint.Status >= JobStatusType.Started)
                {
                    if (!startDate.HasValue)
                    {
                        clearScheduledStartTime = true;
                    }
                }

                result = MasterJobSchemaDataAccess.TryUpdateJobSchema(dbClient, BluePrint.JobID, BluePrint.Tasks, clearScheduledStartTime);
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }


        /// <summary>
        /// Get the global prop for RunbookWho and check if it is active or not
        /// </summary>
        private bool isRunbookWhoEnhancedSecurityActive(GlobalProperties globalProperties)
        {
            bool runbookWhoEnhancedSecurityActive = false;
            try
            {
                if (globalProperties != null)
                {

                    if (globalProperties.RunbookWhoState.Value == 0)
                    {
                        if (globalProperties.RunbookWhoEnhancedSecurityState.Value == 0)
                        {
                            runbookWhoEnhancedSecurityActive = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            return runbookWhoEnhancedSecurityActive;
        }

        /// <summary>
        /// Cancels bad runbook job - used when validating resolved who values. Loads up new runbook job to process.
        /// </summary>
        /// <param name="dbClient">An IDbClient object representing a database connection.</param>
        /// <param name="runbookJobToCancel">The runbook job to cancel.</param>
        /// <param name="reason">The reason for cancelling the job.</param>
        /// <param name="nextJob">To be filled with the template of the next job to schedule, if any.</param>
        /// <returns>A Result indicating whether or not the operation succeeded.</returns>
        private Result cancelThisJobAndGetNextJob(IDbClient dbClient, RunbookJob runbookJobToCancel, string reason, out IJobTemplate nextJob)
        {
            Result result;
            bool stopEvalIfCondition;
            nextJob = null;

            result = TryCancelJob(dbClient, runbookJobToCancel, reason, out stopEvalIfCondition);
            if (result)
            {
                ELROVANDiagnostics.Trace("Validation of runbook job '{0}' ('{1}') to execute failed because {2}", runbookJobToCancel.MasterJobGuid, runbookJobToCancel.Description, reason);

                result = TryGetNextJob(dbClient, stopEvalIfCondition, out nextJob); // run again
            }
            return result;
        }

        /// <summary>
        /// Check to see that there is an item in the master job list
        /// </summary>
        /// <returns>True if at least one job was selected for scheduling.</returns>
        private bool CheckScheduleOk()
        {
            bool SchedulesOk = false;

            foreach (RunbookJob job in Runbook.Jobs)
            {
                if (job.SelectedForScheduling)
                {
                    SchedulesOk = true;
                    break;
                }
            }

            return SchedulesOk;
        }

        #endregion // Private Methods
    }
    #endregion // Runbook Job Scheduler
}
