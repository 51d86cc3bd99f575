/*
 * Keeps a name-keyed set of loggers, each with its own severity threshold, and turns every trace
 * call into one timestamped line. Write picks the loggers whose threshold the severity reaches. It
 * formats the line once, and only then looks up a category: either the one passed in or one
 * associated with the calling type. The shared lock guards only the logger and category
 * dictionaries. Formatting, stack walking, writing and disposing all happen outside it.
 */
namespace GalvoMex
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;

    using global::GalvoMex.Diagnostics.Tracing;

    /// <summary>
    /// Central tracing: formats a message, tags it with severity and category and passes it to every registered logger
    /// (log files, System.Diagnostics.Trace). Tracing never throws.
    /// </summary>
    public static class ELROVANDiagnostics
    {
        /// <summary>
        /// Severity of a trace message; loggers write messages at or above their threshold.
        /// </summary>
        public enum LogSeverity
        {
            /// <summary>
            /// The numeric order matters: Write compares severities with &gt;=, so a threshold of
            /// Warning passes Warning, Error and Critical.
            /// </summary>
            Debug = 0,
            Info = 1,
            Warning = 2,
            Error = 3,
            Critical = 4
        }

        private const string ELROVAN_TRACE_LOGGER_NAME = "ELROVANTraceLogger";

        private static readonly object _LockMe = new object();
        /// <summary>
        /// Logger names are compared case-insensitively, so "File" and "file" replace each other.
        /// </summary>
        private static readonly Dictionary<string, TraceLogger> _Loggers = new Dictionary<string, TraceLogger>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keys are generic type definitions, never constructed generic types, so one association
        /// covers every instantiation.
        /// </summary>
        private static readonly Dictionary<Type, string> _CategoryAssociations = new Dictionary<Type, string>();

        static ELROVANDiagnostics()
        {
            // Before any other call, only the Trace logger exists, and it is set to Info. Debug
            // messages are therefore dropped until AddELROVANTraceLogger is called again with
            // Debug.
            AddELROVANTraceLogger(LogSeverity.Info);
        }

        /// <summary>
        /// Adds (or replaces) the logger that writes to System.Diagnostics.Trace.
        /// </summary>
        public static void AddELROVANTraceLogger(LogSeverity minSeverity)
        {
            // The fixed name means a second call replaces the first logger and disposes it rather
            // than adding another.
            AddLoggerInternal(ELROVAN_TRACE_LOGGER_NAME, new DebugTraceLogger { SeverityThreshhold = minSeverity });
        }

        /// <summary>
        /// Adds a file logger under the given name; a logger already registered under that name is replaced and disposed.
        /// </summary>
        public static void AddLogger(string name, FileLogger logger)
        {
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            // A null name is stored under the empty-string key, so repeated null names replace one
            // another.
            AddLoggerInternal(name ?? string.Empty, logger);
        }

        /// <summary>
        /// Removes and disposes every logger, including the System.Diagnostics.Trace logger.
        /// </summary>
        public static void RemoveAllLoggers()
        {
            List<TraceLogger> removed;
            lock (_LockMe)
            {
                // The loggers are copied and cleared under the lock but disposed after it is
                // released, so a slow Dispose never blocks tracing threads.
                removed = _Loggers.Values.ToList();
                _Loggers.Clear();
            }

            removed.ForEach(DisposeQuietly);
        }

        /// <summary>
        /// Associates a category with a type: messages traced from that type are tagged with it.
        /// </summary>
        public static void AddCategoryAssociation(Type type, string category)
        {
            if (type == null)
                return;

            // For example, List<int> and List<string> both map to List<>, so the later call
            // overwrites the earlier category.
            lock (_LockMe)
                _CategoryAssociations[type.IsGenericType ? type.GetGenericTypeDefinition() : type] = category ?? string.Empty;
        }

        /// <summary>
        /// NoInlining keeps each of these as a frame of its own on the call stack that
        /// FindCallerCategory walks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Trace(string format, params object[] args) { Write(LogSeverity.Debug, null, format, args); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceDebug(string format, params object[] args) { Write(LogSeverity.Debug, null, format, args); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceInfo(string format, params object[] args) { Write(LogSeverity.Info, null, format, args); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceWarning(string format, params object[] args) { Write(LogSeverity.Warning, null, format, args); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceError(string format, params object[] args) { Write(LogSeverity.Error, null, format, args); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceCritical(string format, params object[] args) { Write(LogSeverity.Critical, null, format, args); }

        /// <summary>
        /// A null category here falls back to the caller lookup, just like the plain Trace methods.
        /// </summary>
        public static void TraceWithCategory(string category, string format, params object[] args) { Write(LogSeverity.Debug, category, format, args); }

        public static void TraceDebugWithCategory(string category, string format, params object[] args) { Write(LogSeverity.Debug, category, format, args); }

        public static void TraceInfoWithCategory(string category, string format, params object[] args) { Write(LogSeverity.Info, category, format, args); }

        public static void TraceWarningWithCategory(string category, string format, params object[] args) { Write(LogSeverity.Warning, category, format, args); }

        public static void TraceCriticalWithCategory(string category, string format, params object[] args) { Write(LogSeverity.Critical, category, format, args); }

        /// <summary>
        /// Traces an already formatted message about an exception (the message is not passed to String.Format).
        /// </summary>
        public static void TraceWithException(LogSeverity severity, Exception ex, string source, string message)
        {
            // An empty message with an exception is replaced by the exception's full ToString(),
            // stack trace included.
            if (string.IsNullOrEmpty(message) && ex != null)
                message = ex.ToString();

            // Because args is null, FormatMessage returns the message as it is, so braces in
            // exception text cannot break formatting.
            Write(severity, source, message, null);
        }

        private static void Write(LogSeverity severity, string category, string format, object[] args)
        {
            try
            {
                TraceLogger[] loggers;
                lock (_LockMe)
                    loggers = _Loggers.Values.Where(l => severity >= l.SeverityThreshhold).ToArray();

                // With no logger interested, the method returns before formatting or walking the
                // stack.
                if (loggers.Length == 0)
                    return;

                // The line has local time with milliseconds, the severity padded to 8 characters,
                // and the thread id in brackets. For example, Info from thread 7 with category
                // "Db" and message "x" gives "<time> Info     [7] Db: x".
                var line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1,-8} [{2}] {3}: {4}",
                    DateTime.Now, severity, Thread.CurrentThread.ManagedThreadId, category ?? FindCallerCategory(), FormatMessage(format, args));

                foreach (var logger in loggers)
                {
                    try
                    {
                        // Each logger is tried separately, so one throwing logger does not stop
                        // the others from receiving the line.
                        logger.Write(line);
                    }
                    catch
                    {
                        // a failing logger must not break the caller
                    }
                }
            }
            catch
            {
                // tracing never throws
            }
        }

        private static string FormatMessage(string format, object[] args)
        {
            if (format == null)
                return string.Empty;

            // Without arguments the format is returned verbatim, so a literal "{" in a plain
            // message is safe.
            if (args == null || args.Length == 0)
                return format;

            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                // For example, format "a {1}" with the single argument "x" throws, because index 1
                // is out of range, and yields "a {1} x".
                return format + " " + string.Join(", ", args.Select(a => a == null ? "(null)" : a.ToString()));
            }
        }

        // The category associated with the first type on the call stack outside this class (or with a type enclosing it).
        private static string FindCallerCategory()
        {
            // With no associations registered, the costly stack walk is skipped.
            lock (_LockMe)
                if (_CategoryAssociations.Count == 0)
                    return string.Empty;

            // Skipping two frames drops this method and Write. Frames of the public Trace methods
            // are then skipped by the type check below.
            foreach (var frame in new StackTrace(2, false).GetFrames() ?? new StackFrame[0])
            {
                var method = frame.GetMethod();
                var type = method == null ? null : method.DeclaringType;
                // ExceptionHandler frames are skipped too, so the category comes from whoever
                // called into the exception handler.
                if (type == null || type == typeof(ELROVANDiagnostics) || type == typeof(ExceptionHandler))
                    continue;

                // The search climbs from a nested type to its enclosing types, so Outer.Inner uses
                // Outer's category when Inner has none.
                lock (_LockMe)
                    for (var t = type; t != null; t = t.DeclaringType)
                    {
                        string category;
                        if (_CategoryAssociations.TryGetValue(t.IsGenericType ? t.GetGenericTypeDefinition() : t, out category))
                            return category;
                    }

                // Only the first qualifying frame is consulted. If its type chain has no
                // association, deeper callers are not searched.
                return string.Empty;
            }

            return string.Empty;
        }

        private static void AddLoggerInternal(string name, TraceLogger logger)
        {
            TraceLogger previous;
            lock (_LockMe)
            {
                _Loggers.TryGetValue(name, out previous);
                // Replacing under the lock and disposing afterwards keeps Dispose outside the
                // lock. Re-adding the same instance does not dispose it.
                _Loggers[name] = logger;
            }

            if (previous != null && !ReferenceEquals(previous, logger))
                DisposeQuietly(previous);
        }

        private static void DisposeQuietly(TraceLogger logger)
        {
            try
            {
                logger.Dispose();
            }
            catch
            {
            }
        }
    }
}
