using System;

namespace GalvoMex
{
    public static class ELROVANEnvironment
    {
        /// <summary>
        ///     Expands environment vairables handling 32 bit/64 bit directories correctly.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string ExpandEnvironmentVariables(this string name)
        {
            var file = name;
        
            if (Environment.Is64BitOperatingSystem)
            {
                // Expand %programfiles% to point to x64 directory, if appropriate.
                if (!Environment.Is64BitProcess)
                {
                    file = file.ReplaceCaseInsensitive("%programfiles%", "%ProgramW6432%");
                    file = file.ReplaceCaseInsensitive("%programfiles(x86)%","%programfiles%");
                }
            }

            return Environment.ExpandEnvironmentVariables(file);
        }
        
        /// <summary>
        /// Retrieves the value of an environment variable from the current process.
        /// </summary>
        /// <param name="variable">The environment variable.</param>
        /// <param name="value">The value of environment variable.</param>
        /// <returns>if variable have any value then returns true or otherwise returns false</returns>
        public static bool TryGetEnvironmentVariable(string variable,out String value)
        {
            bool result = false;
            value = null;
            try
            {
                String str = System.Environment.GetEnvironmentVariable(variable);
                if (str != null)
                {
                    value = str;
                    result = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }
    }
}
