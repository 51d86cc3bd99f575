/*
 * Names the XML nodes and values describing who a runbook job targets: a member list whose type
 * attribute is team or agent, and nodes for offline agents at next boot, next boot and resume.
 */
namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    public partial class RunbookJob
    {
        /// <summary>
        /// Xml names of the "Who" part of a runbook job.
        /// </summary>
        private static class Constants
        {
            public const string RunbookMemberListNode = "./MemberList";
            public const string MemberListTypeAttribute = "type";
            public const string TeamTypeAttributeValue = "team";
            public const string AgentTypeAttributeValue = "agent";
            public const string OfflineAgentsNextBootNode = "./OfflineAgentsNextBoot";
            public const string NextBootNode = "./NextBoot";
            public const string ResumeNode = "./Resume";
        }
    }
}
