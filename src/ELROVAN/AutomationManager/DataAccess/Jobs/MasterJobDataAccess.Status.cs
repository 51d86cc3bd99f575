using System;
using System.Data;
using System.Xml;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    /// <summary> Methods for data access on MasterJobs </summary>
    public static partial class MasterJobDataAccess
    {
        /// <summary> Get the total count of MasterJob records in the database </summary>
        /// <param name="dbClient">The database to use</param>
        /// <param name="totalRecords">Output: The actual total records</param>
        /// <param name="where">extra where condition</param>
        /// <param name="stage">filter on: active, scheduled, history or all</param>
        /// <returns>An embedded result object</returns>
        public static Result TryCountRecords(IDbClient dbClient,string where,JobStageEnum stage, out int totalRecords)
        {
            totalRecords = 0;
            Result result;

            switch (stage)
            {
                case JobStageEnum.All:
                    int historyCount;
                    result = TryCountRecords(dbClient, where, true, out historyCount);
                    if (!result)
                    {
                        return result;
                    }

                    totalRecords = historyCount;

                    int activeCount;
                    result = TryCountRecords(dbClient, where, false, out activeCount);
                    totalRecords = totalRecords + activeCount;
                    break;
                case JobStageEnum.Scheduled:
                case JobStageEnum.Active:
                    result = TryCountRecords(dbClient, where, false, out totalRecords);
                    break;
                case JobStageEnum.History:
                    result = TryCountRecords(dbClient, where, true, out totalRecords);
                    break;
                default:
                    result = new FailedResult("JobStageEnum unknown. Permissable values: All, Scheduled, Active, History");
                    break;
            }

            return result;
        }

        /// <summary> Get the total count of MasterJob records </summary>
        /// <param name="dbClient">The database to use</param>
        /// <param name="history">Get the count from the
        ///     <code>schedulerMasterJobsHistory</code> table if true, otherwise from the
        ///     <code>schedulerMasterJobs</code> table</param>
        /// <param name="totalRecords">Output: The actual total records</param>
        /// <param name="where">extra where condition</param>
        /// <returns>An embedded result object</returns>
        public static Result TryCountRecords(IDbClient dbClient, string where, bool history, out int totalRecords)
        {
            Result result = default(Result);
            totalRecords = 0;
            IDataReader reader = null;
            try
            {
                string sql = history ?
                    $"SELECT COUNT(*) AS TotalRecords FROM schedulerMasterJobsHistory {where}" :
                    $"SELECT COUNT(*) AS TotalRecords FROM schedulerMasterJobs {where}";
                using (IDbCommand selectCommand = dbClient.GetCommand())
                {
                    selectCommand.CommandType = CommandType.Text;
                    selectCommand.CommandText = sql;

                    result = dbClient.TryExecuteReader(selectCommand, out reader, true);
                    if (result)
                    {
                        if (reader.Read())
                        {
                            totalRecords = reader.GetInt("TotalRecords");
                            result = new DataOKResult(1);
                        }
                        reader.Close();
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
                dbClient.CloseReader(ref reader);
            }
            return result;
        }

        /// <summary> Attempt to determine the <see cref="JobStatusType"/> of the MasterJob with the
        /// given reference. This will first attempt to find the state in the
        /// <code>schedulerMasterJobs</code> table. If it cannot be found there, it will then
        /// look in the <code>schedulerMasterJobsHistory</code> table </summary>
        /// <param name="dbClient">The database to use</param>
        /// <param name="masterjobId">The MasterJob ID</param>
        /// <param name="masterjobStatus">Output: The resolved status</param>
        /// <returns>
        /// An embedded result object, indicating success or some type of failure
        /// </returns>
        public static Result TryGetJobStatus(IDbClient dbClient, Guid masterjobId, out JobStatusType masterjobStatus)
        {
            DateTime? startDateTime;
            return TryGetJobStatus(dbClient, masterjobId, out masterjobStatus, out startDateTime);
        }

        /// <summary> Attempt to determine the <see cref="JobStatusType"/> and start date time of the MasterJob with the
        /// given reference. This will first attempt to find the state in the
        /// <code>schedulerMasterJobs</code> table. If it cannot be found there, it will then
        /// look in the <code>schedulerMasterJobsHistory</code> table </summary>
        /// <param name="dbClient">The database to use</param>
        /// <param name="masterjobId">The MasterJob ID</param>
        /// <param name="masterjobStatus">Output: The resolved status</param>
        /// <param name="startDateTime">Output: the start date time of the masterjob</param>
        /// <returns>
        /// An embedded result object, indicating success or some type of failure
        /// </returns>
        public static Result TryGetJobStatus(IDbClient dbClient, Guid masterjobId, out JobStatusType masterjobStatus, out DateTime? startDateTime)
        {
            var result = TryGetJobStatus(dbClient, masterjobId, false, out masterjobStatus, out startDateTime);
            if (!result.HasRecordsAffected)
            {
                result = TryGetJobStatus(dbClient, masterjobId, true, out masterjobStatus, out startDateTime);
            }

            return result;
        }

        /// <summary>
        /// Attempt to determine the <see cref="JobStatusType"/> of the SchedulerMasterJob with the
        /// given reference, looking up in the schedulerMasterJob (live) or schedulerMasterJobHistory (history)
        /// depending on the value of <paramref name="history"/></summary>
        /// <param name="dbClient">The database to use</param>
        /// <param name="masterjobId">The SchedulerMasterJob ID</param>
        /// <param name="history">Look in the history table if true, else look in the live table</param>
        /// <param name="masterjobStatus">Output: The resolved status</param>
        /// <param name="startDateTime">Output: the start date time of the masterjob</param>
        /// <returns>
        /// An embedded result object, indicating success or some type of failure
        /// </returns>
        private static Result TryGetJobStatus(IDbClient dbClient, Guid masterjobId, bool history, out JobStatusType masterjobStatus, out DateTime? startDateTime)
        {
            Result result;
            IDataReader reader = default(IDataReader);

            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            startDateTime = null;   //initialize to unknown
            masterjobStatus = JobStatusType.Unknown;

            try
            {
                using (IDbCommand selectCommand = dbClient.GetCommand())
                {
                    string selectSQL = history ?
                        "select `JobStatus`,`StartDateTime` from `schedulerMasterJobsHistory` where `MasterJobGuid` = @MasterJobGuid" :
                        "select `JobStatus`,`StartDateTime` from `schedulerMasterJobs` where `MasterJobGuid` = @MasterJobGuid";

                    selectCommand.AddParameterWithValue("@MasterJobGuid", masterjobId);
                    selectCommand.CommandType = CommandType.Text;
                    selectCommand.CommandText = selectSQL;

                    result = dbClient.TryExecuteReader(selectCommand, out reader, true);
                    if (result)
                    {
                        if (reader.Read())
                        {
                            masterjobStatus = reader.GetIntAsEnum<JobStatusType>("JobStatus");

                            DateTime dateTime = reader.GetDateTime("StartDateTime");
                            if (Constants.IsValid(dateTime))
                            {
                                startDateTime = dateTime;
                            }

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
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }
            return result;
        }

        /// <summary> Attempt to get the tasks of the MasterJob with the given reference </summary>
        /// <param name="dbClient">The database to use</param>
        /// <param name="masterjobId">The MasterJob ID</param>
        /// <param name="history">Retrieve tasks from the history table if true, else retrieve tasks from
        ///     the live table</param>
        /// <param name="tasks">Output: The tasks, or null if no tasks for the MasterJob</param>
        /// <returns>
        /// An embedded result object, indicating success or some type of failure
        /// </returns>
        public static Result TryGetTasks(IDbClient dbClient, Guid masterjobId, bool history, out XmlDocument tasks)
        {
            Result result;
            IDataReader reader = default(IDataReader);
            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            XmlDocument xmlTasks = null;

            string table = history ? "schedulerMasterJobsHistory" : "schedulerMasterJobs";
            try
            {
                using (System.Data.IDbCommand selectCommand = dbClient.GetCommand())
                {
                    string selectSQL =
                        $"SELECT `Tasks` FROM `{table}` where `MasterJobGuid`=@MasterJobGuid";

                    selectCommand.AddParameterWithValue("@MasterJobGuid", masterjobId);
                    selectCommand.CommandText = selectSQL;
                    selectCommand.CommandType = CommandType.Text;

                    result = dbClient.TryExecuteReader(selectCommand, out reader, true);
                    if (result)
                    {
                        if (reader.Read())
                        {
                            xmlTasks = reader.GetXmlDocument("Tasks", XmlEncodingType.UTF_16);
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
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
                tasks = xmlTasks;
            }
            return result;
        }

        /// <summary> Attempt to get the data of the historical MasterJob with the given reference </summary>
        /// <param name="dbClient">The database to use</param>
        /// <param name="masterjobId">The MasterJob ID</param>
        /// <param name="includeTasks">Indicates if the tasks XML should be included in the returned
        ///     <paramref name="data"/> object</param>
        /// <param name="data">Output: An object representing the data for the MasterJob</param>
        /// <returns>
        /// An embedded result object, indicating success or some type of failure
        /// </returns>
        public static Result TryGetHistoryData(IDbClient dbClient, Guid masterjobId, bool includeTasks, out MasterJobEntity data)
        {
            return TryGetData(dbClient, masterjobId, "schedulerMasterJobsHistory", includeTasks, out data);
        }

        /// <summary> Attempt to get the data of the active MasterJob with the given reference </summary>
        /// <param name="dbClient">The database to use</param>
        /// <param name="masterjobId">The MasterJob ID</param>
        /// <param name="includeTasks">Indicates if the tasks XML should be included in the returned
        ///     <paramref name="data"/> object</param>
        /// <param name="data">Output: An object representing the data for the MasterJob</param>
        /// <returns>
        /// An embedded result object, indicating success or some type of failure
        /// </returns>
        public static Result TryGetActiveData(IDbClient dbClient, Guid masterjobId, bool includeTasks, out MasterJobEntity data)
        {
            return TryGetData(dbClient, masterjobId, "schedulerMasterJobs", includeTasks, out data);
        }

        /// <summary> Attempt to get the data of the MasterJob with the given reference </summary>
        /// <param name="dbClient">The database to use</param>
        /// <param name="masterjobId">The MasterJob ID</param>
        /// <param name="sourceTable">Indicates the masterjob table where data is to be read from</param>
        /// <param name="includeTasks">Indicates if the tasks XML should be included in the returned
        ///     <paramref name="data"/> object</param>
        /// <param name="data">Output: An object representing the data for the MasterJob</param>
        /// <returns>
        /// An embedded result object, indicating success or some type of failure
        /// </returns>
        public static Result TryGetData(IDbClient dbClient, Guid masterjobId, string sourceTable, bool includeTasks, out MasterJobEntity data)
        {
            Result result;
            IDataReader reader = null;
            if (dbClient == null)
            {
                throw new ArgumentNullException(nameof(dbClient));
            }

            data = null;
            try
            {
                using (System.Data.IDbCommand selectCommand = dbClient.GetCommand())
                {
                    string tasks = includeTasks ? "Tasks," : string.Empty;
                    string selectSQL =
                        $"select {tasks}IsLocalTime,ModuleGuid,ModuleName,MasterJobGuid,ScheduleDateTime,IsNow,Description,IsRecurring,RecurringJobGuid,Status,RecurringSchedule,Who,WhoGuids,IsWOL,IsTeam,IsProject,StartDateTime,StopDateTime,Enabled,IsRunBook,IsRunBookJob,RunBookJobGuid,Flags,IsScheduledInParallel,Timeout from `{sourceTable}` where `MasterJobGuid`= @MasterJobGuid";

                    selectCommand.AddParameterWithValue("@MasterJobGuid", masterjobId);
                    selectCommand.CommandType = CommandType.Text;
                    selectCommand.CommandText = selectSQL;

                    result = dbClient.TryExecuteReader(selectCommand, out reader, true);
                    if (result)
                    {
                        if (reader.Read())
                        {
                            data = new MasterJobEntity();

                            data.ScheduleDateTime = reader.GetString("ScheduleDateTime");
                            data.IsLocalTime = reader.GetBoolean("IsLocalTime");
                            data.Description = reader.GetString("Description");
                            data.MasterJobGuid = reader.GetGuid("MasterJobGuid");
                            data.IsNow = reader.GetBoolean("IsNow");
                            data.IsRecurring = reader.GetBoolean("IsRecurring");
                            if (!reader.IsDBNull("RecurringJobGuid"))
                            {
                                data.RecurringJobGuid = reader.GetGuid("RecurringJobGuid");
                            }
                            if (!reader.IsDBNull("RecurringSchedule"))
                            {
                                data.RecurringSchedule = reader.GetXmlDocument("RecurringSchedule", XmlEncodingType.UTF_16);
                            }
                            data.Who = reader.GetString("Who");
                            if (!reader.IsDBNull("WhoGuids"))
                            {
                                string[] whoGuidStrings = reader.GetBlob("WhoGuids").Split(';');
                                for (int i = 0; i < whoGuidStrings.Length; ++i)
                                {
                                    string whoGuidOrNone = whoGuidStrings[i];
                                    data.WhoGuids.Add(whoGuidOrNone.Trim().ToGuid());
                                }
                            }
                            data.IsWOL = reader.GetBoolean("IsWOL");
                            data.ModuleGuid = reader.GetGuid("ModuleGuid");
                            data.ModuleName = reader.GetString("ModuleName");
                            data.IsTeam = reader.GetBoolean("IsTeam");
                            data.IsProject = reader.GetBoolean("IsProject");
                            if (includeTasks)
                            {
                                if (!reader.IsDBNull("Tasks"))
                                {
                                    data.Tasks = reader.GetXmlDocument("Tasks", XmlEncodingType.UTF_16);
                                }
                            }

                            DateTime start = reader.GetDateTime("StartDateTime");
                            if (Constants.IsValid(start))
                            {
                                data.StartDateTime = start;
                            }
                            else
                            {
                                data.StartDateTime = null;
                            }

                            DateTime stop = reader.GetDateTime("StopDateTime");
                            if (Constants.IsValid(stop))
                            {
                                data.StopDateTime = stop;
                            }
                            else
                            {
                                data.StopDateTime = null;
                            }

                            data.Enabled = reader.GetBoolean("Enabled");

                            data.IsRunBook = reader.GetBoolean("IsRunBook");
                            data.IsRunBookJob = reader.GetBoolean("IsRunBookJob");
                            if (!reader.IsDBNull("RunBookJobGuid"))
                            {
                                data.RunBookJobGuid = reader.GetGuid("RunBookJobGuid");
                            }
                            data.Status = reader.GetIntAsEnum<JobStatusType>("Status");
                            data.Flags = reader.GetInt("Flags").ToAnEnum(MasterJobFlags.NoFlags, false);
                            data.IsScheduledInParallel = reader.GetBoolean("IsScheduledInParallel");
                            data.Timeout = reader.GetInt("Timeout");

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
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }
            return result;
        }
    }
}
