/*
 * Adds an agent job id to the CSN and JSN pair held by ChangeSetInfo.
 */
#region Directives

using System;

using GalvoMex;

#endregion

namespace ELROVAN.AutomationManager.Entities.SnapshotIntelligence
{
  public class AgentJobChangeSetInfo : ChangeSetInfo
  {
    #region Public Properties

    public Guid AgentJobId { get; private set; }

    #endregion

    #region Constructors

    public AgentJobChangeSetInfo(Guid agentJobId, int csn, int jsn)
      : base(csn, jsn)
    {
      AgentJobId = agentJobId;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Extends the base text with the job id: csn 5 and jsn 12 give "AgentJobId: &lt;id&gt; - CSN 5
    /// - JSN 12", with the id text produced by ToELROVANString.
    /// </summary>
    public override string ToString()
    {
      return string.Format("AgentJobId: {0} - CSN {1} - JSN {2}",
        AgentJobId.ToELROVANString(), 
        CSN, 
        JSN);
    }

    #endregion
  }
}
