/*
 * Turns a comma- or semicolon-separated list of GUIDs and names into a distinct list of agent or
 * team ids. GUIDs are used as given. Names are looked up by exact name as teams or agents,
 * depending on the requested behaviour. An agent name that matches nothing is treated as a person
 * identifier. It then resolves to the agent whose last-console-user record is newest, with ties
 * broken by agent status. The first failing lookup stops the whole resolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.Schedulers
{
    /// <summary>
    /// Resolves the most recent known agent for the provided person identifier.
    /// </summary>
    internal static class RunbookWhoResolver
    {
        static RunbookWhoResolver()
        {
            // Registers the class with a diagnostics category before first use, so its Trace calls
            // are grouped.
            ELROVANDiagnostics.AddCategoryAssociation(typeof(RunbookWhoResolver), "AMFED");
        }

        /// <summary>
        /// Resolves the RunbookWho value (GUIDs or names separated by ',' or ';') into the ids of agents or teams.
        /// Agent names that match no agent are taken as person identifiers: the agent that person used last.
        /// </summary>
        /// <param name="isTeam">True when the ids are team ids.</param>
        internal static Result TryGetRunbookWhoValues(IDbClient dbClient, string runbookWho, RunbookWhoParamType behaviour, out bool isTeam, out List<Guid> ids)
        {
            // Only the team-names behaviour sets isTeam. Every other value resolves names as
            // agents.
            isTeam = behaviour == RunbookWhoParamType.ResolveByNamesOfTeams;
            ids = new List<Guid>();
            Result result = Result.OKResult;

            try
            {
                // A null runbookWho throws here; the catch turns that into a FailedResult. An
                // entry that is only spaces survives RemoveEmptyEntries and is skipped after
                // trimming.
                foreach (string item in runbookWho.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string value = item.Trim();
                    if (value.Length == 0)
                    {
                        continue;
                    }

                    Guid id;
                    // A GUID is taken as an id without any lookup, whatever isTeam says.
                    if (Guid.TryParse(value, out id))
                    {
                        ids.Add(id);
                    }
                    else if (isTeam)
                    {
                        result = TeamDataAccess.TryGetListByExactName(dbClient, value, out List<TeamEntity> teams);
                        if (result.HasRecordsAffected)
                        {
                            foreach (TeamEntity team in teams)
                            {
                                ids.Add(team.Id);
                            }
                        }
                    }
                    else
                    {
                        result = AgentDataAccess.TryGetListByExactName(dbClient, value, out IEnumerable<AgentBaseEntity> agents);
                        if (result.HasRecordsAffected)
                        {
                            foreach (AgentBaseEntity agent in agents)
                            {
                                ids.Add(agent.Id);
                            }
                        }
                        else if (result)
                        {
                            result = TryResolveMostRecentAgentIdByPersonIdentifier(dbClient, value, out Guid agentId);
                            if (result.HasRecordsAffected)
                            {
                                ids.Add(agentId);
                            }
                        }
                    }

                    if (!result)
                    {
                        // Returns right away with the ids gathered so far. They have not been
                        // de-duplicated yet.
                        return result;
                    }
                }

                // Example: "srv1, ,srv1" looks srv1 up twice and skips the blank entry. Distinct
                // leaves one id, so the result is DataOKResult(1).
                ids = ids.Distinct().ToList();
                result = new DataOKResult(ids.Count);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        private static Result TryResolveMostRecentAgentIdByPersonIdentifier(IDbClient dbClient, string personIdentifier, out Guid agentId)
        {
            agentId = Guid.Empty;
            Result result;

            try
            {
                // When no last-console-user records are found, that result is passed back
                // unchanged and agentId stays empty.
                result = AgentDataAccess.TryGetLastConsoleUsers(dbClient, personIdentifier, out List<LastConsoleUserInfo> lastConsoleUsers);
                if (result.HasRecordsAffected)
                {
                    DateTime mostRecentUtc = DateTime.MinValue;

                    foreach (LastConsoleUserInfo rec in lastConsoleUsers)
                    {
                        // A strictly newer timestamp always wins. Example: A (no time, status 1,
                        // active), B (10:00), C (10:00, status 1) gives A, then B, then C.
                        if (rec.LastUpdatedUtc != null && rec.LastUpdatedUtc > mostRecentUtc)
                        {
                            ELROVANDiagnostics.Trace($"Choosing '{rec.AgentName}' ({rec.LastUpdatedUtc} > {mostRecentUtc})");
                            agentId = rec.AgentId;
                            mostRecentUtc = (DateTime)rec.LastUpdatedUtc;
                        }
                        else if (rec.LastUpdatedUtc != null && rec.LastUpdatedUtc.Value.Equals(mostRecentUtc) && rec.AgentStatus == 1)
                        {
                            ELROVANDiagnostics.Trace($"Choosing '{rec.AgentName}' since it's online with same timestamp ({rec.LastUpdatedUtc})");
                            agentId = rec.AgentId;
                        }

                        // This only applies to a record whose timestamp equals DateTime.MinValue,
                        // because any later timestamp was already taken above.
                        if (rec.LastUpdatedUtc != null && mostRecentUtc.Equals(DateTime.MinValue))
                        {
                            mostRecentUtc = (DateTime)rec.LastUpdatedUtc;
                            agentId = rec.AgentId;
                        }

                        // Until a dated record is seen, an undated record with status 1 that is
                        // active becomes the pick. A later dated record overrides it.
                        if (mostRecentUtc.Equals(DateTime.MinValue))
                        {
                            if (rec.AgentStatus == 1 && rec.IsActive)
                            {
                                agentId = rec.AgentId;
                            }
                        }
                    }

                    // The record count is 1 or 0, depending on whether IsValid accepts the chosen
                    // id.
                    result = agentId.IsValid() ? new DataOKResult(1) : new DataOKResult(0);
                }

                ELROVANDiagnostics.Trace($"Resolved agentId {agentId.ToELROVANString()} for identifier path");
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
    }
}
