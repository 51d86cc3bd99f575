using System;
using ELROVAN.AutomationManager.ObjectModel.Components;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs
{
    /// <summary>
    /// This class holds the update information of a single task.
    /// </summary>
    public class JobUpdateInfo
    {
        /// <summary>
        /// The owning job
        /// </summary>
        public Guid MasterJobID { get; private set; }

        /// <summary>
        /// The id of the update object
        /// </summary>
        public Guid JobID { get; private set; }

        /// <summary>
        /// The agent the update refers to
        /// </summary>
        public Agent Agent { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobUpdateInfo"/> class.
        /// </summary>
        public JobUpdateInfo(Guid masterJobID, Guid jobID, Agent agent)
        {
            MasterJobID = masterJobID;
            JobID = jobID;
            Agent = agent;
        }
    }
}
