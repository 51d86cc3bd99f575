/*
 * A MemberList subtype with no behaviour of its own; both constructors pass straight to the base
 * list.
 */
using System.Collections.Generic;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
	public class TeamMemberList : MemberList
	{
		public TeamMemberList()
		{
		}

		public TeamMemberList(IEnumerable<ITeamMember> teams)
			: base(teams)
		{
		}
	}
}
