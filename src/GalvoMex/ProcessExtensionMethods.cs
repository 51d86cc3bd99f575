/*
 * Finds a process's parent on Windows by asking ntdll's NtQueryInformationProcess for the
 * basic-information record, then looking up the process whose ID is stored as the one it inherited
 * from. TryGetParent wraps that native lookup and turns any exception into a FailedResult, with
 * the out parameter left null. GetParent discards the Result and returns only the process or null.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace GalvoMex
{
    public static class ProcessExtensionMethods
    {
        /// <summary>
        /// Attempts to get the parent process of the source process.
        /// </summary>
        /// <param name="process"></param>
        /// <param name="parentProcess"></param>
        /// <returns></returns>
        public static Result TryGetParent(this System.Diagnostics.Process process, out System.Diagnostics.Process parentProcess)
        {
            // Assigned first so the out parameter is null on every failure path.
            parentProcess = null;

            try
            {
                parentProcess = NativeMethods.GetParentProcess(process);
                return Result.OKResult;
            }
            catch (Exception ex)
            {
                return new FailedResult(ex);
            }
        }

        /// <summary>
        /// Gets the parent process of the source process.
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        public static System.Diagnostics.Process GetParent(this System.Diagnostics.Process process)
        {
            // The Result is ignored, so the error details are lost and any failure simply yields
            // null.
            TryGetParent(process, out System.Diagnostics.Process parentProcess);

            return parentProcess;
        }

        private static class NativeMethods
        {
            // These members must match PROCESSINFOCLASS
            private enum ProcessInformationClass
            {
                /// <summary>
                /// Only ProcessBasicInformation is used here; its value is passed straight to
                /// ntdll.
                /// </summary>
                ProcessBasicInformation = 0,
                ProcessDebugPort = 7,
                ProcessWow64Information = 26,
                ProcessImageFileName = 27
            }

            /// <summary>
            /// Field order and pointer-sized fields follow the native basic-information layout, and
            /// Marshal.SizeOf of this struct is sent as the buffer length, so reordering or adding
            /// fields breaks the query.
            /// </summary>
            private struct ProcessBasicInformation
            {
                public IntPtr Reserved1;
                public IntPtr PebBaseAddress;
                public IntPtr Reserved2_0;
                public IntPtr Reserved2_1;
                public IntPtr UniqueProcessId;
                /// <summary>
                /// Holds the parent's process ID, which GetParentProcess reads.
                /// </summary>
                public IntPtr InheritedFromUniqueProcessId;
            }

            [DllImport("ntdll.dll", EntryPoint = "NtQueryInformationProcess", SetLastError = true)]
            private static extern int NtQueryInformationProcess(IntPtr processHandle, ProcessInformationClass processInformationClass, ref ProcessBasicInformation processInformation, int processInformationLength, out int returnLength);

            public static System.Diagnostics.Process GetParentProcess(System.Diagnostics.Process process)
            {
                var pbi = default(ProcessBasicInformation);
                int returnLength;
                // Reading process.Handle throws if the handle cannot be opened; that exception
                // reaches TryGetParent's catch.
                var result = NtQueryInformationProcess(process.Handle, ProcessInformationClass.ProcessBasicInformation, ref pbi, Marshal.SizeOf(pbi), out returnLength);

                // A nonzero NTSTATUS means failure and becomes a Win32Exception carrying the raw
                // status as its code.
                if (result != 0)
                {
                    throw new Win32Exception(result);
                }

                // The pointer-sized ID is narrowed to int; GetProcessById throws ArgumentException
                // when no running process has that ID, for example after the parent has exited.
                return System.Diagnostics.Process.GetProcessById(pbi.InheritedFromUniqueProcessId.ToInt32());
            }
        }
    }
}
