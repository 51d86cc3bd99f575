using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Entities.Jobs
{
    /// <summary>
    /// Id and kind of a master job.
    /// </summary>
    public class MasterJobInfo
    {
        public Guid MasterJobId { get; set; }
        public bool IsRunbookJob { get; set; }
    }

    /// <summary>
    /// The scheduling part of a master job.
    /// </summary>
    public class MasterJobSchedulerEntity : IEntity
    {
        public string ScheduleDateTime { get; set; }
        public Guid? RecurringJobGuid { get; set; }
        public bool IsRunBookJob { get; set; }
        public Guid? RunBookJobGuid { get; set; }
    }

    /// <summary>
    /// Who a master job runs on.
    /// </summary>
    public class WhoEntity : IEntity
    {
        public string WhoNames { get; set; }
        public string WhoGuids { get; set; }
        public bool IsTeam { get; set; }
    }

    /// <summary>
    /// A pending Wake-on-LAN task of a master job.
    /// </summary>
    public class WOLTask
    {
        public Guid MasterJobID { get; set; }
        public bool Done { get; set; }
        public DateTime Event { get; set; }
    }

    /// <summary>
    /// One module of a project, in its order.
    /// </summary>
    public class ProjectModuleEntity : IEntity
    {
        public Guid RowGuid { get; set; }
        public Guid ProjectGuid { get; set; }
        public Guid ModuleGuid { get; set; }
        public int Order { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// The filter for job results housekeeping.
    /// </summary>
    public class JobResultsSettings
    {
        public JobResultsSettings()
        {
            Who = new List<Guid>();
        }

        public JobResultsType JobType { get; set; }
        public JobResultsStatusType StatusType { get; set; }
        public JobResultsWhoScopeType WhoScope { get; set; }
        public DateTime OlderThanUtcDate { get; set; }
        public List<Guid> Who { get; set; }
    }

    /// <summary>
    /// A folder of the repository tree.
    /// </summary>
    public class FolderEntity : IFolderEntity
    {
        public FolderEntity(Guid folderId, string name, Guid parentId)
        {
            FolderID = folderId;
            Name = name;
            ParentFolderID = parentId;
        }

        public Guid FolderID { get; private set; }
        public Guid ParentFolderID { get; private set; }
        public string Name { get; private set; }
    }
}
