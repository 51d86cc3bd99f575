/*
 * Constant texts of the workflows: messages of the recurring and new-agent job template checks,
 * format strings traced by the agent and team job cleanup steps, team member messages, and aliases
 * of names from the runbook task language and the executable constants. Entries holding {0} or {1}
 * are composite format strings, so their number of placeholders has to match the arguments their
 * callers supply.
 */
namespace ELROVAN.AutomationManager.Workflows
{
    /// <summary>
    /// Messages of the scheduling checks on master jobs and job templates.
    /// </summary>
    internal static class Resources
    {
        public const string SchedulerFailedFindingMasterJobForJobId = "The scheduler could not find the master job with id '{0}'.";
        /// <summary>
        /// {0} is the master job id and {1} its description.
        /// </summary>
        public const string MasterJobSchemaWithIdIsNotRecurring = "Master job '{0}' described as '{1}' is not recurring.";
        public const string InvalidRecurringSchemaAssigned = "The job template is not recurring.";
        /// <summary>
        /// Together with the two messages below, these refuse runbooks and recurring schedules for
        /// new-agent jobs and templates not scheduled for new agents.
        /// </summary>
        public const string InvalidSchemaAssigned = "A runbook cannot be scheduled for new agents.";
        public const string SchemaNotRecurring = "A job for new agents cannot be recurring.";
        public const string InvalidNewAgentSchema = "The job template is not scheduled for new agents.";
        /// <summary>The schedule (When.ScheduleDateTime) of jobs that run when a new agent registers, as WhenNewAgent writes it.</summary>
        public const string NewAgentJobParameter = "agent";
    }

    /// <summary>
    /// Plain constants followed by trace texts; the names embed the workflow, the method and a
    /// level word such as Info, Debug or InProgress.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// Unlike string.Empty this is a compile-time constant, so it can be used in attributes,
        /// default parameter values and switch cases.
        /// </summary>
        public const string Empty = "";
        public const string CategoryTypeJobs = "Jobs";
        /// <summary>
        /// Holds just the parameter name dbClient, the text an argument-null check reports.
        /// </summary>
        public const string ArgumentNull_dbClient = "dbClient";

        /// <summary>
        /// {0} is the agent job and {1} its status; the two texts differ only in whether the finish
        /// status is calculated next.
        /// </summary>
        public const string AgentJobWorkflows_TryUpdate_Debug_TryCalculateFinishStatus = "Agent job {0} finished with status {1}; calculating its finish status.";
        public const string AgentJobWorkflows_TryUpdate_Debug_TryFinished = "Agent job {0} finished with status {1}.";

        public const string AgentJobWorkflows_TrySelectJobs_Info_TrySelectJobsStart = "Selecting agent jobs to clean up.";
        public const string AgentJobWorkflows_TrySelectJobs_Info_TrySelectJobsEnd = "Selecting agent jobs to clean up finished.";
        public const string AgentJobWorkflows_TrySelectJobs_Info_TrySelectJobsHistoryStart = "Selecting agent jobs to clean up from the history.";
        public const string AgentJobWorkflows_TrySelectJobs_Info_TrySelectJobsHistoryEnd = "Selecting agent jobs to clean up from the history finished.";
        /// <summary>
        /// The {0} after "at" takes the moment the step started or stopped.
        /// </summary>
        public const string AgentJobWorkflows_TrySelectJobs_Debug_TrySelectIntoTempTable = "Selecting into the temporary table started at {0}.";
        public const string AgentJobWorkflows_TrySelectJobs_Debug_TrySelectIntoTempTableStop = "Selecting into the temporary table stopped at {0}.";
        /// <summary>
        /// {0} is the number of rows selected, from the live jobs or from the history.
        /// </summary>
        public const string AgentJobWorkflows_TrySelectJobs_InProgress_SelectedRows = "Selected {0} job(s).";
        public const string AgentJobWorkflows_TrySelectJobs_InProgress_SelectedHistoryRows = "Selected {0} job(s) from the history.";

        /// <summary>
        /// Team selection, job cleanup and statistic cleanup each have start and end texts with
        /// history variants; the log and file cleanup texts below have none.
        /// </summary>
        public const string AgentJobWorkflows_TrySelectJobsForTeams_Info_TrySelectJobsTeamsStartFormatted = "Selecting team jobs to clean up started at {0}.";
        public const string AgentJobWorkflows_TrySelectJobsForTeams_Info_TrySelectJobsTeamsEndFormatted = "Selecting team jobs to clean up finished at {0}.";
        public const string AgentJobWorkflows_TrySelectJobsForTeams_Info_TrySelectJobsTeamsHistoryStartFormatted = "Selecting team jobs to clean up from the history started at {0}.";
        public const string AgentJobWorkflows_TrySelectJobsForTeams_Info_TrySelectJobsTeamsHistoryEndFormatted = "Selecting team jobs to clean up from the history finished at {0}.";

        public const string AgentJobWorkflows_TryCleanupSelectedJobs_Info_TryCleanupSelectedJobsStartFormatted = "Cleaning up the selected jobs started at {0}.";
        public const string AgentJobWorkflows_TryCleanupSelectedJobs_Info_TryCleanupSelectedJobsEndFormatted = "Cleaning up the selected jobs finished at {0}.";
        public const string AgentJobWorkflows_TryCleanupSelectedJobs_Info_TryCleanupSelectedJobsHistoryStartFormatted = "Cleaning up the selected history jobs started at {0}.";
        public const string AgentJobWorkflows_TryCleanupSelectedJobs_Info_TryCleanupSelectedJobsHistoryEndFormatted = "Cleaning up the selected history jobs finished at {0}.";
        /// <summary>
        /// {0} is the number of rows deleted, in the live tables or in the history.
        /// </summary>
        public const string AgentJobWorkflows_TryCleanupSelectedJobs_InProgress_DeletedRows = "Deleted {0} job(s).";
        public const string AgentJobWorkflows_TryCleanupSelectedJobs_InProgress_DeletedHistoryRows = "Deleted {0} job(s) from the history.";

        public const string AgentJobWorkflows_TryCleanupSelectedLogs_Info_TryCleanupSelectedLogsStartFormatted = "Cleaning up the logs of the selected jobs started at {0}.";
        public const string AgentJobWorkflows_TryCleanupSelectedLogs_Info_TryCleanupSelectedLogsEndFormatted = "Cleaning up the logs of the selected jobs finished at {0}.";
        /// <summary>
        /// {0} is the number of log rows deleted.
        /// </summary>
        public const string AgentJobWorkflows_TryCleanupSelectedLogs_InProgress_DeletedRows = "Deleted {0} log(s).";

        public const string AgentJobWorkflows_TryCleanupSelectedJobStats_Info_TryCleanupSelectedJobStatsStartFormatted = "Cleaning up the statistics of the selected jobs started at {0}.";
        public const string AgentJobWorkflows_TryCleanupSelectedJobStats_Info_TryCleanupSelectedJobStatsEndFormatted = "Cleaning up the statistics of the selected jobs finished at {0}.";
        public const string AgentJobWorkflows_TryCleanupSelectedJobStats_Info_TryCleanupSelectedJobStatsHistoryStartFormatted = "Cleaning up the statistics of the selected history jobs started at {0}.";
        public const string AgentJobWorkflows_TryCleanupSelectedJobStats_Info_TryCleanupSelectedJobStatsHistoryEndFormatted = "Cleaning up the statistics of the selected history jobs finished at {0}.";
        public const string AgentJobWorkflows_TryCleanupSelectedJobStats_InProgress_DeletedRows = "Deleted {0} job statistic(s).";
        public const string AgentJobWorkflows_TryCleanupSelectedJobStats_InProgress_DeletedHistoryRows = "Deleted {0} job statistic(s) from the history.";

        public const string AgentJobWorkflows_TryCleanupFiles_Info_TryCleanupFilesStartFormatted = "Cleaning up unused files started at {0}.";
        public const string AgentJobWorkflows_TryCleanupFiles_Info_TryCleanupFilesEndFormatted = "Cleaning up unused files finished at {0}.";
        /// <summary>
        /// {0} is the number of files deleted.
        /// </summary>
        public const string AgentJobWorkflows_TryCleanupFiles_InProgress_DeletedRows = "Deleted {0} file(s).";
    }

    /// <summary>
    /// {0} names the member that was added or removed.
    /// </summary>
    internal static class Messages
    {
        public const string TeamMemberAdded = "Member '{0}' added to the team.";
        public const string TeamMemberRemoved = "Member '{0}' removed from the team.";
    }

    /// <summary>
    /// Attributes of a runbook's tasks that record who scheduled it (read back by the runbook object model).
    /// </summary>
    internal static class RunbookConstants
    {
        /// <summary>
        /// These constants only alias role names declared in ObjectModel.TaskSystem.Language, so
        /// the two always agree; a name changed there changes here too.
        /// </summary>
        public const string RunbookWhoType = ObjectModel.TaskSystem.Language.Scheduler4RunbookAuthenticationTypeRoleName;
        public const string RunbookWhoWindowsUser = ObjectModel.TaskSystem.Language.Scheduler4RunbookWindowsUserRoleName;
        public const string RunbookWhoWisdomUser = ObjectModel.TaskSystem.Language.Scheduler4RunbookWisdomUserRoleName;
    }

    internal static class NodeConstants
    {
        /// <summary>
        /// Aliases the enabled node name from ObjectModel.TaskSystem.ExecutableConstants.
        /// </summary>
        public const string EnabledTag = ObjectModel.TaskSystem.ExecutableConstants.EnabledNode;
    }

    internal static class TraceCategories
    {
        /// <summary>
        /// Trace category used for job notifications.
        /// </summary>
        public const string JobNotification = "JobNotification";
    }
}
