using System;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Localization.ObjectModel.Scheduling.Jobs;


namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs
{
    /// <summary>
    /// The abstract base class of jobs, identified by their job id.
    /// </summary>
    public abstract class Job
    {
        #region Properties and Fields

        /// <summary>
        /// Gets the job id.
        /// </summary>
        public Guid JobID { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Job"/> class.
        /// </summary>
        /// <param name="jobID">The job identification.</param>
        protected Job(Guid jobID)
        {
            JobID = jobID;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the status as text.
        /// </summary>
        /// <param name="jobStatus">The current job status.</param>
        /// <returns>A status as string.</returns>
        public static string GetStatusText(JobStatusType jobStatus)
        {
            switch (jobStatus)
            {
                case JobStatusType.Disabled:
                    return Resources.STATUS_DISABLED.ToString();
                case JobStatusType.Scheduled:
                    return Resources.STATUS_SCHEDULED.ToString();
                case JobStatusType.Active:
                    return Resources.STATUS_ACTIVE.ToString();
                case JobStatusType.Aborting:
                    return Resources.STATUS_ABORTING.ToString();
                case JobStatusType.Aborted:
                    return Resources.STATUS_ABORTED.ToString();
                case JobStatusType.Completed:
                    return Resources.STATUS_COMPLETED.ToString();
                case JobStatusType.Failed:
                    return Resources.STATUS_FAILED.ToString();
                case JobStatusType.FailedHalted:
                    return Resources.STATUS_FAILED_AND_HALTED.ToString();
                case JobStatusType.Cancelled:
                    return Resources.STATUS_CANCELLED.ToString();
                case JobStatusType.CompletedWithErrors:
                    return Resources.STATUS_COMPLETED_WITH_ERRORS.ToString();
                case JobStatusType.Skipped:
                    return Resources.STATUS_SKIPPED.ToString();
                default:
                    return Resources.NA.ToString();
            }
        }

        #endregion
    }
}
