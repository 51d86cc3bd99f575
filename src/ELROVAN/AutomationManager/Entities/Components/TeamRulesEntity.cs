/*
 * Pairs a team id with its rules XML document and is read-only after construction. The document
 * reference is kept exactly as passed, not copied.
 */
using System;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public class TeamRulesEntity
    {
        public Guid TeamId { get; private set; }
        public System.Xml.XmlDocument Rules { get; private set; }

        public TeamRulesEntity(Guid teamId, System.Xml.XmlDocument teamRules)
        {
            TeamId = teamId;
            Rules = teamRules;
        }
    }
}
