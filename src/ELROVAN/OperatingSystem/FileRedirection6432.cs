using System;
using GalvoMex;

namespace ELROVAN.OperatingSystem
{
    using System;
    using System.Data.SqlTypes;

    /// <summary>
    ///     Provides methods to disable file system redirect.
    ///     <para>
    ///         Redirection must be enabled/disabled/restored in the same thread  as the actions that are to be performed
    ///         without file system redirection happen.
    ///     </para>
    ///     <para>Redirection is disabled per thread (used for impersonation).</para>
    /// </summary>
    public static class FileRedirection6432
    {
        /// <summary>
        ///     Redirects from program files to program files (x86)
        /// </summary>
        /// <param name="fileSystemPath"></param>
        /// <returns>The redirected path as a string</returns>
        [Obsolete(
            "Use FileSystemRedirection.MapToWow64 (with includeProgramFiles set to true) instead and check for file existence afterwards yourself if necessary"
            )]
        public static string Redirect(string fileSystemPath)
        {
            var result = Environment.ExpandEnvironmentVariables(fileSystemPath);
            if (!Environment.Is64BitProcess)
                return result;

            string redirect = FileSystemRedirection.MapToWow64(fileSystemPath, true);
            //ignore case
            if (result.Equals(redirect, StringComparison.InvariantCultureIgnoreCase) ||
                !FileOperations.FileExists(redirect))
                return result;

            return redirect;
        }
    }
}
