/*
 * Holds two system fields with non-default start values: Info begins at -1 instead of 0, and
 * SystemType begins at Unknown.
 */
#region Directives

using System.Xml.Serialization;

using ELROVAN.AutomationManager.Enums;

#endregion

namespace ELROVAN.AutomationManager.Entities.Components
{
  public class SystemInfo : IEntity
  {
    #region Public Properties

    public int Info { get; set; }
    public SystemType SystemType { get; set; }

    #endregion

    public SystemInfo()
    {
      Info = -1;
      SystemType = SystemType.Unknown;
    }
  }
}
