/*
 * Manages the session's drive letters: it reads network mappings, registry-persisted mappings and
 * substituted drives into one VirtualDriveList, then maps and unmaps drives to match a requested
 * list. GetMappedDevices merges three sources: live session connections from
 * NetworkResourceEnumerator, per-letter keys under the current user's network registry key, and
 * QueryDosDevice lookups for substituted drives. MapDrives takes a snapshot from that merge, makes
 * or replaces each requested drive, and can unmake drives left out of the request. A lock-guarded,
 * lazily filled cache holds the letters that WMI reports as removable or CD-ROM. Further helpers
 * cover free letters, drive-type probes, byte-size formatting and the Windows connect and
 * disconnect dialogs.
 */
namespace ELROVAN.OperatingSystem.DriveManagement
{
    using Microsoft.Win32.SafeHandles;
    using GalvoMex;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Text;

    public static partial class DriveManager
    {
        /// <summary>
        /// Guards both the write in SetFixedDrives and the lazy fill in GetFixedDrives, so readers
        /// never see a list that is only half assigned.
        /// </summary>
        private static readonly object _FixedDrivesLock = new object();
        /// <summary>
        /// Stays null until the first SetFixedDrives call, whether explicit or through
        /// GetFixedDrives; each later call swaps in a new read-only list and never edits the old
        /// one.
        /// </summary>
        private static ReadOnlyCollection<char> _FixedDrives = null;

        /// <summary>
        /// Immutable pair passed to a MapDrives progress callback: the drive being handled and
        /// whether its action is about to run or has finished.
        /// </summary>
        public class MapDrivesProgressInfo
        {
            public MapDrivesProgressInfo(VirtualDrive drive, MapDriveState state)
            {
                this.Drive = drive;
                this.State = state;
            }

            public enum MapDriveState
            {
                BeforeMap,
                AfterMap
            }

            public VirtualDrive Drive
            {
                get;
                private set;
            }

            public MapDriveState State
            {
                get;
                private set;
            }
        }
        /// <summary>
        /// MapDrives calls this callback twice per non-null requested drive, with BeforeMap and
        /// then AfterMap, even when the drive's action is None or Skip.
        /// </summary>
        public delegate void MapDrivesProgress(MapDrivesProgressInfo info);

        /// <summary>
        /// Return codes of kernel32 GetDriveType; AllFreeDrives only tests for DRIVE_NO_ROOT_DIR.
        /// </summary>
        private enum GetDriveTypeResult : int
        {
            DRIVE_ERROR = -1,
            DRIVE_UNKNOWN = 0,
            DRIVE_NO_ROOT_DIR = 1,
            DRIVE_REMOVABLE = 2,
            DRIVE_FIXED = 3,
            DRIVE_REMOTE = 4,
            DRIVE_CDROM = 5,
            DRIVE_RAMDISK = 6
        }

        [DllImport("mpr", EntryPoint = "WNetConnectionDialog", SetLastError = true)]
        private static extern int WNetConnectionDialogAPI(IntPtr hWnd, int type);

        [DllImport("mpr", EntryPoint = "WNetDisconnectDialog", SetLastError = true)]
        private static extern int WNetDisconnectDialogAPI(IntPtr hWnd, int type);

        [DllImport("shlwapi.dll", EntryPoint = "PathIsNetworkPath", SetLastError = true)]
        private static extern bool PathIsNetworkPathAPI(string localDrive);

        [DllImport("kernel32.dll", EntryPoint = "GetDriveType", SetLastError = true)]
        private static extern GetDriveTypeResult GetDriveTypeAPI(string localDrive);

        [DllImport("kernel32.dll", EntryPoint = "QueryDosDevice", SetLastError = true)]
        private static extern int QueryDosDeviceAPI(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);

        /// <summary>
        /// Registers this type's diagnostics category once, before any other static member runs.
        /// </summary>
        static DriveManager()
        {
            ELROVANDiagnostics.AddCategoryAssociation(typeof(DriveManager), Constants.HKCU_S_ELROVAN_WORKSPACE2009_DIAGNOSTICS);
        }

        public static List<string> MappedDrives
        {
            get
            {
                // Builds a new list on each get by keeping the logical drive roots that
                // PathIsNetworkPath accepts; unlike GetMappedDrives, it involves no registry
                // entries or substituted drives.
                return Directory.GetLogicalDrives().Where(PathIsNetworkPathAPI).ToList();
            }
        }

        public static bool IsDriveMapped(string localPath)
        {
            return PathIsNetworkPathAPI(localPath);
        }

        public static void SetFixedDrives(IList<char> fixedDrives)
        {
            lock (_FixedDrivesLock)
            {
                // Letters are upper-cased before Distinct, so 'c' and 'C' become one 'C'; e.g.
                // ['d','C','c'] becomes ['D','C']. A null list makes Select throw
                // ArgumentNullException before the field changes.
                _FixedDrives = new ReadOnlyCollection<char>(fixedDrives.Select(char.ToUpperInvariant).Distinct().ToList());
            }
        }

        /// <summary>
        /// Return a read-only list of drive letters that are considered as fixed, can be used by the session.
        /// </summary>
        /// <remarks>This is a thread-safe method.</remarks>
        /// <returns>A collection of chars denoting the name of a drive, e.g. 'C'.</returns>
        public static IList<char> GetFixedDrives()
        {
            // SetFixedDrives locks the same object; Monitor locks are reentrant on one thread, so
            // calling it inside this lock does not block.
            lock (_FixedDrivesLock)
            {
                while (_FixedDrives == null)
                {
                    SetFixedDrives(DetermineFixedDrives());
                }

                return _FixedDrives;
            }
        }

        /// <summary>
        /// Asks WMI for logical disks of type 2 or 5 (removable and CD-ROM in Win32_LogicalDisk),
        /// then keeps only those whose partition links to a physical disk.
        /// </summary>
        private static IList<char> DetermineFixedDrives()
        {
            List<char> result = new List<char>();
            // Every query targets the local machine's cimv2 namespace; forward-only results keep
            // memory low but can be iterated only once.
            var scope = new ManagementScope(@"\\" + System.Environment.MachineName + @"\root\cimv2");
            var options = new EnumerationOptions { ReturnImmediately = true, Rewindable = false };

            // query for logical drive information (https://msdn.microsoft.com/en-us/library/windows/desktop/aa394173(v=vs.85).aspx)
            const string driveLetterQuery = "SELECT DriveType, DeviceID FROM Win32_LogicalDisk";

            using (var searcher = new ManagementObjectSearcher() { Query = new ObjectQuery(driveLetterQuery), Scope = scope, Options = options })
            {
                foreach (ManagementObject drive in searcher.Get())
                {
                    string driveType = Convert.ToString(drive.Properties["DriveType"].Value, CultureInfo.InvariantCulture);
                    string driveLetter;

                    // DriveType is compared as invariant text because the WMI value is boxed; any
                    // other type is skipped.
                    if (driveType.Equals("2", StringComparison.InvariantCultureIgnoreCase) || driveType.Equals("5", StringComparison.InvariantCultureIgnoreCase))
                    {
                        driveLetter = (string)drive.Properties["DeviceID"].Value;
                        // Escaped WQL association query; DeviceID is used as returned, so the
                        // letter value must contain no quote characters.
                        string driveDetailsQuery = string.Format("SELECT * FROM Win32_LogicalDiskToPartition WHERE Dependent=\"Win32_LogicalDisk.DeviceID=\\\"{0}\\\"\"", driveLetter);
                        using (var searcher2 = new ManagementObjectSearcher() { Query = new ObjectQuery(driveDetailsQuery), Scope = scope, Options = options })
                        {
                            // A drive can be associated with more than one partition
                            //  so retrieve that information and grab it's drive letter
                            foreach (ManagementObject partition in searcher2.Get())
                            {
                                string partitionDeviceId = (string)partition.Properties["DeviceID"].Value;
                                string driveNameQuery = string.Format("SELECT * FROM Win32_DiskDriveToDiskPartition WHERE Dependent = \"Win32_DiskPartition.DeviceID = \\\"{0}\\\"\"", partitionDeviceId);
                                using (var searcher3 = new ManagementObjectSearcher() { Query = new ObjectQuery(driveNameQuery), Scope = scope, Options = options })
                                {
                                    foreach (ManagementObject disk in searcher3.Get())
                                    {
                                        var name = driveLetter;
                                        // Adds one letter per disk link of each partition, so a
                                        // letter can appear more than once; SetFixedDrives later
                                        // removes the duplicates.
                                        result.Add(char.ToUpperInvariant(name[0]));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        public static VirtualDriveList MapDrives(VirtualDriveList drives, bool keepExisting)
        {
            return MapDrives(drives, keepExisting, null);
        }

        /// <summary>
        /// Snapshots the current mappings first, then runs each requested drive's action in order;
        /// result holds only drives that were newly made, not ones already present unchanged.
        /// </summary>
        public static VirtualDriveList MapDrives(VirtualDriveList drives, bool keepExisting, MapDrivesProgress mapDrivesProgressCallback)
        {
            VirtualDriveList current = null;
            VirtualDriveList result = new VirtualDriveList();

            // A null request becomes an empty list, so with keepExisting false every currently
            // mapped drive is unmade below.
            if (drives == null)
            {
                drives = new VirtualDriveList();
            }

            // Taken once, before any change; the pruning pass at the end compares against this
            // pre-mapping state, not the state after mapping.
            current = DriveManager.GetMappedDrives();

            foreach (var drive in drives.Where(d => d != null))
            {
                if (mapDrivesProgressCallback != null)
                {
                    mapDrivesProgressCallback(new MapDrivesProgressInfo(drive, MapDrivesProgressInfo.MapDriveState.BeforeMap));
                }

                // Determine the action to be done from the drive.
                DriveMapping driveMapping = drive as DriveMapping;
                if (driveMapping != null)
                {
                    switch (driveMapping.MappingActionType)
                    {
                        case MappingActionType.None:
                            break;
                        case MappingActionType.Map:
                            MakeDrive(keepExisting, current, result, drive);
                            break;
                        case MappingActionType.Unmap:
                            // Unmap is forced, and the drive is never added to result.
                            driveMapping.Unmake(true);
                            break;
                        case MappingActionType.Skip:
                        default:
                            break;
                    }
                }
                else
                {
                    // Default to "Map"
                    MakeDrive(keepExisting, current, result, drive);
                }

                if (mapDrivesProgressCallback != null)
                {
                    mapDrivesProgressCallback(new MapDrivesProgressInfo(drive, MapDrivesProgressInfo.MapDriveState.AfterMap));
                }
            }

            // Prunes by letter: any previously mapped drive whose letter is missing from the
            // request is force-unmade, including letters the request listed with Skip or None
            // kept, since those letters are still present.
            if (!keepExisting && current != null)
            {
                foreach (var drive in current.Where(d => d != null))
                {
                    if (!drives.ContainsDrive(drive.DriveLetter))
                    {
                        drive.Unmake(true);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces by letter: an equal existing drive is left alone and not reported; a different
        /// drive on the same letter is force-unmade before the new one is made.
        /// </summary>
        private static void MakeDrive(bool keepExisting, VirtualDriveList currentDrives, VirtualDriveList result, VirtualDrive drive)
        {
            VirtualDrive current = null;
            if (currentDrives != null && currentDrives.ContainsDrive(drive.DriveLetter))
            {
                current = currentDrives[drive.DriveLetter];
            }

            if (current != null)
            {
                if (current.Equals(drive))
                {
                    return;
                }

                // Traced before the replace so the log shows the device being taken over even if
                // Unmake or Make then throws.
                ELROVANDiagnostics.TraceInfo(I18n._Traced_AlreadyConnectedToDevice, drive.LocalDevice, drive.TargetPath);
                current.Unmake(true);
                drive.Make();
                // Only drives that Make returned from normally reach result; an exception from
                // Make passes to the MapDrives caller.
                result.Add(drive);
                return;
            }

            if (current == null)
            {
                drive.Make();
                result.Add(drive);
            }
        }

        /// <summary>
        /// Unmakes only requested drives whose letter is currently in use by any mapping type;
        /// other letters are ignored rather than failing.
        /// </summary>
        public static void UnmapDrives(VirtualDriveList drives, bool force)
        {
            var current = DriveManager.GetMappedDevices(MappedDeviceTypes.All);
            if (current != null)
            {
                if (drives != null)
                {
                    foreach (var drive in drives)
                    {
                        if (drive != null)
                        {
                            var vd = drive;
                            if (current.ContainsDrive(vd.DriveLetter))
                            {
                                vd.Unmake(force);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields letters C through Z (24 letters), or Z down to C, whose root GetDriveType
        /// reports as missing; A and B are never checked.
        /// </summary>
        public static IEnumerable<string> AllFreeDrives(bool reverseSearch = false)
        {
            var enumerable = Enumerable.Range((int)'C', 'Z' - 'C' + 1);
            if (reverseSearch)
            {
                enumerable = enumerable.Reverse();
            }

            foreach (int letter in enumerable)
            {
                char drive = (char)letter;
                string currentDrive = Helper.MakeValidDriveLetter(drive.ToString(CultureInfo.InvariantCulture), true);
                // Each letter is probed when the enumerator reaches it, so a letter taken after
                // enumeration starts is seen as in use.
                if (GetDriveTypeAPI(currentDrive) == GetDriveTypeResult.DRIVE_NO_ROOT_DIR)
                {
                    yield return currentDrive;
                }
            }
        }

        /// <summary>
        /// Always returns a list: any exception is passed to the handler and whatever was collected
        /// so far is returned, possibly empty.
        /// </summary>
        public static VirtualDriveList GetMappedDevices(MappedDeviceTypes mappedDeviceTypes = MappedDeviceTypes.All)
        {
            VirtualDriveList _MappedDevices = new VirtualDriveList();
            try
            {
                if (mappedDeviceTypes.HasFlag(MappedDeviceTypes.SessionMappings))
                {
                    #region read mapped devices using native Windows functions

                    // A null container starts the network resource enumeration at the root.
                    NetworkResourceEnumerator.NetResource? nrContainer = null;
                    List<NetworkResourceEnumerator.NetResource> listEntries = new List<NetworkResourceEnumerator.NetResource>();
                    NetworkResourceEnumerator.WnetOpenEnums(nrContainer, listEntries);

                    foreach (var current in listEntries)
                    {
                        if (!string.IsNullOrEmpty(current.LpLocalName))
                        {
                            var deviceName = current.LpLocalName;
                            // Single-character names pass through unchanged; longer names are
                            // normalized with MakeValidDriveLetter before being stored.
                            if (deviceName.Length > 1)
                            {
                                deviceName = Helper.MakeValidDriveLetter(deviceName, true);
                            }
                            _MappedDevices.Add(new DriveMapping(deviceName, current.LpRemoteName, DriveMapping.GetFriendlyName(current.LpRemoteName)));
                        }
                    }
                    #endregion
                }

                // The registry is read even when persisted mappings are not requested, because the
                // else branch needs the list to remove them.
                IEnumerable<DriveMapping> persistedDrives = GetMappedDrivesFromRegistry();

                if (mappedDeviceTypes.HasFlag(MappedDeviceTypes.PersistedMappings))
                {
                    // Read persisted drives.
                    foreach (var current in persistedDrives)
                    {
                        // Session entries take priority: a persisted mapping is added only when
                        // its letter is not already listed, and its friendly name is recomputed
                        // from its target path.
                        if (!_MappedDevices.ContainsDrive(current.DriveLetter))
                        {
                            current.FriendlyName = DriveMapping.GetFriendlyName(current.TargetPath);
                            _MappedDevices.Add(current);
                        }
                    }
                }
                else
                {
                    foreach (var current in persistedDrives)
                    {
                        // Excluding persisted mappings also removes session entries equal to them,
                        // so a session connection that is also persisted is dropped.
                        _MappedDevices.Remove(current);
                    }
                }

                if (mappedDeviceTypes.HasFlag(MappedDeviceTypes.Substitutes))
                {
                    // Substitutes are added with no letter check, so a letter can appear both as a
                    // mapping and as a substitute.
                    foreach (var drive in GetSubstDrives())
                    {
                        _MappedDevices.Add(drive);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return _MappedDevices;
        }

        public static VirtualDriveList GetMappedDrives()
        {
            var drives = GetMappedDevices(MappedDeviceTypes.All);
            // Keeps only entries whose LocalDevice has exactly two characters; null or longer
            // device names are dropped.
            return new VirtualDriveList(drives.Where(d => d != null && d.LocalDevice != null && d.LocalDevice.Length == 2));
        }

        public static bool IsDriveSubsted(char driveLetter)
        {
            char realDriveLetter;
            string realPath;
            return IsDriveSubsted(driveLetter, out realDriveLetter, out realPath);
        }

        /// <summary>
        /// Queries the DOS device target for the letter; a target that starts with the NT prefix
        /// marks a subst drive, and the text after the prefix gives the real path.
        /// </summary>
        public static bool IsDriveSubsted(char driveLetter, out char realDriveLetter, out string realPath)
        {
            #region Determine if the checked path is ssubsetd and
            // Determine the real drive letter and path if we are substituted.
            bool isSubsted = false;
            realDriveLetter = new char();
            realPath = string.Empty;

            try
            {
                // Starts at 250 characters and grows by 250 each time the call reports an
                // insufficient buffer; any other error clears the buffer, so the method returns
                // false.
                StringBuilder targetPath = new StringBuilder(250);
                int result = 0;
                while (result == 0)
                {
                    result = QueryDosDeviceAPI(string.Format(@"{0}:", driveLetter), targetPath, targetPath.Capacity);
                    if (result == 0)
                    {
                        int lastWin32Error = Marshal.GetLastWin32Error();
                        if (lastWin32Error == Constants.ERROR_INSUFFICIENT_BUFFER)
                        {
                            targetPath.EnsureCapacity(targetPath.Capacity + 250);
                            continue;
                        }
                        else
                        {
                            ELROVANDiagnostics.TraceError(Constants.QueryDosDevice_for_0_failed, lastWin32Error, driveLetter);
                            targetPath.Clear();
                            break;
                        }
                    }
                }

                string item = targetPath.ToString();
                if (item.StartsWith(@"\??\"))
                {
                    // This is a replaced drive.
                    isSubsted = true;

                    // Strips the four-character prefix, e.g. "\??\C:\data" becomes "C:\data" with
                    // real letter 'C', and "\??\D:" becomes "D:\".
                    realPath = item.Remove(0, 4);
                    if (realPath.EndsWith(@":"))
                    {
                        realPath = realPath + @"\";
                    }

                    // A doubly prefixed target has the inner prefix replaced by a backslash, and
                    // the real letter is then that backslash, not a drive letter.
                    if (realPath.StartsWith(@"\??"))
                    {
                        realPath = realPath.Replace(@"\??", @"\");
                        realDriveLetter = @"\"[0];
                    }
                    else
                    {
                        realDriveLetter = realPath[0];
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            #endregion

            return isSubsted;
        }

        /// <summary>
        /// Returns (DriveType)(-1) when the path has no root or the root matches neither pattern; a
        /// root starting with two backslashes counts as Remote without any system call.
        /// </summary>
        public static DriveType DetermineDriveType(string path)
        {
            DriveType type = (DriveType)(-1);
            string rootPath = Path.GetPathRoot(path);
            if (!string.IsNullOrWhiteSpace(rootPath))
            {
                if (rootPath.StartsWith(@"\\"))
                {
                    type = DriveType.Remote;
                }
                else if (StringLike.Like(rootPath, @"[A-Za-z]:"))
                {
                    // Goes to the char overload of this method, which is declared in another part
                    // of this partial class.
                    type = DetermineDriveType(rootPath[0]);
                }
            }

            return type;
        }

        /// <summary>
        /// Opens the raw volume for reading and asks for its media types; a reported type other
        /// than Unknown counts as floppy-like media, and an unopenable device returns false.
        /// </summary>
        public static bool IsFloppy(char driveLetter)
        {
            const int ERROR_MORE_DATA = 234;
            IntPtr handle = IntPtr.Zero;
            NativeMethods.DISK_GEOMETRY disk_geometry = new NativeMethods.DISK_GEOMETRY();
            NativeMethods.MEDIA_TYPE media_type = NativeMethods.MEDIA_TYPE.Unknown;
            string path = string.Format(@"\\.\{0}:", driveLetter);
            using (SafeFileHandle probe = NativeMethods.CreateFile(path, NativeMethods.FileAccessModes.GenericRead, NativeMethods.FileShares.Read | NativeMethods.FileShares.Write, IntPtr.Zero, NativeMethods.CreationDisposition.OpenExisting, NativeMethods.FileAttributes.None, IntPtr.Zero))
            {
                if (!probe.IsInvalid)
                {
                    int bytesReturned;
                    handle = probe.DangerousGetHandle();
                    int b = NativeMethods.DeviceIoControl(handle, NativeMethods.IOCTL.IOCTL_STORAGE_GET_MEDIA_TYPES, IntPtr.Zero, 0, ref disk_geometry, Marshal.SizeOf(disk_geometry), out bytesReturned, IntPtr.Zero);
                    // Read before Close so that closing the handle cannot overwrite the error
                    // code.
                    int lastWin32Error = Marshal.GetLastWin32Error();
                    probe.Close();

                    // ERROR_MORE_DATA still fills the first geometry entry, so it is accepted like
                    // success.
                    if (b != 0 || lastWin32Error == ERROR_MORE_DATA)
                    {
                        media_type = disk_geometry.MediaType;
                    }
                }
            }

            return media_type != NativeMethods.MEDIA_TYPE.Unknown;
        }

        public static string GetAvailableFreeSpaceAsString(string path)
        {
            DriveInfo driveInfo = new DriveInfo(path);
            return FormatMemoryBytesString(driveInfo.AvailableFreeSpace);
        }

        /// <summary>
        /// Integer division truncates and keeps the sign: 1536 gives "1 kB", 1048575 gives "1023
        /// kB", -2048 gives "-2 kB". Values from 1 GB up stay in GB, e.g. 5 TB gives "5120 GB".
        /// long.MinValue makes Math.Abs throw OverflowException.
        /// </summary>
        public static string FormatMemoryBytesString(this Int64 numberOfBytes)//Int64 to enable numbers from Pb and above
        {
            string freeSpace;

            Int64 numberOfBytePositive = Math.Abs(numberOfBytes);

            if (numberOfBytePositive < 1024)
            {
                freeSpace = string.Format("{0} Byte", numberOfBytes);
            }
            else if (numberOfBytePositive >= 1024 && numberOfBytePositive < 1048576)
            {
                freeSpace = string.Format("{0} kB", numberOfBytes / 1024);
            }
            else if (numberOfBytePositive >= 1048576 && numberOfBytePositive < 1073741824)
            {
                freeSpace = string.Format("{0} MB", numberOfBytes / 1048576);
            }
            else
            {
                freeSpace = string.Format("{0} GB", numberOfBytes / 1073741824);
            }
            return freeSpace;
        }


        /// <summary>
        /// Each subkey of the current user's network key that is a single letter with a non-empty
        /// remote path becomes a DriveMapping using the Fast connect method; other keys are
        /// skipped.
        /// </summary>
        private static IEnumerable<DriveMapping> GetMappedDrivesFromRegistry()
        {
            List<DriveMapping> result = new List<DriveMapping>();

            try
            {
                foreach (var key in RegistryOperations.GetSubKeyNames(Microsoft.Win32.RegistryHive.CurrentUser, Constants.HKCU_S_NETWORK))
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        var remotePath = RegistryOperations.GetString(Microsoft.Win32.RegistryHive.CurrentUser, Constants.HKCU_S_NETWORK + '\\' + key, Constants.RemotePath_v, "");

                        if (!string.IsNullOrEmpty(remotePath))
                        {
                            if (Char.IsLetter(key, 0))
                            {
                                if (key.Length == 1)
                                {
                                    result.Add(new DriveMapping(key, remotePath, DriveMapping.GetFriendlyName(remotePath), DeviceConnectMethod.Fast));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A registry failure is passed to the handler and the mappings read so far are
                // returned.
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        private static IEnumerable<DriveSubstitute> GetSubstDrives()
        {
            List<DriveSubstitute> result = new List<DriveSubstitute>();

            try
            {
                var drives = Directory.GetLogicalDrives();
                for (int i = 0; i < drives.Length; ++i)
                {
                    char cPath;
                    string realPath;

                    // Logical drive roots such as "E:\" become "E", so the first character is the
                    // letter passed to IsDriveSubsted.
                    var path = drives[i].Replace(@":\", "");
                    if (IsDriveSubsted(path[0], out cPath, out realPath))
                    {
                        result.Add(new DriveSubstitute(path.Substring(0, 1), realPath));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        private static bool IsFastConnected(char driveLetter)
        {
            // A letter counts as fast-connected when its network subkey holds a non-empty remote
            // path; a missing key or value returns the empty default, which gives false.
            return RegistryOperations.GetString(Microsoft.Win32.RegistryHive.CurrentUser, string.Format(Constants.HKCU_S_NETWORK + @"\{0}", driveLetter), Constants.RemotePath_v, string.Empty) != string.Empty;
        }

        public static void ShowConnectDialog()
        {
            DriveManager.ShowConnectDialog(System.IntPtr.Zero);
        }

        public static void ShowConnectDialog(System.IntPtr parentFormHandle)
        {
            // Only positive return codes are raised as Win32Exception; zero and negative results
            // return normally.
            int error = DriveManager.WNetConnectionDialogAPI(parentFormHandle, 1);
            if (error > 0)
            {
                throw new Win32Exception(error);
            }
        }

        public static void ShowDisconnectDialog()
        {
            DriveManager.ShowDisconnectDialog(System.IntPtr.Zero);
        }

        public static void ShowDisconnectDialog(System.IntPtr parentFormHandle)
        {
            // Follows the same error rule as ShowConnectDialog: a positive code throws, and
            // anything else returns normally.
            int error = DriveManager.WNetDisconnectDialogAPI(parentFormHandle, 1);
            if (error > 0)
            {
                throw new Win32Exception(error);
            }
        }
    }
}
