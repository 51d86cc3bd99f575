/*
 * Filter options for job result queries: age unit, status, recurrence and whose jobs.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum JobResultsOlderThanType
    {
        Days = 0,
        Weeks = 1,
        Months = 2,
        Years = 3
    }

    public enum JobResultsStatusType
    {
        NoSelection = -1,
        Actual = 0,
        ActualAndObsolete = 1,
        Obsolete = 2
    }

    public enum JobResultsType
    {
        All = 0,
        Recurring = 1,
        NonRecurring = 2
    }

    public enum JobResultsWhoScopeType
    {
        Agents = 0,
        AllAgents = 1,
        TeamJobs = 2,
        TeamMembers = 3,
        /// <summary>
        /// All is an alias of AllAgents, both equal to 1.
        /// </summary>
        All = AllAgents
    }
}
