/*
 * Plain data holder for one master job: identity, schedule text, targets, module, tasks XML, run
 * times, runbook links, status, flags, timeout and invoker. It has no behaviour beyond its
 * constructor, which gives WhoGuids an empty list and sets Status to Unknown. Every other property
 * keeps its type default (false, Guid.Empty, null or 0) until a caller fills it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Entities.Jobs
{
    /// <summary>
    /// A master job as stored in the master job tables.
    /// </summary>
    public class MasterJobEntity : IEntity
    {
        public MasterJobEntity()
        {
            // WhoGuids starts as an empty list so callers can add to it without a null check,
            // though the public setter can still replace it with null.
            WhoGuids = new List<Guid>();
            // Status is set explicitly rather than left at whatever the enum's zero value is.
            Status = JobStatusType.Unknown;
        }

        public Guid MasterJobGuid { get; set; }
        public string Description { get; set; }
        public string ScheduleDateTime { get; set; }
        public bool IsLocalTime { get; set; }
        public bool IsNow { get; set; }
        public bool IsRecurring { get; set; }
        public Guid? RecurringJobGuid { get; set; }
        public XmlDocument RecurringSchedule { get; set; }
        public string Who { get; set; }
        public List<Guid> WhoGuids { get; set; }
        public bool IsWOL { get; set; }
        public Guid ModuleGuid { get; set; }
        public string ModuleName { get; set; }
        public bool IsTeam { get; set; }
        public bool IsProject { get; set; }
        public XmlDocument Tasks { get; set; }
        public DateTime? StartDateTime { get; set; }
        public DateTime? StopDateTime { get; set; }
        public bool Enabled { get; set; }
        public bool IsRunBook { get; set; }
        public bool IsRunBookJob { get; set; }
        public Guid? RunBookJobGuid { get; set; }
        public JobStatusType Status { get; set; }
        /// <summary>
        /// May hold several MasterJobFlags bits at once, combined with bitwise OR.
        /// </summary>
        public MasterJobFlags Flags { get; set; }
        public bool IsScheduledInParallel { get; set; }
        public int Timeout { get; set; }
        public JobInvokerType JobInvoker { get; set; }
        public Guid? JobInvokerGuid { get; set; }
        public string JobInvokerInfo { get; set; }
    }
}
