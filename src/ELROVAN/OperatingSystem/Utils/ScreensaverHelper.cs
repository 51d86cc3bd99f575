/*
 * Wraps user32 calls that start the screensaver at once and that read or change its enabled state,
 * timeout and password-on-resume setting. Each change passes its value through
 * SystemParametersInfo, and the newer setters both persist it to the user profile and broadcast
 * the change. Failures are not thrown: SetScreenSaverActive returns false and, like the timeout
 * and secure setters, writes the Win32 last error to a trace warning.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using GalvoMex;

// the off/on switch fails if the user doesn't have permission (GPO or file permission)

namespace ELROVAN.OperatingSystem.Utils
{
    public static class ScreensaverHelper
    {
        private const int SC_SCREENSAVE = 0xF140; // WM_SYSCOMMAND Start screensaver
        private const int WM_SYSCOMMAND = 0x112;

        private const int SPIF_SENDWININICHANGE = 0x2;
        private const int SPIF_UPDATEINIFILE = 0x1;

        private const int SPI_GETSCREENSAVEACTIVE = 0x10;
        private const int SPI_SETSCREENSAVEACTIVE = 0x11;
        private const int SPI_GETSCREENSAVETIMEOUT = 0x0E;
        private const int SPI_SETSCREENSAVETIMEOUT = 0x0F;
        private const int SPI_GETSCREENSAVERRUNNING = 0x72;
        private const int SPI_GETSCREENSAVESECURE = 0x76;
        private const int SPI_SETSCREENSAVESECURE = 0x77;
        /// <summary>
        /// Persists the change to the user profile and broadcasts WM_SETTINGCHANGE so running
        /// programs see the new value.
        /// </summary>
        private const int SAVE_OPTIONS = (SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);

        [DllImport("user32", EntryPoint = "GetDesktopWindow")]
        private static extern IntPtr GetDesktopWindow();


        [DllImport("user32", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 msg, IntPtr wParam, IntPtr lParam);


        /// <summary>
        /// The two overloads differ only in the pvParam type: the bool one receives a query result,
        /// while the int one is a placeholder when the value travels in uiParam. SetLastError lets
        /// the failure paths read the error code.
        /// </summary>
        [DllImport("user32", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SystemParametersInfo(int uiAction, int uiParam,
            ref bool lpvParam, int uiflags);

        [DllImport("user32", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SystemParametersInfo(int uiAction, int uiParam,
            ref int lpvParam, int uiflags);

        /// <summary>
        /// Sends SC_SCREENSAVE to the desktop window and waits for it to be handled; the returned
        /// value is ignored.
        /// </summary>
        public static void Activate()
        {
            // call screensaver immediately
            IntPtr elrovan = SendMessage(GetDesktopWindow(), WM_SYSCOMMAND, (IntPtr) SC_SCREENSAVE,
                IntPtr.Zero);
        }

        [Obsolete("Use SetScreenSaverActive instead")]
        public static void EnableScreenSave(bool enable)
        {
            int dummy = 0;
            // Passes only SPIF_UPDATEINIFILE, so the value is saved but no change notification is
            // broadcast.
            SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, enable ? 1 : 0, ref dummy, SPIF_UPDATEINIFILE);
        }

        public static bool IsScreenSaveEnabled
        {
            get
            {
                bool active = false;
                // uiParam is unused for this query; Windows writes the state into active, and the
                // call's own return value is not checked.
                SystemParametersInfo(SPI_GETSCREENSAVEACTIVE, 0, ref active, 0);
                return active;
            }
        }

        /// <summary>
        /// Activate or deactivate the screensaver on the system
        /// </summary>
        /// <param name="active">Whether or not the screensaver should be active</param>
        public static bool SetScreenSaverActive(bool active)
        {
            int dummy = 0;
            bool result =
                SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, active ? 1 : 0, ref dummy, SAVE_OPTIONS);

            if (!result)
            {
                int lastError = Marshal.GetLastWin32Error();
                ELROVANDiagnostics.TraceWarning(
                    "An error occurred in SetScreenSaverActive. Check whether current user has sufficient rights. SPI_SETSCREENSAVEACTIVE failed with last error {0}",
                    lastError);
            }

            return result;
        }

        /// <summary>
        /// Write-only; value is the idle time in seconds before the screensaver starts, passed
        /// through uiParam. A failure is only traced, so callers cannot detect it.
        /// </summary>
        public static int ScreenSaverTimeout
        {
            set
            {
                int dummy = 0;

                bool success = SystemParametersInfo(SPI_SETSCREENSAVETIMEOUT, value, ref dummy, SAVE_OPTIONS);

                if (!success)
                {
                    int lastError = Marshal.GetLastWin32Error();
                    ELROVANDiagnostics.TraceWarning(
                        "SPI_SETSCREENSAVETIMEOUT failed with last error {0}", lastError);
                }
            }
        }

        /// <summary>
        /// Write-only; true (uiParam 1) makes resuming from the screensaver require the password,
        /// false clears that requirement.
        /// </summary>
        public static bool IsScreenSaverSecure
        {
            set
            {
                int dummy = 0;

                bool success = SystemParametersInfo(SPI_SETSCREENSAVESECURE, value ? 1 : 0, ref dummy, SAVE_OPTIONS);

                if (!success)
                {
                    int lastError = Marshal.GetLastWin32Error();
                    ELROVANDiagnostics.TraceWarning(
                        "SPI_SETSCREENSAVESECURE failed with last error {0}", lastError);
                }
            }

        }
    }
}
