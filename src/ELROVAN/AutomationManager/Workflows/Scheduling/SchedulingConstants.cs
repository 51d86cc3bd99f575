namespace ELROVAN.AutomationManager.Workflows.Scheduling
{
    /// <summary>
    /// Schedule values (ScheduleDateTime) of jobs that run at once rather than at a date.
    /// </summary>
    internal static class Constants
    {
        public const string NOW = "NOW";
        public const string IMMEDIATELY = "IMMEDIATELY";
    }
}
