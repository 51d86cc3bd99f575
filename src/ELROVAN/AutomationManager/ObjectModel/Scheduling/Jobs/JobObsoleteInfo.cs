using System;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs
{
    /// <summary>
    /// Marks an instance of a job as no longer valid.
    /// </summary>
    public class JobObsoleteInfo
    {
        /// <summary>
        /// Gets the job id.
        /// </summary>
        public Guid JobID { get; private set; }

        /// <summary>
        /// Gets the obsolete property of the job.
        /// </summary>
        public bool IsObsolete { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobObsoleteInfo"/> class.
        /// </summary>
        /// <param name="jobID">The job identification.</param>
        /// <param name="isObsolete">A value specifying whether reuse of the current instance is abandoned.</param>
        public JobObsoleteInfo(Guid jobID, bool isObsolete)
        {
            JobID = jobID;
            IsObsolete = isObsolete;
        }
    }
}
