/*
 * Keeps an in-memory list of member ids read from the child nodes of an XML element. It answers
 * membership checks against that list and mirrors additions and removals as "member" nodes with an
 * "id" attribute. The constructor fills the list that IsMember, AddMember and RemoveMember all
 * consult.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
    public class ExplicitMembers
    {
        private XmlNode Xml { get; set; }
        private List<Guid> Guids { get; set; }

        public ExplicitMembers(XmlNode explicitMembersNode)
        {
            if (explicitMembersNode == null)
            {
                throw new ArgumentNullException(nameof(explicitMembersNode));
            }

            Xml = explicitMembersNode;
            Guids = new List<Guid>();

            if (explicitMembersNode.HasChildNodes)
            {
                // Every child is read whatever its name. A child whose id fails IsValid is traced
                // and skipped, and repeated ids are kept, so the list may hold duplicates.
                foreach (XmlNode node in explicitMembersNode.ChildNodes)
                {
                    Guid id = XmlOperations.GetGuidAttributeValue(node, "id");
                    if (id.IsValid())
                    {
                        Guids.Add(id);
                    }
                    else
                    {
                        ELROVANDiagnostics.TraceError("Error reading team member id. Invalid data '{0}'", node.OuterXml);
                    }
                }
            }
        }

        public bool IsMember(ITeamMember member)
        {
            // Matches only on MemberID; IsTeam plays no part here.
            return Guids.Exists(g => g.Equals(member.MemberID));
        }

        public void AddMember(ITeamMember member)
        {
            if (!IsMember(member))
            {
                XmlNode node = Xml.CreateNode("member");
                XmlOperations.SetGuidAttributeValue(node, "id", member.MemberID);

                // The is-team attribute is written only for teams, so a missing attribute stands
                // for a plain member.
                if (member.IsTeam)
                {
                    XmlOperations.SetBoolAttributeValue(node, "is-team", member.IsTeam);
                }

                Guids.Add(member.MemberID);
            }
        }


        public void RemoveMember(ITeamMember member)
        {
            if (IsMember(member))
            {
                XmlNode node = Xml.SelectSingleNode($"member[@id='{member.MemberID.ToELROVANString()}']");
                if (node != null)
                {
                    Xml.RemoveChild(node);
                }

                // Runs even when no matching node was found, and removes only the first occurrence
                // of a repeated id.
                Guids.Remove(member.MemberID);
            }
        }
    }
}
