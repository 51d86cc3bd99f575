using System;
using System.Diagnostics;
using System.Linq;

namespace GalvoMex
{
    public static partial class ProcessOperations
    {
        /// <summary>
        /// Gets all processes running in the specified session. The caller disposes them.
        /// </summary>
        public static Process[] GetProcessesInSession(int sessionId)
        {
            return FilterBySession(Process.GetProcesses(), sessionId);
        }

        /// <summary>
        /// Gets all processes with the specified name running in the specified session. The caller disposes them.
        /// </summary>
        public static Process[] GetProcessesByNameInSession(string processName, int sessionId)
        {
            return FilterBySession(Process.GetProcessesByName(processName), sessionId);
        }

        /// <summary>
        /// Gets the first process with the specified name running in the specified session; null if there is none.
        /// </summary>
        public static Process GetProcessByNameInSession(string processName, int sessionId)
        {
            var processes = GetProcessesByNameInSession(processName, sessionId);
            for (var i = 1; i < processes.Length; i++)
                processes[i].Dispose();

            return processes.FirstOrDefault();
        }

        // Keeps the processes of the session and disposes the others (also those whose session cannot be read).
        private static Process[] FilterBySession(Process[] processes, int sessionId)
        {
            return processes.Where(process =>
            {
                bool inSession;
                try
                {
                    inSession = process.SessionId == sessionId;
                }
                catch (Exception)
                {
                    inSession = false;
                }

                if (!inSession)
                    process.Dispose();

                return inSession;
            }).ToArray();
        }
    }
}
