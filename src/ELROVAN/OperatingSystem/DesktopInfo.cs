/*
 * Reads and moves desktop icons by working on the shell's icon list view, a control that lives in
 * another process. NativeBuffers finds that list view window, opens its owning process, allocates
 * one memory block inside it and records the item count. GetSingleItemInfo writes a request struct
 * into that block, sends get-text and get-position messages that fill it in place, and then reads
 * the whole struct back. GetDesktopIconInfo turns those results into a label-to-position map.
 * SetDesktopIconLocation finds the first matching label, writes the new point into the block and
 * sends a set-position message. Each public call creates and disposes its own NativeBuffers.
 */
namespace ELROVAN.OperatingSystem
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Text;
    using GalvoMex;
    using ELROVAN.OperatingSystem.Interop;

    /// <summary>
    /// Class to interact with the desktop icons
    /// </summary>
    public static class DesktopInfo
    {
        /// <summary>
        /// Runs once before the first use of the class and files both this class and NativeBuffers
        /// under the "OperatingSystem" diagnostic category.
        /// </summary>
        static DesktopInfo()
        {
            ELROVANDiagnostics.AddCategoryAssociation(typeof(DesktopInfo), "OperatingSystem");
            ELROVANDiagnostics.AddCategoryAssociation(typeof(NativeBuffers), "OperatingSystem");
        }

        /// <summary>
        /// Gets a list with icon information from the desktop
        /// </summary>
        /// <returns>Desktop icon information</returns>
        public static Dictionary<string, Point> GetDesktopIconInfo()
        {
            // Returned empty when the buffers could not be set up, or when there are no icons.
            var result = new Dictionary<string, Point>();
            // The using block frees the remote allocation and closes the process handle, even if
            // the loop throws.
            using (var buffers = NativeBuffers.CreateBuffers())
            {
                if (buffers.IsOk)
                {
                    Point itemLocation = new Point();
                    // VItemCount was read once when the buffers were created, so icons added after
                    // that point are not visited.
                    for (int i = 0; i < buffers.VItemCount; i++)
                    {
                        DESKTOPICONINFO iconInfo;
                        // An item whose read fails is skipped, and the loop goes on to the next
                        // index.
                        if (GetSingleItemInfo(out iconInfo, buffers, i))
                        {
                            if (iconInfo.szTextBuffer != null)
                            {
                                // Decoded as ASCII to match the ANSI get-text message, so bytes
                                // above 127 become '?'. Trailing nulls from the fixed-size buffer
                                // are trimmed off.
                                string label = Encoding.ASCII.GetString(iconInfo.szTextBuffer).TrimEnd('\0');
                                itemLocation = new Point(iconInfo.point.x, iconInfo.point.y);

                                // With two icons both labelled "New folder", the first index read
                                // keeps its position and the second is only logged.
                                if (!result.ContainsKey(label))
                                {
                                    result.Add(label, itemLocation);
                                }
                                else
                                {
                                    ELROVANDiagnostics.TraceWarning(string.Format("Spurious '{0}' desktop icon in the registry", label));
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Moves a desktop icon
        /// </summary>
        /// <param name="label">Icon name</param>
        /// <param name="location">New location</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public static bool SetDesktopIconLocation(string label, Point location)
        {
            using (var buffers = NativeBuffers.CreateBuffers())
            {
                if (buffers.IsOk)
                {
                    for (int i = 0; i < buffers.VItemCount; i++)
                    {
                        DESKTOPICONINFO iconInfo;
                        if (GetSingleItemInfo(out iconInfo, buffers, i))
                        {
                            if (iconInfo.szTextBuffer != null)
                            {
                                string itemLabel = Encoding.ASCII.GetString(iconInfo.szTextBuffer).TrimEnd('\0');

                                // An exact, case-sensitive match. Only the first matching item is
                                // moved, because the method returns once the move succeeds.
                                if (itemLabel == label)
                                {
                                    // Only the point is changed; the rest of the struct stays as
                                    // it was read back from the remote block.
                                    iconInfo.point.x = location.X;
                                    iconInfo.point.y = location.Y;
                                    // The whole struct is serialized and written over the remote
                                    // block, so the new coordinates sit at VPoint, the start of
                                    // that block, where the set-position message reads them.
                                    byte[] rawData = RawSerialize(iconInfo);

                                    // update position
                                    try
                                    {
                                        int operationsCount;
                                        Win32.WriteProcessMemory(
                                            buffers.ProcessHandle, buffers.VBuffer, rawData, rawData.Length, out operationsCount);
                                        // The lParam is an address inside the list view's process,
                                        // which is why the point had to be written there first.
                                        // The message's return value is discarded.
                                        _ = Win32.SendMessage(buffers.VHandle, LvmInterop.LVM_SETITEMPOSITION32, new IntPtr(i), buffers.VPoint);
                                    }
                                    catch (Exception ex)
                                    {
                                        ELROVANDiagnostics.TraceError(ex.Message);
                                        // After an exception the scan goes on, so a later item
                                        // with the same label can still be moved instead of the
                                        // method returning false.
                                        continue;
                                    } 

                                    // True once both calls have run without an exception; neither
                                    // the write nor the message result is checked.
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fills iconinfoResult for item index j through the shared remote block. Returns false
        /// only when one of the cross-process calls throws.
        /// </summary>
        private static bool GetSingleItemInfo(out DESKTOPICONINFO iconinfoResult, NativeBuffers buffers, int j)
        {
            const uint LVM_GETITEMPOSITION = 0x1010;
            const uint LVM_GETITEMTEXTA = 0x102D;
            bool result = false;

            iconinfoResult = new DESKTOPICONINFO();
            // The point starts at zero so that the point written to the block holds no leftover
            // values.
            DESKTOPICONINFO localIconInfo = new DESKTOPICONINFO();
            localIconInfo.point.x = 0;
            localIconInfo.point.y = 0;

            DESKTOPICONINFO requestInfo = localIconInfo;
            requestInfo.lvitem.iSubItem = 0;
            // The text limit of 255 equals the length of the local szTextBuffer.
            requestInfo.lvitem.cchTextMax = 255;
            requestInfo.lvitem.mask = (int)LvmInterop.LVIF_TEXT;
            // pszText holds an address in the remote block, so the list view writes the label into
            // that block and not into this process.
            requestInfo.lvitem.pszText = buffers.VText;
            requestInfo.szTextBuffer = new byte[255];

            byte[] rawData = RawSerialize(requestInfo);
            try
            {
                int operationsCount;
                // Primes the remote block with the LVITEM fields that the get-text message reads.
                Win32.WriteProcessMemory(buffers.ProcessHandle, buffers.VBuffer, rawData, rawData.Length, out operationsCount);
                // The lParam is VItem, the LVITEM offset inside the block; the label lands at
                // VText.
                Win32.SendMessage(buffers.VHandle, LVM_GETITEMTEXTA, new IntPtr(j), buffers.VItem);
                // The position is written to VPoint, the start of the block.
                Win32.SendMessage(buffers.VHandle, LVM_GETITEMPOSITION, new IntPtr(j), buffers.VPoint);
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError(ex.Message);
                return result;
            }

            // An unmanaged buffer the size of the full struct, which receives the remote bytes.
            IntPtr iconInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DESKTOPICONINFO)));
            try
            {
                int length;
                // Reads the whole block back, so the point, the item and the text come back in one
                // copy.
                Win32.ReadProcessMemory(
                    buffers.ProcessHandle, buffers.VBuffer, iconInfoPtr, Marshal.SizeOf(typeof(DESKTOPICONINFO)), out length);
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError(ex.Message);
                return result;
            }

            // Converts the raw bytes back into the struct before the unmanaged buffer is freed.
            iconinfoResult = (DESKTOPICONINFO)Marshal.PtrToStructure(iconInfoPtr, typeof(DESKTOPICONINFO));
            Marshal.FreeHGlobal(iconInfoPtr);
            result = true;

            return result;
        }

        /// <summary>
        /// Marshals a struct into freshly allocated unmanaged memory and copies those bytes into a
        /// managed array. The size comes from Marshal.SizeOf of the instance. fDeleteOld is false
        /// because the buffer holds nothing yet.
        /// </summary>
        private static byte[] RawSerialize(Object anything)
        {
            int rawSize = Marshal.SizeOf(anything);
            IntPtr buffer = Marshal.AllocHGlobal(rawSize);
            Marshal.StructureToPtr(anything, buffer, false);
            byte[] rawDatas = new byte[rawSize];
            Marshal.Copy(buffer, rawDatas, 0, rawSize);
            Marshal.FreeHGlobal(buffer);
            return rawDatas;
        }

        /// <summary>
        /// Owns the remote process handle and the block allocated inside that process. It is built
        /// only through CreateBuffers and must be disposed.
        /// </summary>
        private class NativeBuffers : IDisposable
        {
            private IntPtr processHandle;
            private IntPtr vBuffer;
            private IntPtr vHandle;
            private int vItemCount;
            private IntPtr vPoint;
            private IntPtr vItem;
            private IntPtr vText;

            /// <summary>
            /// Set to true only as the last step of CreateBuffers. Callers check it before they use
            /// any address or the count.
            /// </summary>
            public bool IsOk { get; set; }

            public IntPtr ProcessHandle
            {
                get
                {
                    return this.processHandle;
                }

                set
                {
                    this.processHandle = value;
                }
            }

            public IntPtr VBuffer
            {
                get
                {
                    return this.vBuffer;
                }

                set
                {
                    // Setting the base address also lays out the three regions: vPoint at the
                    // base, vItem after one POINT and vText after one LVITEM. For a base of 0x1000
                    // and an 8-byte POINT, vItem is 0x1008.
                    this.vBuffer = value;
                    this.vPoint = this.vBuffer;
                    this.vItem = this.vPoint + Marshal.SizeOf(typeof(POINT));             
                    this.vText = this.vItem + Marshal.SizeOf(typeof(LVITEM)); 
                }
            }

            public IntPtr VHandle
            {
                get
                {
                    return this.vHandle;
                }

                set
                {
                    this.vHandle = value;
                }
            }

            public int VItemCount
            {
                get
                {
                    return this.vItemCount;
                }

                set
                {
                    this.vItemCount = value;
                }
            }

            public IntPtr VPoint
            {
                get
                {
                    return this.vPoint;
                }

                // The private setters are not called; these addresses are assigned only through
                // the VBuffer setter.
                private set
                {
                    this.vPoint = value;
                }
            }

            public IntPtr VItem
            {
                get
                {
                    return this.vItem;
                }

                private set
                {
                    this.vItem = value;
                }            
            }

            public IntPtr VText
            {
                get
                {
                    return this.vText;
                }

                private set
                {
                    this.vText = value;
                }
            }

            /// <summary>
            /// Private, so that instances come only from CreateBuffers.
            /// </summary>
            private NativeBuffers()
            {
            }

            public static NativeBuffers CreateBuffers()
            {
                var result = new NativeBuffers();
                result.IsOk = false;

                try 
	            {
                    // Walks down from the Progman window to its shell view and then to the list
                    // view. Only the final handle is checked for zero.
                    IntPtr vHandle = Win32.FindWindow("Progman", null);
                    vHandle = Win32.FindWindowEx(vHandle, IntPtr.Zero, "SHELLDLL_DefView", null);
                    vHandle = Win32.FindWindowEx(vHandle, IntPtr.Zero, "SysListView32", null);
                    if (vHandle == IntPtr.Zero)
                    {
                        ELROVANDiagnostics.TraceError("Could not locate the system List View");
                        return result;
                    }

                    result.VHandle = vHandle;

                    // Get process ID of desktop toolbar
                    // Can't get third child HWND by class, as is same for many top-level windows
                    uint processId;
                    Win32.GetWindowThreadProcessId(vHandle, out processId);
                    // A process id of zero means the owning process could not be determined.
                    if (processId == 0)
                    {
                        ELROVANDiagnostics.TraceError("Could not locate the System List View process");
                        return result;
                    }

                    // Reserve memory to store the value
                    const uint PROCESS_VM_READ = 0x0010;
                    const uint PROCESS_VM_WRITE = 0x0020;
                    const uint PROCESS_QUERY_INFORMATION = 0x0400;
                    const uint PROCESS_VM_OPERATION = 0x0008;
                    const uint TOKEN_QUERY = 0x0008;
                    // TOKEN_QUERY has the same value as PROCESS_VM_OPERATION (0x0008), so the
                    // combined mask is 0x0438.
                    IntPtr processHandle = Win32.OpenProcess(
                        PROCESS_VM_READ | PROCESS_VM_WRITE | PROCESS_QUERY_INFORMATION | PROCESS_VM_OPERATION | TOKEN_QUERY,
                        false,
                        processId);
                    if (processHandle == IntPtr.Zero)
                    {
                        ELROVANDiagnostics.TraceError("Could not locate desktop icons process");
                        return result;
                    }
                    else
                    {
                        result.ProcessHandle = processHandle;
                    }

                    const uint MEM_COMMIT = 0x1000;
                    const uint MEM_RESERVE = 0x2000;
                    const uint PAGE_READWRITE = 0x04;
                    int length = Marshal.SizeOf(typeof(DESKTOPICONINFO));
                    // One committed read-write block the size of the whole struct. All reads and
                    // writes share it, which is why an item's request must finish before the next
                    // item's request is written.
                    IntPtr vBuffer = Win32.VirtualAllocEx(processHandle, IntPtr.Zero, length, MEM_COMMIT | MEM_RESERVE, PAGE_READWRITE);
                    if (vBuffer == IntPtr.Zero)
                    {
                        ELROVANDiagnostics.TraceError("Could not allocate memory in desktop icons process");
                        return result;
                    }
                    else
                    {
                        // Setting VBuffer also computes VPoint, VItem and VText.
                        result.VBuffer = vBuffer;
                    }

                    // Get item count
                    int itemCount = (int)Win32.SendMessage(vHandle, LvmInterop.LVM_GETITEMCOUNT, IntPtr.Zero, IntPtr.Zero);  
                    ELROVANDiagnostics.TraceInfo(string.Format("Icons in the desktop: {0}", itemCount));
                    // The count is fixed from here on; the loops in the public methods rely on it.
                    result.VItemCount = itemCount;
                    // Set last, so any early return leaves IsOk false. Any handle or buffer
                    // already stored is still released by Dispose.
                    result.IsOk = true;
                }
                catch (Exception ex)
                {
                    // The partly built object is returned with IsOk false, and the caller's using
                    // block still disposes it.
                    ELROVANDiagnostics.TraceError(ex.Message);
                    return result;
                }

                return result;
            }

            /// <summary>
            /// Releases unmanaged resources and performs other cleanup operations before the
            /// <see cref="T:ELROVAN.OperatingSystem.DesktopInfo.NativeBuffers"/> is reclaimed by garbage collection.
            /// </summary>
            ~NativeBuffers()
            {
                // Releases the remote block and the handle if Dispose was never called.
                this.Dispose(false);
            }

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources
            /// </summary>
            /// <param name="isDisposing">True to release both managed and unmanaged resources</param>
            private void Dispose(bool isDisposing)
            {
                // The block is freed before the handle is closed, because VirtualFreeEx needs that
                // process handle.
                if (this.vBuffer != IntPtr.Zero)
                {
                    const uint MEM_RELEASE = 0x8000;
                    Win32.VirtualFreeEx(this.processHandle, this.vBuffer, 0, MEM_RELEASE);
                }

                if (this.processHandle != IntPtr.Zero)
                {
                    Win32.CloseHandle(this.processHandle);
                }
            }

            /// <summary>
            /// Free unament and managed resources
            /// </summary>
            public void Dispose()
            {
                // After an explicit release, GC.SuppressFinalize stops the finalizer from freeing
                // the same block and handle a second time.
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
