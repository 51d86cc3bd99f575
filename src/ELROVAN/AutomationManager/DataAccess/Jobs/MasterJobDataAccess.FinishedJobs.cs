/*
 * Selects master job ids from the MasterJob and MasterJobHistory tables: team jobs still
 * unanswered past their due date, finished jobs older than a cutoff filtered by recurrence,
 * obsolete flag and optionally by team or agent, and history jobs not yet finished. The queries
 * carry the SQL Server hints UPDLOCK, ROWLOCK and READPAST, so rows locked by other transactions
 * are skipped rather than waited on. Team and agent filters are sent in batches of 20 parameters,
 * one command per batch, and the ids are merged into one list without duplicates. On success each
 * method returns a DataOKResult with the count; a caught exception becomes a FailedResult and goes
 * to ExceptionHandler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Jobs {
    public static partial class MasterJobDataAccess {
        /// <summary>
        /// Returns master jobs that match all of these: no end date, no rows in AgentJob, no cancel
        /// request, a synchronized config, JobProgressState other than 3, a scheduled start that is
        /// absent or already past, Target 0, and a DateDue already past. A second filter in code
        /// then keeps a job only if its last response is later than its due date.
        /// </summary>
        public static Result TryGetActiveTeamMasterJobsWithoutAgentJobs(IDbClient dbClient, out List<MasterJobInfo> masterJobs) {
            Result result;
            IDataReader reader = null;
            List<MasterJobInfo> jobs = null;
            masterJobs = jobs;

            try {
                using (IDbCommand cmd = dbClient.GetCommand()) {
                    string query = string.Format(@"
SELECT MasterJobID AS Id, DateDue AS NonResponseDate, MasterJob.IsRunbookJob AS IsRunbookJob, LastResponse AS LastResponse
FROM MasterJob WITH (UPDLOCK, ROWLOCK, READPAST)
WHERE 
DateEnd IS NULL AND MasterJobID NOT IN (SELECT DISTINCT(MasterJobID) FROM AgentJob) AND 
IsCancelRequested = 0 AND IsSynchronizedConfig = 1 AND JobProgressState <> 3 AND (ScheduledStart IS NULL OR ScheduledStart < GETUTCDATE()) AND 
(
    (Target = {0} AND DateDue < GETUTCDATE()) OR
    (Target = {0} AND WaitingForResponse = 1 AND DateDue < GETUTCDATE())
)

", 0);

                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = query;

                    result = dbClient.TryExecuteReader(cmd, out reader, true);
                    if (result) {
                        // The list exists only after a successful execution, so masterJobs stays
                        // null if the query fails.
                        masterJobs = new List<MasterJobInfo>();
                        while (reader.Read()) {
                            // NonResponseDate is read as text and parsed with ToDate, with
                            // Constants.NullDate passed as the fallback.
                            DateTime dateDue = reader.GetString("NonResponseDate").ToDate(Constants.NullDate);
                            // A NULL LastResponse counts as the current UTC time, so a job with no
                            // response is kept once its due date is past. Example: DateDue 10:00,
                            // no response and now 10:05 give +300 seconds and the job is kept; a
                            // response at 09:55 gives -300 and it is skipped.
                            DateTime lastResponse = reader.IsDBNull(reader.GetOrdinal("LastResponse")) ? DateTime.UtcNow : reader.GetDateTime("LastResponse");
                            TimeSpan timeDiff = lastResponse.Subtract(dateDue);

                            if (timeDiff.TotalSeconds > 0) {
                                Guid masterJobId = reader.GetGuid("Id");
                                bool isRunbookJob = reader.GetBoolean("IsRunbookJob");
                                masterJobs.Add(new MasterJobInfo { MasterJobId = masterJobId, IsRunbookJob = isRunbookJob });
                            }
                        }

                        reader.Close();

                        result = new DataOKResult(masterJobs.Count);
                    }
                }
            } catch (Exception exception) {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            } finally {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        /// <summary>
        /// Overload with no team filter: passing null teamIds runs a single query with no Target or
        /// TeamID condition.
        /// </summary>
        public static Result TryGetFinishedMasterJobIdsForTeams(IDbClient dbClient, JobResultsType jobResultsType, JobResultsStatusType jobResultsStatusType, DateTime olderThanUtcDate, out List<Guid> masterJobIds) {
            return TryGetFinishedMasterJobIdsForTeams(dbClient, jobResultsType, jobResultsStatusType, olderThanUtcDate, null, out masterJobIds);
        }

        /// <summary>
        /// Collects distinct ids of finished master jobs created before olderThanUtcDate from
        /// MasterJobHistory. A null teamIds list means one query with no team filter; otherwise the
        /// ids are queried in batches of TeamsPerPass. On failure masterJobIds is set to null, even
        /// if earlier batches had already found ids.
        /// </summary>
        public static Result TryGetFinishedMasterJobIdsForTeams(
            IDbClient dbClient, JobResultsType jobResultsType, JobResultsStatusType jobResultsStatusType, DateTime olderThanUtcDate, List<Guid> teamIds, out List<Guid> masterJobIds
        ) {
            const int TeamsPerPass = 20;
            Result result;
            IDataReader reader = null;
            List<Guid> seed = null;

            masterJobIds = seed;

            try {
                masterJobIds = new List<Guid>();

                // An empty team list means no match, not no filter: it returns an empty list and
                // DataOKResult(0) without querying.
                if (null != teamIds && teamIds.Count == 0) {
                    return new DataOKResult(masterJobIds.Count);
                }

                int numberOfPasses;
                if (null != teamIds) {
                    int remainder;
                    // The pass count is the quotient rounded up. Example: 45 teams give 2
                    // remainder 5, so 3 passes covering 20, 20 and 5 teams.
                    numberOfPasses = Math.DivRem(teamIds.Count, TeamsPerPass, out remainder);

                    if (remainder > 0) {
                        numberOfPasses++;
                    }
                } else {
                    numberOfPasses = 1;
                }

                int pass = 0;
                // Each pass builds a fresh command, so the batch parameters @p1 to @pN start again
                // at 1 without clashing with the previous pass; the loop ends after the last pass
                // or at the first failure.
                while (true) {
                    pass++;

                    using (IDbCommand cmd = dbClient.GetCommand()) {
                        StringBuilder query = new StringBuilder();
                        query.Append("SELECT MasterJobId ");
                        query.Append("FROM MasterJobHistory WITH (UPDLOCK, ROWLOCK, READPAST) ");
                        query.Append("WHERE (");
                        query.Append(string.Format("JobProgressState IN {0}", JobStatusHelper.FinishedStateSql));
                        query.Append(")");

                        // Recurring and NonRecurring filter on IsRecurring; any other value adds
                        // no recurrence filter.
                        if (jobResultsType == JobResultsType.Recurring) {
                            query.Append(" AND IsRecurring = 1");
                        } else if (jobResultsType == JobResultsType.NonRecurring) {
                            query.Append(" AND IsRecurring = 0");
                        } else {
                            query.Append(" ");
                        }

                        // NoSelection keeps non-obsolete rows (IsObsolete 0) and Obsolete keeps
                        // obsolete rows (IsObsolete 1); any other status value adds no obsolete
                        // filter at all.
                        if (JobResultsStatusType.NoSelection != jobResultsStatusType) {
                            if (jobResultsStatusType == JobResultsStatusType.Obsolete) {
                                query.Append(" AND IsObsolete = @IsObsolete");
                                cmd.AddParameterWithValue("@IsObsolete", 1);
                            }
                        } else {
                            query.Append(" AND IsObsolete = @IsObsolete");
                            cmd.AddParameterWithValue("@IsObsolete", 0);
                        }

                        query.Append(" AND DateCreated < @DateCreated");
                        cmd.AddParameterWithValue("@DateCreated", olderThanUtcDate);

                        if (null != teamIds) {
                            // Pass n takes the ids from index (n-1)*20 onward. Example: pass 3
                            // with 45 teams takes indexes 40 to 44 and binds them as @p1 to @p5.
                            List<Guid> subTeamIds = teamIds.Skip((pass - 1) * TeamsPerPass).Take(TeamsPerPass).ToList();
                            int matches = 0;

                            StringBuilder placeholder = new StringBuilder();
                            foreach (Guid teamId in subTeamIds) {
                                matches++;
                                string name = string.Format("@p{0}", matches);
                                placeholder.Append(matches == 1 ? name : string.Format(", {0}", name));

                                cmd.AddParameterWithValue(name, teamId);
                            }

                            // The batch is limited to Target 400 rows whose TeamID is one of the
                            // bound parameters; both branches produce the same text whatever the
                            // number of ids.
                            query.Append(matches == 1 ? string.Format(" AND Target=400 AND TeamID IN ({0}) ", placeholder) : string.Format(" AND Target=400 AND TeamID IN ({0}) ", placeholder));
                        }

                        cmd.CommandText = query.ToString();

                        result = dbClient.TryExecuteReader(cmd, out reader, true);
                        if (result) {
                            while (reader.Read()) {
                                Guid masterJobId = reader.GetGuid("MasterJobId");

                                // A job that matches in several batches is kept once. Contains
                                // scans the whole list, so the cost grows with the number of ids
                                // already gathered.
                                if (!masterJobIds.Contains(masterJobId)) {
                                    masterJobIds.Add(masterJobId);
                                }
                            }

                            reader.Close();
                        }
                    }

                    // A failed execution ends the loop at once, and that failed Result is what the
                    // method returns.
                    if (!result || pass >= numberOfPasses) {
                        break;
                    }
                }

                if (result) {
                    result = new DataOKResult(masterJobIds.Count);
                }
            } catch (Exception exception) {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            } finally {
                // Close reader (database query results without finishing reading data from it)
                dbClient.CloseReader(ref reader);
            }

            if (result) {
                return result;
            }

            // On failure the partly filled list is dropped, so callers receive either a complete
            // list or null.
            masterJobIds = null;
            return result;
        }

        /// <summary>
        /// Overload with no agent filter: passing null agentIds runs one query over all finished
        /// jobs that match the other filters.
        /// </summary>
        public static Result TryGetFinishedMasterJobIds(IDbClient dbClient, JobResultsType jobResultsType, JobResultsStatusType jobResultsStatusType, DateTime olderThanUtcDate, out List<Guid> masterJobIds) {
            return TryGetFinishedMasterJobIds(dbClient, jobResultsType, jobResultsStatusType, olderThanUtcDate, null, out masterJobIds);
        }

        /// <summary>
        /// Uses the same batching as the team variant, but filters on AgentID and on Target equal
        /// to TargetType.Agent, with AgentsPerPass ids per batch. Null agentIds gives a single
        /// pass, an empty list returns an empty result without a query, and failure sets
        /// masterJobIds to null.
        /// </summary>
        public static Result TryGetFinishedMasterJobIds(
            IDbClient dbClient,
            JobResultsType jobResultsType,
            JobResultsStatusType jobResultsStatusType,
            DateTime olderThanUtcDate,
            List<Guid> agentIds,
            out List<Guid> masterJobIds
        ) {
            const int AgentsPerPass = 20;
            Result result;
            IDataReader reader = null;
            List<Guid> seed = null;

            masterJobIds = seed;

            try {
                masterJobIds = new List<Guid>();

                if (null != agentIds && agentIds.Count == 0) {
                    return new DataOKResult(masterJobIds.Count);
                }

                int numberOfPasses;
                if (null != agentIds) {
                    int remainder;
                    // Example: 20 agents give 1 remainder 0, so exactly one pass; 21 agents give
                    // two passes, of 20 and then 1.
                    numberOfPasses = Math.DivRem(agentIds.Count, AgentsPerPass, out remainder);

                    if (remainder > 0) {
                        numberOfPasses++;
                    }
                } else {
                    numberOfPasses = 1;
                }

                int pass = 0;
                while (true) {
                    pass++;

                    using (IDbCommand cmd = dbClient.GetCommand()) {
                        cmd.CommandType = CommandType.Text;

                        var query = new StringBuilder(@"
SELECT
	MasterJobId FROM MasterJobHistory WITH (UPDLOCK, ROWLOCK, READPAST)
WHERE
	");

                        query.Append(string.Format("JobProgressState IN {0}", JobStatusHelper.FinishedStateSql));

                        if (jobResultsType == JobResultsType.Recurring) {
                            query.Append(" AND IsRecurring = 1");
                        }
                        else if (jobResultsType == JobResultsType.NonRecurring) {
                            query.Append(" AND IsRecurring = 0");
                        }
                        else {
                            query.Append(" ");
                        }

                        // Same obsolete rule as the team variant: NoSelection means IsObsolete 0,
                        // Obsolete means 1, and other values add no filter.
                        if (JobResultsStatusType.NoSelection != jobResultsStatusType) {
                            if (jobResultsStatusType == JobResultsStatusType.Obsolete) {
                                query.Append(" AND IsObsolete = @IsObsolete");
                                cmd.AddParameterWithValue("@IsObsolete", 1);
                            }
                        }
                        else {
                            query.Append(" AND IsObsolete = @IsObsolete");
                            cmd.AddParameterWithValue("@IsObsolete", 0);
                        }

                        query.Append(" AND DateCreated < @DateCreated");
                        cmd.AddParameterWithValue("@DateCreated", olderThanUtcDate);

                        if (null != agentIds) {
                            // Pass n binds up to 20 agent ids, starting at index (n-1)*20, as @p1
                            // onward.
                            List<Guid> subagentIds = agentIds.Skip((pass - 1) * AgentsPerPass).Take(AgentsPerPass).ToList();
                            int matches = 0;

                            StringBuilder placeholder = new StringBuilder();
                            foreach (Guid agentId in subagentIds) {
                                matches++;
                                string name = string.Format("@p{0}", matches);
                                placeholder.Append(matches == 1 ? name : string.Format(", {0}", name));

                                cmd.AddParameterWithValue(name, agentId);
                            }

                            query.Append(matches == 1
                                ? string.Format(" AND (Target={0} AND AgentID IN ({1})) ", (int)TargetType.Agent, placeholder)
                                : string.Format(" AND (Target={0} AND AgentID IN ({1})) ", (int)TargetType.Agent, placeholder)
                            );
                        }

                        cmd.CommandText = query.ToString();

                        result = dbClient.TryExecuteReader(cmd, out reader, true);
                        if (result) {
                            while (reader.Read()) {
                                Guid masterJobId = reader.GetGuid("MasterJobId");

                                if (!masterJobIds.Contains(masterJobId)) {
                                    masterJobIds.Add(masterJobId);
                                }
                            }

                            reader.Close();
                        }
                    }

                    // Stops after the last batch or at the first failed execution, keeping the
                    // failed Result.
                    if (!result || pass >= numberOfPasses) {
                        break;
                    }
                }

                if (result) {
                    result = new DataOKResult(masterJobIds.Count);
                }
            } catch (Exception exception) {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            } finally {
                // Close reader (database query results without finishing reading data from it)
                dbClient.CloseReader(ref reader);
            }

            if (result) {
                return result;
            }

            masterJobIds = null;
            return result;
        }

        /// <summary>
        /// Returns distinct ids of history rows whose JobProgressState is outside
        /// JobStatusHelper.FinishedStateSql, with no date, target or recurrence filter. On success
        /// the list may be empty; on failure masterJobIds is null.
        /// </summary>
        public static Result TryGetActiveMasterJobIdsFromHistory(IDbClient dbClient, out List<Guid> masterJobIds) {
            Result result;
            IDataReader reader = null;
            List<Guid> seed = null;

            masterJobIds = seed;

            try {
                masterJobIds = new List<Guid>();

                using (IDbCommand cmd = dbClient.GetCommand()) {
                    cmd.CommandType = CommandType.Text;

                    StringBuilder query = new StringBuilder(@"SELECT MasterJobId FROM MasterJobHistory WITH (UPDLOCK, ROWLOCK, READPAST) WHERE ");
                    query.Append(string.Format("JobProgressState NOT IN {0}", JobStatusHelper.FinishedStateSql));
                    cmd.CommandText = query.ToString();

                    result = dbClient.TryExecuteReader(cmd, out reader, true);
                    if (result) {
                        while (reader.Read()) {
                            Guid masterJobId = reader.GetGuid("MasterJobId");

                            // Repeated ids in the returned rows are added only once, keeping the
                            // order in which they were first seen.
                            if (!masterJobIds.Contains(masterJobId)) {
                                masterJobIds.Add(masterJobId);
                            }
                        }

                        reader.Close();
                    }
                }

                if (result) {
                    result = new DataOKResult(masterJobIds.Count);
                }
            } catch (Exception exception) {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            } finally {
                // Close reader (database query results without finishing reading data from it)
                dbClient.CloseReader(ref reader);
            }

            if (result) {
                return result;
            }

            masterJobIds = null;
            return result;
        }
    }
}
