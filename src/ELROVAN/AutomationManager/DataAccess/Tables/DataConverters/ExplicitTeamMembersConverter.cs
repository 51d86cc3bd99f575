/*
 * Rewrites the membership flags of every row in the AgentTeam table so that they match the
 * explicit-member list stored in each team's Settings XML. TryConvert loads every team through
 * TeamExplicitMembers.TryLoad and then calls TrySetExplicitTeamMembers once per team, stopping at
 * the first result that is not true. Each team takes one of three paths: all rows are marked
 * explicit, all rows are marked potential, or the rows are read one by one and only those whose
 * stored flag differs are updated. Every method returns a Result, and every method catches its own
 * exceptions and returns a FailedResult, so callers see errors as results rather than as thrown
 * exceptions.
 */
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace ELROVAN.AutomationManager.DataAccess.Tables.DataConverters
{
    internal static class ExplicitTeamMembersConverter
    {
        /// <summary>
        /// Returns the Result of TryLoad when it fails or when no teams exist, which is a
        /// DataOKResult with a count of zero. Otherwise it returns the Result of the last team it
        /// processed.
        /// </summary>
        public static Result TryConvert(IDbClient dbClient)
        {
            Result result = null;

            try
            {
                result = TeamExplicitMembers.TryLoad(dbClient, out IEnumerable<TeamExplicitMembers> teamExplicitMembers);
                if (result)
                {
                    foreach (TeamExplicitMembers explicitMembers in teamExplicitMembers)
                    {
                        result = TrySetExplicitTeamMembers(dbClient, explicitMembers);
                        // Any team that fails stops the conversion, so the teams after it in the
                        // list are not touched, while the updates already written for earlier
                        // teams stay in place.
                        if (result != true)
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// Chooses how to bring one team's AgentTeam rows in line with its settings and returns the
        /// Result of the last database call it made.
        /// </summary>
        private static Result TrySetExplicitTeamMembers(IDbClient dbClient, TeamExplicitMembers teamExplicitMembers)
        {
            Result result = null;

            try
            {
                // This check must come first, because TryLoad leaves ExplicitMembers null whenever
                // HasOnlyExplicitMembers is true, and copying a null sequence into a List would
                // throw.
                if (teamExplicitMembers.HasOnlyExplicitMembers)
                {
                    return TrySetTeamMembershipTypeForAllAgents(dbClient, teamExplicitMembers.TeamGuid, true);
                }

                // The sequence is copied into a List so that the Contains check inside the loop
                // works on a fixed in-memory collection.
                List<Guid> explicitMembers = new List<Guid>(teamExplicitMembers.ExplicitMembers);

                // A dynamic team that names no agents in TeamAgents has no explicit members, so
                // one statement marks all of its rows as potential instead of reading them first.
                if (explicitMembers.Count == 0)
                {
                    return TrySetTeamMembershipTypeForAllAgents(dbClient, teamExplicitMembers.TeamGuid, false);
                }

                result = TryGetAllDirectAgentMembersFromTeam(dbClient, teamExplicitMembers.TeamGuid, out IEnumerable<AgentMembership> agentMembershipList);
                // The loop runs only when the read reports records, so a team with no AgentTeam
                // rows returns the read's own Result and nothing is updated.
                if (result.HasRecordsAffected)
                {
                    foreach (AgentMembership agentMembership in agentMembershipList)
                    {
                        bool isExplicitMember = explicitMembers.Contains(agentMembership.AgentGuid);

                        // Rows whose stored flag already matches are skipped, so only the rows
                        // that differ are written. For example, an agent that is listed in
                        // TeamAgents and stored with IsPotentialMember = 1 gets one update, and an
                        // agent that is listed and stored as 0 gets none.
                        if (agentMembership.IsExplicitMember != isExplicitMember)
                        {
                            result = TrySetTeamMembershipTypeForAgent(dbClient, teamExplicitMembers.TeamGuid, agentMembership.AgentGuid, isExplicitMember);
                            if (!result)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// Reads every AgentTeam row for the team. On success it returns a DataOKResult that
        /// carries the row count. The out list is set only on success and stays null otherwise.
        /// </summary>
        private static Result TryGetAllDirectAgentMembersFromTeam(IDbClient dbClient, Guid teamGuid, out IEnumerable<AgentMembership> agentMembershipList)
        {
            Result result = null;
            agentMembershipList = null;

            IDataReader dataReader = null;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = System.Data.CommandType.Text;
                    dbCommand.CommandText =
@"
SELECT
    [AgentGuid],
    [IsPotentialMember]
FROM [AgentTeam]
WHERE ([TeamGuid] = @pTeamGuid)
";
                    dbCommand.AddParameterWithValue("@pTeamGuid", teamGuid);
                    dbCommand.AddParameterWithValue("@pPriorityRangeMaximum", false);

                    result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);
                    if (result)
                    {
                        List<AgentMembership> agentMemberships = new List<AgentMembership>();
                        while (dataReader.Read())
                        {
                            Guid agentGuid = dataReader.GetGuid("AgentGuid");
                            // In the table an agent is stored as potential, so the explicit flag
                            // is the negation of the IsPotentialMember column.
                            bool isExplicitMember = !dataReader.GetBoolean("IsPotentialMember");

                            agentMemberships.Add(new AgentMembership(agentGuid, isExplicitMember));
                        }

                        // Closing here ends the read on the success path, and the finally block
                        // still hands the reader to CloseReader when an exception stops the loop
                        // early.
                        dataReader.Close();

                        agentMembershipList = agentMemberships;
                        result = new DataOKResult(agentMemberships.Count);
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return result;
        }
        /// <summary>
        /// Writes one membership type to every AgentTeam row of the team in a single UPDATE. When
        /// explicitMembers is true the values written are IsPotentialMember = false,
        /// PriorityRangeMinimum = true and PriorityRangeMaximum = false. When it is false, the
        /// first two values are swapped.
        /// </summary>
        private static Result TrySetTeamMembershipTypeForAllAgents(IDbClient dbClient, Guid teamGuid, bool explicitMembers)
        {
            Result result = null;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = System.Data.CommandType.Text;
                    dbCommand.CommandText =
@"
UPDATE [AgentTeam]
SET
    [IsPotentialMember] = @pIsPotentialMember,
    [PriorityRangeMinimum] = @pPriorityRangeMinimum,
    [PriorityRangeMaximum] = @pPriorityRangeMaximum
WHERE
    ([TeamGuid] = @pTeamGuid)
";
                    dbCommand.AddParameterWithValue("@pTeamGuid", teamGuid);
                    // This negation mirrors the read in TryGetAllDirectAgentMembersFromTeam, so a
                    // value written here reads back as the same explicit flag.
                    dbCommand.AddParameterWithValue("@pIsPotentialMember", !explicitMembers);
                    dbCommand.AddParameterWithValue("@pPriorityRangeMinimum", explicitMembers);
                    dbCommand.AddParameterWithValue("@pPriorityRangeMaximum", false);

                    result = dbClient.TryExecute(dbCommand, true);
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// Writes the same three columns as TrySetTeamMembershipTypeForAllAgents, but the WHERE
        /// clause limits the update to the single row for this agent in this team.
        /// </summary>
        private static Result TrySetTeamMembershipTypeForAgent(IDbClient dbClient, Guid teamGuid, Guid agentGuid, bool explicitMember)
        {
            Result result = null;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = System.Data.CommandType.Text;
                    dbCommand.CommandText =
@"
UPDATE [AgentTeam]
SET
    [IsPotentialMember] = @pIsPotentialMember,
    [PriorityRangeMinimum] = @pPriorityRangeMinimum,
    [PriorityRangeMaximum] = @pPriorityRangeMaximum
WHERE
    ([AgentGuid] = @pAgentGuid) AND
    ([TeamGuid] = @pTeamGuid)
";
                    dbCommand.AddParameterWithValue("@pTeamGuid", teamGuid);
                    dbCommand.AddParameterWithValue("@pAgentGuid", agentGuid);
                    dbCommand.AddParameterWithValue("@pIsPotentialMember", !explicitMember);
                    dbCommand.AddParameterWithValue("@pPriorityRangeMinimum", explicitMember);
                    dbCommand.AddParameterWithValue("@pPriorityRangeMaximum", false);

                    result = dbClient.TryExecute(dbCommand, true);
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// Holds one team's row from the Team table together with the explicit-member list parsed
        /// from its Settings XML.
        /// </summary>
        private class TeamExplicitMembers
        {
            public Guid TeamGuid { get; private set; }
            public string TeamName { get; private set; }

            /// <summary>
            /// This is true when the settings are missing, have no document element, or have no
            /// TeamDynamicMembership child. In each of those cases ExplicitMembers is null.
            /// </summary>
            public bool HasOnlyExplicitMembers { get; private set; }

            /// <summary>
            /// This is non-null only for dynamic teams, and it may be empty. It is built from the
            /// TeamAgents children and holds only the Guids that pass IsValid.
            /// </summary>
            public IEnumerable<Guid> ExplicitMembers { get; private set; }

            private TeamExplicitMembers(Guid teamGuid, string teamName, bool hasOnlyExplicitMembers, IEnumerable<Guid> explicitMembers)
            {
                TeamGuid = teamGuid;
                TeamName = teamName;

                HasOnlyExplicitMembers = hasOnlyExplicitMembers;

                ExplicitMembers = explicitMembers;
            }

            /// <summary>
            /// Reads every row of the Team table and builds one TeamExplicitMembers per row. On
            /// success it returns a DataOKResult with the team count. On failure the out sequence
            /// stays null.
            /// </summary>
            public static Result TryLoad(IDbClient dbClient, out IEnumerable<TeamExplicitMembers> teamExplicitMembers)
            {
                Result result = null;
                teamExplicitMembers = null;

                IDataReader dataReader = null;

                try
                {
                    using (IDbCommand dbCommand = dbClient.GetCommand())
                    {
                        dbCommand.CommandType = System.Data.CommandType.Text;
                        dbCommand.CommandText = @"SELECT [Guid], [Name], [Settings] FROM [Team]";

                        result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);
                        if (result)
                        {
                            List<TeamExplicitMembers> teamList = new List<TeamExplicitMembers>();
                            while (dataReader.Read())
                            {
                                Guid teamGuid = dataReader.GetGuid("Guid");
                                string name = dataReader.GetString("Name");
                                // The Settings column is read as a UTF-16 XML document. The checks
                                // below treat a null document as a team that has only explicit
                                // members.
                                XmlDocument settings = dataReader.GetXmlDocument("Settings", XmlEncodingType.UTF_16);

                                // These defaults describe a team with only explicit members. They
                                // change only when the settings prove that the team is dynamic.
                                bool hasOnlyExplicitMembers = true;
                                List<Guid> explicitMembers = null;

                                if (settings != null)
                                {
                                    if (settings.DocumentElement != null)
                                    {
                                        // Once TeamDynamicMembership exists, the list is created
                                        // even if TeamAgents turns out to be absent. That empty
                                        // list is what sends the team down the all-potential path
                                        // in TrySetExplicitTeamMembers.
                                        if (settings.DocumentElement.SelectSingleNode("TeamDynamicMembership") != null)
                                        {
                                            hasOnlyExplicitMembers = false;

                                            explicitMembers = new List<Guid>();

                                            XmlNode xmlNode = settings.DocumentElement.SelectSingleNode("TeamAgents");
                                            if (xmlNode != null)
                                            {
                                                foreach (XmlNode childNode in xmlNode.ChildNodes)
                                                {
                                                    // Each child of TeamAgents counts as a member only
                                                    // when its Guid attribute passes IsValid. For
                                                    // example, with three children, one of which has an
                                                    // invalid Guid, the list ends up holding two Guids.
                                                    Guid memberGuid = childNode.GetGuidAttributeValue("Guid");
                                                    if (memberGuid.IsValid())
                                                    {
                                                        explicitMembers.Add(memberGuid);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // A team is added even when its settings could not be used, so
                                // every row of the Team table is processed by TryConvert.
                                teamList.Add(new TeamExplicitMembers(teamGuid, name, hasOnlyExplicitMembers, explicitMembers));
                            }

                            dataReader.Close();

                            teamExplicitMembers = teamList;
                            result = new DataOKResult(teamList.Count);
                        }
                    }
                }
                catch (Exception exception)
                {
                    result = new FailedResult(exception);
                    ExceptionHandler.HandleException(exception);
                }
                finally
                {
                    dbClient.CloseReader(ref dataReader);
                }

                return result;
            }
        }
        /// <summary>
        /// Pairs one agent in a team with its current explicit flag, so the stored state can be
        /// compared with the flag computed from the settings.
        /// </summary>
        private class AgentMembership
        {
            public Guid AgentGuid { get; private set; }
            public bool IsExplicitMember { get; private set; }
            public AgentMembership(Guid agentGuid, bool isExplicitMember)
            {
                AgentGuid = agentGuid;
                IsExplicitMember = isExplicitMember;
            }
        }
    }
}
