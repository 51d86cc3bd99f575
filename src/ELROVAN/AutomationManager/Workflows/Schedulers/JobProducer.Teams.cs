/*
 * Writes one team-job record per team of a team master job, stopping at the first insert that
 * fails.
 */
using System;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Components;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.Schedulers
{
    internal static partial class JobProducer
    {
        /// <summary>
        /// Records the teams a team master job was scheduled on.
        /// </summary>
        static Result TryCreateTeamJobs(IDbClient dbClient, Guid masterJobId, TeamMemberList teams)
        {
            // Starts as success, so an empty team list returns an OK result and writes nothing.
            Result result = new DataOKResult(0);

            foreach (ITeamMember team in teams)
            {
                result = TeamJobsDataAccess.TryCreate(dbClient, masterJobId, team.MemberID);
                // Records written before the failure stay, and the failing result is what the
                // method returns.
                if (!result)
                {
                    break;
                }
            }

            return result;
        }
    }
}
