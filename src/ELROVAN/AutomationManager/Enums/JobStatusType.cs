/*
 * Job states plus three predicates that sort them into waiting, running and finished. The groups
 * don't overlap, and Unknown, Disabled and NotScheduled fall in none of them.
 */
using System.Diagnostics.CodeAnalysis;


namespace ELROVAN.AutomationManager.Enums
{
    public enum JobStatusType
    {
        Unknown = -2,
        Disabled = -1,
        /// <summary>
        /// Implicit numbering starts here at 0 and counts up, so Active is 1 and InProcess is 19;
        /// inserting a member shifts every later value.
        /// </summary>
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
        Timeout,
        Queued,
        OnHold,
        Planned,
        New,
        NotScheduled,
        Created,
        Sent,
        InProcess,
        /// <summary>
        /// Started aliases Active, so it compares equal and counts as active.
        /// </summary>
        Started = Active
    }

    public static class JobStatusTypeExtensions
    {
        /// <summary>Waiting to be started: scheduled, queued, planned, on hold...</summary>
        public static bool InScheduledState(this JobStatusType status)
        {
            // Any value not listed, including casts of undefined integers, falls to default and
            // returns false.
            switch (status)
            {
                case JobStatusType.Scheduled:
                case JobStatusType.Pending:
                case JobStatusType.Queued:
                case JobStatusType.OnHold:
                case JobStatusType.Planned:
                case JobStatusType.New:
                case JobStatusType.Created:
                case JobStatusType.Sent:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Running or being aborted.</summary>
        public static bool InActiveState(this JobStatusType status)
        {
            // Started shares Active's value, so it also yields true here.
            return status == JobStatusType.Active || status == JobStatusType.Aborting || status == JobStatusType.InProcess;
        }

        /// <summary>Ended, whatever the outcome.</summary>
        public static bool InFinishedState(this JobStatusType status)
        {
            // Aborting is absent here and counted active instead; Aborted is finished.
            switch (status)
            {
                case JobStatusType.Aborted:
                case JobStatusType.Completed:
                case JobStatusType.Failed:
                case JobStatusType.FailedHalted:
                case JobStatusType.Cancelled:
                case JobStatusType.CompletedWithErrors:
                case JobStatusType.Skipped:
                case JobStatusType.Timeout:
                    return true;
                default:
                    return false;
            }
        }
    }
}
