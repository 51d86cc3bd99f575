/*
 * Adds domain, version, OS, system, offset and last-contact data to a component; DeploymentInfo
 * alone is read-only.
 */
using System;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public interface IComponentFullEntity : IComponentBaseEntity
    {
        string Domain { get; set; }
        string Version { get; set; }
        OSInfo OSInfo { get; set; }
        SystemInfo SystemInfo { get; set; }
        int WTCOffset {get;set;}
        DeploymentInfo DeploymentInfo { get; }
        DateTime LastContact { get; set; }
    }
}
