/*
 * Holds the SQL text, parameter names and column names used by TeamMembersDataAccess: membership
 * rows in tblTeamObject, read, updated, inserted and deleted per team and member, and the team's
 * properties XML in the data column of tblTeam.
 */
namespace ELROVAN.AutomationManager.DataAccess.Components
{
    public static partial class TeamMembersDataAccess
    {
        #region Sql

        // Team members live in tblTeamObject (one row per member of a team; IsTeam for a member team),
        // the team's properties XML (UTF-16) in the data column of tblTeam.
        private const string SQL_QUERY_TEAM_MEMBERSHIPS = "SELECT TeamID, IsTeam, IsExplicitMember, IsEnabledMember FROM tblTeamObject WHERE ObjectID = @ObjectID";
        /// <summary>
        /// Reads the flags of a single link, keyed by both team and member.
        /// </summary>
        private const string SQL_QUERY_TEAM_OBJECTS = "SELECT IsTeam, IsExplicitMember, IsEnabledMember FROM tblTeamObject WHERE TeamID = @TeamID AND ObjectID = @ObjectID";
        private const string SQL_QUERY_CHILD_TEAM_MEMBERSHIP = "SELECT 1 FROM tblTeamObject T INNER JOIN tblTeamObject C ON C.TeamID = T.ObjectID WHERE T.TeamID = @TeamID AND T.IsTeam = 1 AND C.ObjectID = @ObjectID";
        private const string SQL_QUERY_CHILD_TEAMS = "SELECT ObjectID FROM tblTeamObject WHERE TeamID = @TeamID AND IsTeam = 1";
        private const string SQL_UPDATE_TEAM_OBJECT = "UPDATE tblTeamObject SET IsExplicitMember = @IsExplicitMember WHERE TeamID = @TeamID AND ObjectID = @ObjectID";
        /// <summary>
        /// The statement itself performs no existence check; it inserts one row with
        /// IsEnabledMember fixed to 1.
        /// </summary>
        private const string SQL_INSERT_TEAM_OBJECT_IF_NOT_EXISTS = "INSERT INTO tblTeamObject (EntityID, TeamID, ObjectID, IsTeam, IsExplicitMember, IsEnabledMember) VALUES (@EntityID, @TeamID, @ObjectID, @IsTeam, @IsExplicitMember, 1)";
        private const string SQL_DELETE_TEAM_OBJECT = "DELETE FROM tblTeamObject WHERE TeamID = @TeamID AND ObjectID = @ObjectID";
        private const string SQL_QUERY_PROPERTIES = "SELECT data FROM tblTeam WHERE ID = @TeamID";
        private const string SQL_UPDATE_PROPERTIES = "UPDATE tblTeam SET data = @data WHERE ID = @TeamID";

        /// <summary>
        /// These strings must stay identical to the placeholders written into the SQL statements
        /// above.
        /// </summary>
        private const string PARAMETER_TEAMID = "@TeamID";
        private const string PARAMETER_MEMBERID = "@ObjectID";
        private const string PARAMETER_ENTITYID = "@EntityID";
        private const string PARAMETER_ISTEAM = "@IsTeam";
        private const string PARAMETER_ISEXPLICITMEMBER = "@IsExplicitMember";

        /// <summary>
        /// These match the column names the membership queries above select.
        /// </summary>
        private const string Column_TEAMID = "TeamID";
        private const string Column_OBJECTID = "ObjectID";
        private const string Column_ISTEAM = "IsTeam";
        private const string Column_ISEXPLICITMEMBER = "IsExplicitMember";
        private const string Column_ISENABLEDMEMBER = "IsEnabledMember";

        /// <summary>The properties column; also the name of the parameter that sets it.</summary>
        private const string COLUMN_PROPERTIES = "data";

        /// <summary>An empty team properties document.</summary>
        private const string TEAM_PROPERTIES_TAGNAME = "<properties />";

        #endregion
    }
}
