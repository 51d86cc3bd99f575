using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using ELROVAN.AutomationManager.Common.ProgressReporting;
using ELROVAN.AutomationManager.Entities.Files;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Files
{
    /// <summary>
    /// Methods to manipulate the database with log entites in an automation instance process for a job guid, task guid and log guid
    /// </summary>
    public class LogsDataAccess
    {
        /// <summary>
        /// Insert a new log entity object.
        /// </summary>
        /// <param name="dbClient">The database client object.</param>
        /// <param name="logEntity">The log entity to insert.</param>
        public static Result TryInsertLog(IDbClient dbClient, LogEntity logEntity)
        {
            Result result = new DataOKResult();

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = @"INSERT INTO
                                                Log
                                                    ( JobGuid
                                                    , DateTime
                                                    , LogGuid
                                                    , FileSize
                                                    , FileGuid
                                                    , TaskGuid
                                                    , Type
                                                    )
                                            VALUES  ( @jobGuid
                                                    , @dateTime
                                                    , @logGuid
                                                    , @fileSize
                                                    , @fileGuid
                                                    , @taskGuid
                                                    , @type
                                                    )";

                    command.AddParameterWithValue("@jobGuid", logEntity.JobGuid);
                    command.AddParameterWithValue("@dateTime", logEntity.DateTime.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture));
                    command.AddParameterWithValue("@logGuid", logEntity.LogGuid);
                    command.AddParameterWithValue("@fileSize", logEntity.FileSize.ToString(CultureInfo.InvariantCulture));
                    command.AddParameterWithValue("@fileGuid", logEntity.FileGuid);
                    command.AddParameterWithValue("@taskGuid", logEntity.TaskGuid);
                    command.AddParameterWithValue("@type", logEntity.Type);

                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        /// <summary>
        /// Get the log data for the input log guid and write to the Stream object
        /// </summary>
        /// <param name="dbClient">The database client object.</param>
        /// <param name="target">The Stream written to with the log data.</param>
        /// <param name="logId">The log guid to get the data for.</param>
        /// <returns>
        /// A DataOKResult if success. A FailedResult if failed.
        /// </returns>
        public static Result TryRestoreLogFile(IDbClient dbClient, Stream target, Guid logId)
        {
            return TryRestoreLogFile(dbClient, target, logId, null, -1);
        }

        /// <summary>
        /// Get the log data for the input log guid and write to the Stream object
        /// </summary>
        /// <param name="dbClient">The database client object.</param>
        /// <param name="target">The Stream written to with the log data.</param>
        /// <param name="logId">The log guid to get the data for.</param>
        /// <param name="progressCallback">The object to report file progress on.</param>
        /// <returns>
        /// A DataOKResult if success. A FailedResult if failed.
        /// </returns>
        public static Result TryRestoreLogFile(IDbClient dbClient, Stream target, Guid logId, FileProgressCallback progressCallback)
        {
            return TryRestoreLogFile(dbClient, target, logId, progressCallback, -1);
        }

        /// <summary>
        /// Get the log data for the input log guid and write to the Stream object
        /// </summary>
        /// <param name="dbClient">The database client object.</param>
        /// <param name="target">The Stream written to with the log data.</param>
        /// <param name="logId">The log guid to get the data for.</param>
        /// <param name="byteRate">The maximum byte rate for the grabbing of a file. -1 for default unlimited.</param>
        /// <returns>
        /// A DataOKResult if success. A FailedResult if failed.
        /// </returns>
        public static Result TryRestoreLogFile(IDbClient dbClient, Stream target, Guid logId, int byteRate)
        {
            return TryRestoreLogFile(dbClient, target, logId, null, byteRate);
        }

        /// <summary>
        /// Get the log data for the input log guid and write to the Stream object
        /// </summary>
        /// <param name="dbClient">The database client object.</param>
        /// <param name="target">The Stream written to with the log data.</param>
        /// <param name="logId">The log guid to get the data for.</param>
        /// <param name="progressCallback">The object to report file progress on.</param>
        /// <param name="byteRate">The maximum byte rate for the grabbing of a file. -1 for default unlimited.</param>
        /// <returns>
        /// A DataOKResult if success. A FailedResult if failed.
        /// </returns>
        public static Result TryRestoreLogFile(IDbClient dbClient, Stream target, Guid logId, FileProgressCallback progressCallback, int byteRate)
        {
            Result result;
            IDataReader reader = null;

            try
            {
                Guid logFileReferenceId;
                result = TryGetLogFileReferenceId(dbClient, logId, out logFileReferenceId);

                if (result.HasRecordsAffected)
                {
                    result = FilesDataAccess.TryRestoreFile(dbClient, target, logFileReferenceId, progressCallback, byteRate);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        private static Result TryGetLogFileReferenceId(IDbClient dbClient, Guid logId, out Guid logFileReferenceId)
        {
            Result result = new DataOKResult();
            logFileReferenceId = Guid.Empty;
            IDataReader reader = null;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = @"SELECT
                                                lr.FileReferenceId
                                            FROM
                                                LogFileReference lr
                                                JOIN Log l
                                                    ON (lr.Id = l.Id)
                                            WHERE   l.LogGuid = @logId";

                    command.AddParameterWithValue("@logId", logId);

                    result = dbClient.TryExecuteReader(command, out reader, true);

                    if (result)
                    {
                        if (reader.Read())
                        {
                            logFileReferenceId = reader.GetGuid("FileReferenceId");
                            result = new DataOKResult(1);
                        }
                        else
                        {
                            result = new DataOKResult(0);
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        public static Result TryGetLogReferenceIds(IDbClient dbClient, Guid jobGuid, Guid taskGuid, out List<Guid> logReferenceIds)
        {
            Result result = new DataOKResult();
            logReferenceIds = new List<Guid>();

            IDataReader reader = null;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = @"SELECT
                                                LogFileReference.Id
                                            FROM
                                                Log
                                                JOIN LogFileReference
                                                    ON (Log.Id = LogFileReference.Id)
                                            WHERE
                                                JobGuid = @jobGuid
                                                AND TaskGuid = @taskGuid";

                    command.AddParameterWithValue("@jobGuid", jobGuid);
                    command.AddParameterWithValue("@taskGuid", taskGuid);

                    result = dbClient.TryExecuteReader(command, out reader, true);

                    if (result)
                    {
                        while (reader.Read())
                        {
                            logReferenceIds.Add(reader.GetGuid("id"));
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return result;
        }

        public static Result TryDeleteLog(IDbClient dbClient, Guid logId)
        {
            Result result = new DataOKResult();

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;

                    command.CommandText = "DELETE FROM Log WHERE LogGuid = @logGuid";

                    command.AddParameterWithValue("@logGuid", logId);

                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        /// <summary>
        /// Deletes the logs of the agent jobs whose ids (column JobGUID) are in the temporary table.
        /// </summary>
        public static Result TryDeleteSelectedInTempTable(IDbClient dbClient, string tempTableName)
        {
            Result result;

            try
            {
                using (IDbCommand command = dbClient.GetCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = string.Format("DELETE FROM Log WHERE JobGuid IN (SELECT JobGUID FROM {0})", tempTableName);
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        public static Result TryDeleteForAgent(IDbClient dbClient, Guid agentId)
        {
            Result result;

            try
            {
                result = FilesDataAccess.TryDeleteForAgent(dbClient, agentId);

                if (result)
                {
                    using (IDbCommand command = dbClient.GetCommand())
                    {
                        command.CommandType = CommandType.Text;

                        command.CommandText = "DELETE FROM Log WHERE JobGuid IN (SELECT JobGuid FROM ScriptExecution WHERE AgentGuid = @agentGuid)";
                        command.AddParameterWithValue("@agentGuid", agentId);

                        result = dbClient.TryExecute(command, true);
                    }
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            return result;
        }
    }
}
