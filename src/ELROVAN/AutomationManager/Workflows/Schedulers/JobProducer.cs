/*
 * Turns a job template into stored master job rows and commits them through the data access layer,
 * with each step's Core.Result tested before the next step runs. TryCreateSchema stores only the
 * master job record, keeping the template's recurring settings. TryCreateMasterJob first expands
 * the template's members to agents, then in one transaction writes the master job, any team job
 * rows, one job row per agent and the agent schedule update. Both public methods send the entity
 * through the private TryCreateMasterJob, which fills the Who fields and inserts it. A module
 * template with several items also gets a temporary project keyed by the master job id, written in
 * the same transaction.
 */
using System;
using System.Linq;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.DataAccess.Repository;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.Transactions;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.Schedulers
{
    internal static partial class JobProducer
    {
        #region TryCreateSchema

        /// <summary>
        /// Writes only the master job, with no team or per-agent job rows, and keeps the template's
        /// IsRecurring flag and schedule XML. Members are resolved only when Who is set and has
        /// members; otherwise null goes to the private writer, which then leaves the entity's Who
        /// fields as built. A transaction is opened only on the project path, so a plain module's
        /// master job insert runs without one.
        /// </summary>
        public static Core.Result TryCreateSchema(IDbClient dbClient,
            IJobTemplate template)
        {
            var result = Core.Result.OKResult;

            var transactionStarted = false;

            try
            {
                MemberList members = null;

                if (template.Who != null && template.Who.HasMembers)
                {
                    // resolve all the members
                    result = WhoResolver.TryResolve(dbClient, template.Who, out members);
                }

                if (result)
                {
                    // With IsModule true and three item ids this is a project: a temporary project
                    // is created under MasterJobId and that id becomes the module id. A single
                    // module, or any non-module template, keeps the template's own IsProject flag
                    // and uses the first item id, or Guid.Empty when there are none.
                    var isProject = (template.What.IsModule && (template.What.WhatItemCount > 1));

                    Guid moduleId;

                    if (isProject)
                    {
                        moduleId = template.MasterJobId;

                        // The transaction ties the temporary project and the master job insert
                        // together, so a failed insert also removes the project.
                        result = dbClient.TryBeginTransaction();

                        if (result)
                        {
                            transactionStarted = true;

                            result = ProjectModulesDataAccess.TryCreateTemporaryProject(dbClient, template.MasterJobId,
                                template.What.WhatItemIds);
                        }
                    }
                    else
                    {
                        isProject = template.What.IsProject;

                        moduleId = template.What.WhatItemIds.FirstOrDefault();
                    }

                    if (result)
                    {
                        var newMasterJob = new MasterJobEntity
                            {
                                MasterJobGuid = template.MasterJobId,
                                Description = template.Description,
                                ScheduleDateTime = template.When.ScheduleDateTime,
                                IsLocalTime = template.When.IsLocalTime,
                                IsNow = template.When.IsNow,
                                IsRecurring = template.When.IsRecurring,
                                RecurringJobGuid = template.RecurringMasterJobId,
                                RunBookJobGuid = template.RunbookMasterJobId,
                                IsWOL = template.When.UseWakeOnLan,
                                IsTeam = (template.Who != null && template.Who.IsTeam),
                                ModuleGuid = moduleId,
                                ModuleName = template.What.WhatName,
                                IsProject = isProject,
                                IsRunBook = template.What.IsRunbook,
                                Tasks = template.What.Tasks,
                                JobInvoker = template.Invoker.InvokerType,
                                JobInvokerGuid = template.Invoker.InvokerID,
                                JobInvokerInfo = template.Invoker.InvokerInfo,
                                Flags = template.Flags,
                                Timeout = template.Timeout,
                                IsScheduledInParallel = template.ScheduleInParallel,
                                Status = (template.Scheduled ? JobStatusType.New : JobStatusType.NotScheduled)
                            };

                        // RecurringSchedule is only assigned for recurring templates; otherwise
                        // the entity keeps whatever value it had when built.
                        if (template.When.IsRecurring)
                        {
                            newMasterJob.RecurringSchedule = template.When.RecurringSchedule.Xml;
                        }

                        result = TryCreateMasterJob(dbClient, newMasterJob, members);
                    }

                    if (transactionStarted)
                    {
                        if (result)
                        {
                            // A successful commit leaves result as it was, so the master job
                            // insert result is returned; a failed commit replaces it.
                            var commitResult = dbClient.TryCommitTransaction();
                            if (!commitResult)
                            {
                                result = commitResult;
                            }
                        }
                        else
                        {
                            dbClient.RollbackTransaction();
                        }

                        // Clearing the flag stops the finally block from rolling back again, so it
                        // only rolls back when an exception escaped after the transaction began.
                        transactionStarted = false;
                    }
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                if (transactionStarted)
                {
                    dbClient.RollbackTransaction();
                }
            }

            return result;
        }

        #endregion

        #region TryCreateMasterJob

        /// <summary>
        /// Needs template.Who, since both its resolution and IsTeam are read. Returns
        /// DataOKResult(1) after a successful commit. Before committing, it also queues or
        /// processes a global schedule trigger.
        /// </summary>
        public static Core.Result TryCreateMasterJob(IDbClient dbClient,
            IJobTemplate template)
        {
            var result = Core.Result.OKResult;

            ELROVANDiagnostics.Trace("In TryCreateMasterJob '{0}'", template.Description);
            var transactionStarted = false;

            MemberList multipleMembers;
            AgentMemberList agents;

            try
            {
                // first resolve the WHO
                result = WhoResolver.TryResolve(dbClient, template.Who, out multipleMembers);

                // These early returns happen before any transaction exists, so nothing needs
                // undoing.
                if (!result)
                {
                    return result;
                }

                // If we are selecting only agent from the team, we need to do and extra expansion step here
                // for specialAgent expansion
                if (template.SelectOneAgent)
                {
                    // For an immediate job, one online agent is chosen now from the members'
                    // expanded agents. For a later job, a placeholder agent stands in until the
                    // job is run.
                    if (template.When.IsNow)
                    {
                        // indirectly resolved from a TEAM, we need to pick one agent from the online list
                        result = multipleMembers.TryGetResultingAgents(dbClient, out agents);
                        if (!result)
                        {
                            return result;
                        }

                        Agent agent;
                        result = agents.TryPickOne(dbClient, template.When.IsNow, out agent);

                        if (!result)
                        {
                            return result;
                        }

                        // A pick that affects no records yields an empty agent list, so no job
                        // rows are written and the private writer stores an empty Who with null
                        // WhoGuids.
                        agents = !result.HasRecordsAffected ? new AgentMemberList() : new AgentMemberList { agent };
                        multipleMembers = agents;
                    }
                    else
                    {
                        // The single placeholder becomes both the member list and the agent list,
                        // so one job row is written for it and, being the only member, its Name is
                        // stored as Who.
                        agents = new AgentMemberList { new SpecialAgent(Constants.AAAGuid) };
                        multipleMembers = agents;
                    }
                }
                else
                {
                    result = multipleMembers.TryGetResultingAgents(dbClient, out agents);
                    if (!result)
                    {
                        return result;
                    }
                }

                ELROVANDiagnostics.Trace("TryCreateMasterJob '{0}'  a", template.Description);

                // Member and agent lookups are finished before the transaction begins, so only the
                // writes run inside it.
                result = dbClient.TryBeginTransaction();

                if (!result) return result;
                transactionStarted = true;
                ELROVANDiagnostics.Trace("TryCreateMasterJob '{0}' b", template.Description);

                // Same project rule as TryCreateSchema: a module with more than one item gets a
                // temporary project under MasterJobId, which then serves as the module id.
                var isProject = (template.What.IsModule && (template.What.WhatItemCount > 1));

                Guid moduleId;

                if (isProject)
                {
                    moduleId = template.MasterJobId;

                    result = ProjectModulesDataAccess.TryCreateTemporaryProject(dbClient, template.MasterJobId,
                        template.What.WhatItemIds);
                }
                else
                {
                    isProject = template.What.IsProject;
                    moduleId = template.What.WhatItemIds.FirstOrDefault();
                }

                if (result)
                {
                    // create the workflow master job
                    var newMasterJob = new MasterJobEntity
                        {
                            MasterJobGuid = template.MasterJobId,
                            Description = template.Description,
                            ScheduleDateTime = template.When.ScheduleDateTime,
                            IsLocalTime = template.When.IsLocalTime,
                            IsNow = template.When.IsNow,
                            IsRecurring = false, // the recurring job will spawn more instances
                            RecurringJobGuid = template.RecurringMasterJobId,
                            IsWOL = template.When.UseWakeOnLan,
                            IsTeam = template.Who.IsTeam,
                            ModuleGuid = moduleId,
                            ModuleName = template.What.WhatName,
                            IsProject = isProject,
                            IsRunBook = template.What.IsRunbook,
                            IsRunBookJob = template.RunbookMasterJobId.GetValueOrDefault(Guid.Empty).IsValid(),
                            RunBookJobGuid = template.RunbookMasterJobId,
                            Tasks = template.What.Tasks,
                            JobInvoker = template.Invoker.InvokerType,
                            JobInvokerInfo = template.Invoker.InvokerInfo,
                            JobInvokerGuid = template.Invoker.InvokerID,
                            Flags = template.Flags,
                            Timeout = template.Timeout,
                            IsScheduledInParallel = template.ScheduleInParallel,
                            Status = (template.Scheduled ? JobStatusType.New : JobStatusType.NotScheduled)
                        };

                    result = TryCreateMasterJob(dbClient, newMasterJob, multipleMembers);
                    // Team and agent rows are written only when the master job insert reports
                    // affected records. An OK result with none skips them and still commits.
                    if (result.HasRecordsAffected)
                    {
                        if (template.Who.IsTeam)
                        {
                            // Only the team entries of the member list get team job rows. When one
                            // agent was picked, this list holds just that agent.
                            var teams = multipleMembers.TeamsOnly;

                            result = TryCreateTeamJobs(dbClient, newMasterJob.MasterJobGuid, teams);
                            if (!result)
                            {
                                return result;
                            }
                        }

                        foreach (var agent in agents)
                        {
                            // Every agent gets its own job row with a fresh Guid, carrying the
                            // master job's id and tasks.
                            var newRegularJob = new JobEntity
                            {
                                JobGuid = Guid.NewGuid(),
                                MasterJobGuid = newMasterJob.MasterJobGuid,
                                AgentGuid = agent.MemberID,
                                AgentName = agent.Name,
                                Tasks = newMasterJob.Tasks
                            };

                            Guid jobId;
                            result = JobsDataAccess.TryCreate(dbClient, newRegularJob, out jobId);

                            if (!result)
                            {
                                // Returning here leaves transactionStarted true, so the finally
                                // block traces the error and rolls back everything written so far,
                                // including the master job.
                                return result;
                            }
                        }

                        // The schedule update covers exactly the agents that received job rows.
                        result = AgentWorkflows.TryUpdateAgentScheduleGuid(dbClient, new WhoSettings(agents));
                    }
                }

                if (result)
                {
                    result = dbClient.TryCommitTransaction();

                    if (result)
                    {
                        ELROVANDiagnostics.TraceDebug("Comitted TryCreateMasterJob '{0}'", template.Description);

                        // Success is reported as one affected record whatever the inserts
                        // returned, which the scheduler reads as a job having been produced.
                        result = new DataOKResult(1);

                        // The global schedule trigger is sent only after the commit, and its
                        // result is not checked, so a failure there does not change the returned
                        // result.
                        var next = new UpdateTriggerTransaction(SettingType.GLOBALSCHEDULEGUID);

                        TransactionProcessor.TryProcessTransaction(dbClient, next,
                            TransactionProcessor.ProcessOrQueueStrategy);
                    }
                    else
                    {
                        ELROVANDiagnostics.TraceError("failed commit TryCreateMasterJob '{0}'",
                            template.Description);
                    }
                }
                else
                {
                    dbClient.RollbackTransaction();
                }

                // Reached after a commit or rollback, so clearing the flag keeps the finally block
                // from rolling back a finished transaction.
                transactionStarted = false;
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                if (transactionStarted)
                {
                    ELROVANDiagnostics.TraceError("failed rollback TryCreateMasterJob '{0}'",
                        template.Description);
                    dbClient.RollbackTransaction();
                }
            }

            return result;
        }

        #endregion

        #region Creating Jobs

        /// <summary>
        /// Shared by both public methods. It fills MasterJobGuid, WhoGuids and Who on the entity,
        /// then inserts it and returns the data access result. An exception is turned into a
        /// FailedResult instead of being rethrown.
        /// </summary>
        static Core.Result TryCreateMasterJob(IDbClient dbClient,
            MasterJobEntity newMasterJob, MemberList members)
        {
            try
            {
                // Generate new GUID if necessary
                if (!newMasterJob.MasterJobGuid.IsValid())
                {
                    newMasterJob.MasterJobGuid = Guid.NewGuid();
                }

                // Determine who to store in the <who> element of the MasterJob
                if (members != null)
                {
                    if (members.Count > 0)
                    {
                        newMasterJob.WhoGuids = members.GetGuids();

                        // With one member, the placeholder agent is stored under its own Name. Any
                        // other single member, and every larger list, is stored by its joined
                        // names.
                        if (members.Count == 1)
                        {
                            ITeamMember firstMember = new SpecialAgent(Constants.AAAGuid);

                            if (members.HasMember(firstMember))
                            {
                                newMasterJob.Who = firstMember.Name;
                            }
                            else
                            {
                                newMasterJob.Who = members.GetNames();
                            }
                        }
                        else
                        {
                            newMasterJob.Who = members.GetNames();
                        }
                    }
                    else
                    {
                        // An empty member list clears the Who fields. A null list leaves them as
                        // the caller built them.
                        newMasterJob.WhoGuids = null;
                        newMasterJob.Who = String.Empty;
                    }
                }

                return MasterJobDataAccess.TryCreate(dbClient, newMasterJob);
            }
            catch (Exception e)
            {
                var result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
                return result;
            }
        }

        #endregion
    }
}
