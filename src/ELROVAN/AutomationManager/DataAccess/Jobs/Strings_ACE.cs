/*
 * Holds the SQL text, table, column and parameter names for the agent job tables. Many strings are
 * templates whose {0}-style slots take table names, join clauses, optional fields or status lists
 * through string.Format. The schedule query is instead concatenated from parts around two status
 * lists. Parameter constants must match the @names in the SQL they are bound to.
 */
namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    /// <summary>
    /// Names and SQL of the agent job tables srvJob (active) and srvJobHistory (finished), their master jobs
    /// (srvMasterJob, srvMasterJobHistory), the agents (Agents) and the task statistics (JobStats).
    /// Status lists of JobStatusHelper come with their parentheses: "IN {0}".
    /// </summary>
    internal static class Strings_ACE
    {
        #region Arguments and messages
        /// <summary>
        /// DAL_JOBRESULTS_OPERATION_SELECT_INTO_RESULT_TABLE takes one format value, placed before
        /// the word agents.
        /// </summary>
        public const string ARG_DBCLIENT = "dbClient";
        public const string ARG_JOBENTITY = "jobEntity";
        public const string DAL_JOBRESULTS_OPERATION_SELECT_INTO_RESULT_TABLE = "Selecting the job results of {0} agents into the result table";
        #endregion

        #region Tables
        public const string TABLE_SRVJOB = "srvJob";
        public const string TABLE_SRVJOBHISTORY = "srvJobHistory";
        /// <summary>
        /// Each job table goes with its own join: srvJob with srvMasterJob and srvJobHistory with
        /// srvMasterJobHistory. The joins begin with a space and expect the alias J, so
        /// string.Format(SQL_SELECT_JOBS_IN_RANGE, TABLE_SRVJOB, SQL_JOIN_SRVJOB) gives "FROM
        /// srvJob J INNER JOIN srvMasterJob M ...". The INNER JOIN drops jobs without a master row.
        /// The LEFT JOIN keeps jobs whose agent row is missing, with null agent columns.
        /// </summary>
        public const string SQL_JOIN_SRVJOB = " INNER JOIN srvMasterJob M ON M.MasterJobGUID = J.MasterJobGUID LEFT JOIN Agents A ON A.ID = J.AgentGUID";
        public const string SQL_JOIN_SRVJOBHISTORY = " INNER JOIN srvMasterJobHistory M ON M.MasterJobGUID = J.MasterJobGUID LEFT JOIN Agents A ON A.ID = J.AgentGUID";
        #endregion

        #region Columns
        public const string COL_JOBGUID = "JobGUID";
        public const string COL_MASTERJOBGUID = "MasterJobGUID";
        public const string COL_AGENTGUID = "AgentGUID";
        public const string COL_AGENTNAME = "AgentName";
        public const string COL_STATUS = "Status";
        public const string COL_STATUS_COUNT = "StatusCount";
        public const string COL_TASKS = "Tasks";
        public const string COL_STARTTIME = "StartDateTime";
        public const string COL_STOPTIME = "StopDateTime";
        public const string COL_ISLOCALTIME = "IsLocalTime";
        public const string COL_STARTNOW = "IsNow";
        public const string COL_SCHEDULEDATETIME = "ScheduleDateTime";
        public const string COL_SCHEDULEINPARALLEL = "IsScheduledInParallel";
        /// <summary>
        /// UTCOffset, AgentJobStatus, MasterJobStatus, StatusCount, JobCount and UTCDateTime are
        /// aliases made in the queries below (UTCOffset comes from A.WTCOffset), so readers must
        /// use these names and not the underlying columns.
        /// </summary>
        public const string COL_OFFSET = "UTCOffset";
        public const string COL_UTCDATETIME = "UTCDateTime";
        public const string COL_AGENTJOBSTATUS = "AgentJobStatus";
        public const string COL_MASTERJOBSTATUS = "MasterJobStatus";
        public const string COL_COUNT = "JobCount";
        public const string COL_CSN = "CSN";
        public const string COL_JSN = "JSN";
        public const string COL_DESCRIPTION = "Description";
        public const string COL_FLAGS = "Flags";
        public const string COL_INVOKER = "JobInvoker";
        public const string COL_INVOKERINFO = "JobInvokerInfo";
        public const string COL_MODULENAME = "ModuleName";
        public const string COL_PRIMARYTEAMGUID = "PrimaryTeamGUID";
        public const string COL_RUNBOOKMASTERJOBGUID = "RunBookJobGuid";
        public const string COL_ISOBSOLETE = "IsObsolete";
        #endregion

        #region Parameters
        public const string PARAM_GUIDJOB = "@GuidJob";
        public const string PARAM_JOBGUID = "@JobGUID";
        public const string PARAM_TASKS_JOBGUID = "@JobGUID";
        public const string PARAM_UPDATE_JOBGUID = "@JobGUID";
        public const string PARAM_MASTERJOBGUID = "@MasterJobGUID";
        public const string PARAM_FIND_MASTERJOBGUID = "@MasterJobGUID";
        public const string PARAM_JOB_MASTERJOBGUID = "@MasterJobGUID";
        public const string PARAM_AGENTGUID = "@AgentGUID";
        public const string PARAM_JOB_AGENTGUID = "@AgentGUID";
        public const string PARAM_SCHEDULE_AGENTGUID = "@AgentGUID";
        public const string PARAM_AGENTNAME = "@AgentName";
        public const string PARAM_UPDATE_AGENTNAME = "@AgentName";
        public const string PARAM_STATUS = "@Status";
        public const string PARAM_STATUS_COMPLETED = "@StatusCompleted";
        public const string PARAM_STATUS_COMPLETEDWITHERRORS = "@StatusCompletedWithErrors";
        public const string PARAM_ACTIVE_STATUS = "@ActiveStatus";
        public const string PARAM_SCHEDULED_STATUS = "@ScheduledStatus";
        public const string PARAM_ABORT_STATUS = "@AbortStatus";
        public const string PARAM_ABORT_VALUE = "@AbortValue";
        public const string PARAM_CREATE_INITIAL_VALUE = "@InitialValue";
        public const string PARAM_TASKS = "@Tasks";
        public const string PARAM_STARTDATETIME = "@StartDateTime";
        public const string PARAM_STOPDATETIME = "@StopDateTime";
        public const string PARAM_ACTIVETASKGUID = "@ActiveTaskGUID";
        public const string PARAM_ACTIVETASK = "@ActiveTaskGUID";
        public const string PARAM_CURRENTACTIVITY = "@CurrentActivity";
        public const string PARAM_ACTIVITY = "@CurrentActivity";
        public const string PARAM_ISOBSOLETE = "@IsObsolete";
        public const string PARAM_CSN = "@CSN";
        public const string PARAM_JSN = "@JSN";
        public const string PARAM_RUNBOOKJOBGUID = "@RunBookJobGuid";
        public const string PARAM_AAAGUID = "@AAAGuid";
        public const string JOBRESULTS_PARAM_STATUSTYPE = "@StatusType";
        public const string JOBRESULTS_PARAM_OLDERTHANUTCDATE = "@OlderThanUtcDate";
        #endregion

        #region Tasks xml
        public const string XML_EMPTY_TASKS = "<Tasks />";
        /// <summary>
        /// descendant-or-self matches the context node when it is Tasks, as well as any Tasks
        /// element below it.
        /// </summary>
        public const string XPATH_TASKS = "descendant-or-self::Tasks";
        public const string ATTR_STATUS = "Status";
        public const string XPATH_TASK_PROPERTIES = "TaskDetails";
        /// <summary>Set on the tasks whose status is kept in the task statistics.</summary>
        public const string XML_NODE_TASK_FLAG = "Statistics";
        public const string XML_NODE_TASKGUID = "TaskGUID";
        #endregion

        #region Status
        public const string SQL_SELECT_SRVJOB_STATUS = "SELECT Status FROM srvJob WHERE JobGUID = @JobGUID";
        public const string SQL_SELECT_SRVJOBHISTORY_STATUS = "SELECT Status FROM srvJobHistory WHERE JobGUID = @JobGUID";
        public const string SQL_SELECT_SRVMASTERJOB_STATUS = "SELECT Status FROM srvMasterJob WHERE MasterJobGUID = @JobGUID";
        public const string SQL_SELECT_SRVMASTERJOBHISTORY_STATUS = "SELECT Status FROM srvMasterJobHistory WHERE MasterJobGUID = @JobGUID";
        /// <summary>
        /// Returns one row per distinct status of the job in JobStats, with that status's row
        /// count.
        /// </summary>
        public const string SQL_SELECT_JOB_STATUS_HISTORY = "SELECT Status, COUNT(*) AS StatusCount FROM JobStats WHERE JobID = @GuidJob GROUP BY Status";
        #endregion

        #region Select
        /// <summary>{0} job table, {1} its join.</summary>
        public const string SQL_SELECT_JOBS_IN_RANGE = "SELECT J.JobGUID, J.Status, J.MasterJobGUID, M.IsLocalTime, J.AgentGUID, J.AgentName, J.StartDateTime, J.StopDateTime, M.JobInvoker, M.JobInvokerInfo, M.ModuleName, A.PrimaryTeamGUID FROM {0} J{1} WHERE J.StartDateTime >= @StartDateTime AND J.StartDateTime < @StopDateTime";
        /// <summary>{0} tasks field or empty, {1} job table, {2} its join.</summary>
        public const string SQL_SELECT_JOB_DATA = "SELECT J.JobGUID, J.Status, J.MasterJobGUID, M.IsLocalTime, J.AgentGUID, J.AgentName, J.StartDateTime, J.StopDateTime{0} FROM {1} J{2} WHERE J.JobGUID = @GuidJob";
        /// <summary>
        /// Fills {0} of SQL_SELECT_JOB_DATA. The leading comma lets an empty string drop the Tasks
        /// column and still leave a valid select list.
        /// </summary>
        public const string SQL_SELECT_TASKS_FIELD = ", J.Tasks";
        public const string SQL_SELECT_SRVJOB_TASKS = "SELECT Tasks FROM srvJob WHERE JobGUID = @JobGUID";
        public const string SQL_SELECT_SRVJOBHISTORY_TASKS = "SELECT Tasks FROM srvJobHistory WHERE JobGUID = @JobGUID";
        public const string SQL_WHERE_LAST_COMPLETED_TASKS = "MasterJobGUID = @MasterJobGUID AND (Status = @StatusCompleted OR Status = @StatusCompletedWithErrors)";
        /// <summary>
        /// UNION removes duplicates, so an agent with rows in both tables for the master job is
        /// returned once.
        /// </summary>
        public const string SQL_SELECT_AGENTS_OF_MASTERJOB = "SELECT AgentGUID FROM srvJob WHERE MasterJobGUID = @MasterJobGUID UNION SELECT AgentGUID FROM srvJobHistory WHERE MasterJobGUID = @MasterJobGUID";
        public const string SQL_FIND_SRVJOB = "SELECT JobGUID FROM srvJob WHERE MasterJobGUID = @MasterJobGUID AND AgentGUID = @AgentGUID";
        public const string SQL_FIND_SRVJOBHISTORY = "SELECT JobGUID FROM srvJobHistory WHERE MasterJobGUID = @MasterJobGUID AND AgentGUID = @AgentGUID";
        public const string SQL_SELECT_SRVJOB_DETAILS = "SELECT J.AgentGUID, J.MasterJobGUID, J.Status AS AgentJobStatus, M.Status AS MasterJobStatus, M.IsLocalTime, M.IsNow, M.ScheduleDateTime, A.WTCOffset AS UTCOffset FROM srvJob J" + SQL_JOIN_SRVJOB + " WHERE J.JobGUID = @GuidJob";
        public const string SQL_SELECT_SRVJOBHISTORY_DETAILS = "SELECT J.AgentGUID, J.MasterJobGUID, J.Status AS AgentJobStatus, M.Status AS MasterJobStatus, M.IsLocalTime, M.IsNow, M.ScheduleDateTime, A.WTCOffset AS UTCOffset FROM srvJobHistory J" + SQL_JOIN_SRVJOBHISTORY + " WHERE J.JobGUID = @GuidJob";
        /// <summary>PART1 + status list + PART2 + status list + PART3: the agent's jobs not finished.</summary>
        public const string SQL_SELECT_SCHEDULE_PART1 = "SELECT J.JobGUID, J.Status AS AgentJobStatus, M.Status AS MasterJobStatus, M.IsNow, M.ScheduleDateTime, M.IsLocalTime, M.Flags, M.IsScheduledInParallel, M.Description FROM srvJob J INNER JOIN srvMasterJob M ON M.MasterJobGUID = J.MasterJobGUID WHERE J.AgentGUID = @AgentGUID AND J.Status IN ";
        /// <summary>
        /// The first status list filters the agent job (J.Status) and the second filters the master
        /// job (M.Status). Rows come back in M.ScheduleDateTime order.
        /// </summary>
        public const string SQL_SELECT_SCHEDULE_PART2 = " AND M.Status IN ";
        public const string SQL_SELECT_SCHEDULE_PART3 = " ORDER BY M.ScheduleDateTime";
        /// <summary>{0} active status list.</summary>
        public const string SQL_COUNT_ACTIVE_JOBS = "SELECT COUNT(*) AS JobCount FROM srvJob WHERE AgentGUID = @AgentGUID AND Status IN {0}";
        /// <summary>Followed by the scheduled and active status list.</summary>
        public const string SQL_SELECT_SCHEDULED_AND_ACTIVE_JOBS = "SELECT J.Status, M.IsNow FROM srvJob J INNER JOIN srvMasterJob M ON M.MasterJobGUID = J.MasterJobGUID WHERE J.AgentGUID = @AgentGUID AND J.Status IN ";
        private const string SQL_SELECT_RUNBOOK_JOBS = "SELECT M.RunBookJobGuid, J.MasterJobGUID, J.JobGUID, M.IsLocalTime, M.IsNow, CURRENT_TIMESTAMP AS UTCDateTime, M.ScheduleDateTime, A.WTCOffset AS UTCOffset FROM srvJob J" + SQL_JOIN_SRVJOB;
        public const string SQL_SELECT_SCHEDULED_RUNBOOK_JOBS = SQL_SELECT_RUNBOOK_JOBS + " WHERE J.MasterJobGUID = @MasterJobGUID AND J.Status = @ScheduledStatus";
        public const string SQL_SELECT_SCHEDULED_RUNBOOK_JOBS_SPECIAL_AGENT = SQL_SELECT_RUNBOOK_JOBS + " WHERE M.RunBookJobGuid = @RunBookJobGuid AND J.Status = @ScheduledStatus AND J.AgentGUID = @AAAGuid";
        public const string SQL_SELECT_ACTIVE_RUNBOOK_JOBS = SQL_SELECT_RUNBOOK_JOBS + " WHERE J.MasterJobGUID = @MasterJobGUID AND J.Status = @ActiveStatus";
        #endregion

        #region Change sets
        public const string SQL_SELECT_CHANGESET_JOBS = "SELECT JobGUID FROM srvJob WHERE AgentGUID = @AgentGUID AND CSN = 0";
        public const string SQL_SELECT_CHANGESET_JOBS_BY_SEQUENCE = "SELECT JobGUID, CSN, JSN FROM srvJobHistory WHERE AgentGUID = @AgentGUID AND (CSN > @CSN OR (CSN = @CSN AND JSN > @JSN)) ORDER BY CSN, JSN";
        public const string SQL_SELECT_CHANGESET_JOBS_BY_CSN = "SELECT JobGUID, CSN, JSN FROM srvJobHistory WHERE AgentGUID = @AgentGUID AND CSN = @CSN ORDER BY JSN";
        public const string SQL_SELECT_CHANGESET_JOBHISTORY = "SELECT J.JobGUID, J.MasterJobGUID, J.IsObsolete, J.CSN, M.RunBookJobGuid FROM srvJobHistory J INNER JOIN srvMasterJobHistory M ON M.MasterJobGUID = J.MasterJobGUID WHERE J.AgentGUID = @AgentGUID ORDER BY J.CSN";
        /// <summary>{0} finished status list.</summary>
        public const string SQL_SELECT_CHANGESET_TASKS = "SELECT Status, Tasks FROM srvJobHistory WHERE AgentGUID = @AgentGUID AND CSN = @CSN AND JSN = @JSN AND Status IN {0}";
        /// <summary>
        /// Writes the change set position into the active srvJob row, not into history.
        /// </summary>
        public const string SQL_UPDATE_SRVJOB_CHANGESET = "UPDATE srvJob SET CSN = @CSN, JSN = @JSN WHERE JobGUID = @JobGUID";
        #endregion

        #region Insert and update
        public const string SQL_INSERT_SRVJOB = "INSERT INTO srvJob (JobGUID, MasterJobGUID, AgentGUID, AgentName, IsObsolete, CSN, JSN, Tasks, StartDateTime, StopDateTime, Status, ActiveTaskGUID, CurrentActivity) VALUES (@JobGUID, @MasterJobGUID, @AgentGUID, @AgentName, @InitialValue, @InitialValue, @InitialValue, @Tasks, @StartDateTime, @StopDateTime, @Status, @ActiveTaskGUID, @CurrentActivity)";
        public const string SQL_UPDATE_SRVJOB_START = "UPDATE srvJob SET Status = @ActiveStatus, StartDateTime = CURRENT_TIMESTAMP WHERE JobGUID = @GuidJob AND Status = @ScheduledStatus";
        public const string SQL_UPDATE_SRVJOB_FINISH = "UPDATE srvJob SET Status = @Status, StopDateTime = CURRENT_TIMESTAMP WHERE JobGUID = @GuidJob";
        /// <summary>Scheduled (@AbortValue) and active jobs become aborting (@AbortStatus).</summary>
        public const string SQL_UPDATE_SRVJOB_ABORT = "UPDATE srvJob SET Status = @AbortStatus WHERE JobGUID = @GuidJob AND Status >= @AbortValue AND Status < @AbortStatus";
        public const string SQL_UPDATE_SRVJOB_ABORT_FINISH = "UPDATE srvJob SET Status = @Status, StopDateTime = CURRENT_TIMESTAMP, Tasks = COALESCE(@Tasks, Tasks) WHERE JobGUID = @GuidJob";
        /// <summary>
        /// Unlike the other finish forms, this one takes StartDateTime and StopDateTime from
        /// parameters rather than from CURRENT_TIMESTAMP.
        /// </summary>
        public const string SQL_UPDATE_SRVJOB_FINISH_TASKS = "UPDATE srvJob SET Status = @Status, CurrentActivity = @CurrentActivity, ActiveTaskGUID = @ActiveTaskGUID, StartDateTime = @StartDateTime, StopDateTime = @StopDateTime, Tasks = COALESCE(@Tasks, Tasks) WHERE JobGUID = @GuidJob";
        public const string SQL_UPDATE_SRVJOB_AGENT = "UPDATE srvJob SET AgentGUID = @AgentGUID, AgentName = @AgentName WHERE JobGUID = @JobGUID";
        public const string SQL_UPDATE_SRVJOB_ACTIVITY = "UPDATE srvJob SET CurrentActivity = @CurrentActivity WHERE JobGUID = @JobGUID";
        /// <summary>{0} SQL_SET_TASKS_FIELD or empty.</summary>
        public const string SQL_UPDATE_SRVJOB_TASKS = "UPDATE srvJob SET ActiveTaskGUID = @ActiveTaskGUID, CurrentActivity = @CurrentActivity{0} WHERE JobGUID = @GuidJob";
        /// <summary>
        /// Fills {0} of SQL_UPDATE_SRVJOB_TASKS; with an empty string the Tasks column is left as
        /// it is.
        /// </summary>
        public const string SQL_SET_TASKS_FIELD = ", Tasks = @Tasks";
        /// <summary>
        /// Each delete covers only its own table, so both are needed to remove all of an agent's
        /// rows.
        /// </summary>
        public const string SQL_DELETE_SRVJOB_FOR_AGENT = "DELETE FROM srvJob WHERE AgentGUID = @AgentGUID";
        public const string SQL_DELETE_SRVJOBHISTORY_FOR_AGENT = "DELETE FROM srvJobHistory WHERE AgentGUID = @AgentGUID";
        /// <summary>
        /// This update sets IsObsolete in srvJobHistory.
        /// </summary>
        public const string SQL_UPDATE_SRVJOB_OBSOLETE = "UPDATE srvJobHistory SET IsObsolete = @IsObsolete WHERE JobGUID = @JobGUID";
        #endregion

        #region Job results housekeeping
        /// <summary>
        /// The fragments fit together as follows: J.JobGUID as the select list, one srvJob or
        /// srvJobHistory source with aliases J and M, and SQL_WHERE_JOBRESULTS_MAIN followed by the
        /// AND pieces. That select feeds SQL_INSERT_INTO_TEMP_TABLE.
        /// </summary>
        public const string SQL_SELECT_V_JOBRESULTS_SUMMARY_ALL = "J.JobGUID";
        public const string SQL_WHERE_SRVJOB = "srvJob J INNER JOIN srvMasterJob M ON M.MasterJobGUID = J.MasterJobGUID";
        public const string SQL_WHERE_SRVJOBHISTORY = "srvJobHistory J INNER JOIN srvMasterJobHistory M ON M.MasterJobGUID = J.MasterJobGUID";
        /// <summary>
        /// These conditions extend the INNER JOIN's ON clause. With an inner join they keep only
        /// rows with a RecurringJobGuid (or without one, in the EXCLUDED forms), just as a WHERE
        /// would.
        /// </summary>
        public const string SQL_WHERE_SRVJOB_SCHEDULE_ONLY = SQL_WHERE_SRVJOB + " AND M.RecurringJobGuid IS NOT NULL";
        public const string SQL_WHERE_SRVJOBHISTORY_SCHEDULE_ONLY = SQL_WHERE_SRVJOBHISTORY + " AND M.RecurringJobGuid IS NOT NULL";
        public const string SQL_WHERE_SRVJOB_SCHEDULE_EXCLUDED_ONLY = SQL_WHERE_SRVJOB + " AND M.RecurringJobGuid IS NULL";
        public const string SQL_WHERE_SRVJOBHISTORY_SCHEDULE_EXCLUDED_ONLY = SQL_WHERE_SRVJOBHISTORY + " AND M.RecurringJobGuid IS NULL";
        /// <summary>{0} finished status list.</summary>
        public const string SQL_WHERE_JOBRESULTS_MAIN = "J.Status IN {0}";
        /// <summary>
        /// Each piece starts with " AND" so it can be appended after the main status filter;
        /// SQL_WHERE_JOBRESULTS_ALL adds no recurrence condition.
        /// </summary>
        public const string SQL_WHERE_JOBRESULTS_RECURRING = " AND M.IsRecurring = 1";
        public const string SQL_WHERE_JOBRESULTS_SINGLE = " AND M.IsRecurring = 0";
        public const string SQL_WHERE_JOBRESULTS_ALL = "";
        public const string SQL_WHERE_JOBRESULTS_STATUSTYPE = " AND J.IsObsolete = @StatusType";
        /// <summary>
        /// A null StopDateTime never satisfies the &lt; comparison, so jobs that have not stopped
        /// are not selected.
        /// </summary>
        public const string SQL_WHERE_JOBRESULTS_COMMON = " AND J.StopDateTime < @OlderThanUtcDate";
        /// <summary>{0} quoted agent ids, comma separated.</summary>
        public const string SQL_WHERE_JOBRESULTS_AGENTFILTER = " AND J.AgentGUID IN ({0})";
        /// <summary>
        /// This single-agent form puts {0} between quotes and compares it with J.AgentGUID for
        /// equality.
        /// </summary>
        public const string SQL_WHERE_JOBRESULTS_AGENTFILTER_EMPTY = " AND J.AgentGUID = '{0}'";
        /// <summary>{0} temp table, {1} the select.</summary>
        public const string SQL_INSERT_INTO_TEMP_TABLE = "INSERT INTO {0} (JobGUID) {1}";
        /// <summary>
        /// Both deletes read the JobGUID column of the temp table named in {0}, the table filled
        /// through SQL_INSERT_INTO_TEMP_TABLE.
        /// </summary>
        public const string SQL_DELETE_RECORDS_FROM_SRVJOB_OUTER = "DELETE FROM srvJob WHERE JobGUID IN (SELECT JobGUID FROM {0})";
        public const string SQL_DELETE_RECORDS_FROM_SRVJOBHISTORY_OUTER = "DELETE FROM srvJobHistory WHERE JobGUID IN (SELECT JobGUID FROM {0})";
        #endregion
    }
}
