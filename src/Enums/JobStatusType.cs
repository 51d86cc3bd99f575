using System.Diagnostics.CodeAnalysis;


namespace ELROVAN.AutomationManager.Enums
{
    public enum JobStatusType
    {
        Unknown = -2,
        Disabled = -1,
        Scheduled,
        Active,
        Aborting,
        Aborted,
        Completed,
        Failed,
        FailedHalted,
        Cancelled,
        CompletedWithErrors,
        Skipped,
        Pending,
        Timeout
    }
}
