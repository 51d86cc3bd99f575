/*
 * Helpers of the runbook scheduler for finishing runbooks and guarding their jobs. The finish
 * status is derived from the blueprint status, the IsAborted flag and each job's master job status
 * and error action. A job that may not run is cancelled, traced and persisted by saving the
 * blueprint. The agents and teams a job targets are filtered by the scheduling user's write
 * access, read through SecurityManager with the password age from the global properties that
 * loadGlobalProperties loads.
 */
using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.Entities.Security;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem;
using ELROVAN.AutomationManager.Workflows.Security;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.Schedulers
{
    internal partial class RunbookJobScheduler
    {
        /// <summary>
        /// The final status of the runbook from the status of its jobs: aborted when the runbook was aborted, failed when a job
        /// failed (and did not resume) or the runbook was stopped, completed with errors when jobs failed but resumed or were cancelled.
        /// </summary>
        private JobStatusType CalculateFinishStatus()
        {
            // Aborting counts as aborted, and this check comes before any job is looked at, so an
            // aborting or aborted blueprint never reports Failed.
            if (BluePrint.Status == JobStatusType.Aborting || BluePrint.Status == JobStatusType.Aborted)
            {
                return JobStatusType.Aborted;
            }

            // A runbook flagged by IsAborted whose blueprint is not aborting still ends as Failed,
            // whatever its jobs did.
            bool failed = IsAborted;
            bool withErrors = false;

            foreach (RunbookJob job in Runbook.Jobs)
            {
                switch (job.MasterJobStatus)
                {
                    case JobStatusType.Failed:
                    case JobStatusType.FailedHalted:
                    case JobStatusType.Timeout:
                        // Example: a Timeout job with OnError Resume only adds errors, while with
                        // any other error action it fails the runbook. One failing job outweighs
                        // any number of jobs with errors.
                        if (job.OnError == ErrorActionType.Resume)
                            withErrors = true;
                        else
                            failed = true;
                        break;
                    case JobStatusType.CompletedWithErrors:
                    case JobStatusType.Cancelled:
                        withErrors = true;
                        break;
                }
            }

            if (failed)
                return JobStatusType.Failed;

            // A runbook with no jobs, or with no failed, cancelled or erroring job, ends as
            // Completed.
            return withErrors ? JobStatusType.CompletedWithErrors : JobStatusType.Completed;
        }

        /// <summary>
        /// Cancels a runbook job that may not run; the rest of the runbook stops unless the job resumes on errors.
        /// </summary>
        private Result TryCancelJob(IDbClient dbClient, RunbookJob runbookJob, string reason, out bool stopEvalIfCondition)
        {
            // The cleared master job id shows that no master job exists for this runbook job, and
            // the Cancelled status later makes CalculateFinishStatus count it as completed with
            // errors.
            runbookJob.MasterJobGuid = Guid.Empty;
            runbookJob.MasterJobStatus = JobStatusType.Cancelled;
            // Only a Resume error action lets the caller go on evaluating; any other action asks
            // it to stop.
            stopEvalIfCondition = runbookJob.OnError != ErrorActionType.Resume;

            ELROVANDiagnostics.TraceWarning("Runbook job '{0}' was cancelled because {1}", runbookJob.Name, reason);

            // The changes to the runbook job are persisted only through the saved blueprint, whose
            // result is returned.
            return TryUpdateBluePrint(dbClient);
        }

        /// <summary>
        /// Checks which of the agents and teams of <paramref name="who"/> the user who scheduled the runbook may run jobs on
        /// (write access). Fails when the scheduler is unknown or may use none of them.
        /// </summary>
        private bool checkAccessToWho(GlobalProperties globalProperties, Runbook runbook, WhoSettings who, out string errorMessage, out bool isNegated, out List<WhoItem> whoItems)
        {
            errorMessage = string.Empty;
            isNegated = false;
            whoItems = new List<WhoItem>();

            AuthorizationEntity.AuthenticationTypes authenticationType;
            string username;
            bool canEnforceEnhancedSecurity;
            runbook.GetSchedulerInfo(out authenticationType, out username, out canEnforceEnhancedSecurity);

            // Without enhanced security every item of who is passed on unchecked and the method
            // succeeds.
            if (!canEnforceEnhancedSecurity)
            {
                whoItems.AddRange(who.Items);
                return true;
            }

            var authorization = new AuthorizationEntity { AuthenticationType = authenticationType };
            // Only Windows and Wisdom schedulers can be checked; any other authentication type
            // fails with a message.
            switch (authenticationType)
            {
                case AuthorizationEntity.AuthenticationTypes.Windows:
                    authorization.WindowsUser = new WindowsAccount(username, WindowsAccountType.Unknown);
                    break;
                case AuthorizationEntity.AuthenticationTypes.Wisdom:
                    authorization.WisdomUser = username;
                    break;
                default:
                    errorMessage = "the user who scheduled the runbook is not known.";
                    return false;
            }

            AccessInfo accessInfo;
            Result result = SecurityManager.TryGetAccessInfo(authorization, globalProperties.PasswordAge, out accessInfo);
            // An OK result with no access info also fails; the message carries the result's error
            // text, or nothing when the result is null.
            if (!result || accessInfo == null)
            {
                errorMessage = string.Format("the access rights of '{0}' could not be read: {1}", username, result == null ? string.Empty : result.Error);
                return false;
            }

            foreach (WhoItem item in who.Items)
            {
                AccessType access;
                // Teams and agents are looked up separately by id. An item is kept only when its
                // lookup succeeds and grants Write; any other access or a failed lookup drops it
                // with a trace.
                Result accessResult = item.IsTeam ? accessInfo.TryGetTeamAccess(item.Id, out access) : accessInfo.TryGetAgentAccess(item.Id, out access);
                if (accessResult && access == AccessType.Write)
                {
                    whoItems.Add(item);
                }
                else
                {
                    ELROVANDiagnostics.Trace("'{0}' may not run jobs on '{1}'.", username, item.Name);
                }
            }

            // Access to some of the items succeeds with just those items; only when none is left
            // does the check fail.
            if (whoItems.Count == 0)
            {
                errorMessage = string.Format("'{0}' may not run jobs on any of the agents or teams of the runbook job.", username);
                return false;
            }

            return true;
        }

        private static bool loadGlobalProperties(IDbClient dbClient, out GlobalProperties globalProperties)
        {
            Result result = GlobalProperties.TryLoad(dbClient, out globalProperties);
            // A load that succeeds but yields no properties counts as a failure.
            return result && globalProperties != null;
        }
    }
}
