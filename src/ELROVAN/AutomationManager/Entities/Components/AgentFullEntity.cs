/*
 * Holds the full record for one agent: domain and version strings, OS, system, deployment,
 * extended and network info objects, two free-space integers, dispatcher names, an encryption flag
 * and an optional team id. The class extends AgentBaseEntity and is exposed through
 * IComponentFullEntity. The constructor creates each of the five nested info objects, so a new
 * instance can be filled member by member without null checks.
 */
#region Directives

using System;
using System.Security.Cryptography;

using ELROVAN.AutomationManager.Enums;

using ELROVAN.OperatingSystem.Diagnostics;
using ELROVAN.OperatingSystem.Networking;
using ELROVAN.OperatingSystem.Management;

using GalvoMex;

#endregion

namespace ELROVAN.AutomationManager.Entities.Components
{
  public class AgentFullEntity : AgentBaseEntity, IComponentFullEntity
  {
    public string Domain { get; set; }
    public string Version { get; set; }

    public OSInfo OSInfo { get; set; }
    public SystemInfo SystemInfo { get; set; }
    /// <summary>
    /// Only this class and its subclasses can replace the DeploymentInfo object; other code changes
    /// the fields of the instance the constructor created.
    /// </summary>
    public DeploymentInfo DeploymentInfo { get; protected set; }

    public DateTime LastContact { get; set; }

    public int FreeSpaceTemp { get; set; }
    public int FreeSpaceProgramFiles { get; set; }

    public AgentExtendedInfo ExtendedInfo { get; set; }
    public NetworkInterfaceInfo NetworkInfo { get; set; }
    
    public string LastDispatcher { get; set; }
    public string FirstDispatcher { get; set; }

    public bool UseWDEncryption { get; set; }

    public Guid? PrimaryTeamID { get; set; }

    /// <summary>
    /// Domain and Version stay null here, while the dispatcher names start empty. LastContact
    /// starts at DateTime.MinValue and PrimaryTeamID at null.
    /// </summary>
    public AgentFullEntity()
    {
      OSInfo = new OSInfo();
      DeploymentInfo = new DeploymentInfo();

      FreeSpaceTemp = 0;
      FreeSpaceProgramFiles = 0;

      NetworkInfo = new NetworkInterfaceInfo();

      LastDispatcher = string.Empty;
      FirstDispatcher = string.Empty;
      
      SystemInfo = new SystemInfo();
      ExtendedInfo = new AgentExtendedInfo();
    }
  }
}
