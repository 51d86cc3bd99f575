/*
 * Collects every member of the list and then, breadth first, the members of each team it meets,
 * asking each team for its members through the database client. The first failed lookup discards
 * everything found so far.
 */
using System.Collections.Generic;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
    public partial class MemberList
    {
        /// <summary>
        /// Gets the members of this list and, for teams, their members, recursively (each member once).
        /// </summary>
        /// <param name="dbClient">Database client</param>
        /// <param name="members">The teams and agents found.</param>
        public Result TryGetAllMembersRecursive(IDbClient dbClient, out MemberList members)
        {
            members = new MemberList();
            Queue<ITeamMember> pending = new Queue<ITeamMember>(this);

            while (pending.Count > 0)
            {
                ITeamMember member = pending.Dequeue();
                // Null entries are skipped, and a member the result already holds is neither added
                // nor expanded again, which stops cycles of teams.
                if (member == null || members.HasMember(member))
                    continue;

                members.Add(member);
                if (!member.IsTeam)
                    continue;

                Result result = member.TryGetMembers(dbClient, out MemberList teamMembers);
                if (!result)
                {
                    // On failure the out list is null and the failing Result is returned as it
                    // came from the team.
                    members = null;
                    return result;
                }

                if (teamMembers != null)
                {
                    foreach (ITeamMember teamMember in teamMembers)
                        pending.Enqueue(teamMember);
                }
            }

            // Success carries the number of members collected.
            return new DataOKResult(members.Count);
        }
    }
}
