/*
 * Reads teams, their member links in tblTeamObject, team properties, rules, change guids and
 * folder ids through an IDbClient, returning a Result with the data in an out parameter. Most
 * queries funnel into TryRead: it builds a text command, lets a lambda add the parameters and
 * calls a row callback for each row. On success it replaces the execute result with a DataOKResult
 * holding the row count. TryReadTeams sits between TryRead and the team queries and maps the
 * shared column list into TeamEntity objects. TryGetAgentMembers repeats TryRead's pattern inline
 * for agents. TryGetFolderId alone takes its own client from Datastore.ClientPool and hands it
 * back when done.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Components;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Components
{
    /// <summary>
    /// Data access for teams (tblTeam) and their members (tblTeamObject).
    /// </summary>
    public static class TeamDataAccess
    {
        /// <summary>
        /// Column list shared by every team query; TryReadTeams reads each of these columns by
        /// name, so the two must change together. It ends at the alias T so that callers can append
        /// WHERE and JOIN clauses directly.
        /// </summary>
        private const string SQL_SELECT_TEAM = "SELECT T.ID, T.name, T.description, T.isGlobal, T.isStandard, T.data, T.createdByID, T.FolderGUID FROM tblTeam T";

        public static Result TryGetData(IDbClient dbClient, Guid teamId, out TeamEntity teamEntity)
        {
            // On a failed read TryReadTeams sets teams to null, which makes teamEntity null too;
            // with no matching row teamEntity is also null while the result is OK with count 0.
            Result result = TryReadTeams(dbClient, SQL_SELECT_TEAM + " WHERE T.ID = @TeamID", cmd => cmd.AddParameterWithValue("@TeamID", teamId), out List<TeamEntity> teams);
            teamEntity = teams != null ? teams.FirstOrDefault() : null;
            return result;
        }

        public static Result TryGetDataList(IDbClient dbClient, out List<TeamEntity> teamEntityList)
        {
            return TryReadTeams(dbClient, SQL_SELECT_TEAM, cmd => { }, out teamEntityList);
        }

        public static Result TryGetList(IDbClient dbClient, List<Guid> teamIds, out IEnumerable<TeamEntity> teamEntities)
        {
            teamEntities = new List<TeamEntity>();
            // No ids means no query: an empty list and an OK result with count 0 come back, and an
            // empty IN () is never built.
            if (teamIds == null || teamIds.Count == 0)
                return new DataOKResult(0);

            // One named parameter per id keeps the ids out of the SQL text; for three ids this
            // gives "@p0, @p1, @p2", and the loop below binds teamIds[i] to "@p" + i in the same
            // order.
            string names = string.Join(", ", teamIds.Select((id, i) => "@p" + i));
            Result result = TryReadTeams(dbClient, SQL_SELECT_TEAM + " WHERE T.ID IN (" + names + ")",
                cmd => { for (int i = 0; i < teamIds.Count; i++) cmd.AddParameterWithValue("@p" + i, teamIds[i]); }, out List<TeamEntity> teams);
            // On failure teams is null, so the empty list assigned above is kept and callers never
            // get null here.
            if (teams != null)
                teamEntities = teams;
            return result;
        }

        public static Result TryGetListByExactName(IDbClient dbClient, string name, out List<TeamEntity> teamEntityList)
        {
            return TryReadTeams(dbClient, SQL_SELECT_TEAM + " WHERE T.name = @Name", cmd => cmd.AddParameterWithValue("@Name", name), out teamEntityList);
        }

        /// <summary>Teams whose name matches a filter with * and ? wildcards.</summary>
        public static Result TryGetListByNameFilter(IDbClient dbClient, string nameFilter, out List<TeamEntity> teamEntityList)
        {
            // Wildcards already in the filter are escaped before * becomes % and ? becomes _, so a
            // literal % or _ is matched literally; the reverse order would escape the converted
            // wildcards too. With brackets "a_b*" becomes "a[_]b%"; a null filter becomes the
            // empty string.
            string like = (nameFilter ?? string.Empty).Replace("%", "[%]").Replace("_", "[_]").Replace('*', '%').Replace('?', '_');
            // For MySQL the bracket form is replaced by backslash escapes, with the backslash
            // doubled first so existing backslashes stay literal; "a_b*" becomes "a\_b%".
            if (dbClient.Type == ELROVAN.DataAccess.DbType.MYSQL)
                like = (nameFilter ?? string.Empty).Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace('*', '%').Replace('?', '_');
            return TryReadTeams(dbClient, SQL_SELECT_TEAM + " WHERE T.name LIKE @Name", cmd => cmd.AddParameterWithValue("@Name", like), out teamEntityList);
        }

        /// <summary>Teams that hold the team as a member.</summary>
        public static Result TryGetParentTeams(IDbClient dbClient, Guid teamId, out List<TeamEntity> parentTeams)
        {
            // Joins on the link's TeamID, so each returned team lists teamId as a member team
            // (IsTeam = 1); only direct parents are found.
            return TryReadTeams(dbClient, SQL_SELECT_TEAM + " INNER JOIN tblTeamObject O ON O.TeamID = T.ID WHERE O.ObjectID = @TeamID AND O.IsTeam = 1",
                cmd => cmd.AddParameterWithValue("@TeamID", teamId), out parentTeams);
        }

        /// <summary>The teams that are members of the team.</summary>
        public static Result TryGetTeamsMembers(IDbClient dbClient, Guid teamId, out IEnumerable<TeamEntity> teamMembers)
        {
            // Mirror of TryGetParentTeams: joining on ObjectID returns the member teams of teamId.
            // Unlike TryGetList, teamMembers is null, not empty, when the read fails.
            Result result = TryReadTeams(dbClient, SQL_SELECT_TEAM + " INNER JOIN tblTeamObject O ON O.ObjectID = T.ID WHERE O.TeamID = @TeamID AND O.IsTeam = 1",
                cmd => cmd.AddParameterWithValue("@TeamID", teamId), out List<TeamEntity> teams);
            teamMembers = teams;
            return result;
        }

        /// <summary>The agents that are members of the team.</summary>
        public static Result TryGetAgentMembers(IDbClient dbClient, Guid teamId, out IEnumerable<AgentBaseEntity> agentMembers)
        {
            // Same flow as TryRead, but it builds an AgentBaseEntity per row from Agents and keeps
            // only links with IsTeam = 0. agentMembers stays null unless the reader opens and is
            // read through.
            agentMembers = null;
            Result result;
            IDataReader reader = null;
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = "SELECT A.ID, A.Name, A.Licensed, A.WTCOffset, A.Status FROM Agents A INNER JOIN tblTeamObject O ON O.ObjectID = A.ID WHERE O.TeamID = @TeamID AND O.IsTeam = 0";
                    command.AddParameterWithValue("@TeamID", teamId);
                    if ((result = dbClient.TryExecuteReader(command, out reader, true)).IsOk)
                    {
                        var agents = new List<AgentBaseEntity>();
                        while (reader.Read())
                        {
                            agents.Add(new AgentBaseEntity(reader.GetGuid("ID"), reader.GetString("Name"), reader.GetBoolean("Licensed", false),
                                reader.GetInt("WTCOffset", 0), reader.GetInt("Status", 0)));
                        }
                        // Closed before the count is set. The finally still hands the reader to
                        // CloseReader, which also covers an exception thrown during Read.
                        reader.Close();
                        agentMembers = agents;
                        result = new DataOKResult(agents.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception goes to ExceptionHandler and becomes a FailedResult, so callers
                // get a Result instead of an exception.
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }
            return result;
        }

        public static Result TryIsMember(IDbClient dbClient, Guid teamId, Guid memberId, out bool isMember)
        {
            isMember = false;
            bool found = false;
            // Any returned row sets found; IsTeam is not filtered, so both agent and team links
            // count. isMember stays false when the read fails or no row exists.
            Result result = TryRead(dbClient, "SELECT 1 FROM tblTeamObject WHERE TeamID = @TeamID AND ObjectID = @ObjectID",
                cmd => { cmd.AddParameterWithValue("@TeamID", teamId); cmd.AddParameterWithValue("@ObjectID", memberId); },
                reader => found = true);
            isMember = found;
            return result;
        }

        public static Result TryGetTeamProperties(IDbClient dbClient, Guid teamId, out PropertiesEntity properties)
        {
            PropertiesEntity entity = null;
            // If no team has this id, the callback never runs, so properties is null while the
            // result is OK with count 0.
            Result result = TryRead(dbClient, "SELECT UpdateGuid, data FROM tblTeam WHERE ID = @TeamID", cmd => cmd.AddParameterWithValue("@TeamID", teamId),
                reader => entity = new PropertiesEntity { OwnerID = teamId, UpdateGuid = reader.GetGuid("UpdateGuid"), PropertiesXml = reader.GetBlob("data") });
            properties = entity;
            return result;
        }

        public static Result TryGetTeamRules(IDbClient dbClient, out List<TeamRulesEntity> rulesEntityList)
        {
            var rules = new List<TeamRulesEntity>();
            // Only teams with a Rules value are read, and each value is parsed as UTF-16 XML. The
            // Result converts to bool below, so on failure the caller gets null rather than a
            // partly filled list.
            Result result = TryRead(dbClient, "SELECT ID, Rules FROM tblTeam WHERE Rules IS NOT NULL", cmd => { },
                reader => rules.Add(new TeamRulesEntity(reader.GetGuid("ID"), reader.GetXmlDocument("Rules", XmlEncodingType.UTF_16))));
            rulesEntityList = result ? rules : null;
            return result;
        }

        /// <summary>The settings change guid of every team.</summary>
        public static Result TryGetChangeInfoList(IDbClient dbClient, out Dictionary<Guid, TeamChangeInfo> teamChangeInfoList)
        {
            var changes = new Dictionary<Guid, TeamChangeInfo>();
            // The indexer assignment makes a repeated ID overwrite the earlier entry instead of
            // throwing.
            Result result = TryRead(dbClient, "SELECT ID, UpdateGuid FROM tblTeam", cmd => { },
                reader => changes[reader.GetGuid("ID")] = new TeamChangeInfo(reader.GetGuid("UpdateGuid")));
            teamChangeInfoList = result ? changes : null;
            return result;
        }

        public static Result TryGetFolderId(Guid teamId, out Guid folderId)
        {
            folderId = Guid.Empty;
            IDbClient dbClient = null;
            try
            {
                // The client comes from the pool, not from a caller. The finally returns it on
                // every path, including this early return when TryGetClient fails.
                Result result = Datastore.ClientPool.TryGetClient(out dbClient);
                if (!result)
                    return result;
                Guid folder = Guid.Empty;
                result = TryRead(dbClient, "SELECT FolderGUID FROM tblTeam WHERE ID = @TeamID", cmd => cmd.AddParameterWithValue("@TeamID", teamId),
                    reader => folder = reader.GetGuid("FolderGUID"));
                // folderId stays Guid.Empty when no row matches or the read fails.
                folderId = folder;
                return result;
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
                return new FailedResult(exception);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }
        }

        /// <summary>
        /// Maps the SQL_SELECT_TEAM columns to TeamEntity, setting FolderGuid after construction.
        /// teams is null on failure and an empty list when nothing matched.
        /// </summary>
        private static Result TryReadTeams(IDbClient dbClient, string sql, Action<IDbCommand> addParameters, out List<TeamEntity> teams)
        {
            var list = new List<TeamEntity>();
            Result result = TryRead(dbClient, sql, addParameters, reader =>
            {
                var team = new TeamEntity(reader.GetGuid("ID"), reader.GetString("name"), reader.GetString("description"), reader.GetBoolean("isGlobal", false),
                    reader.GetBoolean("isStandard", false), reader.GetBlob("data"), reader.GetGuid("createdByID"));
                team.FolderGuid = reader.GetGuid("FolderGUID");
                list.Add(team);
            });
            teams = result ? list : null;
            return result;
        }

        /// <summary>Runs a query and hands each row to <paramref name="readRow"/>; the result counts the rows.</summary>
        private static Result TryRead(IDbClient dbClient, string sql, Action<IDbCommand> addParameters, Action<IDataReader> readRow)
        {
            Result result;
            IDataReader reader = null;
            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = sql;
                    // Parameters are added after the text is set. Callers with no parameters pass
                    // an empty lambda, because addParameters is invoked unconditionally.
                    addParameters(command);
                    // A failed TryExecuteReader result is returned unchanged. Only a successful
                    // execute is replaced by a DataOKResult carrying the row count, for example 3
                    // for three rows.
                    if ((result = dbClient.TryExecuteReader(command, out reader, true)).IsOk)
                    {
                        int count = 0;
                        while (reader.Read())
                        {
                            readRow(reader);
                            count++;
                        }
                        reader.Close();
                        result = new DataOKResult(count);
                    }
                }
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
    }
}
