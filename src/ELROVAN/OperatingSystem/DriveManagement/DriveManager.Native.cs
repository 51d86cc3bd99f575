/*
 * Part of DriveManager that picks a free drive letter and reports a drive's type. It also holds
 * kernel32 declarations for opening a device and sending it a storage control code whose answer
 * fills a DISK_GEOMETRY. The nested enums carry only the native constant values these declarations
 * need.
 */
namespace ELROVAN.OperatingSystem.DriveManagement
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    public static partial class DriveManager
    {
        /// <summary>
        /// Gets the first drive letter ("X:") from C: to Z: (or Z: to C:) that is not in use; null when all are used.
        /// </summary>
        public static string NextFreeDrive(bool reverseSearch)
        {
            // FirstOrDefault yields null when AllFreeDrives returns nothing. reverseSearch decides
            // which end the search starts from.
            return AllFreeDrives(reverseSearch).FirstOrDefault();
        }

        /// <summary>
        /// Gets the kind of a drive.
        /// </summary>
        public static DriveType DetermineDriveType(char driveLetter)
        {
            // The root path is the letter, a colon and a backslash, so 'D' gives "D:\". The
            // returned number is cast straight to DriveType, so a value outside the enum stays an
            // unnamed number.
            return (DriveType)GetDriveTypeAPI(string.Format(@"{0}:\", driveLetter));
        }

        private static class NativeMethods
        {
            [Flags]
            internal enum FileAccessModes : uint
            {
                GenericRead = 0x80000000
            }

            [Flags]
            internal enum FileShares : uint
            {
                Read = 0x00000001,
                Write = 0x00000002
            }

            internal enum CreationDisposition : uint
            {
                OpenExisting = 3
            }

            [Flags]
            internal enum FileAttributes : uint
            {
                None = 0
            }

            internal enum IOCTL : uint
            {
                IOCTL_STORAGE_GET_MEDIA_TYPES = 0x002D0C00
            }

            internal enum MEDIA_TYPE : int
            {
                Unknown = 0
            }

            /// <summary>
            /// Sequential layout with fields in native order and Cylinders as a 64-bit value,
            /// because DeviceIoControl writes into this struct by reference.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            internal struct DISK_GEOMETRY
            {
                public long Cylinders;
                public MEDIA_TYPE MediaType;
                public int TracksPerCylinder;
                public int SectorsPerTrack;
                public int BytesPerSector;
            }

            /// <summary>
            /// CreateFileW returns a SafeFileHandle, which closes the handle when disposed.
            /// SetLastError keeps the error code readable through Marshal after a failure.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern SafeFileHandle CreateFile(string lpFileName, FileAccessModes dwDesiredAccess, FileShares dwShareMode, IntPtr lpSecurityAttributes, CreationDisposition dwCreationDisposition, FileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern int DeviceIoControl(IntPtr hDevice, IOCTL dwIoControlCode, IntPtr lpInBuffer, int nInBufferSize, ref DISK_GEOMETRY lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern bool CloseHandle(IntPtr hObject);
        }
    }
}
