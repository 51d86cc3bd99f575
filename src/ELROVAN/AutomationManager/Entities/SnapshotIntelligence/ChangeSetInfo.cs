/*
 * Immutable CSN and JSN pair, both set once in the constructor. ToString with csn 3 and jsn 7
 * gives "CSN 3 - JSN 7", and AgentJobChangeSetInfo builds on this format.
 */
#region Directives


#endregion

namespace ELROVAN.AutomationManager.Entities.SnapshotIntelligence
{
  public class ChangeSetInfo
  {
    #region Public Properties

    public int CSN { get; private set; }
    public int JSN { get; private set; }

    #endregion

    #region Constructors

    public ChangeSetInfo(int csn, int jsn)
    {
      CSN = csn;
      JSN = jsn;
    }

    #endregion

    #region Public Methods

    public override string ToString()
    {
      return string.Format("CSN {0} - JSN {1}", CSN, JSN);
    }

    #endregion
  }
}
