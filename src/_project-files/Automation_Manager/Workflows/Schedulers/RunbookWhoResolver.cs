using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.DataAccess.Components;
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
            ELROVANDiagnostics.AddCategoryAssociation(typeof(RunbookWhoResolver), "AMFED");
        }

        private static Result TryResolveMostRecentAgentIdByPersonIdentifier(IDbClient dbClient, string personIdentifier, out Guid agentId)
        {
            agentId = Guid.Empty;
            Result result;

            try
            {
                result = AgentDataAccess.TryGetLastConsoleUsers(dbClient, personIdentifier, out List<LastConsoleUserInfo> lastConsoleUsers);
                if (result.HasRecordsAffected)
                {
                    DateTime mostRecentUtc = DateTime.MinValue;

                    foreach (LastConsoleUserInfo rec in lastConsoleUsers)
                    {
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

                        if (rec.LastUpdatedUtc != null && mostRecentUtc.Equals(DateTime.MinValue))
                        {
                            mostRecentUtc = (DateTime)rec.LastUpdatedUtc;
                            agentId = rec.AgentId;
                        }

                        if (mostRecentUtc.Equals(DateTime.MinValue))
                        {
                            if (rec.AgentStatus == 1 && rec.IsActive)
                            {
                                agentId = rec.AgentId;
                            }
                        }
                    }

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
