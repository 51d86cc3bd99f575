using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
    /// <summary>
    /// Collection of teams and agents
    /// </summary>
    public partial class MemberList : List<ITeamMember>
    {
        /// <summary>
        /// Returns only the teams in this list
        /// </summary>
        public TeamMemberList TeamsOnly => new TeamMemberList(FindAll(m => m.IsTeam));

        /// <summary>
        /// Returns only the agents in this list
        /// </summary>
        public AgentMemberList AgentsOnly => new AgentMemberList(FindAll(m => !m.IsTeam));

        /// <summary>
        /// Creates a new empty list of <see cref="ITeamMember"/>. <see cref="ITeamMember"/> is implemented by <see cref="ITeam"/> and <see cref="IAgent"/>.
        /// </summary>
        public MemberList() { }

        /// <summary>
        /// Creates a new list of <see cref="ITeamMember"/> with the given input list.
        /// </summary>
        /// <param name="list">List of <see cref="ITeamMember"/> to initialize this list to.</param>
        public MemberList(IEnumerable<ITeamMember> list)
            : base(list)
        {

        }

        /// <summary>
        /// Tries to add the member if there are no members with the same GUID already added
        /// </summary>
        /// <param name="member">The member to add</param>
        public void AddIfNotExists(ITeamMember member)
        {
            if (member == null)
                return;
            if (!HasMember(member))
                Add(member);
        }

        /// <summary>
        /// Checks if the given member exists in this list. Does not check for a match but only if a member with the same GUID exists.
        /// </summary>
        /// <param name="member">The member to find</param>
        /// <returns>True if a member exists with the same GUID, false otherwise</returns>
        public bool HasMember(ITeamMember member)
        {
            return !(member == null) && Exists(m => m.MemberID.Equals(member.MemberID));
        }

        /// <summary>
        /// Created a list of the member GUIDs
        /// </summary>
        /// <returns>A list of all the GUIDs in this member list</returns>
        public List<Guid> GetGuids()
        {
            return this.Select(member => member.MemberID).ToList();
        }

        /// <summary>
        /// Gets a comma separated list of all names in the members list.
        /// </summary>
        public string GetNames()
        {
            string members = this.Aggregate(string.Empty, (current, member) => current + $"{member.Name.Trim()}, ");
            if (members.Length > 0)
                return members.Shorten(members.Length - 2);
            return string.Empty;
        }

        /// <summary>
        /// Tries to get all the team and agent members from this list recursively
        /// </summary>
        /// <param name="members">This list is populated with the new members</param>
        public GalvoMex.Result TryGetAllMembersRecursive(out MemberList members)
        {
            members = null;
            GalvoMex.Result result;
            IDbClient dbClient = null;
            try
            {
                if (!(result = Datastore.ClientPool.TryGetClient(out dbClient)))
                    return result;

                if (result)
                    result = TryGetAllMembersRecursive(dbClient, out members);
            }
            catch (Exception e)
            {
                result = new GalvoMex.FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        /// <summary>
        /// Gets a list of all resulting agents.
        /// </summary>
        public GalvoMex.Result TryGetResultingAgents(out AgentMemberList members)
        {
            members = null;
            GalvoMex.Result result;
            IDbClient dbClient = null;
            try
            {
                if (!(result = Datastore.ClientPool.TryGetClient(out dbClient)))
                    return result;

                if (result)
                    result = TryGetResultingAgents(dbClient, out members);
            }
            catch (Exception e)
            {
                result = new GalvoMex.FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        /// <summary>
        /// Gets a list of all resulting agents.
        /// </summary>
        /// <param name="dbClient">Database client</param>
        public GalvoMex.Result TryGetResultingAgents(IDbClient dbClient, out AgentMemberList members)
        {
            members = null;
            GalvoMex.Result result;

            if (!(result = TryGetAllMembersRecursive(dbClient, out MemberList recursiveMembers)))
                return result;

            members = recursiveMembers.AgentsOnly;

            result = new DataOKResult(members.Count);
            return result;
        }
    }
}
