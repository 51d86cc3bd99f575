/*
 * Flat record of one change set row for an agent, holding CSN, FJSN, LJSN, the parent CSN and
 * LJSN, an active flag and a process id. The start and stop times are nullable and stay null until
 * set.
 */
#region Directives

using System;

#endregion

namespace ELROVAN.AutomationManager.Entities.SnapshotIntelligence
{
  public class ChangeSetEntity : IEntity
  {
    #region Public Properties

    public Guid RowId { get; set; }
    public Guid AgentId { get; set; }
    public int CSN { get; set; }
    public int FJSN { get; set; }
    public int LJSN { get; set; }
    public int ParentCSN { get; set; }
    public int ParentLJSN { get; set; }
    public DateTime? StartDateTime { get; set; }
    public DateTime? StopDateTime { get; set; }
    public bool IsActive { get; set; }

    public Guid ProcessGuid { get; set; }

    #endregion
  }
}
