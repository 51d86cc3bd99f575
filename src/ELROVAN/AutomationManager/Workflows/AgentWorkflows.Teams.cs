/*
 * Team-related agent workflows over an IDbClient. One gives a new schedule GUID to the agents
 * named in a WhoSettings. The other removes an agent from all its teams, stopping at the first
 * failed removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows
{
    public static partial class AgentWorkflows
    {
        /// <summary>
        /// Gives the agents of <paramref name="whoSettings"/> a new schedule GUID, so they fetch their new jobs.
        /// </summary>
        public static Result TryUpdateAgentScheduleGuid(IDbClient dbClient, WhoSettings whoSettings)
        {
            // Team items are skipped and duplicate agent IDs are merged, so each agent is updated
            // once; null settings count as no agents.
            List<Guid> agentIds = whoSettings == null
                ? new List<Guid>()
                : whoSettings.Items.Where(item => !item.IsTeam).Select(item => item.Id).Distinct().ToList();

            if (agentIds.Count == 0)
            {
                // When there is nothing to update, no database call is made and success is
                // returned with a count of 0.
                return new DataOKResult(0);
            }

            return AgentDataAccess.TryUpdateScheduleGuid(dbClient, agentIds);
        }

        /// <summary>
        /// Removes the agent from every team it is a member of.
        /// </summary>
        private static Result TryRemoveFromTeams(IDbClient dbClient, Guid agentId)
        {
            List<TeamMemberEntity> teamMemberships;
            Result result = TeamMembersDataAccess.TryGetTeamMembership(dbClient, agentId, out teamMemberships);

            // A failed lookup is returned as it is. A failed removal stops the loop: memberships
            // after it stay in place, and the earlier ones stay removed.
            if (result && teamMemberships != null)
            {
                foreach (TeamMemberEntity teamMembership in teamMemberships)
                {
                    result = TeamMembersDataAccess.TryRemoveTeamMember(dbClient, teamMembership.TeamId, agentId);
                    if (!result)
                    {
                        break;
                    }
                }
            }

            return result;
        }
    }
}
