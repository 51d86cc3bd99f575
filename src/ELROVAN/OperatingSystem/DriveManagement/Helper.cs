/*
 * Normalizes a drive or port name to a drive letter, optionally with a colon, returning null after
 * passing any exception to the shared handler.
 */
using System;
using System.Linq;

namespace ELROVAN.OperatingSystem.DriveManagement
{
    /// <summary>
    /// Static helper class for drive operation managment.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Gets a valid drive signature
        /// </summary>
        /// <param name="driveOrPortName"></param>
        /// <returns></returns>
        public static string MakeValidDriveLetter(this string driveOrPortName, bool includeColon = true)
        {
            // Returned as an empty string, with no colon added, for null or whitespace input.
            string driveLetter = String.Empty;
            try
            {
                if (!String.IsNullOrWhiteSpace(driveOrPortName))
                {
                    driveLetter = driveOrPortName.Trim().TrimEnd(':');
                    // Only single-character names are checked. Longer names such as "COM1" pass
                    // through with only trimming. For example, " d: " becomes "d", then "d:".
                    if (driveLetter.Length == 1)
                    {
                        if (!driveLetter.All(char.IsLetter))
                        {
                            // Caught below, so a single non-letter such as "1" yields null instead
                            // of propagating.
                            throw new ArgumentException(String.Format("{0} is invalid drive name", driveLetter));
                        }
                    }

                    if (includeColon)
                    {
                        driveLetter += ":";
                    }
                }
            }
            catch (Exception e)
            {
                driveLetter = null;
                Core.ExceptionHandler.HandleException(e);
            }
            return driveLetter;
        }
    }


}
