using System;
using System.Xml;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs
{
    /// <summary>
    /// Holds the information needed to cancel a single task.
    /// </summary>
    public class JobCancelInfo
    {
        /// <summary>
        /// The id of the job owning the current cancelled task.
        /// </summary>
        public Guid MasterJobID { get; private set; }

        /// <summary>
        /// The current cancelled task id.
        /// </summary>
        public Guid JobID { get; private set; }

        /// <summary>
        /// The cancelled task.
        /// </summary>
        public XmlDocument Tasks { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobCancelInfo"/> class.
        /// </summary>
        /// <param name="masterJobID">The id of the job owning the current instance.</param>
        /// <param name="jobID">The id of the current instance.</param>
        /// <param name="tasks">The tasks belonging to the current instance.</param>
        public JobCancelInfo(Guid masterJobID, Guid jobID, string tasks)
        {
            MasterJobID = masterJobID;
            JobID = jobID;
            Tasks = XmlOperations.CreateDocument(tasks, XmlEncodingType.UTF_16);
        }
    }
}
