/*
 * Holds string constants for XML element and attribute names, XPath templates and message texts,
 * grouped into static classes. Some constants are composed at compile time from constants of other
 * classes, so changing one value also changes every template built on it. The {0} in the templates
 * and messages is a string.Format placeholder.
 */
namespace ELROVAN.AutomationManager.Workflows
{
    // Names used by MasterJobWorkflows: the XML of the job report export (TryExport), the task and result
    // XML it reads, and the texts of the master job history cleanup.

    internal static class MasterJobFields
    {
        /// <summary>
        /// XML names are case-sensitive, so each value must match the exported and read XML
        /// exactly.
        /// </summary>
        public const string GROUP_MAIN_INFORMATION = "MainInformation";
        public const string MASTERJOB_INFO = "MasterJob";
        public const string JOBGUID = "JobGuid";
        public const string ST_DATE = "StartDate";
        public const string SP_DATE = "StopDate";
        public const string GROUP_TEAM_INFORMATION = "TeamInformation";
        public const string TEAM_MEMBER_INFO = "TeamMember";
        public const string GROUP_AGENTS_INFORMATION = "AgentsInformation";
        public const string TASK_DESC = "TaskDescription";
        /// <summary>
        /// This composes to "AgentResult[ID='{0}']". Formatting it with abc yields
        /// AgentResult[ID='abc'], which selects the AgentResult child whose ID child element has
        /// the text abc.
        /// </summary>
        public const string GROUP_JOB_AGENT_SEARCH = AgentJobFields.GROUP_JOB_AGENT + "[" + AgentJobFields.ID + "='{0}']";
        public const string GROUP_QUERY_INFO = "QueryInformation";
        /// <summary>
        /// This composes to "QueryInformation[Guid='{0}']" and matches a QueryInformation element
        /// by the text of its Guid child element.
        /// </summary>
        public const string QUERY_INFO_XPATH = GROUP_QUERY_INFO + "[" + BuildingBlockFields.GUID + "='{0}']";
        public const string VALUE_VAR = "Variable";
        public const string VALUE_VAL = "Value";
        public const string GROUP_JOBS_TRACELOG = "JobsTraceLog";
        public const string GROUP_JOBS_PARAMETER = "JobsParameters";
        public const string TASK_TRACE = "TaskTrace";
        /// <summary>
        /// TASK_TRACE_XPATH and TASK_LOG_XPATH follow the same pattern, giving
        /// "TaskTrace[Guid='{0}']" and "TaskLog[Guid='{0}']".
        /// </summary>
        public const string TASK_TRACE_XPATH = TASK_TRACE + "[" + BuildingBlockFields.GUID + "='{0}']";
        public const string TASK_LOG = "TaskLog";
        public const string TASK_LOG_XPATH = TASK_LOG + "[" + BuildingBlockFields.GUID + "='{0}']";
        public const string TO_REMOVE_ON_IMPORT_XPATH = ".//*[" + TaskTraceFields.QUERY_LOG_ID + "]";

        /// <summary>
        /// These values differ from BuildingBlockFields' "ParentTaskGuid" and "RequiredTaskGuid",
        /// so the two sets of names are not interchangeable.
        /// </summary>
        internal static class TaskTrace
        {
            public const string PARENT_GUID = "ParentGuid";
            public const string REQUIRED_GUID = "RequiredGuid";
        }
    }

    /// <summary>
    /// ID feeds GROUP_JOB_AGENT_SEARCH above, so renaming it also changes that XPath.
    /// </summary>
    internal static class AgentJobFields
    {
        public const string AGENT = "Agent";
        public const string ID = "ID";
        public const string NAME = "Name";
        public const string GROUP_JOB_AGENTS_RESULT = "AgentsResult";
        public const string GROUP_JOB_AGENT = "AgentResult";
        public const string GROUP_JOB_AGENT_SUMMARY = "Summary";
    }

    internal static class JobFields
    {
        public const string STATE = "State";
        public const string STATE_ID = "StateId";
    }

    /// <summary>
    /// MemberFields, DescribedFields, CommonFields and TaskFields repeat values such as "ID",
    /// "Name" and "Description". Each is its own constant, so changing one leaves the others as
    /// they are.
    /// </summary>
    internal static class MemberFields
    {
        public const string ID = "ID";
        public const string NAME = "Name";
        public const string DESCRIPTION = "Description";
    }

    internal static class DescribedFields
    {
        public const string DESCRIPTION = "Description";
    }

    internal static class CommonFields
    {
        public const string NAME = "Name";
        public const string TYPE = "Type";
        public const string VALUE = "Value";
        public const string CONTENT = "Content";
    }

    internal static class TaskFields
    {
        public const string DESCRIPTION = "Description";
        public const string COMMENT = "Comment";
    }

    /// <summary>
    /// GUID is also the key in the QueryInformation, TaskTrace and TaskLog XPath templates.
    /// </summary>
    internal static class BuildingBlockFields
    {
        public const string GUID = "Guid";
        public const string PARENT_TASK_GUID = "ParentTaskGuid";
        public const string PARENT_TASK_NAME = "ParentTaskName";
        public const string REQUIRED_TASK_GUID = "RequiredTaskGuid";
        public const string REQUIRED_TASK_NAME = "RequiredTaskName";
        /// <summary>
        /// ATTRIBUTE_ISREQUIRED and XstBaseFields.ATTRIBUTE_ISDELETED are camel case ("isRequired",
        /// "isDeleted"), unlike the other names here.
        /// </summary>
        public const string ATTRIBUTE_ISREQUIRED = "isRequired";
    }

    internal static class XstBaseFields
    {
        public const string ATTRIBUTE_ISDELETED = "isDeleted";
    }

    internal static class ParametersField
    {
        public const string GROUP_PARAMETERS = "Parameters";
        public const string GROUP_PARAMETERS_DELETED = "DeletedParameters";
        public const string PARAMETER_DELETED = "DeletedParameter";
        public const string GROUP_PARAMETERS_REQUIRED = "RequiredParameters";
        public const string PARAMETER_REQUIRED = "RequiredParameter";
    }

    internal static class InputParameterFields
    {
        /// <summary>
        /// The value is "InputParameters", not the "Parameters" of ParametersField, although both
        /// constants are named GROUP_PARAMETERS.
        /// </summary>
        public const string GROUP_PARAMETERS = "InputParameters";
    }

    internal static class QueryResultFields
    {
        public const string GROUP_VALUES = "Values";
    }

    internal static class TaskDetailFields
    {
        public const string GROUP_TASK_DETAIL = "TaskDetail";
        public const string MESSAGE = "Message";
        public const string RESULT = "Result";
        public const string RESULT_ID = "ResultId";
        public const string RESULT_TEXT = "ResultText";
        public const string RESULT_OUTPUT_ID = "ResultOutputId";
        public const string GROUP_RESULT = "ResultInformation";
        public const string QUERY_ID = "QueryId";
        public const string QUERY_RESULT = "QueryResult";
        public const string LOG_ENTRY = "LogEntry";
        public const string LOG_ENTRY_ID = "LogEntryId";
        public const string COMPLETE_PATH = "CompletePath";
        public const string OUTPUT_ID = "OutputId";
        public const string ERROR_OUTPUT_ID = "ErrorOutputId";
        public const string TASK_LOGGING = "TaskLogging";
        public const string TASK_LOG_ENTRYID = "TaskLogEntry";
    }

    internal static class TaskTraceFields
    {
        public const string QUERY_LOG_GUID = "QueryLogGuid";
        /// <summary>
        /// This value is also used in MasterJobFields.TO_REMOVE_ON_IMPORT_XPATH, so renaming it
        /// changes which elements that XPath selects.
        /// </summary>
        public const string QUERY_LOG_ID = "QueryLogId";
        public const string SAVE_ATTRIBUTES_ID = "SaveAttributesId";
    }

    /// <summary>
    /// Task types the export treats apart.
    /// </summary>
    internal static class AMTypes
    {
        /// <summary>
        /// "InvokeAgent" is a prefix of "InvokeAgentFromAddIn", as "NTService" is of
        /// "NTServiceQuery", so only an exact comparison tells these apart.
        /// </summary>
        public const string SYS_TYPE_INVOKE_AGENT = "InvokeAgent";
        public const string SYS_TYPE_INVOKE_AGENT_FROM_ADD_IN = "InvokeAgentFromAddIn";
        public const string SYS_TYPE_INVOKE_NEXT_RUNBOOKJOB = "InvokeNextRunbookJob";
        public const string SYS_TYPE_STOP_TEST = "StopTest";
        public const string SYS_TYPE_STOP_WARNING = "StopWarning";
        public const string SYS_TYPE_MAIL = "SendMail";
        public const string SYS_TYPE_CALC = "Calculate";
        public const string SYS_TYPE_SET_LICENSE = "SetLicense";
        public const string SYS_TYPE_CLR_LICENSE = "ClearLicense";
        public const string SYS_TYPE_NTSERVICE = "NTService";
        public const string SYS_TYPE_REGISTRY = "Registry";
        public const string SYS_TYPE_WTSJOB_QUERY = "WTSJobQuery";
        public const string SYS_TYPE_WTSPROCESS_QUERY = "WTSProcessQuery";
        public const string SYS_TYPE_LDAP_QUERY = "LDAPQuery";
        public const string SYS_TYPE_NTSERVICE_QUERY = "NTServiceQuery";
        public const string SYS_TYPE_ODBC_QUERY = "ODBCQuery";
        public const string SYS_TYPE_OLE_QUERY = "OLEDBQuery";
        public const string SYS_TYPE_WMI_QUERY = "WMIQuery";
        public const string SYS_TYPE_SQL_QUERY = "SQLQuery";
        public const string SYS_TYPE_COMMANDLINE = "CommandLine";
        public const string SYS_TYPE_WSHELL = "WindowsShell";
        public const string SYS_TYPE_DCLICK_MISSING = "DClickMissing";
        public const string SYS_TYPE_SAVE_ATTRIBUTES = "SaveAttributes";
    }

    internal static class DataEntityConstants
    {
        /// <summary>
        /// A custom .NET format in which HH is the 24-hour clock, so a quarter past three in the
        /// afternoon appears as 15:15:00. With no fractional seconds or time zone and fixed widths,
        /// formatted values sort as text in time order.
        /// </summary>
        public const string DefaultDateFormat = "yyyy-MM-dd HH:mm:ss";
    }

    internal static class UserMessages
    {
        /// <summary>
        /// Plain texts with no placeholders, so they need no string.Format.
        /// </summary>
        public const string ActionNotSupported = "This action is not supported for the job.";
        public const string MasterJobNotSpecified = "No job was specified.";
    }

    /// <summary>
    /// Why a job cannot be executed (plain texts, so <c>new FailedResult(CannotExecuteReason.X)</c> carries the message).
    /// </summary>
    internal static class CannotExecuteReason
    {
        public const string NotSchedulable = "The item cannot be scheduled.";
    }

    internal static class ActivityMonitorInformation
    {
        /// <summary>
        /// Each {0} takes a number: string.Format("Removed {0} team job(s).", 3) gives "Removed 3
        /// team job(s).", and the "(s)" covers singular and plural alike.
        /// </summary>
        public const string DATABASE_OPERATION = "Selected {0} job(s) for cleanup.";
        public const string HISTORY_OBJECTS_REMOVED = "Removed {0} job(s) from the history.";
        public const string OUTDATED_STATE_DATA_REMOVED = "Removed {0} job(s) with outdated state data.";
        public const string JOBS_CLEANUP_TEAM_JOBS = "Removed {0} team job(s).";
        public const string JOBS_CLEANUP_QUERY_RESULTS = "Removed {0} query result(s).";
        public const string JOBS_CLEANUP_QUERY_IMAGES = "Removed {0} query image(s).";
    }

    internal static class DiagnosticsInfoMessages
    {
        /// <summary>
        /// Started and finished texts come in pairs per cleanup stage. The selection stage shares
        /// one finished text between history and state data cleanup, while the clearing stage has
        /// one finished text for each.
        /// </summary>
        public const string HistoryCleanupSelectionMasterjobsStarted = "History cleanup: selecting master jobs started at {0}.";
        public const string StateDataCleanupSelectionMasterjobsStarted = "State data cleanup: selecting master jobs started at {0}.";
        public const string CleanupSelectionMasterjobsFinished = "Cleanup: selecting master jobs finished at {0}.";
        public const string HistoryCleanupClearingMasterjobsStarted = "History cleanup: clearing master jobs started at {0}.";
        public const string StateDataCleanupClearingMasterjobsStarted = "State data cleanup: clearing master jobs started at {0}.";
        public const string CleanupClearingHistoryMasterjobsFinished = "History cleanup: clearing master jobs finished at {0}.";
        public const string CleanupClearingOutdatedStateMasterjobsFinished = "State data cleanup: clearing master jobs finished at {0}.";
        public const string JobsCleanupClearingTeamjobsStarted = "Jobs cleanup: clearing team jobs started at {0}.";
        public const string JobsCleanupClearingTeamjobsFinished = "Jobs cleanup: clearing team jobs finished at {0}.";
        public const string JobsCleanupClearingQueryResultsStarted = "Jobs cleanup: clearing query results started at {0}.";
        public const string JobsCleanupClearingQueryResultsFinished = "Jobs cleanup: clearing query results finished at {0}.";
        public const string JobsCleanupClearingQueryImagesStarted = "Jobs cleanup: clearing query images started at {0}.";
        public const string JobsCleanupClearingQueryImagesFinished = "Jobs cleanup: clearing query images finished at {0}.";
    }
}
