/*
 * Agent metadata type whose constructor passes the agent ID and name unchanged to MetaData.
 */
using System;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public class AgentMetaData : MetaData, IAgentMetaData
    {
        public AgentMetaData(Guid agentID, string agentName)
            : base(agentID, agentName)
        {
        }
    }
}
