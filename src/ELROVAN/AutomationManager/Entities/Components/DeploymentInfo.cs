/*
 * Carries three deployment fields and no logic; AgentFullEntity creates one per agent, and each
 * field keeps its default until set.
 */
#region Directives

using System;
using System.Xml.Serialization;

#endregion

namespace ELROVAN.AutomationManager.Entities.Components
{
  public class DeploymentInfo : IEntity
  {
    public string DeployedBy { get; set; }
    public DateTime DeployedOn { get; set; }
    public string DeploymentMethod { get; set; }
  }
}
