/*
 * Plain data holder for a runbook job ID, a master job ID and an agent job ID, with scheduling
 * times, local-time and now flags, and an integer offset.
 */
using System;

namespace ELROVAN.AutomationManager.Entities.Jobs
{
    public class AgentJobInfo
    {
        public Guid RunbookJobId { get; set; }
        public Guid MasterJobId { get; set; }
        public Guid AgentJobId { get; set; }
        public DateTime UtcDateTime { get; set; }
        public DateTime ScheduleDateTime { get; set; }
        public bool IsLocalTime { get; set; }
        public bool IsNow { get; set; }
        public int OffSet { get; set; }
    }
}
