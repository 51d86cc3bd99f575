using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.ObjectModel.Components;
using GalvoMex;
using System;
using System.Xml;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates
{
    /// <summary>
    /// This class contains information about the "who" component of a job.
    /// </summary>
    public class WhoItem
    {
        /// <summary> 
        /// Constants for the xml element names.
        /// </summary>
        private const string ELEMENT_ID = "Id";
        /// <summary>
        ///  The name element name constant.
        /// </summary>
        private const string ELEMENT_NAME = "Name";
        /// <summary>
        /// The is team element name constant.
        /// </summary>
        private const string ELEMENT_IS_TEAM = "IsTeam";

        /// <summary>
        /// Agent's ID in the Directory Service or Team's ID in the database
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Agent's Name from Directory Service or Team's Name from the database
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Type of the item (Agent or Team) 
        /// </summary>
        public bool IsTeam { get; private set; }

        /// <summary>
        /// Create the WhoItem based on the given agent information.
        /// </summary>
        /// <param name="agent">agent information</param>
        public WhoItem(IAgentMetaData agent) : this(agent.Id, agent.Name, false)
        {
        }

        /// <summary>
        /// Create the WhoItem based on the given team information.
        /// </summary>
        /// <param name="team">team information</param>
        public WhoItem(ITeamMetaData team) : this(team.Id, team.Name, true)
        {
        }

        /// <summary>
        /// Create the WhoItem based on the given team member information.
        /// </summary>
        /// <param name="teamMember">team member information</param>
        public WhoItem(ITeamMember teamMember) : this(teamMember.MemberID, teamMember.Name, teamMember.IsTeam)
        {
        }

        /// <summary>
        /// Create the WhoItem with the specified information.
        /// </summary>
        /// <param name="id">agent or team ID</param>
        /// <param name="name">agent or team name</param>
        /// <param name="isTeam">flag to indicate if the item is a team</param>
        public WhoItem(Guid id, string name, bool isTeam)
        {
            Id = id;
            Name = name;
            IsTeam = isTeam;
        }

        /// <summary> 
        /// Create contents of WHO xml node.
        /// </summary>
        /// <param name="itemNode">Node to store data in.</param>
        public void ToXml(XmlNode itemNode)
        {
            XmlOperations.SetGuidNodeValue(itemNode, ELEMENT_ID, Id);
            XmlOperations.SetNodeValue(itemNode, ELEMENT_NAME, Name);
            XmlOperations.SetBoolNodeValue(itemNode, ELEMENT_IS_TEAM, IsTeam);
        }

        /// <summary> 
        /// Create a WHO structure from an input xml node.
        /// </summary>
        /// <param name="itemNode">Node to restore data from.</param>
        public static WhoItem CreateFromXml(XmlNode itemNode)
        {
            Guid id = XmlOperations.GetGuidNodeValue(itemNode, ELEMENT_ID);
            string name = XmlOperations.GetNodeValue(itemNode, ELEMENT_NAME);
            bool isTeam = XmlOperations.GetBoolNodeValue(itemNode, ELEMENT_IS_TEAM, false);

            return new WhoItem(id, name, isTeam);
        }
    }
}
