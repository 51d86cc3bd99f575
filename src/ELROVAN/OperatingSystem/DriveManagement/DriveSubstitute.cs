/*
 * Assigns a drive letter to a path through the Win32 DefineDosDevice call, as the subst command
 * does, and removes that assignment again. TryMake and TryUnMake never throw: a false native
 * return or any exception comes back as a FailedResult, and native failures are traced. Targets
 * matching the UNC or bare-drive pattern are first tried as raw NT paths behind the \??\ prefix,
 * then as ordinary paths. Equality and hashing ignore case in both LocalDevice and TargetPath.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using GalvoMex;

namespace ELROVAN.OperatingSystem.DriveManagement
{
    /// <summary>
    /// Wraps a simple drive substition handler
    /// </summary>
    public class DriveSubstitute : VirtualDrive
    {
        /// <summary>
        /// Bits are combined with OR, as TryUnMake does when it passes raw-path and remove
        /// together.
        /// </summary>
        [Flags]
        private enum DDDFlags
        {
            DDD_RAW_TARGET_PATH = 0x00000001,
            DDD_REMOVE_DEFINITION = 0x00000002,
            DDD_EXACT_MATCH_ON_REMOVE = 0x00000004,
            DDD_NO_BROADCAST_SYSTEM = 0x00000008
        }

        /// <summary>
        /// SetLastError lets the failure branches read the Win32 error code through Marshal after a
        /// false return.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "DefineDosDeviceW", SetLastError=true, CharSet = CharSet.Unicode)]
        private static extern bool DefineDosDevice(uint dwFlags, string lpDeviceName, string lpTargetPath);

        /// <summary>
        /// Creates a new instace of DriveSubstitute
        /// </summary>
        /// <param name="localDevice"></param>
        /// <param name="targetPath"></param>
        public DriveSubstitute(string localDevice, string targetPath)
            : base(localDevice, targetPath)
        {
            ConnectMethod = DeviceConnectMethod.Normal;
        }

        /// <summary>
        /// Explicit conversion to string instance
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Example: LocalDevice "X:" and TargetPath "C:\Data" give "real=X:;target=C:\Data".
            return String.Format("real={0};target={1}", LocalDevice, TargetPath);
        }

        /// <summary>
        /// Determines whether the specified object is an equal drive substitution
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Any other type, including null, is never equal.
            if (!(obj is DriveSubstitute)) return false;
            DriveSubstitute instance = (DriveSubstitute)obj;

            return (instance.LocalDevice.Equals(LocalDevice, StringComparison.InvariantCultureIgnoreCase)
                && instance.TargetPath.Equals(TargetPath, StringComparison.InvariantCultureIgnoreCase));
        }


        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Uses the same invariant case-insensitive comparer as Equals. "x:" and "X:" with the
            // same target therefore hash alike, as equal objects must.
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(LocalDevice)
                ^ StringComparer.InvariantCultureIgnoreCase.GetHashCode(TargetPath);
        }

        /// <summary>
        /// Safely makes the drive substitution
        /// </summary>
        /// <returns></returns>
        public override Result TryMake()
        {
            // Starts as failed, so only a true return from DefineDosDevice sets OK.
            Result result = Result.FailedResult;
            string ex = null;
            bool bResult = false;

            try
            {
                // DriveLetter is the upper-cased first character of LocalDevice, so "x" and "x:"
                // both become "X:".
                string realLetter = String.Format("{0}:", DriveLetter);

                // A UNC share or bare-drive target is first given as a raw NT path behind \??\. If
                // that fails, the same target is retried as a normal path with no flags.
                if (TargetPath.Like(Constants.UncPattern) || TargetPath.Like(Constants.DevicePattern))
                {
                    bResult = DefineDosDevice((uint)DDDFlags.DDD_RAW_TARGET_PATH, realLetter, String.Format(@"\??\{0}", TargetPath));
                    if (!bResult)
                    {
                        bResult = DefineDosDevice(0x0, realLetter, TargetPath);
                    }
                }
                else
                {
                    bResult = DefineDosDevice(0x0, realLetter, TargetPath);
                }

                // Marshal turns the last Win32 error into an exception carrying the reason. That
                // exception goes into the FailedResult, which lets Make report it.
                if (!bResult)
                {
                    // Build exception from HR
                    Exception e = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                    result = new FailedResult(e);
                    ex = e.ToString();
                    ELROVANDiagnostics.TraceError("Exchange drive {0} to {1} failed: {2}", LocalDevice, TargetPath, ex);
                }
                else
                {
                    ELROVANDiagnostics.TraceInfo("Exchange drive {0} to {1} succeeded", LocalDevice, TargetPath);
                    result = Result.OKResult;
                }
            }
            catch (Exception e)
            {
                // Exceptions raised while building paths or calling native code become failed
                // results instead of escaping.
                result = new FailedResult(e);
            }

            return result;
        }

        /// <summary>
        /// Safely releases the drive substitution
        /// </summary>
        /// <param name="force"></param>
        /// <returns></returns>
        public override Result TryUnMake(bool force)
        {
            Result result = Result.FailedResult;
            string ex = null;
            bool bResult = false;

            try
            {
                string realLetter = String.Format("{0}:", DriveLetter);
                // Removal mirrors TryMake: raw NT path with the remove flag first, then the plain
                // remove flag.
                if (TargetPath.Like(Constants.UncPattern) || TargetPath.Like(Constants.DevicePattern))
                {
                    bResult = DefineDosDevice((uint)DDDFlags.DDD_RAW_TARGET_PATH | (uint)DDDFlags.DDD_REMOVE_DEFINITION, realLetter, String.Format(@"\??\{0}", TargetPath.Substring(0, 2)));
                    if (!bResult)
                    {
                        bResult = DefineDosDevice((uint)DDDFlags.DDD_REMOVE_DEFINITION, realLetter, TargetPath);
                    }
                }
                else
                {
                    bResult = DefineDosDevice((uint)DDDFlags.DDD_REMOVE_DEFINITION, realLetter, TargetPath);
                }

                if (!bResult)
                {
                    Exception e = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                    // Unlike TryMake, only the exception's message text goes into the
                    // FailedResult.
                    result = new FailedResult(e.Message);
                    ex = e.ToString();
                    ELROVANDiagnostics.TraceError("Removing substitute drive {0} to {1} failed: {2}", LocalDevice, TargetPath, ex);
                }
                else
                {
                    result = Result.OKResult;
                    ELROVANDiagnostics.TraceInfo("substitute drive succesfully removed {0} to {1}", LocalDevice, TargetPath);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
            }

            return result;
        }

    }
}
