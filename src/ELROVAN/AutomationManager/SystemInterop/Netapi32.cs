/*
 * Wraps netapi32 calls that report this machine's server type, the logon and workstation domains,
 * a domain controller name, and a user's global and local groups. Every public method runs its
 * native call inside Query, which turns a missing DLL or entry point into a fixed fallback. A
 * failure status from the API maps to that same fallback. Data is copied out of each native buffer
 * into managed structs or strings before the buffer is released with NetApiBufferFree.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ELROVAN.AutomationManager.SystemInterop
{
    /// <summary>
    /// netapi32 queries (domain, groups, server type). Where netapi32 is not available (not Windows) they return empty values.
    /// </summary>
    internal static class Netapi32
    {
        private const int NERR_Success = 0;
        /// <summary>
        /// With -1 the API allocates whatever the full list needs, so a single call returns every
        /// entry.
        /// </summary>
        private const int MAX_PREFERRED_LENGTH = -1;
        /// <summary>
        /// This flag makes NetUserGetLocalGroups also return the groups the user belongs to through
        /// membership in other groups.
        /// </summary>
        private const int LG_INCLUDE_INDIRECT = 1;

        /// <summary>
        /// These layouts must match the native info records in field order and type, because
        /// PtrToStructure copies them by position; string fields are Unicode pointers turned into
        /// managed strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SERVER_INFO_101
        {
            public int sv101_platform_id;
            public string sv101_name;
            public int sv101_version_major;
            public int sv101_version_minor;
            public int sv101_type;
            public string sv101_comment;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WKSTA_INFO_100
        {
            public int wki100_platform_id;
            public string wki100_computername;
            public string wki100_langroup;
            public int wki100_ver_major;
            public int wki100_ver_minor;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WKSTA_USER_INFO_1
        {
            public string wkui1_username;
            public string wkui1_logon_domain;
            public string wkui1_oth_domains;
            public string wkui1_logon_server;
        }

        /// <summary>
        /// A single string pointer, used as the level-0 record for both group queries, which return
        /// arrays of one-name entries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NAME_INFO_0
        {
            public string name;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetServerGetInfo(string serverName, int level, out IntPtr bufPtr);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetWkstaGetInfo(string serverName, int level, out IntPtr bufPtr);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetWkstaUserGetInfo(string reserved, int level, out IntPtr bufPtr);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetGetDCName(string serverName, string domainName, out IntPtr bufPtr);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetUserGetGroups(string serverName, string userName, int level, out IntPtr bufPtr, int prefMaxLen, out int entriesRead, out int totalEntries);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetUserGetLocalGroups(string serverName, string userName, int level, int flags, out IntPtr bufPtr, int prefMaxLen, out int entriesRead, out int totalEntries);

        /// <summary>
        /// Releases the buffers allocated by the other netapi32 calls; each read path calls it once
        /// the data has been copied out.
        /// </summary>
        [DllImport("netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// Gets the server type bits (see SVType) of this machine; 0 if unknown.
        /// </summary>
        public static int GetMachineInfo()
        {
            // Level 101 selects SERVER_INFO_101. The struct is read and its buffer freed before
            // sv101_type is returned.
            return Query(() => NetServerGetInfo(null, 101, out var buffer) == NERR_Success
                ? ReadAndFree<SERVER_INFO_101>(buffer).sv101_type
                : 0, 0);
        }

        /// <summary>
        /// Gets the domain of the logged on user.
        /// </summary>
        public static string GetLogonDomain()
        {
            // On a failure status, and when the library is missing, Environment.UserDomainName is
            // returned instead, so a value comes back either way.
            return Query(() => NetWkstaUserGetInfo(null, 1, out var buffer) == NERR_Success
                ? ReadAndFree<WKSTA_USER_INFO_1>(buffer).wkui1_logon_domain
                : Environment.UserDomainName, Environment.UserDomainName);
        }

        /// <summary>
        /// Gets the NetBIOS name of the domain (or workgroup) this machine belongs to.
        /// </summary>
        public static string GetMachineNetBiosDomain()
        {
            // Level 100 gives WKSTA_INFO_100, whose wki100_langroup field holds the domain or
            // workgroup name.
            return Query(() => NetWkstaGetInfo(null, 100, out var buffer) == NERR_Success
                ? ReadAndFree<WKSTA_INFO_100>(buffer).wki100_langroup
                : string.Empty, string.Empty);
        }

        /// <summary>
        /// Gets the name of the primary domain controller of a domain (empty if none).
        /// </summary>
        public static string GetDCName(string serverName, string domainName)
        {
            return Query(() =>
            {
                // Empty names become null, so the API falls back to the local machine and the
                // primary domain instead of looking up an empty name.
                if (NetGetDCName(NullIfEmpty(serverName), NullIfEmpty(domainName), out var buffer) != NERR_Success)
                {
                    return string.Empty;
                }

                // The buffer holds a bare Unicode string, so it is read directly rather than
                // through a struct, then freed.
                var name = Marshal.PtrToStringUni(buffer);
                NetApiBufferFree(buffer);
                return name;
            }, string.Empty);
        }

        /// <summary>
        /// Gets the global groups a user belongs to.
        /// </summary>
        public static List<string> GetUserNetGroups(string serverName, string userName)
        {
            return Query(() =>
            {
                // Level 0 returns NAME_INFO_0 entries. The total count is discarded, because the
                // maximum preferred length already asks for every entry in one buffer.
                var result = NetUserGetGroups(NullIfEmpty(serverName), userName, 0, out var buffer, MAX_PREFERRED_LENGTH, out var read, out _);
                return ReadNamesAndFree(result, buffer, read);
            }, new List<string>());
        }

        /// <summary>
        /// Gets the local groups a user belongs to.
        /// </summary>
        public static List<string> GetUserNetLocalGroups(string serverName, string userName, bool includeIndirect)
        {
            return Query(() =>
            {
                var result = NetUserGetLocalGroups(NullIfEmpty(serverName), userName, 0, includeIndirect ? LG_INCLUDE_INDIRECT : 0, out var buffer, MAX_PREFERRED_LENGTH, out var read, out _);
                return ReadNamesAndFree(result, buffer, read);
            }, new List<string>());
        }

        /// <summary>
        /// Gets the local groups a domain user (domain\user) belongs to.
        /// </summary>
        public static List<string> GetUserNetLocalGroups(string serverName, string domainName, string userName, bool includeIndirect)
        {
            // For example, domain D and user U give D\U; a null or empty domain passes the user
            // name alone.
            var account = string.IsNullOrEmpty(domainName) ? userName : domainName + "\\" + userName;
            return GetUserNetLocalGroups(serverName, account, includeIndirect);
        }

        /// <summary>
        /// Only the two load failures are caught and mapped to notAvailable; any other exception
        /// from the call reaches the caller.
        /// </summary>
        private static T Query<T>(Func<T> query, T notAvailable)
        {
            try
            {
                return query();
            }
            catch (DllNotFoundException)
            {
                return notAvailable;
            }
            catch (EntryPointNotFoundException)
            {
                return notAvailable;
            }
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// The finally frees the native buffer even if marshaling throws. The struct's strings are
        /// managed copies, so they stay valid after the free.
        /// </summary>
        private static T ReadAndFree<T>(IntPtr buffer)
        {
            try
            {
                return (T)Marshal.PtrToStructure(buffer, typeof(T));
            }
            finally
            {
                NetApiBufferFree(buffer);
            }
        }

        private static List<string> ReadNamesAndFree(int result, IntPtr buffer, int entriesRead)
        {
            var names = new List<string>();
            // A zero buffer means nothing was allocated, so there is nothing to read or free.
            if (buffer == IntPtr.Zero)
            {
                return names;
            }

            try
            {
                // On a failure status the buffer is still freed in the finally, but no entries are
                // read, which yields an empty list.
                if (result == NERR_Success)
                {
                    // Entries lie back to back, one struct size apart. For example, with 8-byte
                    // pointers each entry is 8 bytes, so index 2 starts 16 bytes past the buffer.
                    var size = Marshal.SizeOf(typeof(NAME_INFO_0));
                    for (var index = 0; index < entriesRead; index++)
                    {
                        // Going through ToInt64 keeps the offset arithmetic correct for 64-bit
                        // addresses.
                        var entry = (NAME_INFO_0)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + index * size), typeof(NAME_INFO_0));
                        names.Add(entry.name);
                    }
                }
            }
            finally
            {
                NetApiBufferFree(buffer);
            }

            return names;
        }
    }
}
