namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    // Tables of the master jobs (finished in the history, running) and of their agent jobs (the tasks); keyed by Guid.

    internal static class MasterJobDbTable
    {
        public const string TableName = "tblMasterJobHistory";
        public const string C_GUID = "Guid";
    }

    internal static class ActiveMasterJobDbTable
    {
        public const string TableName = "tblMasterJob";
    }

    internal static class TaskDbTable
    {
        public const string TableName = "tblJobsHistory";
        public const string C_GUID = "Guid";
    }

    internal static class ActiveTaskDbTable
    {
        public const string TableName = "tblJobs";
    }

    internal static class SubtaskDbTable
    {
        public const string TableName = "Subtask";
    }

    public static partial class MasterJobDataAccess
    {
        /// <summary>{0} temp table (column Guid), {1} the select of master job guids.</summary>
        private const string insertTempMasterJobGuidsSql = "INSERT INTO {0} (Guid) {1}";
    }
}

namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    internal static class DbConstPool
    {
        internal static class Parameter
        {
            public const string MasterJobId = "@MasterJobId";
        }
    }

    internal static class DbConst
    {
        internal static class Column
        {
            /// <summary>The QueryID column; also the name of the parameter that matches it.</summary>
            public const string QueryId = "QueryID";
        }
    }
}
