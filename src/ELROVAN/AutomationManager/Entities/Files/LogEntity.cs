using System;

namespace ELROVAN.AutomationManager.Entities.Files
{
    /// <summary>
    /// A log file of a job task, stored as a file.
    /// </summary>
    public class LogEntity : IEntity
    {
        public Guid LogGuid { get; set; }
        public Guid JobGuid { get; set; }
        public Guid TaskGuid { get; set; }
        public Guid FileGuid { get; set; }
        public DateTime DateTime { get; set; }
        public long FileSize { get; set; }
        public int Type { get; set; }
    }
}
