/*
 * Reads job data used for wake-on-LAN timing and for showing query execution results.
 * TryGetWakeOnLanTasks joins unfinished jobs with their requests and master jobs, turns each row
 * into a WOLTask with an event time, and also returns the database server's local offset from UTC
 * in seconds. Both TryGetQueryResults overloads read Execution rows for one master job, optionally
 * narrowed to one query, and keep the 50 newest. The overload that takes an agent list runs one
 * command per batch of 20 agents and appends each batch's rows to one list. On success each method
 * returns a DataOKResult with the item count; a caught exception becomes a FailedResult and goes
 * to ExceptionHandler.
 */
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.DataAccess.Agents;
using ELROVAN.AutomationManager.DataAccess.Security;
using ELROVAN.AutomationManager.DataAccess.Token;
using ELROVAN.AutomationManager.Entities.Agents;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Entities.JobTask;
using ELROVAN.AutomationManager.Entities.Query;
using ELROVAN.AutomationManager.Entities.Security;
using ELROVAN.AutomationManager.Entities.StaticMessageFlow;
using GalvoMex;
using GalvoMex.DataAccess;
using GalvoMex.EventManager;
using GalvoMex.Startup;
using GalvoMex.Utils;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DbClient;
using ELROVAN.Infrastructure;
using ELROVAN.RabbitMq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    public static partial class MasterJobDataAccess
    {
        /// <summary>
        /// Builds one WOLTask per row where both the master job and the job are in the not-finished
        /// set. Rows flagged WakeOnLAN, or whose LastStateChange is NOW or now, get the current
        /// local time. Other rows get LastStateChange parsed and shifted by utcOffset, and rows
        /// that do not parse are left out. utcOffset stays 0 when no row is returned.
        /// </summary>
        public static Result TryGetWakeOnLanTasks(IDbClient dbClient, out Int32 utcOffset, out List<WOLTask> tasks)
        {
            #region Initialize
            var result = Result.OK;
            tasks = null;
            IDataReader dataReader = null;
            utcOffset = 0;
            #endregion

            try
            {
                using (var command = dbClient.GetCommand())
                {
                    // DATEDIFF(SECOND, GETUTCDATE(), GETDATE()) is the server's local time minus
                    // UTC in seconds. Example: 7200 on a server two hours ahead of UTC, and a
                    // negative value west of UTC.
                    var commandText = String.Format(
                        @"SELECT JOB.MasterJobID, JOBREQ.WakeOnLAN, MASJOB.[LastStateChange],
                        utcoffset = DATEDIFF(SECOND, GETUTCDATE(), GETDATE())
                        FROM Job JOB
                        INNER JOIN JobRequest JOBREQ ON JOBREQ.JobRequestId = JOB.JobRequestId
                        INNER JOIN MasterJob MASJOB ON MASJOB.MasterJobId = JOB.MasterJobId
                        WHERE MASJOB.Status In {0} AND JOB.Status In {0}",
                        JobStatusHelper.NotFinishedStateSql);

                    command.CommandType = CommandType.Text;
                    command.CommandText = commandText;

                    result = dbClient.TryExecuteReader(command, out dataReader, true);
                    if (result)
                    {
                        tasks = new List<WOLTask>();
                        var firstRow = true;

                        while (dataReader.Read())
                        {
                            // The offset is the same on every row, so it is read once from the
                            // first row. This happens before any skip, so a first row that is
                            // later dropped still supplies the offset.
                            if (firstRow)
                            {
                                utcOffset = Convert.ToInt32(dataReader["utcoffset"]);
                                firstRow = false;
                            }

                            var masterJobGuid = dataReader.GetGuid("MasterJobID");

                            var task = new WOLTask() { MasterJobID = masterJobGuid, Done = false };
                            if (dataReader.GetBoolean("WakeOnLAN"))
                            {
                                // DateTime.Now is the local time of the process running this code,
                                // not the database server's.
                                task.Event = DateTime.Now;
                            }
                            else
                            {
                                var lastStateChange = dataReader.GetString("LastStateChange");

                                if (lastStateChange == "NOW" || lastStateChange == "now")
                                {
                                    task.Event = DateTime.Now;
                                }
                                else
                                {
                                    // DateTime.MinValue is passed to ToDate as the fallback, and a
                                    // result equal to it counts as unparseable; continue drops the
                                    // row without adding a task.
                                    var lastChange = lastStateChange.ToDate(DateTime.MinValue);

                                    if (lastChange == DateTime.MinValue)
                                    {
                                        continue;
                                    }

                                    // The stored time is shifted by the server offset. Example:
                                    // 08:00 with utcOffset 7200 becomes 10:00.
                                    task.Event = lastChange.AddSeconds(utcOffset);
                                }
                            }

                            tasks.Add(task);
                        }

                        dataReader.Close();
                        // The count covers only the tasks added, so dropped rows are not included.
                        result = new DataOKResult(tasks.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return result;
        }

        /// <summary>
        /// Reads query results for the agents in agentList, in batches of agentPageSize. An empty
        /// list returns an empty result without a query, and a null list throws inside the try and
        /// becomes a FailedResult. The 50-row cap is applied inside each batch, so the total can
        /// reach 50 per batch, and rows are newest first only within each batch.
        /// </summary>
        public static Result TryGetQueryResults(IDbClient dbClient, Guid masterjobId, Guid queryId, List<Guid> agentList, out List<QueryResultEntity> queryResults)
        {
            queryResults = null;
            Result result = null;
            IDataReader dataReader = null;

            try
            {
                var agentCount = agentList.Count;
                if (agentCount <= 0)
                {
                    queryResults = new List<QueryResultEntity>();
                    result = new DataOKResult(0);
                }
                else
                {
                    var queryResultsText = new StringBuilder(
                        @"SELECT QueryID, AgentID, AgentName, Var, Val, DateTime
                          FROM(");

                    // Val takes Ret converted to text, and falls back to Val cast to NVARCHAR(max)
                    // when that text is empty or NULL. ROW_NUMBER numbers rows newest first so
                    // that the outer filter can keep the first 50.
                    queryResultsText.Append(
                        @"
	                          SELECT QueryID, Execution.AgentID, Agent.AgentName, Var,
	                          CASE
		                          WHEN CONVERT(NVARCHAR(max), Ret, 2) = '' THEN CAST(Val AS NVARCHAR(max))
		                          WHEN CONVERT(NVARCHAR(max), Ret, 2) IS NULL THEN CAST(Val AS NVARCHAR(max))
		                          ELSE Ret
	                          END AS Val,
	                             ROW_NUMBER() OVER (ORDER BY Execution.Datetime DESC) AS RowNum, DateTime FROM Execution
	                              JOIN Job ON Job.JobID = Execution.JobID
	                              JOIN Agent ON Agent.AgentID = Execution.AgentID
                          WHERE Job.MasterJobId = @MasterJobId ");

                    if (queryId.IsValid())
                    {
                        // No space is needed before AND because the WHERE line already ends with
                        // one, and the agent filter appended later brings its own leading space.
                        queryResultsText.Append(@"AND Execution.QueryID = @QueryID");
                    }

                    int agentPageSize = 20;
                    int remainder;
                    // The batch count rounds up. Example: 45 agents give 3 commands, for 20, 20
                    // and 5 agents.
                    var pageCount = Math.DivRem(agentList.Count, agentPageSize, out remainder);
                    if (remainder > 0)
                    {
                        pageCount++;
                    }

                    for (int i = 0; i < pageCount; i++)
                    {
                        var items = agentList.Skip(i*agentPageSize).Take(agentPageSize).ToList();

                        // Each agent id is written into the text as a quoted ToELROVANString
                        // literal followed by a comma, for example 'id1','id2',; Shorten is given
                        // a length one character shorter than that string.
                        var sqlParams = items.Aggregate(string.Empty, (current, guid) => current + $"'{guid.ToELROVANString()}',");

                        using (var command = dbClient.GetCommand())
                        {
                            command.CommandType = CommandType.Text;
                            // The format closes the inner query after the agent filter, so RowNum
                            // counts only the rows of this batch.
                            command.CommandText = string.Format(
                                @"{0} AND Job.AgentId IN ({1})) RESULTS WHERE RowNum <= 50 ORDER BY DateTime DESC",
                                queryResultsText,
                                sqlParams.Shorten(sqlParams.Length - 1));
                            // These parameter names come from constants and must stay in line with
                            // @MasterJobId and @QueryID in the text.
                            command.AddParameterWithValue(DbConstPool.Parameter.MasterJobId, masterjobId);

                            if (queryId.IsValid())
                            {
                                command.AddParameterWithValue(DbConst.Column.QueryId, queryId);
                            }

                            result = dbClient.TryExecuteReader(command, out dataReader, true);
                            if (result)
                            {
                                // The list is created on the first successful batch and then
                                // reused, so each batch appends to it and the result count is
                                // cumulative.
                                queryResults = queryResults ?? new List<QueryResultEntity>();

                                while (dataReader.Read())
                                {
                                    var entity = new QueryResultEntity()
                                    {
                                        MasterJobID = masterjobId,
                                        QueryID = dataReader.GetGuid("QueryID"),
                                        AgentID = dataReader.GetGuid("AgentID"),
                                        AgentName = dataReader.GetString("AgentName"),
                                        Var = dataReader.GetString("Var"),
                                        Val = dataReader.GetString("Val"),
                                        DateTime = dataReader.GetDateTime("DateTime"),
                                    };
                                    queryResults.Add(entity);
                                }
                                dataReader.Close();
                                result = new DataOKResult(queryResults.Count);
                            }
                            else
                            {
                                // A failed batch ends the loop; rows from earlier batches stay in
                                // queryResults while the failed Result is returned.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return result;
        }

        /// <summary>
        /// Single-command form with no agent filter: returns at most the 50 newest Execution rows
        /// of the master job across all agents, optionally only those for queryId. queryResults
        /// stays null on failure.
        /// </summary>
        public static Result TryGetQueryResults(IDbClient dbClient, Guid masterjobId, Guid queryId,
            out List<QueryResultEntity> queryResults)
        {
            queryResults = null;
            Result result = null;
            IDataReader dataReader = null;

            try
            {
                using (var command = dbClient.GetCommand())
                {
                    var queryResultsText =
                        @"SELECT QueryID, AgentID, AgentName, Var, Val, DateTime
                                     FROM(
	                                     SELECT QueryID, Execution.AgentID, Agent.AgentName, Var,
	                                     CASE
		                                     WHEN CONVERT(NVARCHAR(max), Ret, 2) = '' THEN CAST(Val AS NVARCHAR(max))
		                                     WHEN CONVERT(NVARCHAR(max), Ret, 2) IS NULL THEN CAST(Val AS NVARCHAR(max))
		                                     ELSE Ret
	                                     END AS Val,
	                                     ROW_NUMBER() OVER (ORDER BY Execution.Datetime DESC) AS RowNum, DateTime FROM Execution
	                                     JOIN Job ON Job.JobID = Execution.JobID
	                                     JOIN Agent ON Agent.AgentID = Execution.AgentID
                           WHERE Job.MasterJobId = @MasterJobId ";

                    if (queryId.IsValid())
                    {
                        queryResultsText += @"AND Execution.QueryID = @QueryID";
                    }

                    // The cap of 50 applies across all agents here, unlike the batched overload,
                    // and the final order is by DateTime newest first.
                    queryResultsText += @") RESULTS WHERE RowNum <= 50 ORDER BY DateTime DESC";
                    command.CommandType = CommandType.Text;
                    command.AddParameterWithValue(DbConstPool.Parameter.MasterJobId, masterjobId);

                    if (queryId.IsValid())
                    {
                        command.AddParameterWithValue(DbConst.Column.QueryId, queryId);
                    }

                    command.CommandText = queryResultsText;
                    result = dbClient.TryExecuteReader(command, out dataReader, true);
                    if (result)
                    {
                        // The list is created only after a successful execution, so no match gives
                        // an empty list and DataOKResult(0).
                        queryResults = new List<QueryResultEntity>();
                        while (dataReader.Read())
                        {
                            var entity = new QueryResultEntity()
                            {
                                MasterJobID = masterjobId,
                                QueryID = dataReader.GetGuid("QueryID"),
                                AgentID = dataReader.GetGuid("AgentID"),
                                AgentName = dataReader.GetString("AgentName"),
                                Var = dataReader.GetString("Var"),
                                Val = dataReader.GetString("Val"),
                                DateTime = dataReader.GetDateTime("DateTime")
                            };
                            queryResults.Add(entity);
                        }
                        dataReader.Close();
                        result = new DataOKResult(queryResults.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return result;
        }
    }
}
