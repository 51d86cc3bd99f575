using System;

namespace ELROVAN.AutomationManager.Updater.Shared
{
    /// <summary>
    /// A line of the package creation log, passed as user state of the progress reports.
    /// </summary>
    public class LogEntry
    {
        public LogEntry(string message, bool isResult = false)
        {
            Message = message;
            IsResult = isResult;
            Time = DateTime.Now;
        }

        public string Message { get; private set; }

        /// <summary>True for the outcome of the step logged before.</summary>
        public bool IsResult { get; private set; }

        public DateTime Time { get; private set; }

        public override string ToString()
        {
            return Message;
        }
    }
}
