/*
 * Native declarations and layouts for reading and placing desktop icons, which live in a list view
 * window owned by another process. A pointer passed in a list view message is read inside the
 * window's own process. That is why the declarations include VirtualAllocEx,
 * Write/ReadProcessMemory and VirtualFreeEx, for placing a DESKTOPICONINFO block there.
 * FindWindow, FindWindowEx and GetWindowThreadProcessId locate the window and its process, and
 * OpenProcess and CloseHandle bracket the memory access.
 */
namespace ELROVAN.OperatingSystem.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// user32/kernel32 declarations for reading and moving the desktop icons (a list view in the explorer process).
    /// </summary>
    internal static class Win32
    {
        /// <summary>
        /// With SetLastError, a failure code can be read afterwards through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        /// <summary>
        /// SendMessage waits until the target window has processed the message, so the shared block
        /// can be read right after it returns.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

        /// <summary>
        /// The block is allocated in the other process; the returned address is only meaningful
        /// there.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr VirtualAllocEx(IntPtr hProcess, IntPtr lpAddress, int dwSize, uint flAllocationType, uint flProtect);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool VirtualFreeEx(IntPtr hProcess, IntPtr lpAddress, int dwSize, uint dwFreeType);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool WriteProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, int nSize, out int lpNumberOfBytesWritten);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, IntPtr lpBuffer, int nSize, out int lpNumberOfBytesRead);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);
    }

    /// <summary>
    /// List view messages and flags.
    /// </summary>
    internal static class LvmInterop
    {
        /// <summary>
        /// Base of the list view messages: LVM_GETITEMCOUNT = 0x1000 + 4 = 0x1004 and
        /// LVM_SETITEMPOSITION32 = 0x1000 + 49 = 0x1031.
        /// </summary>
        internal const uint LVM_FIRST = 0x1000;
        internal const uint LVM_GETITEMCOUNT = LVM_FIRST + 4;
        internal const uint LVM_SETITEMPOSITION32 = LVM_FIRST + 49;
        /// <summary>
        /// Bit for LVITEM.mask that asks for the item text.
        /// </summary>
        internal const uint LVIF_TEXT = 0x0001;
    }

    /// <summary>
    /// Sequential layout keeps x then y, matching the native point that LVM_SETITEMPOSITION32
    /// expects.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct POINT
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// Field order and sizes must match the native item structure; the IntPtr fields take 4 or 8
    /// bytes depending on the running process, so the struct size changes with it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LVITEM
    {
        public int mask;
        public int iItem;
        public int iSubItem;
        public int state;
        public int stateMask;
        /// <summary>
        /// Must hold an address inside the process that owns the list view, such as the
        /// szTextBuffer part of the copied block, with its size in cchTextMax.
        /// </summary>
        public IntPtr pszText;
        public int cchTextMax;
        public int iImage;
        public IntPtr lParam;
        public int iIndent;
        public int iGroupId;
        public int cColumns;
        public IntPtr puColumns;
    }

    /// <summary>
    /// The block written to the explorer process: position, item request and text buffer, one after the other.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DESKTOPICONINFO
    {
        public POINT point;
        public LVITEM lvitem;
        /// <summary>
        /// Marshals as 255 bytes stored inline, so point, item and text sit in one contiguous block
        /// that a single allocation and copy can cover.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] szTextBuffer;
    }
}
