/*
 * Holds an agent's identity, name, licence flag, offset and status. ComponentType is fixed to
 * Agent, and Id is read through IdentityInfo rather than stored separately.
 */
using ELROVAN.AutomationManager.Entities.Identification;
using ELROVAN.AutomationManager.Enums;
using System;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public class AgentBaseEntity : IComponentBaseEntity, IAgentMetaData, IMetaData
    {
        public IdentityInfo IdentityInfo { get; set; }
        /// <summary>
        /// Id has no storage of its own, so replacing IdentityInfo also changes Id.
        /// </summary>
        public Guid Id { get { return IdentityInfo.ComponentId; } }
        public string Name { get; set; }
        public bool IsLicensed { get; set; }
        public int WTCOffset { get; set; }
        public int Status { get; set; }
        public ComponentType ComponentType { get { return ComponentType.Agent; } }

        /// <summary>
        /// The parameterless constructor uses a fresh IdentityInfo and an empty name, leaves the
        /// agent unlicensed, and sets both offset and status to -1.
        /// </summary>
        protected AgentBaseEntity()
            : this(new IdentityInfo(), string.Empty, false, -1, -1) { }

        public AgentBaseEntity(Guid agentId, string agentName, bool isLicensed, int wtcOffset, int status)
            : this(new IdentityInfo(agentId), agentName, isLicensed, wtcOffset, status) { }


        public AgentBaseEntity(IdentityInfo agentIdentity, string agentName, bool isLicensed, int wtcOffset, int status)
        {
            IdentityInfo = agentIdentity;
            Name = agentName;
            IsLicensed = isLicensed;
            WTCOffset = wtcOffset;
            Status = status;
        }
    }
}
