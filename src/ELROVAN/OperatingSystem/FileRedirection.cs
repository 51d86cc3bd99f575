using System;
using System.Runtime.InteropServices;
using GalvoMex;

namespace ELROVAN.OperatingSystem
{
    /// <summary>
    ///     Provides methods to disable file system redirection.
    ///     Redirection must be enabled/disabled/restored in the same thread  as the actions that are to be performed without file system redirection happen.
    ///     Redirection is disabled per thread (used for impersonation).
    /// </summary>
    /// <example>
    ///     using(var redirection = new FileRedirection())
    ///     {
    ///         //file operations executed here do not execute with file redirection
    ///     }
    /// </example>
    /// <seealso cref="http://msdn.microsoft.com/en-us/library/windows/desktop/aa384185(v=vs.85).aspx" />
    public class FileRedirection : IDisposable
    {
        private readonly bool _available;
        private IntPtr _oldValue = IntPtr.Zero;

        public FileRedirection()
        {
            _available = Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;
        }

        /// <summary>
        ///     Is file redirection from 64bit to 32bit applications available on this operating system?
        /// </summary>
        public bool Available
        {
            get { return _available; }
        }

        /// <summary>
        ///     Is redirection currently disabled for this thread?
        /// </summary>
        public bool RedirectionDisabled { get; private set; }

        /// <summary>
        ///     Disables file system redirection.
        /// </summary>
        /// <returns><c>true</c> if the operation succeeded; <c>false</c> otherwise</returns>
        public bool Disable()
        {
            var success = false;
            try
            {
                if (Available && !RedirectionDisabled)
                {
                    success = Wow64DisableWow64FsRedirection(ref _oldValue);
                    if (success)
                        RedirectionDisabled = true;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return success;
        }

        /// <summary>
        ///     Resets the value back to the default so that redirection occurs again.
        /// </summary>
        /// <returns><c>true</c> if the operation succeeded; <c>false</c> otherwise.</returns>
        public bool Revert()
        {
            var success = false;
            try
            {
                if (Available && RedirectionDisabled)
                {
                    success = Wow64RevertWow64FsRedirection(_oldValue);
                    if (success)
                        RedirectionDisabled = false;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return success;
        }

        public void Dispose()
        {
            Revert();
        }

        /// <summary>
        ///     Disables wow64 file system redirection for the current thread
        /// </summary>
        /// <see cref="http://msdn.microsoft.com/en-us/library/windows/desktop/aa365743(v=vs.85).aspx" />
        /// <returns>
        ///     <c>true</c> if successful; <c>false</c> otherwise
        /// </returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);
    }
}
