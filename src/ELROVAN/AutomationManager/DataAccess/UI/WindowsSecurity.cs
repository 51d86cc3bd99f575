using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using GalvoMex;

namespace ELROVAN.AutomationManager.DataAccess.UI
{
    public static class WindowsSecurity
    {
        /*
         * Add the UAC Shield to a Button
         * _______________________________________________
         */

        // - This won't add the shield to a Button if the
        // - user is already Administrator.

        private const int BCM_FIRST = 0x1600; //Normal button
        private const int BCM_SETSHIELD = (BCM_FIRST + 0x000C); //Elevated button

        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int SendMessageW(IntPtr hWnd, uint Msg, uint wParam, uint lParam);

        /// <summary>
        /// Returns True if logged in user has Administrator privileges
        /// </summary>
        public static bool HasAdministratorRole()
        {
            var result = false;

            try
            {
                using (var identity = WindowsIdentity.GetCurrent())

                if (identity != null)
                {
                    var principal = new WindowsPrincipal(identity);

                    result = principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// If not Administrator, then add the shield icon to the button
        /// </summary>
        public static void AddUACShieldToButton(ref Button pButton)
        {
            var isAdministrator = HasAdministratorRole();

            // If not Administrator, then add the elevated
            // Button Shield using the API ...
            //
            if (isAdministrator == false)
            {
                // The Administrator Shield doesn't
                // show if the Flat Style is used, so
                // change the Flat Style to System.
                //
                pButton.FlatStyle = FlatStyle.System;

                SendMessageW(pButton.Handle, BCM_SETSHIELD, 0, 0xFFFFFFFF);
            }
        }

        public static bool RunApplicationElevated()
        {
            int exitCode;
            return RunApplicationElevated(false, out exitCode);
        }

        public static bool RunApplicationElevated(out int exitCode)
        {
            return RunApplicationElevated(true, out exitCode);
        }

        private static bool RunApplicationElevated(bool waitForExit, out int exitCode)
        {
            var result = false;
            exitCode = 0;

            try
            {
                // Fill In Application Full Path ...
                string programName = Environment.GetCommandLineArgs()[0];

                // Fill In Command Line Arguments ...
                string arguments = string.Join(" ",
                    Environment.GetCommandLineArgs().Skip(1).Select(a => QuoteArgument(a)).ToArray());

                // Fill In Current Directory ...
                string currentDirectory = Environment.CurrentDirectory;

                result = FileOperations.Execute(programName, arguments, currentDirectory, ProcessWindowStyle.Normal,
                    false, waitForExit, out exitCode, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        private static string QuoteArgument(string argument)
        {
            if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                return argument;

            var quoted = "\"";
            var backslashes = 0;
            foreach (var c in argument)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                    quoted += new string('\\', backslashes * 2 + 1) + c;
                else
                    quoted += new string('\\', backslashes) + c;
                backslashes = 0;
            }
            return quoted + new string('\\', backslashes * 2) + "\"";
        }
    }
}
