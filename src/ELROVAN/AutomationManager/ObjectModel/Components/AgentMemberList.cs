/*
 * Chooses one agent from a member list and splits members into online and offline sets, querying
 * each agent's state through the supplied database client. TryPickOne ranks agents by
 * availability: idle comes before busy, and busy before offline. It picks at random within the
 * winning tier. When the job is not to run now and no agent is idle, it first keeps only the
 * agents whose time offset rounds to the largest one. TryGetOnlineOnly and TryGetOfflineOnly both
 * run TryGetOnlineOffline and keep one half. Results carry a record count: 1 when an agent was
 * picked and 0 when none was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Helpers;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
	public class AgentMemberList : MemberList
	{
		public AgentMemberList()
		{
		}

		public AgentMemberList(IEnumerable<ITeamMember> agents)
			: base(agents)
		{
		}

		/// <summary>
		/// Convenience overload that discards the state tier of the chosen agent.
		/// </summary>
		public Result TryPickOne(IDbClient dbClient, bool runJobNow, out Agent agent)
		{
			ClientStateType agentState;
			
			return TryPickOne(dbClient, runJobNow, out agent, out agentState);
		}

		/// <summary>
		/// Team members are skipped. agentState stays Offline on the single-member path because no
		/// state is queried there.
		/// </summary>
		public Result TryPickOne(IDbClient dbClient, bool runJobNow, out Agent agent, out ClientStateType agentState)
		{
			agent = null;
			agentState = ClientStateType.Offline;

			Result result = new DataOKResult(0);
			try
			{
				// A single member is returned without a state query. If it is a team or not an
				// Agent, the result is DataOKResult(0) and agent stays null. An empty list also
				// ends with DataOKResult(0).
				if (Count == 1)
				{
					//Nested teams are not supported
					if (!this[0].IsTeam)
					{
						agent = this[0] as Agent;
						if (agent != null)
						{
							result = new DataOKResult(1);
						}
					}
				}
				else if (Count > 1)
				{
					List<Agent> idleList = new List<Agent>();
					List<Agent> busyList = new List<Agent>();
					List<Agent> offlineList = new List<Agent>();
					ELROVANDiagnostics.TraceInfo("MemberList.TryPickOne: Multiple members in list. Find the suitable ones...");
					result = Result.OKResult;
					foreach (ITeamMember memberObj in this)
					{
						if (memberObj.IsTeam)
						{
							//Team is nested. We do not support nested teams
							//Recursion will become overhead, since nested teams is not supported at all
							continue;
						}

						Agent member = memberObj as Agent;
						if (member != null)
						{
							// GET AGENT STATE
							result = member.TryGetAvailabilityState(dbClient, out ClientStateType memberState);
							// The first failed state query stops the scan and is returned as is,
							// so later members are not queried.
							if (!result)
							{
								break;
							}

							// An agent whose state query reports no records joins no tier and can
							// never be picked, though it is still traced.
							if (result.HasRecordsAffected)
							{
								switch (memberState)
								{
									case ClientStateType.Idle:
										idleList.Add(member);
										break;
									case ClientStateType.Busy:
										busyList.Add(member);
										break;
									case ClientStateType.Offline:
									// Any state other than Idle or Busy is ranked with Offline.
									default:
										offlineList.Add(member);
										break;
								}
							}

							ELROVANDiagnostics.TraceInfo("MemberList.TryPickOne: - '{0}' - {1}", member.Name, memberState.ToString());
						}
					}

					if (!result)
					{
						return result;
					}

					List<Agent> eligibleAgents;

					if (idleList.Count > 0)
					{
						agentState = ClientStateType.Idle;
						eligibleAgents = idleList;
					}
					else if (busyList.Count > 0)
					{
						agentState = ClientStateType.Busy;
						eligibleAgents = busyList;
					}
					else
					{
						agentState = ClientStateType.Offline;
						eligibleAgents = offlineList;
					}

					ELROVANDiagnostics.TraceInfo("MemberList.TryPickOne: Agent State selected = {0}", agentState.ToString());

					// If every tier is empty, no agent is chosen and the result is whatever was
					// last assigned, not DataOKResult(1).
					if (eligibleAgents.Count > 0)
					{
						int index = 0;

						if (eligibleAgents.Count > 1)
						{
							// The timezone filter applies only to a busy or offline tier of more
							// than one agent when the job is not run now. An idle tier of several
							// agents goes straight to the random pick.
							if (!runJobNow)
							{
								if (agentState != ClientStateType.Idle)
								{
									for (int i = 0; i < eligibleAgents.Count; ++i)
									{
										ELROVANDiagnostics.TraceInfo("MemberList.TryPickOne: - Offline Agent {0}. WTC Offset: {1}.", eligibleAgents[i].Name, Math.Round(eligibleAgents[i].Entity.WTCOffset / 60.0));
									}

									int maxWtcOffset = eligibleAgents.Max(m => m.Entity.WTCOffset);

									ELROVANDiagnostics.TraceInfo("MemberList.TryPickOne: Offline Agents > 1. Eliminate those in timezone not equal to the max offset {0}", Math.Round(maxWtcOffset / 60.0));

									// Offsets are compared after dividing by 60 and rounding. For
									// example, 330 and 360 both give 6 (Math.Round rounds 5.5 to
									// even) and stay, while 300 gives 5 and is dropped. The agent
									// holding the maximum always passes, so the list cannot become
									// empty.
									eligibleAgents = new List<Agent>(eligibleAgents.Where(m => Math.Round(m.Entity.WTCOffset / 60.0) == Math.Round(maxWtcOffset / 60.0)));
								}
							}

							ELROVANDiagnostics.TraceInfo("MemberList.TryPickOne: Execute pseudo-random number generator to pick one agent...");

							for (int i = 0; i < eligibleAgents.Count; ++i)
							{
								ELROVANDiagnostics.TraceInfo("MemberList.TryPickOne: --- {0}. '{1}'", i, eligibleAgents[i].Name);
							}

							// Next(n) returns an index from 0 to n - 1 over the possibly filtered
							// list.
							index = ELROVANRandom.Instance.Next(eligibleAgents.Count);
						}

						agent = eligibleAgents[index];

						ELROVANDiagnostics.TraceInfo("MemberList.TryPickOne: So the agent is finally '{0}'.", agent.Name);

						result = new DataOKResult(1);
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

		/// <summary>
		/// Keeps only the online half. When the combined result reports records, its count is
		/// replaced by the number of online members.
		/// </summary>
		public Result TryGetOnlineOnly(IDbClient dbClient, out AgentMemberList onlineMembers)
		{
			Result result = TryGetOnlineOffline(dbClient, out onlineMembers, out AgentMemberList _);

			if (result.HasRecordsAffected)
			{
				result = new DataOKResult(onlineMembers.Count);
			}

			return result;
		}

		/// <summary>
		/// Mirror of TryGetOnlineOnly for the offline half.
		/// </summary>
		public Result TryGetOfflineOnly(IDbClient dbClient, out AgentMemberList offlineMembers)
		{
			Result result = TryGetOnlineOffline(dbClient, out AgentMemberList _, out offlineMembers);

			if (result.HasRecordsAffected)
			{
				result = new DataOKResult(offlineMembers.Count);
			}

			return result;
		}

		/// <summary>
		/// Unlike TryPickOne, this also checks team members. A member whose check reports no
		/// records goes into neither list. A failed check returns at once, leaving the outputs
		/// holding the members sorted so far. On success the count is the size of both lists
		/// together.
		/// </summary>
		public Result TryGetOnlineOffline(IDbClient dbClient, out AgentMemberList onlineMembers, out AgentMemberList offlineMembers)
		{
			onlineMembers = null;
			offlineMembers = null;

			Result result;
			try
			{
				result = Result.OKResult;

				onlineMembers = new AgentMemberList();
				offlineMembers = new AgentMemberList();

				foreach (ITeamMember member in this)
				{
					result = member.TryCheckIsOnline(dbClient, out bool isOnline);
					if (!result)
					{
						return result;
					}

					if (result.HasRecordsAffected)
					{
						if (isOnline)
						{
							onlineMembers.Add(member);
						}
						else
						{
							offlineMembers.Add(member);
						}
					}
				}

				if (result)
				{
					result = new DataOKResult(onlineMembers.Count + offlineMembers.Count);
				}
			}
			catch (System.Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return result;
		}
	}
}
