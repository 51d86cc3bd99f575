/*
 * Pairs a job id with a name; both start at their defaults.
 */
#region Directives

using System;

#endregion

namespace ELROVAN.AutomationManager.Entities.SnapshotIntelligence
{
  public class LastJobInfo
  {
    #region Public Properties

    public Guid LastJobId { get; set; }
    public string Name { get; set; }

    #endregion
  }
}
