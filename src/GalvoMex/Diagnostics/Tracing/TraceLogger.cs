using System;

namespace GalvoMex.Diagnostics.Tracing
{
    /// <summary>
    /// Base of the loggers ELROVANDiagnostics writes formatted trace lines to.
    /// </summary>
    public abstract class TraceLogger : IDisposable
    {
        /// <summary>
        /// Lowest severity this logger writes.
        /// </summary>
        public ELROVANDiagnostics.LogSeverity SeverityThreshhold { get; set; }

        /// <summary>
        /// Writes one formatted trace line.
        /// </summary>
        protected internal abstract void Write(string line);

        public virtual void Dispose()
        {
        }
    }
}
