using System;
using System.Collections.Generic;
using GalvoMex;

namespace ELROVAN.OperatingSystem.DriveManagement
{
    /// <summary>
    /// A drive letter that points somewhere else: a network mapping (<see cref="DriveMapping"/>) or a
    /// substitution (<see cref="DriveSubstitute"/>). A drive whose target lies on another drive letter depends on
    /// that drive, so <see cref="VirtualDriveList"/> makes it after that one.
    /// </summary>
    public abstract class VirtualDrive : Core.Collections.IDependency<char>
    {
        protected VirtualDrive(string localDevice, string targetPath)
        {
            LocalDevice = localDevice;
            TargetPath = targetPath;
        }

        /// <summary>
        /// Gets or sets the local device, e.g. "X:" (or "X"); null for a connection without a drive letter.
        /// </summary>
        public string LocalDevice { get; set; }

        /// <summary>
        /// Gets or sets the target: a share (\\server\share) or a path.
        /// </summary>
        public string TargetPath { get; set; }

        public DeviceConnectMethod ConnectMethod { get; protected set; }

        /// <summary>
        /// Gets the drive letter (upper case) of <see cref="LocalDevice"/>; '\0' when there is none.
        /// </summary>
        public char DriveLetter
        {
            get { return string.IsNullOrEmpty(LocalDevice) ? '\0' : char.ToUpperInvariant(LocalDevice[0]); }
        }

        /// <summary>
        /// Gets the identity of the drive: its local device as "X:".
        /// </summary>
        public string ID
        {
            get { return string.IsNullOrEmpty(LocalDevice) ? string.Empty : Helper.MakeValidDriveLetter(LocalDevice, true).ToUpperInvariant(); }
        }

        public abstract Result TryMake();

        public abstract Result TryUnMake(bool force);

        /// <summary>
        /// Makes the drive; a failure is handled (reported) and returned.
        /// </summary>
        public Result Make()
        {
            return HandleFailure(TryMake());
        }

        /// <summary>
        /// Removes the drive; a failure is handled (reported) and returned.
        /// </summary>
        public Result Unmake(bool force)
        {
            return HandleFailure(TryUnMake(force));
        }

        private static Result HandleFailure(Result result)
        {
            var failedResult = result as FailedResult;
            if (failedResult != null && failedResult.Exception != null)
            {
                ExceptionHandler.HandleException(failedResult.Exception);
            }

            return result;
        }

        IEnumerable<char> Core.Collections.IDependency<char>.Dependencies
        {
            get
            {
                if (TargetPath != null && TargetPath.Length >= 2 && TargetPath[1] == ':' && char.IsLetter(TargetPath[0]))
                {
                    yield return char.ToUpperInvariant(TargetPath[0]);
                }
            }
        }

        bool Core.Collections.IDependency<char>.IdentifiesDependency(char dependency)
        {
            return char.ToUpperInvariant(dependency) == DriveLetter;
        }
    }

    /// <summary>
    /// How a drive is connected.
    /// </summary>
    public enum DeviceConnectMethod
    {
        /// <summary>Through the network API (WNetAddConnection2).</summary>
        Normal,

        /// <summary>A persisted connection read from the registry (HKCU\Network).</summary>
        Fast,

        /// <summary>Written directly to the registry, without the network API.</summary>
        ApiFast
    }

    /// <summary>
    /// What <see cref="DriveManager.MapDrives(VirtualDriveList, bool)"/> does with a <see cref="DriveMapping"/>.
    /// </summary>
    public enum MappingActionType
    {
        None,
        Map,
        Unmap,
        Skip
    }

    /// <summary>
    /// The kinds of drives <see cref="DriveManager.GetMappedDevices"/> reads.
    /// </summary>
    [Flags]
    public enum MappedDeviceTypes
    {
        SessionMappings = 1,
        PersistedMappings = 2,
        Substitutes = 4,
        All = SessionMappings | PersistedMappings | Substitutes
    }

    /// <summary>
    /// NETRESOURCE dwType values.
    /// </summary>
    public enum ResourceType
    {
        Any = 0,
        Disk = 1,
        Print = 2
    }

    /// <summary>
    /// The kind of a drive (GetDriveType values).
    /// </summary>
    public enum DriveType
    {
        Unknown = 0,
        NoRootDirectory = 1,
        Removable = 2,
        Fixed = 3,
        Remote = 4,
        CDRom = 5,
        RamDisk = 6
    }

    /// <summary>
    /// The values of a drive connection kept in the registry (their names are the registry value names).
    /// </summary>
    internal sealed class _RemoteDriveSettings
    {
        public string RemotePath { get; set; }
        public string UserName { get; set; }
        public int ConnectionType { get; set; }
        public int ProviderType { get; set; }
    }

    internal static class Constants
    {
        internal const string HKCU_S_ELROVAN_WORKSPACE2009_DIAGNOSTICS = @"Software\ELROVAN\Workspace2009\Diagnostics";
        internal const string HKCU_S_NETWORK = "Network";
        internal const string RemotePath_v = "RemotePath";
        internal const int ERROR_INSUFFICIENT_BUFFER = 122;
        internal const string QueryDosDevice_for_0_failed = "QueryDosDevice for drive {1}: failed with error {0}";

        /// <summary>Patterns (Like) of a UNC path and of a bare drive.</summary>
        internal const string UncPattern = @"\\*";
        internal const string DevicePattern = "[A-Za-z]:";
    }

    internal static class I18n
    {
        internal const string _Traced_AlreadyConnectedToDevice = "Device {0} is already connected; reconnecting it to {1}";
    }
}
