namespace ELROVAN.FileSystem
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Class to interact with the shell
    /// </summary>
    public static class ShellHelper
    {
        /// <summary>
        /// Values for the shell change events notification
        /// </summary>
        [Flags]
        public enum ShellChangeNotificationEvents : uint
        {
            /// <summary>
            /// A nonfolder item has been renamed.
            /// </summary>
            SHCNE_RENAMEITEM = 0x00000001,

            /// <summary>
            /// A nonfolder item has been created.
            /// </summary>
            SHCNE_CREATE = 0x00000002,

            /// <summary>
            /// A nonfolder item has been deleted.
            /// </summary>
            SHCNE_DELETE = 0x00000004,

            /// <summary>
            /// A folder has been created.
            /// </summary>
            SHCNE_MKDIR = 0x00000008,

            /// <summary>
            /// A folder on the local computer is being removed.
            /// </summary>
            SHCNE_RMDIR = 0x00000010,

            /// <summary>
            /// Storage media has been inserted into a drive.
            /// </summary>
            SHCNE_MEDIAINSERTED = 0x00000020,

            /// <summary>
            /// Storage media has been removed from a drive.
            /// </summary>
            SHCNE_MEDIAREMOVED = 0x00000040,

            /// <summary>
            /// A drive has been removed.
            /// </summary>
            SHCNE_DRIVEREMOVED = 0x00000080,

            /// <summary>
            /// A drive has been added.
            /// </summary>
            SHCNE_DRIVEADD = 0x00000100,

            /// <summary>
            /// A folder on the local computer is being shared.
            /// </summary>
            SHCNE_NETSHARE = 0x00000200,

            /// <summary>
            /// A folder on the local computer is no longer being shared.
            /// </summary>
            SHCNE_NETUNSHARE = 0x00000400,

            /// <summary>
            /// The attributes of an item or folder have changed.
            /// </summary>
            SHCNE_ATTRIBUTES = 0x00000800,

            /// <summary>
            /// The contents of an existing folder have changed, but the folder still exists and has not been renamed.
            /// </summary>
            SHCNE_UPDATEDIR = 0x00001000,

            /// <summary>
            /// An existing nonfolder item has changed, but the item still exists and has not been renamed.
            /// </summary>
            SHCNE_UPDATEITEM = 0x00002000,

            /// <summary>
            /// The computer has disconnected from a server.
            /// </summary>
            SHCNE_SERVERDISCONNECT = 0x00004000,

            /// <summary>
            /// An image in the system image list has changed.
            /// </summary>
            SHCNE_UPDATEIMAGE = 0x00008000,

            /// <summary>
            /// A drive has been added and the Shell should create a new window for the drive.
            /// </summary>
            SHCNE_DRIVEADDGUI = 0x00010000,

            /// <summary>
            /// The name of a folder has changed.
            /// </summary>
            SHCNE_RENAMEFOLDER = 0x00020000,

            /// <summary>
            /// The amount of free space on a drive has changed.
            /// </summary>
            SHCNE_FREESPACE = 0x00040000,

            /// <summary>
            /// The given event have occurred outside the context of a system call.
            /// </summary>
            SHCNE_EXTENDED_EVENT = 0x04000000,

            /// <summary>
            /// A file-type association has changed.
            /// </summary>
            SHCNE_ASSOCCHANGED = 0x08000000,

            /// <summary>
            /// All disk events.
            /// </summary>
            SHCNE_DISKEVENTS = 0x0002381F,

            /// <summary>
            /// All global events.
            /// </summary>
            SHCNE_GLOBALEVENTS = 0x0C0581E0,

            /// <summary>
            /// All events.
            /// </summary>
            SHCNE_ALLEVENTS = 0x7FFFFFFF,

            /// <summary>
            /// Notification from a non-Shell application. Notification items are stored and delivered when the application enters a wait state during message reception.
            /// </summary>
            SHCNE_INTERRUPT = 0x80000000,
        }

        /// <summary>
        /// Values for the shell change notification flags
        /// </summary>
        private enum ShellChangeNotificationFlags : int
        {
            SHCNF_IDLIST = 0x0000,

            SHCNF_PATHA = 0x0001,

            SHCNF_PRINTERA = 0x0002,

            SHCNF_DWORD = 0x0003,

            SHCNF_PATHW = 0x0005,

            SHCNF_PRINTERW = 0x0006,

            SHCNF_TYPE = 0x00FF,

            SHCNF_FLUSH = 0x1000,

            SHCNF_FLUSHNOWAIT = 0x2000,
        }

        /// <summary>
        /// Notifies the system of an event that an application has performed. An application should use this
        /// function if it performs an action that may affect the Shell. 
        /// </summary>
        /// <param name="eventType">Describes the event that has occurred.</param>
        /// <param name="flags">Flags that indicate the meaning of the item parameters.</param>
        private static void NotifyOfChange(ShellChangeNotificationEvents eventType, ShellChangeNotificationFlags flags)
        {
            Shell32Interop.SHChangeNotify((uint)eventType, (uint)flags, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Refresh the icons in the explorer window (if any)
        /// </summary>
        /// <param name="reason">Reason to refresh the icons</param>
        public static void RefreshExplorerIcons(ShellChangeNotificationEvents reason)
        {
            try
            {
                NotifyOfChange(reason, ShellChangeNotificationFlags.SHCNF_IDLIST);
            }
            catch 
            {
                // swallow any exception
            }
        }

        /// <summary>
        /// Refresh shell process when a file has been created
        /// </summary>
        /// <param name="item">The file name</param>
        public static void ItemCreated(string item)
        {
            try
            {
                IntPtr tempPointer = Marshal.StringToHGlobalUni(item);
                Shell32Interop.SHChangeNotify(
                    (uint)ShellChangeNotificationEvents.SHCNE_CREATE,
                    (uint)ShellChangeNotificationFlags.SHCNF_PATHW,
                    tempPointer,
                    IntPtr.Zero);
                Marshal.FreeHGlobal(tempPointer);
            }
            catch 
            {
                // swallow any exception
            }
        }

        /// <summary>
        /// Refresh shell process when a file has been deleted
        /// </summary>
        /// <param name="item">The file name</param>
        public static void ItemDeleted(string item)
        {
            try
            {
                IntPtr tempPointer = Marshal.StringToHGlobalUni(item);
                Shell32Interop.SHChangeNotify(
                    (uint)ShellChangeNotificationEvents.SHCNE_DELETE,
                    (uint)ShellChangeNotificationFlags.SHCNF_PATHW,
                    tempPointer,
                    IntPtr.Zero);
                Marshal.FreeHGlobal(tempPointer);
            }
            catch 
            {
                // swallow any exception
            }
        }

        /// <summary>
        /// Refresh shell process when a file has been updated.
        /// </summary>
        /// <param name="item">The file name</param>
        public static void ItemUpdated(string item)
        {
            try
            {
                IntPtr tempPointer = Marshal.StringToHGlobalUni(item);
                Shell32Interop.SHChangeNotify(
                    (uint)ShellChangeNotificationEvents.SHCNE_UPDATEITEM,
                    (uint)ShellChangeNotificationFlags.SHCNF_PATHW,
                    tempPointer,
                    IntPtr.Zero);
                Marshal.FreeHGlobal(tempPointer);
            }
            catch 
            {
                // swallow any exception
            }
        }            
    }
}
