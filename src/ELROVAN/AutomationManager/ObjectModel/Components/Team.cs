/*
 * Loads a team record and presents it as an ITeamMember, so a team can sit in a MemberList next to
 * agents and be expanded into its members. Each static loader either borrows a client from
 * ClientPool, calls its IDbClient overload and returns the client in a finally block, or works
 * with a client the caller passes in. Instance member queries cache the direct member list in
 * _members after the first successful load, and the recursive and agent queries build on that
 * cached list. Rules are parsed once, in the constructor, from the properties XML. Caught
 * exceptions become a FailedResult and are reported to ExceptionHandler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
    public class Team : ITeamMember
    {
        /// <summary>
        /// Cache of direct members: null means not loaded yet, and it is set only after a
        /// successful load. Nothing in this class resets it, so database membership changes made
        /// after the first load are not seen by this instance.
        /// </summary>
        private MemberList _members;

        /// <summary>
        /// Assigned only in the constructor; every other property here reads through it.
        /// </summary>
        public TeamEntity Entity { get; private set; }
        public Guid TeamId { get { return Entity.Id; } }
        public Guid FolderGuid { get { return Entity.FolderGuid; } }
        public string Name { get { return Entity.Name; } }
        public bool Enabled { get { return Entity.Enabled; } }
        public bool AutoSetAsPrimary { get { return Entity.AutoSetAsPrimary; } }
        public TeamEntity.TeamProperties Properties { get { return Entity.Properties; } }

        public TeamRules Rules { get; private set; }
        /// <summary>
        /// True only when the properties XML had a Rules element and the parsed TeamRules reports
        /// at least one expression; a Rules element with no expressions gives false.
        /// </summary>
        public bool HasRules { get { return Rules != null && Rules.HasExpressions; } }
        /// <summary>
        /// Same value as TeamId; this is the ITeamMember identity used when teams and agents share
        /// a MemberList.
        /// </summary>
        public Guid MemberID { get { return Entity.Id; } }
        public bool IsTeam { get { return true; } }
        public bool IsLicensed { get { return true; } }
        /// <summary>
        /// A team has no presence of its own, so it reports not online with DataOKResult(0) and
        /// never queries the database; the overload taking a client ignores it.
        /// </summary>
        public Result TryCheckIsOnline(out bool isOnline)
        {
            isOnline = false;
            return new DataOKResult(0);
        }
        public Result TryCheckIsOnline(IDbClient dbClient, out bool isOnline)
        {
            isOnline = false;
            return new DataOKResult(0);
        }

        /// <summary>
        /// State is fixed to Offline with DataOKResult(0), and the database is not consulted; the
        /// client argument of the next overload is unused.
        /// </summary>
        public Result TryGetState(out ClientStateType state)
        {
            state = ClientStateType.Offline;
            return new DataOKResult(0);
        }

        public Result TryGetState(IDbClient dbClient, out ClientStateType state)
        {
            state = ClientStateType.Offline;
            return new DataOKResult(0);
        }

        public string Description { get { return Entity.Description; } }

        /// <summary>
        /// Gets all members of the team from the team database table but not recursively.
        /// If no members are found, _members is empty.
        /// </summary>
        /// <param name="members"></param>
        /// <returns></returns>
        public Result TryGetMembers(out MemberList members)
        {
            // On a cache hit the record count is the member count, e.g. a cached list of 3 gives
            // DataOKResult(3). An empty but non-null list is also a hit and gives DataOKResult(0)
            // without querying again.
            members = _members;
            if (members != null)
                return new DataOKResult(members.Count);
            // On a cache miss this goes through the static loader, which borrows a pooled client.
            Result result = TryGetMembers(TeamId, out members);
            // Only a successful load is cached, so a failure leaves _members null and the next
            // call retries. The out value may still hold a partial list from the failed load.
            if (result)
                _members = members;
            return result;
        }

        /// <summary>
        /// Gets all members of the team from the database and not recursively.
        /// If no members are found, members is empty.
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="members"></param>
        /// <returns></returns>
        public Result TryGetMembers(IDbClient dbClient, out MemberList members)
        {
            members = _members;
            if (members != null)
                return new DataOKResult(members.Count);
            // Same as the pooled variant but uses the caller's client, and it shares the same
            // cache.
            Result result = TryGetMembers(dbClient, TeamId, out members);
            if (result)
                _members = members;
            return result;
        }

        public Result TryGetAllMembersRecursive(out MemberList members)
        {
            members = null;
            // Direct members come from the cache when present; MemberList then does the recursive
            // expansion. If either step fails the out value is not guaranteed to be usable.
            Result result = TryGetMembers(out MemberList directMembers);
            if (result)
                result = directMembers.TryGetAllMembersRecursive(out members);
            return result;
        }

        public Result TryGetAllMembersRecursive(IDbClient dbClient, out MemberList members)
        {
            members = null;
            Result result = TryGetMembers(dbClient, out MemberList directMembers);
            if (result)
                result = directMembers.TryGetAllMembersRecursive(dbClient, out members);
            return result;
        }

        public Result TryGetResultingAgents(out AgentMemberList agents)
        {
            agents = null;
            // Resolving to agents starts from the cached direct members; the expansion rules
            // belong to MemberList.TryGetResultingAgents.
            Result result = TryGetMembers(out MemberList directMembers);
            if (result)
                result = directMembers.TryGetResultingAgents(out agents);
            return result;
        }

        public Result TryGetResultingAgents(IDbClient dbClient, out AgentMemberList agents)
        {
            agents = null;
            Result result = TryGetMembers(dbClient, out MemberList directMembers);
            if (result)
                result = directMembers.TryGetResultingAgents(dbClient, out agents);
            return result;
        }

        public Team(TeamEntity teamInfo)
        {
            // Entity must be set before InitRules, because TeamRules is built with TeamId, which
            // reads Entity. teamInfo and its Properties are dereferenced here, so neither may be
            // null.
            Entity = teamInfo;
            InitRules(Entity.Properties.Xml);
        }

        public override string ToString()
        {
            return string.Format("Name:{0} Id:{1}", Name, TeamId.ToELROVANString());
        }

        public static Result TryLoad(Guid teamId, out Team team)
        {
            team = null;
            Result result = TryGetTeamEntity(teamId, out TeamEntity teamEntity);
            // A team is built only when a row came back. A successful lookup with no row still
            // returns that success, so callers must check team for null and not just the result.
            if (result.HasRecordsAffected)
                team = new Team(teamEntity);
            return result;
        }

        public static Result TryLoad(IDbClient dbClient, Guid teamId, out Team team)
        {
            team = null;
            // Same as TryLoad above but queries with the caller's client and does not use the
            // pool.
            Result result = TeamDataAccess.TryGetData(dbClient, teamId, out TeamEntity teamEntity);
            if (result.HasRecordsAffected)
                team = new Team(teamEntity);
            return result;
        }

        /// <summary>
        /// Return the team that has the exact specified name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="team"></param>
        /// <returns></returns>
        public static Result TryLoadByExactName(string name, out Team team)
        {
            team = null;
            Result result;
            IDbClient dbClient = null;
            try
            {
                // The pooled client is handed back in finally even after an exception;
                // ReturnClient takes it by ref, and it is still null if TryGetClient failed.
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                    result = TryLoadByExactName(dbClient, name, out team);
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown; the caller sees only a failed Result.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        /// <summary>
        /// Return the team that has the exact specified name
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="name"></param>
        /// <param name="team"></param>
        /// <returns></returns>
        public static Result TryLoadByExactName(IDbClient dbClient, string name, out Team team)
        {
            team = null;
            Result result;
            TeamEntity teamEntity = null;
            // Several teams may share the name. Only the first entry is used, and the result is
            // replaced with DataOKResult(1), so two matches still report one record.
            result = TeamDataAccess.TryGetListByExactName(dbClient, name, out List<TeamEntity> teamEntityList);
            if (result.HasRecordsAffected)
            {
                teamEntity = teamEntityList.First();
                team = new Team(teamEntity);
                result = new DataOKResult(1);
            }
            return result;
        }

        /// <summary>
        /// Rules stays null when the document, its root or a Rules child of the root is missing.
        /// SelectSingleNode("Rules") is a relative XPath, so it matches only a direct child of the
        /// root element.
        /// </summary>
        private void InitRules(XmlDocument xmlProperties)
        {
            Rules = null;
            if (xmlProperties != null)
            {
                if (xmlProperties.DocumentElement != null)
                {
                    XmlNode node = xmlProperties.DocumentElement.SelectSingleNode("Rules");
                    if (node != null)
                    {
                        Rules = new TeamRules(TeamId, node);
                    }
                }
            }
        }

        /// <summary>
        /// Pooled-client wrapper used by TryLoad(Guid); it follows the same borrow, delegate and
        /// return pattern as the other static loaders.
        /// </summary>
        private static Result TryGetTeamEntity(Guid teamId, out TeamEntity teamEntity)
        {
            teamEntity = null;
            Result result;
            IDbClient dbClient = null;
            try
            {
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                    result = TeamDataAccess.TryGetData(dbClient, teamId, out teamEntity);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        /// <summary>
        /// Pooled-client entry point; how the filter is matched is decided by
        /// TeamDataAccess.TryGetListByNameFilter.
        /// </summary>
        public static Result TryLoadByNameFilter(string nameFilter, out List<Team> teams)
        {
            teams = null;
            Result result;
            IDbClient dbClient = null;
            try
            {
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                    result = TryLoadByNameFilter(dbClient, nameFilter, out teams);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        public static Result TryLoadByNameFilter(IDbClient dbClient, string nameFilter, out List<Team> teams)
        {
            Result result;
            teams = null;
            IDataReader reader = null;
            try
            {
                result = TeamDataAccess.TryGetListByNameFilter(dbClient, nameFilter, out List<TeamEntity> teamEntityList);
                // Each returned entity becomes a new Team, which parses its own rules; no member
                // lists are loaded here.
                if (result)
                    teams = teamEntityList.Select(entity => new Team(entity)).ToList();
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }
            return result;
        }

        public static Result TryLoadAll(out List<Team> teams)
        {
            // An empty identifier selects every team; see the branching in the IDbClient overload.
            return TryLoadAll(string.Empty, out teams);
        }

        public static Result TryLoadAll(IDbClient dbClient, out List<Team> teams)
        {
            return TryLoadAll(dbClient, string.Empty, out teams);
        }

        /// <summary>
        /// teamId is free text: empty, the text of a GUID, or a team name.
        /// </summary>
        public static Result TryLoadAll(string teamId, out List<Team> teams)
        {
            teams = null;
            Result result;
            IDbClient dbClient = null;
            try
            {
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                    result = TryLoadAll(dbClient, teamId, out teams);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        public static Result TryLoadAll(IDbClient dbClient, string teamId, out List<Team> teams)
        {
            Result result;
            teams = null;
            IDataReader reader = null;
            try
            {
                List<TeamEntity> teamEntityList = new List<TeamEntity>();
                // Three cases: null or empty loads every team; text that converts to a valid GUID
                // loads that one team; any other text, e.g. "Support", is matched as an exact name
                // and may return several teams.
                if (string.IsNullOrEmpty(teamId))
                    result = TeamDataAccess.TryGetDataList(dbClient, out teamEntityList);
                else
                {
                    if (teamId.ToGuid().IsValid())
                    {
                        result = TeamDataAccess.TryGetData(dbClient, teamId.ToGuid(), out TeamEntity teamEntity);
                        // A failed GUID lookup returns at once; the finally block still runs.
                        if (!result)
                            return result;
                        // When the GUID lookup succeeds but finds no row, teamEntityList stays the
                        // empty list created above, so teams becomes an empty list, not null.
                        if (result.HasRecordsAffected)
                        {
                            teamEntityList = new List<TeamEntity>();
                            teamEntityList.Add(teamEntity);
                        }
                    }
                    else 
                        result = TeamDataAccess.TryGetListByExactName(dbClient, teamId, out teamEntityList);
                }
            
                // In the name branch, teamEntityList is whatever TeamDataAccess returned.
                if (result)
                    teams = teamEntityList.Select(entity => new Team(entity)).ToList();
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }
            return result;
        }

        public Result TryIsMember(Guid memberId, out bool isMember)
        {
            // Uses the static overload, which borrows a pooled client; the cached _members is not
            // consulted, so the answer reflects the database.
            return TryIsMember(TeamId, memberId, out isMember);
        }

        public Result TryIsMember(IDbClient dbClient, Guid memberId, out bool isMember)
        {
            // Queries the database with the caller's client and ignores the cached _members.
            return TeamDataAccess.TryIsMember(dbClient, TeamId, memberId, out isMember);
        }

        /// <summary>
        /// Borrows a pooled client for one membership check; isMember stays false on failure.
        /// </summary>
        public static Result TryIsMember(Guid teamId, Guid memberId, out bool isMember)
        {
            isMember = false;
            Result result;
            IDbClient dbClient = null;
            try
            {
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                    result = TeamDataAccess.TryIsMember(dbClient, teamId, memberId, out isMember);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        /// <summary>
        /// Gets all members of the team from the database and not recursively.
        /// If no members are found, members is empty.
        /// </summary>
        /// <param name="teamId"></param>
        /// <param name="members"></param>
        /// <returns></returns>
        public static Result TryGetMembers(Guid teamId, out MemberList members)
        {
            members = null;
            Result result;
            IDbClient dbClient = null;
            try
            {
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                    result = TryGetMembers(dbClient, teamId, out members);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }
        
        /// <summary>
        /// Gets all members of the team from the database and not recursively.
        /// If no members are found, members is empty.
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="teamId"></param>
        /// <param name="members"></param>
        /// <returns></returns>
        public static Result TryGetMembers(IDbClient dbClient, Guid teamId, out MemberList members)
        {
            // Agents are loaded first, then sub-teams. AddIfNotExists drops duplicates, so the
            // final count is the number of distinct members, e.g. 2 agents and 1 sub-team give
            // DataOKResult(3). If the agent query succeeds but the sub-team query fails, members
            // holds only the agents and the failed result is returned.
            members = null;
            Result result;
            try
            {
                result = TeamDataAccess.TryGetAgentMembers(dbClient, teamId, out IEnumerable<AgentBaseEntity> agentMemberEntities);
                if (result)
                {
                    members = new MemberList();
                    foreach (AgentBaseEntity agentMemberEntity in agentMemberEntities)
                    {
                        Agent agent = new Agent(agentMemberEntity);
                        members.AddIfNotExists(agent);
                    }
                    result = TeamDataAccess.TryGetTeamsMembers(dbClient, teamId, out IEnumerable<TeamEntity> teamMemberEntities);
                    if (result)
                    {
                        foreach (TeamEntity teamMemberEntity in teamMemberEntities)
                        {
                            // Each sub-team is built from its entity alone; its own members are
                            // loaded only when one of its member methods is called.
                            Team team = new Team(teamMemberEntity);
                            members.AddIfNotExists(team);
                        }
                        result = new DataOKResult(members.Count);
                    }
                }

            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }
    }
}
