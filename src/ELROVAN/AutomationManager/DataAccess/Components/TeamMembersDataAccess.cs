/*
 * Keeps a team's member rows in the database and the explicit-member list inside that team's XML
 * properties in step with each other. The read methods run one parameterised query each, map the
 * rows into TeamMemberEntity objects or Guid lists, and report the row count through a
 * DataOKResult. TrySetTeamMember and TryRemoveTeamMember first change the member row. Only when
 * that touched records do they load the team's properties document, edit its explicitmembers
 * element in memory and write the whole document back. Exceptions inside the try blocks are
 * caught, turned into a FailedResult and passed to ExceptionHandler rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Components;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Components
{
    /// <summary>
    /// Data access methods for TeamMemberEntity objects.
    /// </summary>
    public static partial class TeamMembersDataAccess
    {
        #region Public Methods

        /// <summary>
        /// Lists every team row stored for one member; each entity gets the member's id plus the
        /// team id, isTeam flag and explicit flag read from its row.
        /// </summary>
        public static Result TryGetTeamMembership(IDbClient dbClient, Guid memberId, out List<TeamMemberEntity> teamMemberships)
        {
            Result result = null;
            // The out list stays null unless the query succeeds, so callers can tell a failed
            // query (null) from a member with no teams (empty list).
            teamMemberships = null;

            IDataReader reader = null;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = SQL_QUERY_TEAM_MEMBERSHIPS;

                    dbCommand.AddParameterWithValue(PARAMETER_MEMBERID, memberId);

                    result = dbClient.TryExecuteReader(dbCommand, out reader, true);

                    // On failure the result from TryExecuteReader is returned unchanged and the
                    // reader is left for the finally block to close.
                    if (result.IsSuccessful)
                    {
                        teamMemberships = new List<TeamMemberEntity>();

                        while (reader.Read())
                        {
                            Guid teamId = reader.GetGuid(Column_TEAMID);
                            bool isExplicitMember = reader.GetBoolean(Column_ISEXPLICITMEMBER);
                            bool isEnabledMember = reader.GetBoolean(Column_ISENABLEDMEMBER);

                            // Constructor order is team id, member id, isTeam, isExplicitMember.
                            TeamMemberEntity teamMembership = new TeamMemberEntity(teamId, memberId, reader.GetBoolean(Column_ISTEAM), isExplicitMember);

                            teamMemberships.Add(teamMembership);
                        }

                        reader.Close();

                        // The result carries the number of rows mapped, e.g. three rows read gives
                        // DataOKResult(3).
                        result = new DataOKResult(teamMemberships.Count);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown while reading a column, replaces the result
                // with a FailedResult, so the method returns instead of throwing.
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // Runs on every path, so the reader is released even when mapping a row throws
                // part-way through the loop.
                dbClient.CloseReader(ref reader);
            }

            return result;
        }


        /// <summary>
        /// Looks up the one row linking this team and member; only the first row is read if the
        /// query returns more.
        /// </summary>
        public static Result TryGetTeamMembership(IDbClient dbClient, Guid teamId, Guid memberId, out TeamMemberEntity teamMembership)
        {
            Result result = null;
            teamMembership = null;

            IDataReader reader = null;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = SQL_QUERY_TEAM_OBJECTS;

                    dbCommand.AddParameterWithValue(PARAMETER_TEAMID, teamId);
                    dbCommand.AddParameterWithValue(PARAMETER_MEMBERID, memberId);

                    result = dbClient.TryExecuteReader(dbCommand, out reader, true);

                    if (result.IsSuccessful)
                    {
                        if (reader.Read())
                        {
                            bool isExplicitMember = reader.GetBoolean(Column_ISEXPLICITMEMBER);
                            bool isEnabledMember = reader.GetBoolean(Column_ISENABLEDMEMBER);

                            // Built only when a row exists; otherwise the out value stays null and
                            // the count is 0.
                            teamMembership = new TeamMemberEntity(teamId, memberId, reader.GetBoolean(Column_ISTEAM), isExplicitMember);
                            result = new DataOKResult(1);
                        }
                        else
                        {
                            // A missing row is still a success, so callers must check the count
                            // rather than IsSuccessful to know whether the member belongs to the
                            // team.
                            result = new DataOKResult(0);
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Reports true when the query returns at least one row for the team and member pair; the
        /// row's columns are never read.
        /// </summary>
        public static Result TryIsMemberOfTeam(IDbClient dbClient, Guid teamId, Guid memberId, out bool isMemberOfChildTeam)
        {
            Result result = null;
            isMemberOfChildTeam = false;

            IDataReader reader = null;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = SQL_QUERY_CHILD_TEAM_MEMBERSHIP;

                    dbCommand.AddParameterWithValue(PARAMETER_TEAMID, teamId);
                    dbCommand.AddParameterWithValue(PARAMETER_MEMBERID, memberId);

                    result = dbClient.TryExecuteReader(dbCommand, out reader, true);

                    if (result.IsSuccessful)
                    {
                        if (reader.Read())
                        {
                            // When no row is found the flag stays false and the result is the one
                            // returned by TryExecuteReader, not a new DataOKResult.
                            isMemberOfChildTeam = true;
                            result = new DataOKResult(1);
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Collects the object id column of every row the query returns for the team, in reader
        /// order.
        /// </summary>
        public static Result TryGetChildTeams(IDbClient dbClient, Guid teamId, out List<Guid> childTeams)
        {
            Result result = null;
            childTeams = null;

            IDataReader reader = null;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = SQL_QUERY_CHILD_TEAMS;

                    dbCommand.AddParameterWithValue(PARAMETER_TEAMID, teamId);

                    result = dbClient.TryExecuteReader(dbCommand, out reader, true);

                    if (result.IsSuccessful)
                    {
                        // As with the membership list, null means the query failed and an empty
                        // list means no rows.
                        childTeams = new List<Guid>();

                        while (reader.Read())
                        {
                            Guid childTeamId = reader.GetGuid(Column_OBJECTID);

                            childTeams.Add(childTeamId);
                        }

                        reader.Close();

                        result = new DataOKResult(childTeams.Count);
                    }
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Update-then-insert upsert: the first command changes the explicit flag on an existing
        /// row, and only when it affects no records is a new row inserted with a fresh entity id.
        /// newTeamMember is true only when that insert succeeded. Afterwards the team's properties
        /// XML is brought in line with isExplicitMember.
        /// </summary>
        public static Result TrySetTeamMember(IDbClient dbClient, Guid teamId, Guid memberId, bool isTeam, bool isExplicitMember, out bool newTeamMember)
        {
            Result result = null;

            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            // Set after the null check, so it is false on every path that reaches the try block.
            newTeamMember = false;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = SQL_UPDATE_TEAM_OBJECT;

                    dbCommand.AddParameterWithValue(PARAMETER_ISEXPLICITMEMBER, isExplicitMember);
                    dbCommand.AddParameterWithValue(PARAMETER_TEAMID, teamId);
                    dbCommand.AddParameterWithValue(PARAMETER_MEMBERID, memberId);

                    result = dbClient.TryExecute(dbCommand, true);
                }

                // Checking IsSuccessful first keeps a failed update from falling through to the
                // insert.
                if (result.IsSuccessful && !result.HasRecordsAffected)
                {
                    using (IDbCommand dbCommand = dbClient.GetCommand())
                    {
                        dbCommand.CommandType = CommandType.Text;
                        dbCommand.CommandText = SQL_INSERT_TEAM_OBJECT_IF_NOT_EXISTS;

                        dbCommand.AddParameterWithValue(PARAMETER_TEAMID, teamId);
                        dbCommand.AddParameterWithValue(PARAMETER_MEMBERID, memberId);
                        // Each inserted row gets its own new Guid; an existing row keeps its id
                        // because the update path never supplies one.
                        dbCommand.AddParameterWithValue(PARAMETER_ENTITYID, Guid.NewGuid());
                        dbCommand.AddParameterWithValue(PARAMETER_ISTEAM, isTeam);
                        dbCommand.AddParameterWithValue(PARAMETER_ISEXPLICITMEMBER, isExplicitMember);

                        result = dbClient.TryExecute(dbCommand, true);

                        if (result.IsSuccessful)
                        {
                            newTeamMember = true;
                        }
                    }
                }

                // Whichever command ran last decides this; if neither the update nor the insert
                // touched records, the properties document is left alone.
                if (result.HasRecordsAffected)
                {
                    XmlDocument teamProperties;
                    // Nothing more happens when the team has no properties row, since
                    // TryGetTeamProperties then reports a count of 0.
                    if (TryGetTeamProperties(dbClient, teamId, out teamProperties).HasRecordsAffected)
                    {
                        if (isExplicitMember)
                        {
                            // A member already listed reports 0, so the document is not saved
                            // again for a duplicate.
                            if (TryAddExplicitTeamMemberToProperties(teamProperties, memberId).HasRecordsAffected)
                            {
                                Result saveResult = TrySaveTeamProperties(dbClient, teamId, teamProperties);
                                if (!saveResult.IsSuccessful)
                                {
                                    // A failed save replaces the database result, so the caller
                                    // sees the failure even though the member row was already
                                    // written.
                                    result = saveResult;
                                }
                            }
                        }
                        else if (TryRemoveTeamMemberFromProperties(teamProperties, memberId).HasRecordsAffected)
                        {
                            Result saveResult = TrySaveTeamProperties(dbClient, teamId, teamProperties);
                            if (!saveResult.IsSuccessful)
                            {
                                result = saveResult;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        /// <summary>
        /// Deletes the team and member row and, only when the delete touched records, drops the
        /// member from the team's explicit-member list in the properties XML.
        /// </summary>
        public static Result TryRemoveTeamMember(IDbClient dbClient, Guid teamId, Guid memberId)
        {
            Result result = null;

            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            try
            {
                XmlDocument teamProperties;

                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = SQL_DELETE_TEAM_OBJECT;

                    dbCommand.AddParameterWithValue(PARAMETER_TEAMID, teamId);
                    dbCommand.AddParameterWithValue(PARAMETER_MEMBERID, memberId);

                    result = dbClient.TryExecute(dbCommand, true);
                }

                // Remove explicit team member from the properties of the team.
                if (result.HasRecordsAffected)
                {
                    // As in TrySetTeamMember, a team without a properties row skips the XML step,
                    // and a failed save below overrides the delete's result.
                    if (TryGetTeamProperties(dbClient, teamId, out teamProperties).HasRecordsAffected)
                    {
                        if (TryRemoveTeamMemberFromProperties(teamProperties, memberId).HasRecordsAffected)
                        {
                            Result saveResult = TrySaveTeamProperties(dbClient, teamId, teamProperties);
                            if (!saveResult.IsSuccessful)
                            {
                                result = saveResult;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Reads the team's properties column as a UTF-16 XML document. The count is 1 when a row
        /// exists and 0 when none does, and callers test that count through HasRecordsAffected.
        /// </summary>
        private static Result TryGetTeamProperties(IDbClient dbClient, Guid teamId, out XmlDocument teamProperties)
        {
            Result result = null;

            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            teamProperties = null;
            IDataReader reader = null;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = SQL_QUERY_PROPERTIES;

                    dbCommand.AddParameterWithValue(PARAMETER_TEAMID, teamId);

                    result = dbClient.TryExecuteReader(dbCommand, out reader, true);

                    if (result.IsSuccessful)
                    {
                        bool teamPropertiesRetrieved = false;

                        if (reader.Read())
                        {
                            teamProperties = reader.GetXmlDocument(COLUMN_PROPERTIES, XmlEncodingType.UTF_16);
                            teamPropertiesRetrieved = true;
                        }

                        // The reader is closed before the null check so that the document is
                        // created with no open reader; the finally block still covers exceptions.
                        reader.Close();

                        if (teamPropertiesRetrieved)
                        {
                            // A row whose properties column yields no document gets a new empty
                            // document with the team properties root. The edit methods need a root
                            // element and throw without one.
                            if (teamProperties == null)
                            {
                                teamProperties = XmlOperations.CreateDocument(TEAM_PROPERTIES_TAGNAME, XmlEncodingType.UTF_16);
                            }

                            result = new DataOKResult(1);
                        }
                        else
                        {
                            result = new DataOKResult(0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Writes the whole properties document back for the team; both arguments are checked
        /// before the try block, so nulls throw ArgumentNullException instead of returning a
        /// FailedResult.
        /// </summary>
        private static Result TrySaveTeamProperties(IDbClient dbClient, Guid teamId, XmlDocument teamProperties)
        {
            Result result = null;

            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            if (teamProperties == null)
            {
                throw new ArgumentNullException(nameof(teamProperties));
            }

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText = SQL_UPDATE_PROPERTIES;

                    // Encoding.Unicode is UTF-16, matching the UTF_16 encoding used when the
                    // document is read back in TryGetTeamProperties.
                    dbCommand.AddParameterWithValue(COLUMN_PROPERTIES, Encoding.Unicode.GetBytes(teamProperties.OuterXml));
                    dbCommand.AddParameterWithValue(PARAMETER_TEAMID, teamId);

                    result = dbClient.TryExecute(dbCommand, true);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        /// <summary>
        /// Adds a member element carrying the member id as its guid attribute under
        /// explicitmembers, creating that container when missing. The count is 1 when an element is
        /// added and 0 when the member is already listed.
        /// </summary>
        private static Result TryAddExplicitTeamMemberToProperties(XmlDocument teamProperties, Guid memberId)
        {
            Result result = null;

            if (teamProperties == null)
            {
                throw new ArgumentNullException(nameof(teamProperties));
            }

            if (teamProperties.DocumentElement == null)
            {
                throw new ArgumentNullException(nameof(teamProperties));
            }

            try
            {
                // SelectSingleNode with a bare name finds only a direct child of the root, so the
                // container is expected at that level.
                XmlNode explicitMembers = teamProperties.DocumentElement.SelectSingleNode(EXPLICITMEMBERS_NODENAME);

                if (explicitMembers == null)
                {
                    explicitMembers = XmlOperations.CreateNode(teamProperties.DocumentElement, EXPLICITMEMBERS_NODENAME);
                }

                // The match compares the attribute text with the string from ToELROVANString, so
                // an entry is found only when it was written in that same string form.
                XmlNode explicitMember = explicitMembers.SelectSingleNode($"{MEMBER_NODENAME}[@{MEMBERID_ATTRUIBUTENAME}='{memberId.ToELROVANString()}']");

                if (explicitMember == null)
                {
                    // The document is changed in memory only; the caller decides whether to save
                    // it.
                    XmlOperations.CreateGuidAttribute(XmlOperations.CreateNode(explicitMembers, MEMBER_NODENAME), MEMBERID_ATTRUIBUTENAME, memberId);
                    result = new DataOKResult(1);
                }
                else
                {
                    result = new DataOKResult(0);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        /// <summary>
        /// Removes the first member element under explicitmembers whose guid attribute matches the
        /// id, returning 1 when one is found and 0 otherwise.
        /// </summary>
        private static Result TryRemoveTeamMemberFromProperties(XmlDocument teamProperties, Guid memberId)
        {
            Result result;

            if (teamProperties == null)
            {
                throw new ArgumentNullException(nameof(teamProperties));
            }

            if (teamProperties.DocumentElement == null)
            {
                throw new ArgumentNullException(nameof(teamProperties));
            }

            try
            {
                // The path is relative to the root element, so a member element placed elsewhere
                // in the document is never matched or removed.
                XmlNode explicitMember = teamProperties.DocumentElement.SelectSingleNode($"{EXPLICITMEMBERS_NODENAME}/{MEMBER_NODENAME}[@{MEMBERID_ATTRUIBUTENAME}='{memberId.ToELROVANString()}']");

                if (explicitMember != null)
                {
                    XmlNode explicitMembers = explicitMember.ParentNode;

                    if (explicitMembers != null)
                    {
                        explicitMembers.RemoveChild(explicitMember);
                    }

                    result = new DataOKResult(1);
                }
                else
                {
                    result = new DataOKResult(0);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        #endregion
        #region Private Constants

        /// <summary>
        /// Element and attribute names shared by the add and remove methods, so both read and write
        /// the same shape, e.g. an explicitmembers element holding member elements that each carry
        /// a guid attribute.
        /// </summary>
        private const string EXPLICITMEMBERS_NODENAME = "explicitmembers";
        private const string MEMBER_NODENAME = "member";
        private const string MEMBERID_ATTRUIBUTENAME = "guid";

        #endregion
    }
}
