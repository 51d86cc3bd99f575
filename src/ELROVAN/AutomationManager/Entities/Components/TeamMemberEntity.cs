/*
 * Read-only link between a team and a member id, with two flags, IsTeam and IsExplicitMember, set
 * once by the constructor.
 */
using System;

namespace ELROVAN.AutomationManager.Entities.Components
{

    public class TeamMemberEntity
    {
        public Guid TeamId { get; private set; }
        public Guid MemberId { get; private set; }
        public bool IsTeam { get; private set; }
        public bool IsExplicitMember { get; private set; }

        public TeamMemberEntity(Guid teamId, Guid memberId, bool isTeam, bool isExplicitMember)
        {
            TeamId = teamId;
            MemberId = memberId;
            IsTeam = isTeam;
            IsExplicitMember = isExplicitMember;
        }
    }
}
