namespace ELROVAN.AutomationManager.Enums
{
    /// <summary>
    /// What happens when a task or runbook job fails.
    /// </summary>
    public enum ErrorActionType
    {
        /// <summary>The job fails and stops.</summary>
        Fail = 0,
        /// <summary>The job goes on with the next task or job.</summary>
        Resume = 1
    }
}
