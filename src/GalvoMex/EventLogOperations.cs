using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace GalvoMex
{
    /// <summary>
    ///     Utilities for event log operations
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class EventLogOperations
    {
        private static string _DefaultSource;

        /// <summary>
        ///     Gets or sets the source for default event writer.
        /// </summary>
        public static string DefaultSource
        {
            get
            {
                if (string.IsNullOrEmpty(_DefaultSource))
                {
                    using (var _CurrentProcess = Process.GetCurrentProcess())
                    {
                        _DefaultSource = _CurrentProcess.ProcessName;
                    }
                }

                return _DefaultSource;
            }
            set { _DefaultSource = value; }
        }

        /// <summary>
        ///     Write a message to event log.
        /// </summary>
        /// <param name="message">Message to be written</param>
        /// <param name="eventType">Type of the event</param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="message" /> is <see langword="null" />.
        /// </exception>
        public static void Write(string message, EventLogEntryType eventType)
        {
            Write(message, DefaultSource, eventType);
        }

        /// <summary>
        ///     Write a message to event log.
        /// </summary>
        /// <param name="message">Message to be written</param>
        /// <param name="source">Source of the event</param>
        /// <param name="eventType">Type of the event</param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="message" /> is <see langword="null" />.
        /// </exception>
        public static void Write(string message, string source, EventLogEntryType eventType)
        {
            try
            {
                if (!EventLog.SourceExists(source))
                {
                    EventLog.CreateEventSource(source, "Application");
                }

                EventLog.WriteEntry(source, message, eventType);
            }
            catch
            {
                // Ignore
            }
        }
    }
}
