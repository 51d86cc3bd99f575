/*
 * Shared data for a component, with nested identity, operating system, system and deployment
 * records. The constructor creates all four nested records, so callers can fill in their fields
 * straight away.
 */
using ELROVAN.AutomationManager.Entities.Identification;
using System;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public class ComponentEntity : IEntity, IComponentBaseEntity, IComponentFullEntity
    {
        public string Name { get; set; }
        public string Domain { get; set; }
        public string Version { get; set; }
        public IdentityInfo IdentityInfo { get; set; }
        public OSInfo OSInfo { get; set; }
        public SystemInfo SystemInfo { get; set; }
        public int WTCOffset { get; set; }

        /// <summary>
        /// DeploymentInfo can be replaced only inside this class or a subclass.
        /// </summary>
        public DeploymentInfo DeploymentInfo { get; protected set; } 

        public DateTime LastContact { get; set; }

        public ComponentEntity()
        {
            IdentityInfo = new IdentityInfo();
            OSInfo = new OSInfo();
            SystemInfo = new SystemInfo();
            DeploymentInfo = new DeploymentInfo();
        }
    }
}
