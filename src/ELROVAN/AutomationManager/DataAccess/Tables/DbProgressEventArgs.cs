using System;

namespace ELROVAN.AutomationManager.DataAccess.Tables
{
    /// <summary>
    /// Progress of creating and updating the datastore tables.
    /// </summary>
    public class DbProgressEventArgs : EventArgs
    {
        public DbProgressEventArgs(DbProgressSeverity severity, string info, int progress)
        {
            Severity = severity;
            Info = info;
            Progress = progress;
        }

        public DbProgressSeverity Severity { get; private set; }

        public string Info { get; private set; }

        /// <summary>Percentage completed (0..100).</summary>
        public int Progress { get; private set; }
    }
}
