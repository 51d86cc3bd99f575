/*
 * Holds string constants: the @-prefixed SQL parameter names for master job, team member, agent,
 * query and query image values, and one exception message text.
 */
namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    /// <summary>
    /// Parameter names and messages of the team job and query image data access.
    /// </summary>
    internal static class Resources
    {
        public const string sMasterJobId = "@MasterJobID";
        public const string sTeamMemberId = "@teammemberid";
        public const string sACO_ID = "@aco_id";
        public const string sActiveContinuousActionOnJob = "@ActiveContinuousActionOnJob";
        public const string sAgentId = "@AgentID";
        public const string sAgentShortName = "@AgentShortName";
        public const string sQueryID = "@QueryID";
        public const string sQueryId = "@QueryID";
        public const string sQueryImageData = "@Image";

        public const string IE21099_ExceptionMessage = "The query image holds no query data.";
    }
}
