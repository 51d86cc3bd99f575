namespace ELROVAN.OperatingSystem.Utils
{
    using System;
    using System.Security.Principal;
    using ELROVAN.AutomationManager.SystemInterop;
    using GalvoMex;

    /// <summary>
    /// A security identifier in its string form (S-1-5-21-...).
    /// </summary>
    public class SIDInfo
    {
        public SIDInfo(string sid)
        {
            SID = sid;
        }

        public string SID { get; private set; }
    }

    /// <summary>
    /// Identity facts of this machine and its current user. Returns null/false where they cannot be read (e.g. not Windows).
    /// </summary>
    public static class MachineInfoHelper
    {
        /// <summary>
        /// Gets the SID of the user running this process.
        /// </summary>
        public static SIDInfo GetUserSID()
        {
            try
            {
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    return identity.User == null ? null : new SIDInfo(identity.User.Value);
                }
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceWarning("Cannot read the SID of the current user: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Gets the SID of this machine (the prefix of the SIDs of its local accounts).
        /// </summary>
        public static SIDInfo GetMachineSID()
        {
            try
            {
                var sid = (SecurityIdentifier)new NTAccount(Environment.MachineName).Translate(typeof(SecurityIdentifier));
                return new SIDInfo(sid.Value);
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceWarning("Cannot read the SID of this machine: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Gets whether this machine is a domain controller.
        /// </summary>
        public static bool IsDomainController()
        {
            return Win32Interop.GetProductType() == Win32Interop.ProductType.VER_NT_DOMAIN_CONTROLLER;
        }
    }
}
