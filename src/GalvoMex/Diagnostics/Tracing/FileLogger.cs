using System;
using System.IO;
using System.Text;

namespace GalvoMex.Diagnostics.Tracing
{
    /// <summary>
    /// Appends trace lines to a log file. When <see cref="MaxLogFileSizeBytes"/> is reached further lines are dropped
    /// (<see cref="RollingFileLogger"/> starts a new file instead); a warning is logged once when the free space of the
    /// log drive falls below <see cref="ThresholdFreeDiskspacePercent"/>.
    /// </summary>
    public class FileLogger : TraceLogger
    {
        private static readonly TimeSpan DISKSPACE_CHECK_INTERVAL = TimeSpan.FromMinutes(1);

        private readonly object _LockMe = new object();
        private StreamWriter _Writer;
        private bool _MaxSizeReported;
        private bool _LowDiskspaceReported;
        private DateTime _NextDiskspaceCheck = DateTime.MinValue;

        public FileLogger(string path, bool deleteExisting)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            LogFilePath = Path.GetFullPath(path);
            var folder = Path.GetDirectoryName(LogFilePath);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);

            if (deleteExisting && File.Exists(LogFilePath))
                File.Delete(LogFilePath);

            SeverityThreshhold = ELROVANDiagnostics.LogSeverity.Debug;
            ThresholdFreeDiskspacePercent = 5;
        }

        /// <summary>
        /// Full path of the log file.
        /// </summary>
        public string LogFilePath { get; private set; }

        /// <summary>
        /// Maximum size of the log file in bytes; 0 or less means no limit.
        /// </summary>
        public long MaxLogFileSizeBytes { get; set; }

        /// <summary>
        /// Percentage of free space on the log drive below which a warning is written.
        /// </summary>
        public int ThresholdFreeDiskspacePercent { get; set; }

        protected internal override void Write(string line)
        {
            lock (_LockMe)
            {
                var writer = OpenWriter();
                if (MaxLogFileSizeBytes > 0 && writer.BaseStream.Length + Encoding.UTF8.GetByteCount(line) + 2 > MaxLogFileSizeBytes)
                {
                    if (!OnMaxLogFileSizeReached())
                    {
                        if (!_MaxSizeReported)
                        {
                            _MaxSizeReported = true;
                            writer.WriteLine("Maximum log file size of {0} bytes reached, further trace lines are dropped.", MaxLogFileSizeBytes);
                        }
                        return;
                    }
                    writer = OpenWriter();
                }

                writer.WriteLine(line);
                CheckDiskspace(writer);
            }
        }

        /// <summary>
        /// Called (under lock) when the next line would exceed the maximum size. Returns true when writing may go on.
        /// </summary>
        protected virtual bool OnMaxLogFileSizeReached()
        {
            return false;
        }

        /// <summary>
        /// Closes the current file (under lock) so the next write opens it again.
        /// </summary>
        protected void CloseWriter()
        {
            if (_Writer != null)
            {
                _Writer.Dispose();
                _Writer = null;
            }
        }

        private StreamWriter OpenWriter()
        {
            if (_Writer == null)
            {
                var stream = new FileStream(LogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                _Writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            }
            return _Writer;
        }

        private void CheckDiskspace(StreamWriter writer)
        {
            if (ThresholdFreeDiskspacePercent <= 0 || DateTime.UtcNow < _NextDiskspaceCheck)
                return;

            _NextDiskspaceCheck = DateTime.UtcNow + DISKSPACE_CHECK_INTERVAL;
            try
            {
                var drive = new DriveInfo(Path.GetPathRoot(LogFilePath));
                if (drive.TotalSize <= 0)
                    return;

                var freePercent = drive.AvailableFreeSpace * 100 / drive.TotalSize;
                if (freePercent < ThresholdFreeDiskspacePercent)
                {
                    if (!_LowDiskspaceReported)
                        writer.WriteLine("WARNING: only {0}% free disk space left on {1} (threshold {2}%).", freePercent, drive.Name, ThresholdFreeDiskspacePercent);
                    _LowDiskspaceReported = true;
                }
                else
                {
                    _LowDiskspaceReported = false;
                }
            }
            catch (Exception)
            {
                // drive information is not available for every path (e.g. UNC shares)
            }
        }

        public override void Dispose()
        {
            lock (_LockMe)
                CloseWriter();
        }
    }
}
