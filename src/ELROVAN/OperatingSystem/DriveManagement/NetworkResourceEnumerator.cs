/*
 * Walks Windows network resources with the mpr.dll enumeration API and collects each entry into a
 * caller-supplied list. WnetOpenEnums opens an enumeration handle and reads entries in batches
 * into one unmanaged buffer, copying each into a managed NetResource. It calls itself for every
 * entry marked as a container, so the list comes out depth-first, with each container before its
 * contents. The handle and all unmanaged memory are released in a finally block, also on early
 * return.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ELROVAN.OperatingSystem.DriveManagement
{
    /// <summary>
    /// Enumerates network resources (mpr WNetOpenEnum/WNetEnumResource).
    /// </summary>
    internal static class NetworkResourceEnumerator
    {
        /// <summary>
        /// Without a container the current connections are read; with one, the network beneath that
        /// container is read.
        /// </summary>
        private const int RESOURCE_CONNECTED = 1;
        private const int RESOURCE_GLOBALNET = 2;
        private const int RESOURCETYPE_ANY = 0;
        private const int RESOURCEUSAGE_CONTAINER = 2;

        /// <summary>
        /// Sequential Unicode layout matching the native NETRESOURCEW. This lets entries be copied
        /// out of the API's buffer and a container be passed back in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct NetResource
        {
            public int DwScope;
            public int DwType;
            public int DwDisplayType;
            public int DwUsage;
            public string LpLocalName;
            public string LpRemoteName;
            public string LpComment;
            public string LpProvider;
        }

        [DllImport("mpr.dll", EntryPoint = "WNetOpenEnumW", CharSet = CharSet.Unicode)]
        private static extern int WNetOpenEnum(int dwScope, int dwType, int dwUsage, IntPtr lpNetResource, out IntPtr lphEnum);

        [DllImport("mpr.dll", EntryPoint = "WNetEnumResourceW", CharSet = CharSet.Unicode)]
        private static extern int WNetEnumResource(IntPtr hEnum, ref int lpcCount, IntPtr lpBuffer, ref int lpBufferSize);

        [DllImport("mpr.dll")]
        private static extern int WNetCloseEnum(IntPtr hEnum);

        /// <summary>
        /// Adds to <paramref name="entries"/> the connected resources (no container given) or the resources inside
        /// <paramref name="container"/>; containers found are searched too.
        /// </summary>
        public static void WnetOpenEnums(NetResource? container, List<NetResource> entries)
        {
            IntPtr containerPtr = IntPtr.Zero;
            IntPtr handle = IntPtr.Zero;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                if (container.HasValue)
                {
                    // StructureToPtr allocates native copies of the strings. The finally block
                    // frees them with DestroyStructure before freeing the block itself.
                    containerPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NetResource)));
                    Marshal.StructureToPtr(container.Value, containerPtr, false);
                }

                int scope = container.HasValue ? RESOURCE_GLOBALNET : RESOURCE_CONNECTED;
                // Usage 0 asks for every resource. A non-zero return means the enumeration could
                // not be opened, and return still runs the finally cleanup.
                if (WNetOpenEnum(scope, RESOURCETYPE_ANY, 0, containerPtr, out handle) != 0)
                {
                    return;
                }

                int bufferSize = 16384;
                buffer = Marshal.AllocHGlobal(bufferSize);
                int entrySize = Marshal.SizeOf(typeof(NetResource));
                while (true)
                {
                    // A count of -1 asks for as many entries as fit. size is reset on every pass
                    // because the call can change it.
                    int count = -1;
                    int size = bufferSize;
                    if (WNetEnumResource(handle, ref count, buffer, ref size) != 0)
                    {
                        break; // ERROR_NO_MORE_ITEMS (259) or an error.
                    }

                    for (int i = 0; i < count; i++)
                    {
                        // Entries lie as an array at the buffer's start, and each is copied,
                        // strings included, before the next call reuses the buffer. Example: with
                        // a 48-byte struct on 64-bit, entry 2 starts 96 bytes in.
                        var entry = (NetResource)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * entrySize), typeof(NetResource));
                        entries.Add(entry);
                        if ((entry.DwUsage & RESOURCEUSAGE_CONTAINER) == RESOURCEUSAGE_CONTAINER)
                        {
                            // Each container gets its own recursive call with its own handle and
                            // buffer.
                            WnetOpenEnums(entry, entries);
                        }
                    }
                }
            }
            finally
            {
                if (handle != IntPtr.Zero)
                {
                    WNetCloseEnum(handle);
                }

                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }

                if (containerPtr != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(containerPtr, typeof(NetResource));
                    Marshal.FreeHGlobal(containerPtr);
                }
            }
        }
    }
}
