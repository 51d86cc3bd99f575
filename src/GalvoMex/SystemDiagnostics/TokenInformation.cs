/*
 * Reads the current Windows user's logon session SID as a string. It takes the current identity's
 * token and calls GetTokenInformation once with no buffer to learn the needed size. It then
 * allocates that much unmanaged memory, fetches the token groups, and converts the SID of the
 * first group carrying the logon-ID attribute bits to text. Failures return an empty string, and
 * exceptions are traced rather than thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace GalvoMex.SystemDiagnostics
{
    internal static class TokenInformation
    {
        static TokenInformation()
        {
            ELROVANDiagnostics.AddCategoryAssociation(typeof(TokenInformation), "Core");
        }

        public static string GetLogonSessionId()
        {
            // Class 2 is TokenGroups, which matches the TOKEN_GROUPS layout read below.
            const int tokenGroupsClass = 2;
            var tokenLength = 0;
            var logonSessionString = string.Empty;
            WindowsIdentity identity = null;
            try
            {                
                ELROVANDiagnostics.TraceDebug("TokeninformationHelper");

                identity = WindowsIdentity.GetCurrent();
                var tokenHandle = identity.Token;

                // This sizing call is expected to fail; only the required length written to
                // tokenLength is used.
                Win32Native.GetTokenInformation(tokenHandle, tokenGroupsClass,
                                                IntPtr.Zero, tokenLength, out tokenLength);

                var pLogonSessionId = Marshal.AllocHGlobal(tokenLength);                                        // Allocate memory for struct

                var retVal = Win32Native.GetTokenInformation(tokenHandle, tokenGroupsClass,
                                                     pLogonSessionId, tokenLength, out tokenLength);

                if (retVal == false)
                {
                    ELROVANDiagnostics.TraceDebug("Can not retrieve Logon Session ID");

                    Marshal.FreeHGlobal(pLogonSessionId);
                    ELROVANDiagnostics.TraceDebug("TokeninformationHelper complete");

                    return string.Empty;
                }

                ELROVANDiagnostics.TraceDebug("Token groups retrieved");
            
                // Only GroupCount is used from this struct; its array marshals just one element,
                // so entries are read by offset below.
                var groups = (Win32Native.TOKEN_GROUPS)Marshal.PtrToStructure(pLogonSessionId, typeof(Win32Native.TOKEN_GROUPS));           

                var sidAndAttrSize = Marshal.SizeOf(new Win32Native.SID_AND_ATTRIBUTES());                      // Get Logon Session ID

                var n = 0;
                while (n < groups.GroupCount)
                {
                    // Entries start IntPtr.Size bytes in because GroupCount is padded to pointer
                    // alignment; on 64-bit with 16-byte entries, entry 2 sits at 8 + 2 * 16 = 40.
                    var sidAndAttr = (Win32Native.SID_AND_ATTRIBUTES)Marshal.PtrToStructure(new IntPtr(pLogonSessionId.ToInt64() + n * sidAndAttrSize + IntPtr.Size),
                                                                        typeof(Win32Native.SID_AND_ATTRIBUTES));

                    const uint seGroupLogonId = 0xC0000000;
                    // Both bits of the mask must be set; groups missing either are skipped.
                    if ((sidAndAttr.Attributes & seGroupLogonId) != seGroupLogonId)
                    {
                        n += 1;
                        continue;
                    }

                    IntPtr pstr;
                    Win32Native.ConvertSidToStringSid(sidAndAttr.Sid, out pstr);
                
                    try
                    {
                        // The finally still frees the string buffer when break leaves the loop on
                        // the first match.
                        logonSessionString = Marshal.PtrToStringAuto(pstr);
                        break;
                    }
                    finally
                    {
                        Win32Native.LocalFree(pstr);
                    }
                }

                Marshal.FreeHGlobal(pLogonSessionId);

                ELROVANDiagnostics.TraceDebug("TokeninformationHelper complete");
            }
            catch (Exception e)
            {
                ELROVANDiagnostics.TraceWarning("TokenInformation.GetLogonSessionId Logon Session ID: {0}", e.Message);
            }
            finally
            {
                if (identity != null)
                {
                    // The token handle belongs to identity, so it is used only before this
                    // disposal.
                    identity.Dispose();
                }
            }

            return logonSessionString;
        }

        private static class Win32Native
        {
            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool GetTokenInformation(IntPtr tokenHandle, int tokenInformationClass, 
                                                    IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

            [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern bool ConvertSidToStringSid(IntPtr pSID, out IntPtr ptrSid);

            [DllImport("kernel32.dll")]
		    public static extern IntPtr LocalFree(IntPtr hMem);

            /// <summary>
            /// The single-element array lets the header marshal without knowing the group count.
            /// </summary>
            public struct TOKEN_GROUPS
            {
                public int GroupCount;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
                public SID_AND_ATTRIBUTES[] Groups;
            };

            public struct SID_AND_ATTRIBUTES
            {
                public IntPtr Sid;
                public uint Attributes;
            };
        }
    }
}
