/*
 * Reads facts about the session this process runs in through the Terminal Services API: protocol,
 * station name, client name, domain and user, client IPv4 address and whether the session counts
 * as connected. Each method asks the local server about the current session, reads the buffer the
 * API allocates, and releases it with WTSFreeMemory in a finally block. No state is shared between
 * calls. Exceptions are swallowed, and each method returns its own fallback instead: -1, an empty
 * string, a Resources text, null or false.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using ELROVAN.AutomationManager;
namespace ELROVAN.AutomationManager.SystemInterop
{
    internal static class Wtsapi32
    {
        /// <summary>
        /// Members take the numbers 0, 1, 2… in order, and that number is what gets sent as the
        /// native info class, so reordering or inserting members changes what is queried.
        /// </summary>
        public enum WTSInfoClass
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType
        }

        /// <summary>
        /// Numbered 0 upward; GetWTSConnectionState maps the state number it reads onto these
        /// members.
        /// </summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectquery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        /// <summary>
        /// SizeConst fixes Address at 20 inline bytes, so PtrToStructure copies exactly that many
        /// after the family field.
        /// </summary>
        public struct WTS_CLIENT_ADDRESS
        {
            public int AddressFamily;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] Address;
        }

        /// <summary>
        /// Passed with IntPtr.Zero as server handle, which names the local server, so every query
        /// is about the calling process's own session.
        /// </summary>
        private const int WTS_CURRENT_SESSION = -1;

        [DllImport("Wtsapi32.dll")]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTSInfoClass wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);
        [DllImport("Wtsapi32.dll")]
        private static extern bool WTSQuerySessionInformationA(IntPtr hServer, int sessionId, WTSInfoClass wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);
        [DllImport("Wtsapi32.dll")]
        private static extern bool WTSQuerySessionInformationW(IntPtr hServer, int sessionId, WTSInfoClass wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);
        [DllImport("kernel32.dll")]
        private static extern int WTSGetActiveConsoleSessionId();
        [DllImport("Wtsapi32.dll", ExactSpelling = true)]
        private static extern void WTSFreeMemory(IntPtr memory);

        /// <summary>
        /// Returns the first 32-bit integer of the protocol-type buffer, or -1 when the query fails
        /// or throws.
        /// </summary>
        internal static int GetWTSProtocol()
        {
            var protocol = -1;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                uint strLen;
                if (WTSQuerySessionInformationW(IntPtr.Zero, WTS_CURRENT_SESSION, WTSInfoClass.WTSClientProtocolType, out buffer, out strLen))
                {
                    protocol = Marshal.ReadInt32(buffer);
                }
            }
            catch
            {

            }
            finally
            {
                WTSFreeMemory(buffer);
            }
            return protocol;

        }

        /// <summary>
        /// Falls back to Resources.stringUnknown when the query returns false and to
        /// Resources.stringNoriginID when it throws; a name without '#' comes back whole.
        /// </summary>
        internal static string GetWinStationName()
        {
            var wstation = "";
            IntPtr buffer = IntPtr.Zero;
            try
            {
                uint strLen;
                if (WTSQuerySessionInformationW(IntPtr.Zero, WTS_CURRENT_SESSION, WTSInfoClass.WTSWinStationName, out buffer, out strLen))
                {

                    wstation = Marshal.PtrToStringAuto(buffer);
                    //returns as RDP-Tcp#0 and we need only the RDP-Tcp
                    wstation = wstation.Split('#')[0];
                }
                else
                    wstation = Resources.stringUnknown;
            }
            catch
            {
                wstation = Resources.stringNoriginID;
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
            return wstation;
        }

        internal static string GetClientName()
        {
            var client = "";
            IntPtr buffer = IntPtr.Zero;
            try
            {
                uint strLen;
                if (WTSQuerySessionInformationW(IntPtr.Zero, WTS_CURRENT_SESSION, WTSInfoClass.WTSClientName, out buffer, out strLen))
                {
                    client = Marshal.PtrToStringAuto(buffer);
                }
            }
            catch
            {

            }
            finally
            {
                WTSFreeMemory(buffer);
            }
            return client;
        }

        internal static string GetLastConsoleUserName()
        {
            var dom = "";
            IntPtr buffer = IntPtr.Zero;
            try
            {
                uint strLen;
                if (WTSQuerySessionInformationW(IntPtr.Zero, WTS_CURRENT_SESSION, WTSInfoClass.WTSDomainName, out buffer, out strLen))
                {
                    dom = Marshal.PtrToStringAuto(buffer);
                    // The first buffer is freed here and the variable is zeroed, so that the
                    // finally block releases only the second query's buffer.
                    WTSFreeMemory(buffer);
                    buffer = IntPtr.Zero;
                }
                if (WTSQuerySessionInformationW(IntPtr.Zero, WTS_CURRENT_SESSION, WTSInfoClass.WTSUserName, out buffer, out strLen))
                {
                    dom += "\\" + Marshal.PtrToStringAuto(buffer);
                }
            }
            catch
            {

            }
            finally
            {
                WTSFreeMemory(buffer);
            }
            return dom;
        }
        /// <summary>
        /// Returns null for a failed query, a non-IPv4 family or any exception.
        /// </summary>
        internal static IPAddress GetClientAddress()
        {
            var buffer = IntPtr.Zero;
            try
            {
                uint strLen;
                if (WTSQuerySessionInformationW(IntPtr.Zero, WTS_CURRENT_SESSION, WTSInfoClass.WTSClientAddress, out buffer, out strLen))
                {
                    WTS_CLIENT_ADDRESS wtsca = (WTS_CLIENT_ADDRESS)Marshal.PtrToStructure(buffer, typeof(WTS_CLIENT_ADDRESS));
                    if (wtsca.AddressFamily == 2)// AF_INET
                    {
                        byte[] ip4addr = new byte[4];
                        // For family 2 (AF_INET), the four IPv4 bytes start at offset 2 of
                        // Address, so bytes 2–5 are copied.
                        Array.Copy(wtsca.Address, 2, ip4addr, 0, 4);
                        var retVal = new IPAddress(ip4addr);
                        return retVal;
                    }
                    else
                        return null;
                }
                else
                    return null;
            }
            catch
            {
                return null;
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
        }

        /// <summary>
        /// True only when the session state is read as Active, Connected, ConnectQuery or Shadow;
        /// every other state, a failed query or an exception gives false.
        /// </summary>
        internal static bool GetWTSConnectionState()
        {
            var active = false;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                uint strLen;
                if (WTSQuerySessionInformationA(IntPtr.Zero, WTS_CURRENT_SESSION, WTSInfoClass.WTSConnectState, out buffer, out strLen))
                {

                    var ckState = Marshal.PtrToStringAuto(buffer);
                    if (string.IsNullOrEmpty(ckState))
                        active = true;
                    else
                    {
                        // The first character's code is taken as the state number. For example, a
                        // code of 4 gives WTSDisconnected, which no case matches, so active stays
                        // false. A value of 0 ends the string at once and takes the empty-string
                        // branch above, giving true.
                        var connState = (WTS_CONNECTSTATE_CLASS)ckState[0];
                        switch (connState)
                        {
                            case WTS_CONNECTSTATE_CLASS.WTSActive:
                                active = true;
                                break;
                            case WTS_CONNECTSTATE_CLASS.WTSConnected:
                                active = true;
                                break;
                            case WTS_CONNECTSTATE_CLASS.WTSConnectquery:
                                active = true;
                                break;
                            case WTS_CONNECTSTATE_CLASS.WTSShadow:
                                active = true;
                                break;
                        }
                    }
                }
                else
                    active = false;
            }
            catch
            {
                active = false;
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
            return active;
        }



    }
}
