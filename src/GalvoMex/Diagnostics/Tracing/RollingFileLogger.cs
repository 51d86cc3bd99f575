using System.IO;

namespace GalvoMex.Diagnostics.Tracing
{
    /// <summary>
    /// A file logger that, on reaching the maximum size, keeps the full file as "&lt;name&gt;.1&lt;ext&gt;" (replacing an older one) and starts a new file.
    /// </summary>
    public class RollingFileLogger : FileLogger
    {
        public RollingFileLogger(string path, bool deleteExisting)
            : base(path, deleteExisting)
        {
        }

        /// <summary>
        /// Path the previous log file is moved to when the log rolls over.
        /// </summary>
        public string PreviousLogFilePath
        {
            get { return Path.Combine(Path.GetDirectoryName(LogFilePath), Path.GetFileNameWithoutExtension(LogFilePath) + ".1" + Path.GetExtension(LogFilePath)); }
        }

        protected override bool OnMaxLogFileSizeReached()
        {
            CloseWriter();
            if (File.Exists(PreviousLogFilePath))
                File.Delete(PreviousLogFilePath);
            File.Move(LogFilePath, PreviousLogFilePath);
            return true;
        }
    }
}
