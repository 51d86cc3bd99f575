/*
 * Links an agent, an agent job and a master job to a CSN, with an obsolete flag.
 * RunbookMasterJobId is nullable and stays null when unset.
 */
#region Directives

using System;

#endregion

namespace ELROVAN.AutomationManager.Entities.SnapshotIntelligence
{
  public class ChangeSetJobHistoryInfo
  {
    #region Public Properties

    public Guid AgentId { get; set; }
    public Guid AgentJobId { get; set; }
    public Guid MasterJobId { get; set; }
    public Guid? RunbookMasterJobId { get; set; }
    public bool IsObsolete { get; set; }
    public int CSN { get; set; }

    #endregion
  }
}
