using System;
using System.Xml;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Entities.Jobs
{
    /// <summary>
    /// An agent job (one agent's part of a master job).
    /// </summary>
    public class JobEntity : IEntity
    {
        public JobEntity()
        {
            JobStatus = JobStatusType.Unknown;
        }

        public Guid JobGuid { get; set; }
        public Guid MasterJobGuid { get; set; }
        public Guid AgentGuid { get; set; }
        public string AgentName { get; set; }
        public JobStatusType JobStatus { get; set; }
        public bool IsLocalTime { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? StopTime { get; set; }
        public XmlDocument Tasks { get; set; }

        /// <summary>True when the tasks xml holds a document.</summary>
        public bool TasksLoaded
        {
            get { return Tasks != null && Tasks.DocumentElement != null; }
        }
    }

    /// <summary>
    /// An agent job as counted for licence usage.
    /// </summary>
    public class JobUsageEntity : JobEntity
    {
        public JobInvokerType Invoker { get; set; }
        public string InvokerInfo { get; set; }
        public string ModuleName { get; set; }
        public Guid? PrimaryTeamGUID { get; set; }
    }

    /// <summary>
    /// The schedule of an agent job.
    /// </summary>
    public class JobScheduleEntity : IEntity
    {
        public Guid JobGuid { get; set; }
        public JobStatusType JobStatus { get; set; }
        public string Description { get; set; }
        public string ScheduleDateTime { get; set; }
        public bool IsLocalTime { get; set; }
        public bool StartNow { get; set; }
        public bool ScheduleInParallel { get; set; }
        public MasterJobFlags Flags { get; set; }
    }

    /// <summary>
    /// Agent job and master job status of an agent job.
    /// </summary>
    public class JobDetailEntity : IEntity
    {
        public Guid JobGuid { get; set; }
        public Guid MasterJobGuid { get; set; }
        public Guid AgentGuid { get; set; }
        public JobStatusType AgentJobStatus { get; set; }
        public JobStatusType MasterJobStatus { get; set; }
        public DateTime? ScheduleDateTimeUtc { get; set; }
    }

    /// <summary>
    /// The status of one task of an agent job, for the job statistics.
    /// </summary>
    public class JobStatisticEntity : IEntity
    {
        public Guid JobGuid { get; set; }
        public Guid MasterJobGuid { get; set; }
        public Guid AgentGuid { get; set; }
        public Guid TaskGuid { get; set; }
        public JobStatusType TaskStatus { get; set; }
    }

    /// <summary>
    /// Progress of an agent job: its active task and its tasks xml.
    /// </summary>
    public class JobTaskEntity : IEntity
    {
        public Guid ActiveTaskGuid { get; set; }
        public JobStatusType ActiveTaskStatus { get; set; }
        public string Activity { get; set; }
        public XmlDocument TasksXml { get; set; }

        public bool HasTasks
        {
            get { return TasksXml != null && TasksXml.DocumentElement != null; }
        }
    }
}
