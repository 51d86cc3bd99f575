/*
 * Deletes finished master jobs and their dependent rows from the job database, and counts
 * completed tasks for telemetry. Cleanup can list finished ids from the active master job table,
 * or run in batches: TrySelectIntoTempTable fills a caller-named temporary table with finished
 * ids, then TryDeleteSelectedInTempTable deletes the task rows for those ids, so the fill must
 * come first. TryDeleteMasterJob removes one master job depth first, recursing into subtask and
 * child master job ids before deleting its own row. Failures come back as a Result, and caught
 * exceptions go to ExceptionHandler.
 */
using System;
using System.Xml;
using System.Linq;
using System.Text;
using GalvoMex;
using GalvoMex.Logging;
using System.Data;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess;
using GalvoMex.DataAccess;
using ELROVAN.AutomationManager.Entities.Jobs;
using System.Collections.Generic;
using ELROVAN.AutomationManager.Entities.Tasks;
using ELROVAN.AutomationManager.Common.Serialization;
using ELROVAN.AutomationManager.Entities.Servers;
using ELROVAN.AutomationManager.Common;
using ELROVAN.Xml;
using ELROVAN.AutomationManager.Entities.Telemetry;
using DbType = ELROVAN.DataAccess.DbType;

namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    public static partial class MasterJobDataAccess
    {
        /// <summary>
        /// Reads finished master job ids from the active table. A top of 1 or more uses the
        /// client's top-select helper, ordered by Status then LastModified; any smaller value, such
        /// as 0, returns every finished id through SELECT DISTINCT. On success the Result carries
        /// the id count; on failure the list is null.
        /// </summary>
        public static Result TryGetFinishedMasterJobIdsFromActive(IDbClient dbClient, out List<Guid> masterJobIds, long top)
        {
            masterJobIds = null;
            Result result;
            // Declared outside the try so the finally block can close it however the method exits.
            IDataReader dataReader = null;

            try
            {
                masterJobIds = new List<Guid>();

                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;

                    StringBuilder sb;

                    if (top >= 1)
                    {
                        sb = new StringBuilder(dbClient.GetTopSelectSql((int)top, MasterJobDbTable.C_GUID,
                            ActiveMasterJobDbTable.TableName,
                            $"Status IN {JobStatusHelper.FinishedStateSql}",
                            $"Status,LastModified", string.Empty));
                    }
                    else
                    {
                        sb = new StringBuilder("SELECT DISTINCT MasterJob.Guid ");

                        sb.Append($"FROM {ActiveMasterJobDbTable.TableName} MasterJob " +
                            $"WHERE Status IN {JobStatusHelper.FinishedStateSql} ");

                        sb.Append("");
                    }

                    cmd.CommandText = sb.ToString();

                    result = dbClient.TryExecuteReader(cmd, out dataReader);
                    if (result.Success)
                    {
                        while (dataReader.Read())
                        {
                            Guid masterJobGuid = dataReader.GetGuid(MasterJobDbTable.C_GUID);
                            // Duplicates are dropped whichever query ran, and each id keeps the
                            // place where it first appeared; for example, rows A, B, A give [A,
                            // B].
                            if (masterJobIds.Contains(masterJobGuid))
                            {
                                continue;
                            }
                            masterJobIds.Add(masterJobGuid);
                        }

                        dataReader.Close();
                    }
                }

                if (result.Success)
                    result = new DataOKResult(masterJobIds.Count);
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

            // A failed read, or an exception part way through, hands back null rather than a
            // partly filled list.
            if (!result.Success)
            {
                masterJobIds = null;
            }

            return result;
        }

        /// <summary>
        /// Inserts one batch of finished master job ids, limited to batchSize through
        /// GetTopSelectSql, into the temporary table by formatting insertTempMasterJobGuidsSql with
        /// the table name and the select. With history false, the ids come from the active master
        /// job table. With history true, they come from the history table, limited to ids with no
        /// row left in the active table.
        /// </summary>
        public static Result TrySelectIntoTempTable(IDbClient dbClient, string tempTableName, int batchSize, bool history)
        {
            Result result = null;
            string masterJobTableName = ActiveMasterJobDbTable.TableName;

            try
            {
                if (history)
                {
                    masterJobTableName = MasterJobDbTable.TableName;
                }

                StringBuilder sb;

                if (history)
                {
                    // In history mode, a master job still in the active table is skipped and left
                    // for the active pass.
                    sb = new StringBuilder($"NOT EXISTS (SELECT 1 FROM {ActiveMasterJobDbTable.TableName} WHERE {MasterJobDbTable.TableName}.Guid = {ActiveMasterJobDbTable.TableName}.Guid)");
                }
                else
                {
                    // An always-true condition, so the status clause below can always start with
                    // AND; for example, 1 = 1 AND Status IN (...).
                    sb = new StringBuilder("1 = 1");
                }
                sb.Append("");
                sb.AppendFormat(" AND Status IN {0}", JobStatusHelper.FinishedStateSql);

                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    var finalSql = dbClient.GetTopSelectSql(batchSize, MasterJobDbTable.C_GUID, masterJobTableName, sb.ToString());
                    cmd.CommandText = string.Format(insertTempMasterJobGuidsSql, tempTableName, finalSql);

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
        /// Deletes task rows whose MasterJob id is in the temporary table, so the table must
        /// already be filled by TrySelectIntoTempTable. Active tasks are matched through an inner
        /// join and history tasks through EXISTS; the temp table itself is not changed.
        /// </summary>
        public static Result TryDeleteSelectedInTempTable(IDbClient dbClient, string tempTableName, bool history)
        {
            Result result = null;

            try
            {
                string sql;

                if (!history)
                {
                    sql = string.Format(@"
                            DELETE Task
                            FROM {0} Task
                                INNER JOIN {1} Tmp ON Tmp.Guid = Task.MasterJob
                            ", ActiveTaskDbTable.TableName, tempTableName);
                }
                else
                {
                    sql = string.Format("DELETE Task FROM {0} Task Where EXISTS(Select 1 FROM {1} Tmp WHERE Tmp.Guid = Task.MasterJob)", TaskDbTable.TableName, tempTableName);
                }

                // Disposed in the finally block so the command is released even when TryExecute
                // throws; the outer catch then turns the exception into a failed Result.
                var cmd = dbClient.GetCommand();
                try
                {
                    cmd.CommandType = CommandType.Text;

                    cmd.CommandText = sql;
                    result = dbClient.TryExecute(cmd);
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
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
        /// Deletes one master job and everything below it. Ids from the subtask table are deleted
        /// first by recursive calls, and the first failure ends the method. Next come subtask, task
        /// and job rows in both the active and history tables. Child master jobs found through
        /// ParentMasterjob are then deleted recursively, and last the master job row itself. Guids
        /// go into the SQL in B format, which wraps them in braces.
        /// </summary>
        public static Result TryDeleteMasterJob(IDbClient dbClient, Guid masterJobGuid, bool history)
        {
            Result result = null;

            try
            {
                IDataReader dataReader = null;
                using (var cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;

                    #region delete subtask
                    cmd.CommandText = String.Format("SELECT Guid FROM {0} WHERE MasterJob = '{1:B}'",
                        SubtaskDbTable.TableName, masterJobGuid);

                    result = dbClient.TryExecuteReader(cmd, out dataReader);

                    if (result.Success)
                    {
                        List<Guid> subtasks = new List<Guid>();

                        // All ids are collected and the reader is closed before recursing, so no
                        // reader from this level stays open while the recursive calls run their
                        // own commands.
                        while (dataReader.Read())
                        {
                            Guid subTaskGuid = dataReader.GetGuid(TaskDbTable.C_GUID);
                            subtasks.Add(subTaskGuid);
                        }
                        dataReader.Close();

                        foreach (var subtask in subtasks)
                        {
                            result = TryDeleteMasterJob(dbClient, subtask, history);
                            if (!result.Success)
                                return result;
                        }
                    }

                    // These deletes act on both the active and history tables whatever the history
                    // flag is, except for the statements keyed on Guid, which use history to
                    // choose one table.
                    cmd.CommandText = String.Format(@"
                            DELETE Subtask
                            FROM {0} Subtask
                                INNER JOIN {1} Task ON Task.Guid = Subtask.Task
                            WHERE Task.MasterJob = '{2:B}'",
                        SubtaskDbTable.TableName, ActiveTaskDbTable.TableName, masterJobGuid);
                    result = dbClient.TryExecute(cmd);

                    cmd.CommandText = String.Format("DELETE FROM {1} Where Guid='{0:B}'", masterJobGuid, history ? TaskDbTable.TableName : ActiveTaskDbTable.TableName);
                    result = dbClient.TryExecute(cmd);

                    cmd.CommandText = String.Format(@"
                            DELETE Subtask
                            FROM {0} Subtask
                                INNER JOIN {1} Task ON Task.Guid = Subtask.Task
                            WHERE Task.MasterJob = '{2:B}'",
                        SubtaskDbTable.TableName, TaskDbTable.TableName, masterJobGuid);
                    result = dbClient.TryExecute(cmd);

                    cmd.CommandText = String.Format("DELETE FROM {0} Where MasterJob = '{1:B}'", ActiveTaskDbTable.TableName, masterJobGuid);
                    result = dbClient.TryExecute(cmd);

                    cmd.CommandText = String.Format("DELETE FROM {0} Where MasterJob = '{1:B}'", TaskDbTable.TableName, masterJobGuid);
                    result = dbClient.TryExecute(cmd);

                    cmd.CommandText = String.Format("DELETE FROM Job Where MasterJob = '{0:B}'", masterJobGuid);
                    result = dbClient.TryExecute(cmd);

                    cmd.CommandText = String.Format("DELETE FROM {1} Where Guid='{0:B}'", masterJobGuid, history ? "Job" : "ActiveJob");
                    result = dbClient.TryExecute(cmd);

                    cmd.CommandText = String.Format("DELETE FROM ActiveJob Where MasterJob = '{0:B}'", masterJobGuid);
                    result = dbClient.TryExecute(cmd);
                    #endregion

                    #region delete master job
                    // Child master jobs are looked up in the same table as this master job, and
                    // each is deleted before this row.
                    cmd.CommandText = String.Format("SELECT Guid from {1} where ParentMasterjob = '{0:B}'", masterJobGuid, history ? MasterJobDbTable.TableName : ActiveMasterJobDbTable.TableName);
                    result = dbClient.TryExecuteReader(cmd, out dataReader);

                    if (result.Success)
                    {
                        var masterJobs = new List<Guid>();
                        while (dataReader.Read())
                        {
                            Guid subMasterJobGuid = dataReader.GetGuid(MasterJobDbTable.C_GUID);
                            masterJobs.Add(subMasterJobGuid);
                        }
                        dataReader.Close();
                        foreach (var subMasterJob in masterJobs)
                        {
                            // The child's Result is not checked, so the loop goes on through every
                            // child.
                            TryDeleteMasterJob(dbClient, subMasterJob, history);
                        }
                    }

                    // The Result returned comes from this last delete, since each earlier step's
                    // Result is overwritten.
                    cmd.CommandText = String.Format(@"DELETE FROM {1} Where Guid='{0:B}'", masterJobGuid, history ? MasterJobDbTable.TableName : ActiveMasterJobDbTable.TableName);
                    result = dbClient.TryExecute(cmd);
                    #endregion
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
        /// Counts completed tasks by type among Job and Task rows with Status 5 that were modified
        /// after newerThanDate. MySQL, DB2, Oracle and SQL Server CE pull task_type out of the JSON
        /// Data column in SQL, and each row counts once. Other client types read Data as XML and
        /// count the task elements inside. A null client throws ArgumentNullException.
        /// </summary>
        public static Result TryGetTelemetryData(IDbClient dbClient, out TasksTelemetry telemetry, DateTime newerThanDate)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }
            telemetry = new TasksTelemetry();
            Result result;
            IDataReader dataReader = null;
            try
            {
                using (var cmd = dbClient.GetCommand())
                {
                    // UNION ALL keeps duplicate rows so each completed row is counted, and one
                    // date parameter serves both halves of the union.
                    switch (dbClient.Type)
                    {
                        case DbType.MYSQL:
                            var mysqlQuery = @"
                                SELECT JSON_UNQUOTE(JSON_EXTRACT(Data, '$.task_type')) as type 
FROM Job 
WHERE Status = 5
AND LastModified > @newerThanDate
UNION ALL
SELECT JSON_UNQUOTE(JSON_EXTRACT(Data, '$.task_type')) as type 
FROM Task 
WHERE Status = 5
AND LastModified > @newerThanDate";
                            cmd.CommandType = System.Data.CommandType.Text;
                            cmd.CommandText = mysqlQuery;
                            cmd.AddParameterWithValue("@newerThanDate", newerThanDate);

                            break;

                        case DbType.DB2:
                            var db2Query = @"
                                select DATA.TYPE as name from (
    select LOWER(SYSTOOLS.JSON2BSON(Data)..task_type) as type 
FROM Job 
WHERE Status = 5
AND LastModified > @newerThanDate
UNION ALL
SELECT LOWER(SYSTOOLS.JSON2BSON(Data)..task_type) as type 
FROM Task 
WHERE Status = 5
AND LastModified > @newerThanDate
) AS DATA
                                ";
                            cmd.CommandText = db2Query;
                            cmd.CommandType = System.Data.CommandType.Text;
                            cmd.AddParameterWithValue("@newerThanDate", newerThanDate);
                            break;

                        case DbType.ORACLE:
                            var oracleQuery = @"
                                 SELECT taskType as NAME  FROM (

 SELECT JSON_VALUE(Data.DOC,'$.task_type') as taskType from 
Job Where Status = 5
AND LastModified > :newerThanDate
                                UNION ALL
SELECT JSON_VALUE(Data.DOC,'$.task_type') as taskType from
Task Where Status = 5   
AND LastModified > :newerThanDate)

                                ";
                            cmd.CommandText = oracleQuery;
                            cmd.CommandType = System.Data.CommandType.Text;
                            cmd.AddParameterWithValue("@newerThanDate", newerThanDate);

                            break;

                        case DbType.MSSQLCE:
                            var mssqlceQuery = @"
                                SELECT JSON_VALUE(Data, '$.task_type') as type from  
Job Where Status = 5
AND LastModified > @newerThanDate

UNION ALL

SELECT JSON_VALUE(Data, '$.task_type') as type 
from Task where Status = 5 
AND LastModified > @newerThanDate";
                            cmd.CommandText = mssqlceQuery;
                            cmd.CommandType = System.Data.CommandType.Text;
                            cmd.AddParameterWithValue("@newerThanDate", newerThanDate);
                            break;

                        default:
                            const string query = @"
                                SELECT Data as CompletedTasks from  
                                     Job
                                        Where Status = 5
                                AND LastModified > @newerThanDate

                                UNION ALL

                                SELECT Data from Task where Status = 5 
                                     AND LastModified > @newerThanDate";
                            cmd.CommandText = query;
                            cmd.CommandType = System.Data.CommandType.Text;
                            cmd.AddParameterWithValue("@newerThanDate", newerThanDate);
                            break;
                    }



                    // Returning early here still runs the finally block, which closes the reader,
                    // and telemetry stays an empty TasksTelemetry.
                    result = dbClient.TryExecuteReader(cmd, out dataReader);
                    if (!result.Success)
                    {
                        return result;
                    }

                    // Counts build up in a separate object and go to the out parameter only after
                    // the last row, so an exception part way through leaves telemetry empty.
                    var readTelemetry = new TasksTelemetry();

                    // Adds a count to the running total for a task type and creates the entry the
                    // first time that type appears; for example, (backup, 1) twice and then
                    // (backup, 2) leave backup at 4.
                    void Func(Tuple<String, Int32> counted)
                    {
                        if (readTelemetry.Tasks.ContainsKey(counted.Item1))
                        {
                            var data = counted.Item1;
                            readTelemetry.Tasks[data] += counted.Item2;
                        }
                        else
                        {
                            readTelemetry.Tasks[counted.Item1] = counted.Item2;
                        }
                    }

                    while (dataReader.Read())
                    {
                                // For the JSON dialects, column 0 already holds the task type, so
                                // each non-null row adds 1 and a NULL type is skipped.
                                if (dbClient.Type == DbType.MYSQL || dbClient.Type == DbType.DB2 || dbClient.Type == DbType.ORACLE || dbClient.Type == DbType.MSSQLCE)
                                {
                                    if (!dataReader.IsDBNull(0))
                                        Func(new Tuple<String, Int32>(dataReader.GetString(0), 1));
                                    continue;
                                }
                                // Data is parsed as UTF-16 XML, and each task element at any depth
                                // is counted by its text; for example, task elements backup,
                                // backup and restore add 2 to backup and 1 to restore.
                                var doc1 = dataReader.GetXmlDocument("CompletedTasks", XmlEncodingType.UTF_16);
                                var tasks = doc1.SelectNodes("//task");

                                IEnumerable<string> allTasks2 = tasks.Cast<XmlNode>().Select(n => n.InnerText);
                                var groups = allTasks2.GroupBy(t => t);
                                var xx = groups.Select(g => new {type = g.Key, count = g.Count()});
                                xx.ForEach(counted => Func(new Tuple<String, Int32>(counted.type, counted.count)));
                    }

                    telemetry = readTelemetry;
                    result = new DataOKResult(0);
                    dataReader.Close();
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
        /// All has the value 0, so a default value of this enum means All.
        /// </summary>
        public enum JobStageEnum : int
        {
            All = 0,
            Scheduled = 1,
            Active = 2,
            History = 3
        }
    }
}
