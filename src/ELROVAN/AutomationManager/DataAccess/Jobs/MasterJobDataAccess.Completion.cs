/*
 * Tracks and settles master job completion in the SQL Server tables WorkflowMasterJobs and Jobs,
 * with the master job id passed as a parameter. A forced abort flags the master job and moves its
 * unfinished jobs to Aborting in one transaction. The check and calculate methods then read the
 * job statuses to tell whether anything is still pending and what overall status to give the
 * master job. Other methods set or clear the Obsolete flag and list master jobs that are aborting
 * or still have active jobs. Apart from the null-client check in TryForceAbort, exceptions go to
 * ExceptionHandler and come back as a failed Result.
 */
using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    public static partial class MasterJobDataAccess
    {
        /// <summary>
        /// Sets ToBeAborted = 1 on the master job, and sets each of its jobs whose status is not in
        /// the finished set to Aborting. Both updates run in one BEGIN TRAN ... COMMIT TRAN batch.
        /// Jobs that have already finished keep their status.
        /// </summary>
        public static Result TryForceAbort(IDbClient dbClient, Guid masterjobId)
        {
            Result retVal  = null;

            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof (dbClient));
            }

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    var forceAbortQuery = $@"
                        BEGIN TRAN

                            UPDATE [dbo].[WorkflowMasterJobs] SET
		                        [ToBeAborted] = 1
                            WHERE
                                [MasterJobId] = @masterjobId

                            UPDATE [dbo].[Jobs] SET
		                        [StatusId] = @statusId
                            WHERE
                                [MasterJobId] = @masterjobId
                                AND [StatusId] NOT IN {JobStatusHelper.FinishedStateSql}
                        COMMIT TRAN";

                    cmd.CommandType = System.Data.CommandType.Text;
                    // Passed as an int because StatusId holds the enum's numeric value.
                    cmd.AddParameterWithValue("@statusId", (int) JobStatusType.Aborting);
                    cmd.AddParameterWithValue("@masterjobId", masterjobId);
                    cmd.AddParameterWithValue("@abortedStatusId", (int) JobStatusType.Aborted);
                    cmd.CommandText = forceAbortQuery;
                    retVal = dbClient.TryExecute(cmd, true);
                }
            }
            catch (Exception ex)
            {
                retVal = new FailedResult(ex);

                ExceptionHandler.HandleException(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Sets isCompleted to true only when the count of the master job's jobs in Created, Sent
        /// or InProcess is zero; for example, a count of 3 gives false. A master job with no jobs
        /// also counts as completed. If the query fails, isCompleted stays false, so check the
        /// Result first.
        /// </summary>
        public static Result TryCheckCompleted(IDbClient dbClient, Guid masterjobId, out bool isCompleted)
        {
            Result retVal = null;

            isCompleted = false;

            System.Data.IDataReader dataReader = null;

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    // The three pending statuses are written in as integer literals from the enum,
                    // while the id goes in as a parameter.
                    var checkCompletedQuery =
                        $@"SELECT COUNT(*) AS [cnt]
                            FROM [dbo].[Jobs]
                            WHERE [MasterJobId] = @masterjobId
                                AND ([StatusId] = {(int) JobStatusType.Created} OR [StatusId] = {(int) JobStatusType.Sent} OR [StatusId] = {(int) JobStatusType.InProcess})";

                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.AddParameterWithValue("@masterjobId", masterjobId);
                    cmd.CommandText = checkCompletedQuery;
                    retVal = dbClient.TryExecuteReader(cmd, out dataReader, true);

                    // Result is used directly as a condition and is true when the query succeeded.
                    if (retVal)
                    {
                        // COUNT(*) always returns one row, so the single Read picks up the count.
                        if (dataReader.Read())
                        {
                            isCompleted = dataReader.GetInt("cnt") == 0;
                        }

                        dataReader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = new FailedResult(ex);

                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return retVal;
        }

        /// <summary>
        /// Counts the number of jobs in each state in order to determine what the master job status should be
        /// </summary>
        /// <param name="finishStatus">returns the status the masterjob should be in taking into account the status of all remaining jobs</param>
        public static Result TryCalculateJobFinishStatus(IDbClient dbClient, Guid masterjobId, out JobStatusType finishStatus)
        {
            Result retVal = null;

            finishStatus = JobStatusType.Unknown;

            System.Data.IDataReader dataReader = null;

            try
            {
                // One counter per finished status, summed from the grouped rows; other statuses
                // add only to totalJobs.
                var timeout = 0;
                var abortedCount = 0;
                var cancelledCount = 0;
                var failedCount = 0;
                var completedCount = 0;
                var completedWithErrorCount = 0;
                var totalJobs = 0;

                using (var cmd = dbClient.GetCommand())
                {
                    // Returns one row per distinct StatusId with its job count.
                    var calculateJobFinishStatusQuery =
                        $@"
                        SELECT Jobs.StatusId, COUNT(*) AS [cnt]
			            FROM [dbo].[Jobs] Jobs
			            WHERE MasterJobId =  @MasterJobId
			            GROUP BY Jobs.StatusId";
     
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.AddParameterWithValue("@masterjobId", masterjobId);
                    cmd.CommandText = calculateJobFinishStatusQuery;
                    retVal = dbClient.TryExecuteReader(cmd, out dataReader, true);

                    if (retVal)
                    {
                        while (dataReader.Read())
                        {
                            var status = dataReader.GetIntAsEnum<JobStatusType>("StatusId");
                            var count = dataReader.GetInt("cnt");

                            switch (status)
                            {
                                case JobStatusType.Aborted:
                                    abortedCount += count;
                                    break;
                                case JobStatusType.Cancelled:
                                    cancelledCount += count;
                                    break;
                                case JobStatusType.Completed:
                                    completedCount += count;
                                    break;
                                case JobStatusType.Timeout:
                                    timeout += count;
                                    break;
                                case JobStatusType.Failed:
                                    failedCount += count;
                                    break;
                                case JobStatusType.CompletedWithErrors:
                                    completedWithErrorCount += count;
                                    break;
                                default:
                                    break;
                            }

                            // totalJobs counts every status, finished or not, and becomes the
                            // count in the success Result.
                            totalJobs += count;
                        }

                        dataReader.Close();

                        retVal = new DataOKResult(totalJobs);
                    }
                }

                // The first non-zero counter in this order decides: Timeout, Aborted, Failed,
                // Cancelled, CompletedWithErrors, then Completed. For example, 8 Completed, 2
                // Cancelled and 1 Failed give Failed. With no rows or only unfinished jobs, every
                // counter is zero and the result falls through to Completed. The same happens
                // after a failed query, so check the Result before using finishStatus.
                if (timeout > 0)
                {
                    finishStatus = JobStatusType.Timeout;
                }
                else if (abortedCount > 0)
                {
                    finishStatus = JobStatusType.Aborted;
                }
                else if (failedCount > 0)
                {
                    finishStatus = JobStatusType.Failed;
                }
                else if (cancelledCount > 0)
                {
                    finishStatus = JobStatusType.Cancelled;
                }
                else if (completedWithErrorCount > 0)
                {
                    finishStatus = JobStatusType.CompletedWithErrors;
                }
                else
                {
                    finishStatus = JobStatusType.Completed;
                }
            }
            catch (Exception ex)
            {
                retVal = new FailedResult(ex);

                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return retVal;
        }

        /// <summary>
        /// Sets Obsolete to 1 when setObsolete is true and to 0 otherwise. The two fixed statements
        /// differ only in that value, and the master job id is passed as a parameter.
        /// </summary>
        public static Result TryUpdateObsolete(IDbClient dbClient, Guid masterJobId, bool setObsolete)
        {
            Result retVal = null;

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    var notObsoleteQuery = "UPDATE [dbo].[WorkflowMasterJobs] SET [Obsolete] = 0 WHERE [MasterJobId] = @masterjobId";
                    var obsoleteQuery    = "UPDATE [dbo].[WorkflowMasterJobs] SET [Obsolete] = 1 WHERE [MasterJobId] = @masterjobId";

                    var query = setObsolete ? obsoleteQuery : notObsoleteQuery;

                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.AddParameterWithValue("@masterjobId", masterJobId);
                    cmd.CommandText = query;
                    retVal          = dbClient.TryExecute(cmd, true);
                }
            }
            catch (Exception ex)
            {
                retVal = new FailedResult(ex);

                ExceptionHandler.HandleException(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Lists master jobs whose own StatusId in WorkflowMasterJobs is Aborting, together with
        /// their runbook flag. masterJobs stays null when the query fails and is an empty list when
        /// nothing matches; the Result carries the number found.
        /// </summary>
        public static Result TryGetAbortingMasterJobs(IDbClient dbClient, out List<MasterJobInfo> masterJobs)
        {
            Result retVal = null;

            masterJobs = null;

            System.Data.IDataReader dataReader = null;

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    // DISTINCT keeps each master job once.
                    var query =
                        $@"  SELECT DISTINCT [MasterJobId], [IsRunbook] FROM [dbo].[WorkflowMasterJobs] WHERE [StatusId] = @statusId";
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.AddParameterWithValue("@statusId", (int) JobStatusType.Aborting);
                    cmd.CommandText = query;
                    retVal          = dbClient.TryExecuteReader(cmd, out dataReader, true);

                    if (retVal)
                    {
                        masterJobs = new List<MasterJobInfo>();

                        while (dataReader.Read())
                        {
                            var masterJobId = dataReader.GetGuid("MasterjobId");
                            var isRunbook   = dataReader.GetBoolean("IsRunbook");

                            masterJobs.Add(new MasterJobInfo { MasterJobId   = masterJobId,
                                                               IsRunbookJob  = isRunbook});
                        }
                        dataReader.Close();

                        retVal = new DataOKResult(masterJobs.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = new FailedResult(ex);

                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return retVal;
        }

        /// <summary>
        /// Lists master jobs that have at least one job in an active status by joining
        /// WorkflowMasterJobs to Jobs. DISTINCT collapses the join, so a master job with three
        /// active jobs appears once. masterJobs stays null when the query fails and is an empty
        /// list when nothing matches.
        /// </summary>
        public static Result TryGetActiveMasterJobs(IDbClient dbClient, out List<MasterJobInfo> masterJobs)
        {
            Result retVal = null;

            masterJobs = null;

            System.Data.IDataReader dataReader = null;

            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    // The active status set comes in as SQL text from
                    // JobStatusHelper.ActiveStateSql, so this command takes no parameters.
                    var query       = string.Format(
                        @"  SELECT DISTINCT WorkflowMasterJobs.MasterJobId, IsRunbook
                            FROM [dbo].[WorkflowMasterJobs]
                            JOIN [dbo].[Jobs] AS Jobs ON WorkflowMasterJobs.[MasterJobId]= Jobs.[MasterJobId]
                            WHERE Jobs.[StatusId] in {0}",
                        JobStatusHelper.ActiveStateSql);
                    
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = query;
                    retVal          = dbClient.TryExecuteReader(cmd, out dataReader, true);

                    if (retVal)
                    {
                        masterJobs = new List<MasterJobInfo>();

                        while (dataReader.Read())
                        {
                            var masterJobId = dataReader.GetGuid("MasterjobId");
                            var isRunbook   = dataReader.GetBoolean("IsRunbook");

                            masterJobs.Add(new MasterJobInfo {
                                                               MasterJobId = masterJobId,
                                                               IsRunbookJob = isRunbook
                                                             });
                        }
                        dataReader.Close();

                        retVal = new DataOKResult(masterJobs.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = new FailedResult(ex);

                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return retVal;
        }
    }
}
