using System;
using System.Windows.Forms;

namespace ELROVAN.AutomationManager.DataAccess.UI
{
    /// <summary>
    /// Wraps a native window handle as an owner window
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; set; }
    }
}
