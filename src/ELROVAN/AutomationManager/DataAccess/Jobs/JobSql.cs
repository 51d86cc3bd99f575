namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    internal static class JobSql
    {
        /// <summary>The end time of a finished task: the database server's current time.</summary>
        public const string TaskEndDateTimeSql = "CURRENT_TIMESTAMP";
    }
}
