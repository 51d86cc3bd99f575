using System;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Entities.Components
{
    /// <summary>
    /// Holds properties to be transferred with activation request
    /// </summary>
    public class AgentActivationInfo
    {
        /// <summary>
        /// Id of the agent
        /// </summary>
        public Guid AgentId { get; private set; }
        /// <summary>
        /// Date and time in UTC
        /// </summary>
        public DateTime UTCDateTime { get; private set; }
        public SystemType SystemType { get; private set; }
        public bool SSL { get; private set; }

        public AgentActivationInfo(Guid agentId, DateTime lastContact)
            :this(agentId,lastContact,SystemType.Unknown,false)
        {
        }
        public AgentActivationInfo(Guid agentId, DateTime lastContact, SystemType systemType, bool useSSL)
        {
            AgentId = agentId;
            UTCDateTime = lastContact;
            SystemType = systemType;
            SSL = useSSL;
        }
    }
}
