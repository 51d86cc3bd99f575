/*
 * Links master jobs to team members in ACOTeams and selects finished master jobs into a temporary
 * table for batch work. TrySelectIntoTempTable builds a WHERE clause from the filter, the team
 * list and a cutoff date, then uses SELECT INTO on a batch-limited select from the live or history
 * master job table. TryDeleteSelectedInTempTable removes team rows whose master job ids appear in
 * a temporary table. Each method reports exceptions to ExceptionHandler and returns a
 * FailedResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Entities.Query;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using Trace = ELROVAN.DBTrace.Trace;

namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    public static class TeamJobsDataAccess
    {
        /// <summary>
        /// Each call generates a fresh ACO_ID, so nothing here prevents a second row for the same
        /// master job and member.
        /// </summary>
        public static Result TryCreate(IDbClient dbClient, Guid masterJobId, Guid teamMemberId)
        {
            Result result = null;

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "INSERT INTO ACOTeams (MJ_Nr, TeamMemberID, ACO_ID) VALUES (@MasterJobID, @teammemberid, @aco_id)";
                    cmd.AddParameterWithValue(Resources.sMasterJobId, masterJobId);
                    cmd.AddParameterWithValue(Resources.sTeamMemberId, teamMemberId);
                    cmd.AddParameterWithValue(Resources.sACO_ID, Guid.NewGuid());
                    
                    result = dbClient.TryExecute(cmd);
                }
            }
            catch(Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            
            return result;
        }

        public static Result TrySelectIntoTempTable(IDbClient dbClient, JobResultsSettings filter, List<Guid> selectedTeamIds, string tempTableName, int batchSize, bool history)
        {
            Result result = null;

            try
            {
                // Both tables need the columns used in the WHERE clause below.
                var aoMasterJobTable = history ? "AOMasterJobHistory" : "AOMasterJob";

                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;

                    var whereAnd = new StringBuilder();
                    // Example: NonRecurring type, Actual status and teams {a, b} give MJ_Status IN
                    // <finished states> AND ((IsRecurring = 0 AND AllowRedist = 0 AND
                    // GenerationCount = 1) AND ActiveContinuousActionOnJob = <param>) AND MJ_LQ_TS
                    // < @olderThan AND TeamMemberID IN (a, b).
                    whereAnd.Append(String.Format("MJ_Status IN {0} AND ", JobStatusHelper.FinishedStateSql));

                    whereAnd.Append("(");
                    switch (filter.JobType)
                    {
                        case JobResultsType.Recurring:
                            whereAnd.Append("(IsRecurring = 1 OR AllowRedist = 1 OR GenerationCount > 1)");
                            break;
                        case JobResultsType.NonRecurring:
                            whereAnd.Append("(IsRecurring = 0 AND AllowRedist = 0 AND GenerationCount = 1)");
                            break;
                        // The always-true 1=1 keeps the group non-empty so a following AND stays
                        // valid.
                        default:
                            whereAnd.Append("1=1");
                            break;
                    }

                    //### Status
                    if (filter.StatusType == JobResultsStatusType.Obsolete || filter.StatusType == JobResultsStatusType.Actual)
                    {
                        // The Resources value is both the placeholder in the text and the
                        // parameter name; Obsolete binds 1, Actual binds 0, and other status types
                        // add no status clause.
                        whereAnd.Append(" AND ActiveContinuousActionOnJob = " + Resources.sActiveContinuousActionOnJob);
                        var activeContinuousActionOnJob = filter.StatusType == JobResultsStatusType.Obsolete ? 1 : 0;
                        cmd.AddParameterWithValue(Resources.sActiveContinuousActionOnJob, activeContinuousActionOnJob);
                    }
                    whereAnd.Append(") AND MJ_LQ_TS < @olderThan AND ");

                    // Filter on time
                    cmd.AddParameterWithValue("@olderThan", filter.OlderThanUtcDate);

                    // An empty team list falls back to Guid.Empty instead of dropping the
                    // condition, so the WHERE clause always ends with a TeamMemberID test.
                    string selectedTeamsFilter;

                    // Always select on team
                    if (selectedTeamIds.Count > 0)
                    {
                        selectedTeamsFilter = string.Format(@"TeamMemberID IN ({0})", HelperMethods.ConcatToSql(selectedTeamIds));
                    }
                    else
                    {
                        // Always filter for atleast one team to improve performance
                        selectedTeamsFilter = string.Format(@"TeamMemberID = {0}", Guid.Empty.ToELROVANString());
                    }

                    // Appending the team filter completes the clause that ended in the trailing
                    // "AND " above.
                    var whereMasterJobsQuery = whereAnd + selectedTeamsFilter;
                    // The client builds the inner select from batchSize, the MJ_Nr column, the
                    // chosen table and the WHERE clause.
                    var selectMasterJobs = dbClient.GetTopSelectSql(batchSize, "MJ_Nr", aoMasterJobTable, whereMasterJobsQuery);
                    
                    // SELECT INTO creates the temporary table, so a table with that name must not
                    // already exist.
                    cmd.CommandText = string.Format(@"
                        SELECT * 
                        INTO {0}
                        FROM ({1}) as query;",
                        tempTableName,
                        selectMasterJobs
                    );

                    ELROVANDiagnostics.TraceDebug("Starting select on team", DateTime.Now.ToString(CultureInfo.InvariantCulture));
                    result = dbClient.TryExecute(cmd);
                    ELROVANDiagnostics.TraceDebug("Finished select on team", DateTime.Now.ToString(CultureInfo.InvariantCulture));
                }
            }
            catch(Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

    
        /// <summary>
        /// Deletes the team job rows of the master jobs whose ids (column Guid) are in the temporary table.
        /// </summary>
        public static Result TryDeleteSelectedInTempTable(IDbClient dbClient, string tempTableName)
        {
            Result result;

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // The table name is formatted into the text, and the table must have a column
                    // named Guid holding master job ids.
                    cmd.CommandText = string.Format("DELETE FROM ACOTeams WHERE MJ_Nr IN (SELECT Guid FROM {0})", tempTableName);
                    result = dbClient.TryExecute(cmd);
                }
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
