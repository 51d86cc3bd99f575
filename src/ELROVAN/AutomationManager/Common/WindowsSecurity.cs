/*
 * Elevation helpers: HasAdministratorRole checks the current Windows identity,
 * AddUACShieldToButton shows the shield icon on a button only for non-administrators, and
 * RunApplicationElevated starts the running executable again with its own arguments re-quoted by
 * QuoteArgument, in the current directory, optionally waiting for its exit code. Errors go to
 * ExceptionHandler and turn into false.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using GalvoMex;

namespace ELROVAN.AutomationManager.Common
{
  public static class WindowsSecurity
  {
    [DllImport("user32", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, SetLastError = true)]
    static extern int SendMessageW(IntPtr hWnd, uint Msg, UInt32 wParam, UInt32 lParam);

    private const int BCM_FIRST = 0x1600;
    private const int BCM_SETSHIELD = (BCM_FIRST + 0x000C);

    public static bool HasAdministratorRole()
    {
      // Stays false when the identity is null or any check throws.
      bool adminRole = false;
      try
      {
        using (var identity = WindowsIdentity.GetCurrent())
        if (identity != null)
        { 
          adminRole = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }
      }
      catch (Exception e)
      {
        ExceptionHandler.HandleException(e);
      }

      return adminRole;
    }

    public static void AddUACShieldToButton(ref Button pButton)
    {
      bool isAdmin = WindowsSecurity.HasAdministratorRole();
      if (!isAdmin)
      { 
        // Buttons draw the BCM_SETSHIELD icon only with the system flat style; the nonzero lParam
        // turns the shield on.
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
      bool returnValue = false;
      exitCode = default(int);
      try
      {
        // Element 0 is the program path; the rest must be re-quoted because GetCommandLineArgs has
        // already removed the original quoting.
        var app = Environment.GetCommandLineArgs()[0];

        var cmdArgs = Environment.GetCommandLineArgs();
        var quotedArgs = new string[cmdArgs.Length - 1];
        for (int i = 1; i < cmdArgs.Length; i++)
        {
          quotedArgs[i - 1] = QuoteArgument(cmdArgs[i]);
        }
        var args = String.Join(" ", quotedArgs);
        var dir = Environment.CurrentDirectory;

        returnValue = (bool)FileOperations.Execute(
          app,
          args,
          dir,
          System.Diagnostics.ProcessWindowStyle.Normal,
          false,
          waitForExit,
          out exitCode,true);
      }
      catch (Exception e)
      {
        ExceptionHandler.HandleException(e);
      }

      return returnValue;
    }

    private static string QuoteArgument(string arg)
    {
      // Arguments without whitespace or quotes pass unchanged; an empty one becomes "" so it is
      // not lost.
      if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
      {
        return arg;
      }
      var sb = new System.Text.StringBuilder("\"");
      int backslashes = 0;
      foreach (char c in arg)
      {
        if (c == '\\')
        {
          backslashes++;
          continue;
        }
        if (c == '"')
        {
          // Backslashes before a quote are doubled and one more escapes the quote, e.g. a\"b
          // becomes "a\\\"b"; other backslashes are kept as they are.
          sb.Append('\\', backslashes * 2 + 1);
        }
        else
        {
          sb.Append('\\', backslashes);
        }
        sb.Append(c);
        backslashes = 0;
      }
      // Trailing backslashes are doubled so they do not escape the closing quote, e.g. a b\
      // becomes "a b\\".
      sb.Append('\\', backslashes * 2);
      sb.Append('"');
      return sb.ToString();
    }
  }
}
