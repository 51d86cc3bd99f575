/*
 * Turns a WhoSettings selection into a MemberList of Team or Agent objects loaded from the
 * datastore. The public overload without a client borrows one from Datastore.ClientPool, delegates
 * to the client-taking overload, and returns the client in its finally block. That overload picks
 * teams or agents by IsTeam and hands the item list to TryLoadTeams or TryLoadAgents. Both loaders
 * query ids in batches of 20, append the entities they get back, and stop at the first failed
 * batch. On success the result carries the number of members loaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs
{
    /// <summary>
    /// This class resolves the items written in the WhoSettings into the members they refer to,
    /// i.e. the teams when the settings target teams, otherwise the agents.
    /// </summary>
    public static class WhoResolver
    {
        /// <summary>
        /// Resolving Who
        /// </summary>
        public static Result TryResolve(WhoSettings whoSettings, out MemberList members)
        {
            // Members stay at their default when the pool refuses a client or an exception is
            // thrown, because the out parameter is assigned only in the finally block.
            MemberList localMembers = default(MemberList);
            Result result = default(Result);
            IDbClient client = null;

            try
            {
                Result tmpResult = Datastore.ClientPool.TryGetClient(out client);

                if (!tmpResult)
                {
                    // The pool's failed result is passed back unchanged, and no lookup is
                    // attempted.
                    result = tmpResult;
                }
                else
                {
                    result = TryResolve(client, whoSettings, out localMembers);
                }
            }
            catch (Exception e)
            {
                // An exception becomes a FailedResult and is reported through ExceptionHandler
                // instead of reaching the caller.
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // This runs on every path, including failed acquisition, so the client is always
                // handed back to the pool.
                Datastore.ClientPool.ReturnClient(ref client);
                members = localMembers;
            }
            return result;
        }

        /// <summary>
        /// Resolving Who
        /// </summary>
        public static Result TryResolve(IDbClient dbClient, WhoSettings whoSettings, out MemberList members)
        {
            List<WhoItem> whoList = default(List<WhoItem>);

            // Null settings are treated the same as an empty item list.
            if (whoSettings != null)
            {
                whoList = whoSettings.Items;
            }

            if (whoList != null && whoList.Count > 0)
            {
                // IsTeam is read only when at least one item exists, so whoSettings is known to be
                // non-null here.
                if (whoSettings.IsTeam)
                {
                    return TryLoadTeams(dbClient, whoList, out members);
                }
                else
                {
                    return TryLoadAgents(dbClient, whoList, out members);
                }
            }
            else
            {
                // With nothing to resolve, no database call is made, and an empty list is returned
                // with a count of 0.
                members = new MemberList();
                return new DataOKResult(0);
            }
        }

        private static Result TryLoadTeams(IDbClient dbClient, List<WhoItem> whoList, out MemberList members)
        {
            members = new MemberList();

            IDataReader reader = null;

            try
            {
                int cnt = default(int);
                // This counts the batches of 20 and rounds up. For example, 45 items give a
                // quotient of 2 and a remainder of 5, so devr becomes 3, and the batches hold 20,
                // 20 and 5 ids.
                int devr = Math.DivRem(whoList.Count(), 20, out cnt);
                if (cnt > 0)
                {
                    devr++;
                }
                Result result = Result.OKResult;

                for (int i = 0; i < devr; i++)
                {
                    // Batch i takes items i*20 through i*20+19, projected to their ids.
                    List<Guid> ids = whoList.Skip(i * 20).Take(20).Select(t => t.Id).ToList();
                    if (ids.Any())
                    {
                        result = TeamDataAccess.TryGetList(dbClient, ids, out IEnumerable<TeamEntity> teamEntities);
                        if (result)
                        {
                            members.AddRange(teamEntities.Select(teamEntity => new Team(teamEntity)));
                        }
                        else
                        {
                            // A failed batch discards the teams already loaded and ends the loop,
                            // and that batch's failure result is returned.
                            members = null;
                            break;
                        }
                    }
                }
                if (result)
                {
                    // The count is the number of teams the queries returned, which may differ from
                    // the number of ids requested.
                    result = new DataOKResult(members.Count);
                }
                return result;
            }
            catch (Exception e)
            {
                // After an exception the caller gets null members and a FailedResult.
                members = null;
                Result result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
                return result;
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }
        }

        private static Result TryLoadAgents(IDbClient dbClient, List<WhoItem> whoList, out MemberList members)
        {
            members = new MemberList();

            IDataReader reader = null;

            try
            {
                int cnt = default(int);
                int devr = Math.DivRem(whoList.Count(), 20, out cnt);

                if (cnt > 0)
                {
                    devr++;
                }
                Result result = Result.OKResult;

                for (int i = 0; i < devr; i++)
                {
                    List<Guid> ids = whoList.Skip(i * 20).Take(20).Select(a => a.Id).ToList();
                    if (ids.Any())
                    {
                        result = AgentDataAccess.TryGetList(dbClient, ids, out IEnumerable<AgentBaseEntity> agents);
                        if (result)
                        {
                            foreach (AgentBaseEntity agent in agents)
                            {
                                // Each Agent is built from five fields of the entity: id, name,
                                // license flag, WTCOffset and status.
                                Agent member = new Agent(agent.Id, agent.Name, agent.IsLicensed, agent.WTCOffset, agent.Status);
                                members.Add(member);
                            }
                        }
                        else
                        {
                            // As with teams, the first failed batch nulls the partial list and
                            // stops further queries.
                            members = null;
                            break;
                        }
                    }
                }
                if (result)
                {
                    result = new DataOKResult(members.Count);
                }
                return result;
            }
            catch (Exception e)
            {
                members = null;
                Result result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
                return result;
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }
        }
    }
}
