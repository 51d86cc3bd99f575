namespace GalvoMex.Diagnostics.Tracing
{
    /// <summary>
    /// Writes trace lines to System.Diagnostics.Trace (debugger output and any configured trace listeners).
    /// </summary>
    public sealed class DebugTraceLogger : TraceLogger
    {
        private const string TRACE_CATEGORY = "ELROVAN";

        public DebugTraceLogger()
        {
            DisposableHelper.Register(this);
        }

        protected internal override void Write(string line)
        {
            System.Diagnostics.Trace.WriteLine(line, TRACE_CATEGORY);
        }

        public override void Dispose()
        {
            DisposableHelper.Unregister(this);
        }
    }
}
