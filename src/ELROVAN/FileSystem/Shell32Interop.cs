/*
 * Declares the shell32 SHChangeNotify entry point, which tells the Windows shell that files or
 * folders have changed.
 */
namespace ELROVAN.FileSystem
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// shell32 declarations.
    /// </summary>
    internal static class Shell32Interop
    {
        [DllImport("shell32.dll")]
        internal static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);
    }
}
