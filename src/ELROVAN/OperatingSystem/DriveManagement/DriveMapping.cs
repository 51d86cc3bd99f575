using GalvoMex;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Microsoft.Win32;
using System.IO;

namespace ELROVAN.OperatingSystem.DriveManagement
{
  /// <summary>
  /// Represents a mapping of a local drive to a network share.
  /// </summary>
  public class DriveMapping : VirtualDrive
  {
    /// <summary>
    /// Registry key where mounted drives are stored (HKCU)
    /// </summary>
    private const string REG_MOUNTPOINTS2 = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2";
    /// <summary>
    /// Value name used within network drives storing the friendly label for explorer
    /// </summary>
    private const string FRIENDLY_NAME_VAL = @"_LabelFromReg";

    /// <summary>
    /// Lock object used for creation of the next free drive.
    /// </summary>
    private static readonly object _NextFreeDriveLock = new object();

    /// <summary>
    /// The password to be used in connection with network drive mapping
    /// </summary>
    private SecureString _password = null;
    /// <summary>
    /// The username to be used in connection with network drive mapping
    /// </summary>
    private string _username = null;

    [DllImport("mpr", SetLastError = true)]
    private static extern int WNetGetConnection(
        [MarshalAs(UnmanagedType.LPTStr)]
        string localDrive,
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 1)]
        byte[] remoteName,
        ref int bufferLength);

    [DllImport("mpr", EntryPoint = "WNetAddConnection2A", CharSet = CharSet.Ansi, SetLastError = true)]
    private static extern int WNetAddConnection(
        ref NetResource netElrovanStruct,
        string password,
        string username,
        ShareFlags flags);

    [DllImport("mpr", EntryPoint = "WNetCancelConnection2A", CharSet = CharSet.Ansi, SetLastError = true)]
    private static extern int WNetCancelConnection(
        string name,
        ShareFlags flags,
        int force);

    /// <summary>
    /// Gets or sets the type of mapping action that should be performed from the 
    /// drive mapping.
    /// </summary>
    /// <value>The type of the mapping action.</value>
    public MappingActionType MappingActionType { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to store the credentials 
    /// used for the connection in Windows Credentials Manager.
    /// </summary>
    /// <value>
    /// <c>true</c> if the credentials should be persisted; otherwise, <c>false</c>.
    /// </value>
    public bool SaveCredentials { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the user should be prompted for 
    /// credentials when required.
    /// </summary>
    /// <value>
    /// <c>true</c> if the user should be prompted; otherwise, <c>false</c>.
    /// </value>
    public bool PromptForCredentials { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the connection should be made interactively.
    /// </summary>
    /// <value>
    /// <c>true</c> if to connect interactively; otherwise, <c>false</c>.
    /// </value>
    public bool ConnectInteractive { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the operatoin should find the 
    /// next free drive letter.
    /// </summary>
    /// <value>
    /// <c>true</c> if to to automatically find the next free drive; otherwise, <c>false</c>.
    /// </value>
    public bool AutoFindNextFreeDrive { get; set; }

    /// <summary>
    /// Gets or sets a friendly label used for the drive
    /// </summary>
    /// <value>
    /// The name of the friendly
    /// </value>
    public string FriendlyName { get; set; }

    /// <summary>
    /// Gets the username.
    /// </summary>
    /// <value>The username.</value>
    public string Username
    {
      get { return _username; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DriveMapping"/> class.
    /// </summary>
    /// <param name="localDevice">The local device.</param>
    /// <param name="targetPath">The target path.</param>
    public DriveMapping(string localDevice, string targetPath)
      : this(localDevice, targetPath, null, DeviceConnectMethod.Normal)
    {

    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DriveMapping"/> class.
    /// </summary>
    /// <param name="localDevice">The local device.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="connectMethod">The connect method.</param>
    public DriveMapping(string localDevice, string targetPath, DeviceConnectMethod connectMethod)
      : this(localDevice, targetPath, null, connectMethod)
    {

    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DriveMapping"/> class.
    /// </summary>
    /// <param name="localDevice">The local device.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="friendlyName">Name of the friendly.</param>
    public DriveMapping(string localDevice, string targetPath, string friendlyName)
      : this(localDevice, targetPath, friendlyName, DeviceConnectMethod.Normal)
    {

    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DriveMapping"/> class.
    /// </summary>
    /// <param name="localDevice">The local device.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="friendlyName">Name of the friendly.</param>
    /// <param name="connectMethod">The connect method.</param>
    public DriveMapping(string localDevice, string targetPath, string friendlyName, DeviceConnectMethod connectMethod)
      :base(localDevice, targetPath)
    {
      ConnectMethod = connectMethod;
      FriendlyName = friendlyName;

      //default values
      MappingActionType = MappingActionType.Map;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DriveMapping"/> class.
    /// </summary>
    /// <param name="localDevice">The local device.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="friendlyName">Name of the friendly.</param>
    /// <param name="connectMethod">The connect method.</param>
    /// <param name="userName">Name of the user.</param>
    /// <param name="password">The password.</param>
    public DriveMapping(string localDevice, string targetPath, string friendlyName, DeviceConnectMethod connectMethod, string userName, SecureString password)
      : this(localDevice, targetPath, friendlyName, connectMethod)
    {
      _username = userName;
      _password = password;
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      return string.Format("{0}->{1}", LocalDevice, TargetPath);
    }

    /// <summary>
    /// Determines whether the specified <see cref="object"/>, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="object"/> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="object"/> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object obj)
    {
      DriveMapping leftHandSide = obj as DriveMapping;

      if (leftHandSide == null)
      {
        return false;
      }

      if (!string.Equals(leftHandSide.LocalDevice, LocalDevice, StringComparison.InvariantCultureIgnoreCase))
      {
        return false;
      }
      if (!string.Equals(leftHandSide.TargetPath, TargetPath, StringComparison.InvariantCultureIgnoreCase))
      {
        return false;
      }
      if (!string.Equals(leftHandSide.Username, Username, StringComparison.InvariantCultureIgnoreCase))
      {
        return false;
      }
      if (!string.Equals(leftHandSide.FriendlyName, FriendlyName, StringComparison.InvariantCultureIgnoreCase))
      {
        return false;
      }
      if (!object.Equals(leftHandSide._password, _password))
      {
        return false;
      }
      if (!object.Equals(leftHandSide.ConnectMethod, ConnectMethod))
      {
        return false;
      }

      return object.Equals(leftHandSide.PromptForCredentials, PromptForCredentials);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
    /// </returns>
    public override int GetHashCode()
    {
      return string.Concat(LocalDevice, TargetPath, FriendlyName, Username, _password, ConnectMethod, PromptForCredentials.ToString()).GetHashCode();
    }

    /// <summary>
    /// Tries to map.
    /// </summary>
    /// <returns>
    /// The result
    /// </returns>
    public override GalvoMex.Result TryMake()
    {
      return this.TryMake(false);
    }

    /// <summary>
    /// Tries to map.
    /// </summary>
    /// <param name="overwrite">Overwrite existing drive</param>
    /// <returns>
    /// The result
    /// </returns>
    public GalvoMex.Result TryMake(bool overwrite)
    {
      return TryMapDrive(this, overwrite);
    }

    /// <summary>
    /// Maps the specified overwrite.
    /// </summary>
    /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
    /// <returns></returns>
    public GalvoMex.Result Make(bool overwrite)
    {
      return DriveMapping.MapDrive(this, overwrite);
    }

    /// <summary>
    /// Tries to unmap.
    /// </summary>
    /// <param name="force">true to force the action</param>
    /// <returns>
    /// The result
    /// </returns>
    public override GalvoMex.Result TryUnMake(bool force)
    {
      return TryUnmapDrive(this, force);
    }

    /// <summary>
    /// Maps the specified driveMapping.
    /// </summary>
    /// <param name="driveMapping">The driveMapping.</param>
    /// <returns></returns>
    public static GalvoMex.Result MapDrive(DriveMapping driveMapping)
    {
      return MapDrive(driveMapping, false);
    }

    /// <summary>
    /// Maps the specified driveMapping.
    /// </summary>
    /// <param name="driveMapping">The driveMapping.</param>
    /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
    /// <returns></returns>
    public static GalvoMex.Result MapDrive(DriveMapping driveMapping, bool overwrite)
    {      
      GalvoMex.Result result = DriveMapping.TryMapDrive(driveMapping, overwrite);
      if (!result)
      {
        FailedResult failedResult = result as FailedResult;
        if (failedResult.Exception != null)
        {
          ExceptionHandler.HandleException(failedResult.Exception);
        }
      }
      return result;
    }

    /// <summary>
    /// Tries the map drive.
    /// </summary>
    /// <param name="driveMapping">The driveMapping.</param>
    /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
    /// <returns>The <see cref="GalvoMex.Result"/></returns>
    /// <exception cref="System.ArgumentNullException">driveMapping</exception>
    public static GalvoMex.Result TryMapDrive(DriveMapping driveMapping, bool overwrite)
    {
      if (driveMapping == null)
      {
        throw new ArgumentNullException("driveMapping");
      }

      GalvoMex.Result mapped;

      switch (driveMapping.ConnectMethod)
      {
        case DeviceConnectMethod.ApiFast:
          mapped = TryNetUseFast(driveMapping, true);
          break;

        default:
          if (overwrite && !driveMapping.AutoFindNextFreeDrive && driveMapping.LocalDevice != null)
          {
            if (DriveManager.IsDriveMapped(driveMapping.LocalDevice))
            {
              TryNetUseDelete(driveMapping, true);
            }
          }

          mapped = TryNetUse(driveMapping);
          break;
      }

      if (mapped)
      {
        if (!string.Equals(GetFriendlyName(driveMapping.TargetPath), driveMapping.FriendlyName, StringComparison.InvariantCultureIgnoreCase))
        {
          CreateFriendlyName(driveMapping.TargetPath, driveMapping.FriendlyName);
        }
      }

      return mapped;
    }

    /// <summary>
    /// Unmaps the specified driveMapping.
    /// </summary>
    /// <param name="driveMapping">The driveMapping.</param>
    /// <param name="force">Enable to ignore existing resource connections when closing the connection.</param>
    public static GalvoMex.Result UnmapDrive(DriveMapping driveMapping, bool force)
    {
      GalvoMex.FailedResult failedResult = null;
      GalvoMex.Result result = DriveMapping.TryUnmapDrive(driveMapping, force);
      if (!result)
      {
        failedResult = result as FailedResult;
        if (failedResult.Exception != null)
        {
          throw failedResult.Exception;
        }
      }
      return result;
    }

    /// <summary>
    /// Tries the unmap drive.
    /// </summary>
    /// <param name="driveMapping">The driveMapping.</param>
    /// <param name="force">Enable to ignore existing resource connections when closing the connection.</param>
    /// <returns>The <see cref="GalvoMex.Result"/></returns>
    /// <exception cref="System.ArgumentNullException">driveMapping</exception>
    public static GalvoMex.Result TryUnmapDrive(DriveMapping driveMapping, bool force)
    {
      if (driveMapping == null)
      {
        throw new ArgumentNullException("driveMapping");
      }

      ELROVANDiagnostics.TraceInfo("Unamping drive: {0}->{1}", driveMapping.LocalDevice, driveMapping.TargetPath);

      GalvoMex.Result result;
      switch (driveMapping.ConnectMethod)
      {
        case DeviceConnectMethod.ApiFast:
          result = TryNetUseDeleteFast(driveMapping);
          try
          {
            if (!string.IsNullOrWhiteSpace(GetMappedShareName(driveMapping.LocalDevice)))
            {
              result = TryNetUseDelete(driveMapping, force);
            }
          }
          catch (Exception ex)
          {
            ELROVANDiagnostics.TraceInfo("No network connection found for drive '{0}': {1}", driveMapping.LocalDevice, ex.Message);
          }
          break;

        default:
          result = TryNetUseDelete(driveMapping, force);
          break;
      }
      if (result)
      {
        DriveMapping.RemoveFriendlyName(driveMapping.TargetPath);
      }
      return result;
    }

    #region Static Helpers

    /// <summary>
    /// Get the string for a mapped drive - the no longer valid behaviour of UNC paths being
    /// converted to the mappped drives has been disabled.
    /// </summary>
    /// <param name="localDrive">The drive letter we are checking</param>
    /// <returns>string - the network target</returns>
    /// <exception cref="System.Exception">localDrive was null or empty string, or the network
    /// target could not be determined.</exception>
    public static string GetMappedShareName(string localDrive)
    {
      int bufferSize;
      byte[] name;
      int result;

      //ascii translation page to use
      Encoding encode = Encoding.GetEncoding(1252);

      if (string.IsNullOrEmpty(localDrive))
      {
        throw new Exception("Parameter 'localDrive' was not specified.");
      }
      
      localDrive = Helper.MakeValidDriveLetter(localDrive, true);

      bufferSize = 255;
      name = new byte[bufferSize];

      //get the drive string
      result = WNetGetConnection(localDrive, name, ref bufferSize);

      switch (result)
      {
        case 1201:
          throw new Exception("A connection was attempted to a network unable to be determined.");
        case 1200:
          throw new Exception("A connection was attempted to a bad device.");
        case 234:
          throw new Exception("More data is available memory.");
        case 1203:
        case 1222:
          throw new Exception("Unable to make connecion to the network.");
        case 1208:
          throw new Exception(string.Format("A connection exists to the remote name, but it is no longer valid.", result));
        case 2250:
          throw new Exception("The network provider supplied is not currently allowed.");

        default:
          return encode.GetString(name, 0, bufferSize).TrimEnd(new char[] { '\0' });
      }
    }

    #endregion

    #region Mapping Operations

    /// <summary>
    /// Tries to map the drive.
    /// </summary>
    /// <param name="persistent">if set to <c>true</c> [persistent].</param>
    /// <returns></returns>
    private GalvoMex.Result TryMap(bool persistent)
    {
      lock (AutoFindNextFreeDrive ? _NextFreeDriveLock : new object())
      {
        if (AutoFindNextFreeDrive)
        {
          //get the next free drive
          LocalDevice = DriveManager.NextFreeDrive(false);
          if (string.IsNullOrEmpty(LocalDevice))
          {
            return new FailedResult(new Exception("Cannot map use next free drive mapping because no more free drive letters are available"));
          }
        }

        ResourceType resourceType = DetermineResourceType(LocalDevice);

        // Create a NETRESOURCE structure and initialize it.
        NetResource netResource = new NetResource();
        netResource.Scope = 2;
        netResource.LocalDrive = LocalDevice;
        netResource.Type = (int)resourceType;
        netResource.Usage = 1;
        netResource.DisplayType = 3;
        //Set the remote name
        netResource.RemoteName = this.TargetPath;

        ShareFlags shareFlags = ShareFlags.None;

        if (SaveCredentials)
        {
          shareFlags |= ShareFlags.SaveCredentials;
        }
        if (persistent)
        {
          shareFlags |= ShareFlags.RestoreOnLogon;
        }
        if (PromptForCredentials)
        {
          shareFlags |= ShareFlags.Prompt | ShareFlags.Interactive;
        }
        if (ConnectInteractive || _password.ToNormalString() == string.Empty)
        {
          shareFlags |= ShareFlags.Interactive;
          _password = null;
        }

        if (string.IsNullOrEmpty(_username))
        {
          _username = null;
        }
        if (string.IsNullOrEmpty(_password.ToNormalString()))
        {
          _password = null;
        }

        // Call the WNetAddConnection2 function to make the connection
        int result = WNetAddConnection(ref netResource, _password.ToNormalString(), _username, shareFlags);

        // Check the result of the functin call.
        if (result != 0)
        {
          // Trace that the connection of this drive failed.
          Win32Exception exception = new Win32Exception(result);
          ELROVANDiagnostics.TraceError("Failed to map drive: {0}->{1}: {2}", LocalDevice, this.TargetPath, exception.ToString());
          return new FailedResult(exception);
        }
        else
        {
          // Trace that this drive is connected.
          ELROVANDiagnostics.TraceInfo("Succeeded in mapping drive: {0}->{1}", LocalDevice, this.TargetPath);
          return GalvoMex.Result.OKResult;
        }
      }
    }

    /// <summary>
    /// Tries the unmap api.
    /// </summary>
    /// <param name="mapping">The mapping.</param>
    /// <param name="force">if set to <c>true</c> [force].</param>
    /// <returns></returns>
    private static GalvoMex.Result TryUnmapApi(DriveMapping mapping, bool force)
    {
      // value 1 also means CONNECT_UPDATE_PROFILE when cancelling a connection
      ShareFlags flags = ShareFlags.RestoreOnLogon;

      int result;
      if (mapping.LocalDevice == null)
      {
        result = WNetCancelConnection(mapping.TargetPath, flags, Convert.ToInt32(force));
      }
      else
      {
        result = WNetCancelConnection(mapping.LocalDevice, flags, Convert.ToInt32(force));
      }

      if (result != 0)
      {
        return new FailedResult(new Win32Exception(result));
      }
      return GalvoMex.Result.OKResult;
    }

    /// <summary>
    /// Tries the net use.
    /// </summary>
    /// <param name="driveMapping">The drive mapping.</param>
    /// <param name="persistent">if set to <c>true</c> [persistent].</param>
    /// <returns>GalvoMex.Result</returns>
    private static GalvoMex.Result TryNetUse(DriveMapping driveMapping, bool persistent = false)
    {
      return driveMapping.TryMap(persistent);
    }

    /// <summary>
    /// Tries the net use fast.
    /// </summary>
    /// <param name="driveMapping">The drive mapping.</param>
    /// <param name="createVolatile">if set to <c>true</c> [create volatile].</param>
    /// <returns></returns>
    private static GalvoMex.Result TryNetUseFast(DriveMapping driveMapping, bool createVolatile = true)
    {
      GalvoMex.Result result;
      try
      {
        bool success = true;
        string keyPath = Path.Combine(REG_MOUNTPOINTS2, Helper.MakeValidDriveLetter(driveMapping.LocalDevice, false));

        success &= RegistryOperations.SetString(RegistryHive.CurrentUser, keyPath, nameof(_RemoteDriveSettings.RemotePath), driveMapping.TargetPath, false);
        success &= RegistryOperations.SetString(RegistryHive.CurrentUser, keyPath, nameof(_RemoteDriveSettings.UserName), driveMapping.Username == null ? string.Empty : driveMapping.Username, false);
        success &= RegistryOperations.SetDWord(RegistryHive.CurrentUser, keyPath, nameof(_RemoteDriveSettings.ConnectionType), 1, false);
        success &= RegistryOperations.SetDWord(RegistryHive.CurrentUser, keyPath, nameof(_RemoteDriveSettings.ProviderType), 0x00020000, false);

        result = success ? GalvoMex.Result.OKResult : new GalvoMex.FailedResult($@"Unable to create mapping in register for drive '{RegistryHive.CurrentUser}\{keyPath}'");
      }
      catch (Exception ex)
      {
        result = new FailedResult(ex);
      }

      if (!result)
      {
        ELROVANDiagnostics.TraceError("Failed to map drive using fast registry method: {0}->{1}: {2}", driveMapping.LocalDevice, driveMapping.TargetPath, result.Error);
      }
      else
      {
        ELROVANDiagnostics.TraceInfo("Succeeded in mapping drive using fast registry method: {0}->{1}", driveMapping.LocalDevice, driveMapping.TargetPath);
      }
      return result;
    }

    /// <summary>
    /// Tries the net use delete.
    /// </summary>
    /// <param name="driveMapping">The drive mapping.</param>
    /// <param name="force">if set to <c>true</c> [force].</param>
    /// <returns>The result</returns>
    private static GalvoMex.Result TryNetUseDelete(DriveMapping driveMapping, bool force)
    {
      GalvoMex.Result result;
      try
      {
        result = TryUnmapApi(driveMapping, force);
      }
      catch (Exception ex)
      {
        result = new FailedResult(ex);
      }

      if (!result)
      {
        ELROVANDiagnostics.TraceError("Failed to unmap from drive '{0}': {1}", driveMapping.ToString(), result.Error);
      }
      else
      {
        ELROVANDiagnostics.TraceInfo("Succeeded in unamping drive '{0}'", driveMapping.ToString());
      }
      return result;
    }

    /// <summary>
    /// Tries the net use delete fast.
    /// </summary>
    /// <param name="driveMapping">The drive mapping.</param>
    /// <returns>GalvoMex.Result</returns>
    private static GalvoMex.Result TryNetUseDeleteFast(VirtualDrive driveMapping)
    {
      string target = Helper.MakeValidDriveLetter(driveMapping.LocalDevice, false);
      GalvoMex.Result result;
      try
      {
        result = RegistryOperations.DeleteKey(RegistryHive.CurrentUser, Path.Combine(REG_MOUNTPOINTS2, target)) ? GalvoMex.Result.OKResult : new GalvoMex.FailedResult(string.Format(@"Unable to delete registry '{0}'", Path.Combine(RegistryHive.CurrentUser.ToString(), REG_MOUNTPOINTS2, target)));
      }
      catch (Exception ex)
      {
        result = new FailedResult(ex);
      }

      if (!result)
      {
        ELROVANDiagnostics.TraceError("Failed to unmap registry drive '{0}': {1}", target, result.Error);
      }
      else
      {
        ELROVANDiagnostics.TraceInfo("Succeeded in unmapping fast drive: {0}", target);
      }
      return result;
    }

    /// <summary>
    /// Determines the resource type.
    /// </summary>
    /// <param name="localDevice">The local device value.</param>
    /// <returns>The resource type</returns>
    private ResourceType DetermineResourceType(string localDevice)
    {
      ResourceType resourceType = ResourceType.Disk;
      if (string.IsNullOrEmpty(localDevice))
      {
        if (StringLike.Like(TargetPath, "printers"))
        {
          resourceType = ResourceType.Any;
        }
      }
      else if (localDevice.StartsWith("@"))
      {
        resourceType = ResourceType.Print;
      }
      else if (localDevice.StartsWith("*"))
      {
        resourceType = ResourceType.Any;
      }
      return resourceType;
    }

    #endregion Mapping Operations

    #region Friendly Names (Explorer Only)

    /// <summary>
    /// Creates the friendly name.
    /// </summary>
    /// <param name="shareName">Name of the share (e.g. \\path\path2, \\path or &lt;none&gt;).</param>
    /// <param name="friendlyName">The friendly name.</param>
    public static void CreateFriendlyName(string shareName, string friendlyName)
    {  
      if (!string.IsNullOrEmpty(shareName))
      {
        if (string.IsNullOrEmpty(friendlyName))
        {
          RemoveFriendlyName(shareName);
        }
        else
        {
          shareName = shareName.Replace(@"\", @"#");
          string key = string.Format(@"{0}\{1}", DriveMapping.REG_MOUNTPOINTS2, shareName);
          if (!RegistryOperations.KeyExists(Microsoft.Win32.RegistryHive.CurrentUser, key))
          {
            RegistryOperations.CreateKey(Microsoft.Win32.RegistryHive.CurrentUser, key);
          }
          RegistryOperations.SetString(Microsoft.Win32.RegistryHive.CurrentUser, key, FRIENDLY_NAME_VAL, friendlyName);
        }
      }
    }

    /// <summary>
    /// Removes the friendly name.
    /// </summary>
    /// <param name="shareName">Name of the share.</param>
    public static void RemoveFriendlyName(string shareName)
    {
      if (!string.IsNullOrEmpty(shareName))
      {
        shareName = shareName.Replace("\\", "#");
        string key = string.Format(@"{0}\{1}", DriveMapping.REG_MOUNTPOINTS2, shareName);
        if (RegistryOperations.KeyExists(Microsoft.Win32.RegistryHive.CurrentUser, key))
        {
          RegistryOperations.DeleteKey(Microsoft.Win32.RegistryHive.CurrentUser, key);
        }
      }
    }

    /// <summary>
    /// Gets the name of the friendly.
    /// </summary>
    /// <param name="shareName">Name of the share.</param>
    /// <returns></returns>
    public static string GetFriendlyName(string shareName)
    {
      if (!string.IsNullOrEmpty(shareName))
      {
        shareName = shareName.Replace("\\", "#");
        string key = string.Format(@"{0}\{1}", DriveMapping.REG_MOUNTPOINTS2, shareName);
        return RegistryOperations.GetString(Microsoft.Win32.RegistryHive.CurrentUser, key, FRIENDLY_NAME_VAL);
      }
      return null;
    }

    #endregion Friendly Names

    #region Nested types

    private struct NetResource
    {
      public int Scope;
      public int Type;
      public int DisplayType;
      public int Usage;
      public string LocalDrive;
      public string RemoteName;
      public readonly string Comment;
      public readonly string Provider;
    }

    [Flags]
    private enum ShareFlags
    {
      None = 0,
      RestoreOnLogon = 0x00000001,
      Interactive = 0x00000008,
      Prompt = 0x00000010,
      SaveCredentials = 0x00001000,
    }

    #endregion
  }
}
