using System.Diagnostics;

namespace GalvoMex
{
    public static partial class ProcessOperations
    {
        private static int? _CurrentSessionId;

        /// <summary>
        /// Gets the session ID for the current process.
        /// </summary>
        /// <returns></returns>
        private static int GetCurrentSessionId()
        {
            if (!_CurrentSessionId.TryGetValue(out int value))
            {
                using (var thisProcess = Process.GetCurrentProcess())
                {
                    value = thisProcess.SessionId;
                }

                _CurrentSessionId = value;
            }

            return value;
        }

        /// <summary>
        /// Gets all processes running in the current session.
        /// </summary>
        /// <returns></returns>
        public static Process[] GetProcessesInCurrentSession()
        {
            var sessionId = GetCurrentSessionId();

            return GetProcessesInSession(sessionId);
        }

        /// <summary>
        /// Gets all processes with the specified name running in the current session.
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public static Process[] GetProcessesByNameInCurrentSession(string processName)
        {
            var sessionId = GetCurrentSessionId();

            return GetProcessesByNameInSession(processName, sessionId);
        }

        /// <summary>
        /// Gets a single process with the specified name running in the current session.
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public static Process GetProcessByNameInCurrentSession(string processName)
        {
            var sessionId = GetCurrentSessionId();

            return GetProcessByNameInSession(processName, sessionId);
        }

        /// <summary>
        /// Checks if a process with the specified name is running in the specified session.
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public static bool IsProcessRunningInSession(string processName, int sessionId)
        {
            var result = false;
            var processes = GetProcessesByNameInSession(processName, sessionId);

            for (var i = 0; i < processes.Length; i++)
            {
                using (processes[i])
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks if a process with the specified name is running in the current session.
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public static bool IsProcessRunningInCurrentSession(string processName)
        {
            var sessionId = GetCurrentSessionId();

            var result = IsProcessRunningInSession(processName, sessionId);

            return result;
        }
    }
}
