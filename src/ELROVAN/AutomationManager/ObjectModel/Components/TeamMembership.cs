/*
 * Holds one member's link to a team, with flags for whether the member is itself a team and
 * whether the membership is explicit. It answers membership queries through TeamMembersDataAccess.
 * Nested membership is found by a depth-first walk of child teams that records visited teams, so
 * cycles and shared children are checked only once. TryIsMemberOfTeam counts direct membership in
 * the starting team, while TryIsMemberOfChildTeams counts only membership reached through child
 * teams.
 */
using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.Entities.Components;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
	public class TeamMembership
	{
		public Guid TeamId
		{
			get;
			private set;
		}

		public Guid MemberId
		{
			get;
			private set;
		}

		public bool MemberIsTeam
		{
			get;
			private set;
		}

		public bool IsExplicitMember
		{
			get;
			private set;
		}

		public TeamMembership(Guid teamId, Guid memberId, bool memberIsTeam, bool isExplicitMember)
		{
			TeamId = teamId;
			MemberId = memberId;
			MemberIsTeam = memberIsTeam;
			IsExplicitMember = isExplicitMember;
		}

		public static Result TryGetTeamMembership(IDbClient dbClient, Guid memberId, out Dictionary<Guid, TeamMembership> teamMemberships)
		{
			teamMemberships = null;

			Result result;
			try
			{
				result = TeamMembersDataAccess.TryGetTeamMembership(dbClient, memberId, out List<TeamMemberEntity> teamMembers);
				if (result)
				{
					teamMemberships = new Dictionary<Guid, TeamMembership>();

					foreach (TeamMemberEntity teamMember in teamMembers)
					{
						TeamMembership teamMembership = new TeamMembership(teamMember.TeamId, memberId, teamMember.IsTeam, teamMember.IsExplicitMember);

						// Entries are keyed by team id. A repeated team id makes Add throw, which
						// ends as a FailedResult.
						teamMemberships.Add(teamMember.TeamId, teamMembership);
					}

					result = new DataOKResult(teamMemberships.Count);
				}
			}
			catch (System.Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return result;
		}

		public static Result TryGetTeamMembership(IDbClient dbClient, Guid teamId, Guid memberId, out TeamMembership teamMembership)
		{
			teamMembership = null;

			Result result;
			try
			{
				result = TeamMembersDataAccess.TryGetTeamMembership(dbClient, teamId, memberId, out TeamMemberEntity teamMember);
				// When no record is found, teamMembership stays null and the lookup result is
				// returned.
				if (result.HasRecordsAffected)
				{
					teamMembership = new TeamMembership(teamId, memberId, teamMember.IsTeam, teamMember.IsExplicitMember);
				}
			}
			catch (System.Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return result;
		}

		public static Result TryIsMemberOfChildTeams(IDbClient dbClient, Guid teamId, Guid memberId, out bool isMemberOfChildTeam)
		{
			return TryIsMemberOfChildTeams(dbClient, teamId, memberId, false, new List<Guid>(), out isMemberOfChildTeam);
		}

		/// <summary>
		/// Example: team A has child B, and B has child C, which holds the member directly.
		/// Starting from A with includeDirectMembers false, A skips its direct check and recurses
		/// into B. B's direct check fails, C's succeeds, and true returns up the chain. If C listed
		/// A as a child, A would already be in doneTeams and would return DataOKResult(0).
		/// </summary>
		private static Result TryIsMemberOfChildTeams(IDbClient dbClient, Guid teamId, Guid memberId, bool includeDirectMembers, List<Guid> doneTeams, out bool isMemberOfChildTeam)
		{
			isMemberOfChildTeam = false;

			Result result;
			try
			{
				if (doneTeams.Contains(teamId))
				{
					return new DataOKResult(0);
				}

				doneTeams.Add(teamId);

				result = Result.OKResult;

				if (includeDirectMembers)
				{
					result = TeamMembersDataAccess.TryIsMemberOfTeam(dbClient, teamId, memberId, out isMemberOfChildTeam);
				}

				if (result && !isMemberOfChildTeam)
				{
					result = TeamMembersDataAccess.TryGetChildTeams(dbClient, teamId, out List<Guid> childTeams);
					if (result.HasRecordsAffected)
					{
						foreach (Guid childTeamId in childTeams)
						{
							result = TryIsMemberOfChildTeams(dbClient, childTeamId, memberId, true, doneTeams, out isMemberOfChildTeam);
							// Stops at the first child whose check fails or finds the member;
							// otherwise moves on to the next child.
							if (!(result && !isMemberOfChildTeam))
							{
								break;
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return result;
		}

		public static Result TryIsMemberOfTeam(IDbClient dbClient, Guid teamId, Guid memberId, List<Guid> excludeTeams, out bool isMemberOfTeam)
		{
			List<Guid> combinedExcludeTeams;
			if (excludeTeams != null)
			{
				// The caller's list is copied so visited teams are not added to it. Excluded teams
				// count as already visited, so an excluded teamId itself yields false with
				// DataOKResult(0).
				combinedExcludeTeams = new List<Guid>(excludeTeams);
			}
			else
			{
				combinedExcludeTeams = new List<Guid>();
			}

			return TryIsMemberOfChildTeams(dbClient, teamId, memberId, true, combinedExcludeTeams, out isMemberOfTeam);
		}
	}
}
