using System;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Entities.Jobs;
using GalvoMex;
using System.Data;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    /// <summary>
    /// Class to update data in the Job Stats, Performance History and History tables.
    /// </summary>
    public static class JobStatsDataAccess
    {
        /// <summary>
        /// Does an update of the job stats if the job already exists, otherwise an add
        /// </summary>
        /// <param name="dbClient">Database client.</param>
        /// <param name="jobStats">Job stats to update/save.</param>
        /// <param name="setStopDateTime">Flag to indicate if job end date time shoul be set.</param>
        /// <returns>Returns the outcome of the insert/update.</returns>
        public static Result TryUpdate(IDbClient dbClient, JobStatisticEntity jobStats, bool setStopDateTime = true)
        {
            Result result = null;
            bool jobExists = false;

            if ((jobStats == null) || (jobStats.TaskGuid == Guid.Empty))
                return new DataOKResult(0);

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    var isCompleted = jobStats.TaskStatus.InFinishedState();

                    var endTimeSql = isCompleted ? JobSql.TaskEndDateTimeSql : "@Stopped";

                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "UPDATE JobStats SET Status = @Status" + (setStopDateTime ? ", EndDateTime = " + endTimeSql : "") + " WHERE TaskID = @TaskID";

                    cmd.AddParameterWithValue("@JobID", jobStats.JobGuid);
                    cmd.AddParameterWithValue("@TaskID", jobStats.TaskGuid);
                    cmd.AddParameterWithValue("@Status", (int)jobStats.TaskStatus);

                    // Not a finished job state and the end time is to be set
                    if (!isCompleted && setStopDateTime)
                        cmd.AddParameterWithValue("@Stopped", Constants.NullDate);

                    result = dbClient.TryExecute(cmd);

                    // Nothing updated, so check that the job exists before adding its stats
                    if (result && !result.HasRecordsAffected)
                    {
                        JobStatusType jobStatus;

                        result = JobsDataAccess.TryGetJobStatus(dbClient, jobStats.JobGuid, false, out jobStatus);
                        jobExists = result.HasRecordsAffected;
                    }

                    if (result && jobExists)
                    {
                        cmd.Parameters.Clear();
                        cmd.CommandText = "INSERT INTO JobStats (ID, JobID, TaskID, AgentID, MasterJobID, Status, EndDateTime) VALUES (@ID, @JobID, @TaskID, @AgentID, @MasterJobID, @Status, " + endTimeSql + ")";
                        cmd.Parameters.Clear();

                        cmd.AddParameterWithValue("@JobID", jobStats.JobGuid);
                        cmd.AddParameterWithValue("@MasterJobID", jobStats.MasterJobGuid);
                        cmd.AddParameterWithValue("@TaskID", jobStats.TaskGuid);

                        cmd.AddParameterWithValue("@AgentID", jobStats.AgentGuid);

                        cmd.AddParameterWithValue("@Status", (int)jobStats.TaskStatus);
                        cmd.AddParameterWithValue("@ID", Guid.NewGuid());

                        // Not a finished job state
                        if (!isCompleted)
                            cmd.AddParameterWithValue("@Stopped", Constants.NullDate);

                        result = dbClient.TryExecute(cmd);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Static function to delete all the job stats for a specified agent.
        /// </summary>
        /// <param name="dbClient">The database client to use to do the delete.</param>
        /// <param name="agentId">The Agent ID to delete the job stats for.</param>
        /// <returns>Returns the result of the operation.</returns>
        public static Result TryDeleteJobStatsForAgent(IDbClient dbClient, Guid agentId)
        {
            var result = Result.OKResult;

            try
            {
                using (var cmd = dbClient.GetCommand())
                { 
                    cmd.CommandType = CommandType.Text;

                    cmd.AddParameterWithValue("@AgentID", agentId);
                    cmd.CommandText = "DELETE FROM JobStats WHERE AgentID = @AgentID";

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

        /// <summary>
        /// Static function to delete data from the History and Performance History ID table in the database
        /// </summary>
        /// <param name="dbClient">Database client.</param>
        /// <param name="tempTableName">Name of the temporary table.</param>
        /// <param name="history">True to delete from the history table.</param>
        /// <returns>The result of the operation.</returns>
        public static Result TryDeleteSelectedInTempTable(IDbClient dbClient, string tempTableName, bool history)
        {
            var result = Result.OKResult;

            try
            {
                string sql;
                var safeTableName = (tempTableName ?? string.Empty).Replace("]", "]]");

                if (history == false)
                {
                    sql = string.Format("DELETE FROM PerformanceHistory Where HistoryID In (SELECT * FROM [{0}])", safeTableName);
                }
                else
                {
                    sql = string.Format("DELETE FROM History Where HistoryID In (SELECT * FROM [{0}])", safeTableName);
                }

                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sql;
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
