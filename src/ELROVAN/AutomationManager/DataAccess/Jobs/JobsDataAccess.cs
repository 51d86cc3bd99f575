using System;
using System.Collections.Generic;
using System.Data;
using DbType = System.Data.DbType;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using ELROVAN.AutomationManager.DataAccess.JobResults;
using ELROVAN.AutomationManager.DataAccess.MasterJob;
using ELROVAN.AutomationManager.Entities.SnapshotIntelligence;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Entities.Components;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    /// <summary>
    /// Implements all client interactions with the database, for the Agent Jobs.
    /// </summary>
    public static class JobsDataAccess
    {
        #region JobStatus

        /// <summary>
        /// Checks if job is active or existed in the job history.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="jobId">The unique id of the sub job.</param>
        /// <param name="jobStatus">Returns the job status if the job exists.</param>
        /// <returns>returns result description</returns>
        public static Result TryGetJobStatus(IDbClient dbClient, Guid jobId, out JobStatusType jobStatus)
        {
            Result status = TryGetJobStatus(dbClient, jobId, false, out jobStatus);
            if(!status.HasRecordsAffected)
                status = TryGetJobStatus(dbClient, jobId, true, out jobStatus);

            return status;
        }

        /// <summary>
        /// Checks if the job exists in the active or history table.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="jobId">The unique id of the agent job.</param>
        /// <param name="history">The job history.</param>
        /// <param name="jobStatus">The job status.</param>
        /// <returns>returns result description</returns>
        internal static Result TryGetJobStatus(IDbClient dbClient, Guid jobId, bool history, out JobStatusType jobStatus)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);

            jobStatus = JobStatusType.Unknown;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    string sql = history ? Strings_ACE.SQL_SELECT_SRVJOBHISTORY_STATUS : Strings_ACE.SQL_SELECT_SRVJOB_STATUS;

                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.CommandText = sql;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_JOBGUID, jobId);

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        if(reader.Read())
                        {
                            jobStatus = reader.GetIntAsEnum<JobStatusType>(Strings_ACE.COL_STATUS);
                            status = new DataOKResult(1);
                        }
                        else
                        {
                            status = new DataOKResult(0);
                        }
                        reader.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }
        #endregion JobStatus

        #region GetMasterJobStatus

        /// <summary>
        /// Checks if job is active or existed in the job history.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="jobId">The unique id of the master job.</param>
        /// <param name="masterjobStatus">Returns the job status if the job exists.</param>
        /// <returns>returns result description</returns>
        public static Result TryGetMasterJobStatus(IDbClient dbClient, Guid jobId, out JobStatusType masterjobStatus)
        {
            Result status = TryGetMasterJobStatus(dbClient, jobId, false, out masterjobStatus);
            if(!status.HasRecordsAffected)
                status = TryGetMasterJobStatus(dbClient, jobId, true, out masterjobStatus);

            return status;
        }

        /// <summary>
        /// Gets the <see cref="JobStatusType"/> of the master job.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="jobId">The unique id of the master job.</param>
        /// <param name="history">The job history.</param>
        /// <param name="masterjobStatus">Returns the job status if the job exists.</param>
        /// <returns>returns result description</returns>
        private static Result TryGetMasterJobStatus(IDbClient dbClient, Guid jobId, bool history, out JobStatusType masterjobStatus)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);

            masterjobStatus = JobStatusType.Unknown;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    string sql = history ? Strings_ACE.SQL_SELECT_SRVMASTERJOBHISTORY_STATUS : Strings_ACE.SQL_SELECT_SRVMASTERJOB_STATUS;

                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.CommandText = sql;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_JOBGUID, jobId);

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        if(reader.Read())
                        {
                            masterjobStatus = reader.GetIntAsEnum<JobStatusType>(Strings_ACE.COL_STATUS);
                            status = new DataOKResult(1);
                        }
                        else
                        {
                            status = new DataOKResult(0);
                        }
                        reader.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }
        #endregion #region GetMasterJobStatus

        #region GetJobGuidsInRange

        /// <summary>
        /// Stores the jobs in range state in the passed job guid list.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="startDateTime">The start date time.</param>
        /// <param name="stopDateTime">The stop date time.</param>
        /// <param name="jobs">The list containing the jobs in range.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success and the number of jobs in range.</returns>
        public static Result TryGetJobsInRange(IDbClient dbClient, DateTime startDateTime, DateTime stopDateTime, out IEnumerable<JobUsageEntity> jobs)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);

            jobs = null;
            Result status;

            try
            {
                IEnumerable<JobUsageEntity> historyJobs, activeJobs;
                Result historyStatus = TryGetJobsInRange(dbClient, startDateTime, stopDateTime, true, out historyJobs);
                Result activeStatus = TryGetJobsInRange(dbClient, startDateTime, stopDateTime, false, out activeJobs);

                if(historyJobs == null)
                    jobs = activeJobs;
                else if(activeJobs == null)
                    jobs = historyJobs;
                else
                    jobs = historyJobs.Concat(activeJobs);

                if(!historyStatus)
                    status = historyStatus;
                else if(!activeStatus)
                    status = activeStatus;
                else
                    status = Result.OKResult;
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return status;
        }

        /// <summary>
        /// Stores the jobs in range state in the passed job guid list.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="startDateTime">The start date time.</param>
        /// <param name="stopDateTime">The stop date time.</param>
        /// <param name="history">Specifies if the result should be gathered from the job history. True = SrvJobHistory, False = SrvJob</param>
        /// <param name="jobs">The list containing the jobs in range.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success and the number of jobs in range.</returns>
        public static Result TryGetJobsInRange(IDbClient dbClient, DateTime startDateTime, DateTime stopDateTime, bool history, out IEnumerable<JobUsageEntity> jobs)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);

            jobs = null;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    string sql = string.Format(Strings_ACE.SQL_SELECT_JOBS_IN_RANGE,
                        history ? Strings_ACE.TABLE_SRVJOBHISTORY : Strings_ACE.TABLE_SRVJOB,
                        history ? Strings_ACE.SQL_JOIN_SRVJOBHISTORY : Strings_ACE.SQL_JOIN_SRVJOB);

                    dbcmd.CommandText = sql;
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_STARTDATETIME, startDateTime);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_STOPDATETIME, stopDateTime);

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        int count = 0;
                        var jobList = new List<JobUsageEntity>();

                        while(reader.Read())
                        {
                            count++;

                            var job = new JobUsageEntity
                            {
                                JobGuid = reader.GetGuid(Strings_ACE.COL_JOBGUID),
                                JobStatus = reader.GetIntAsEnum<JobStatusType>(Strings_ACE.COL_STATUS),
                                MasterJobGuid = reader.GetGuid(Strings_ACE.COL_MASTERJOBGUID),
                                IsLocalTime = reader.GetBoolean(Strings_ACE.COL_ISLOCALTIME, true),
                                AgentGuid = reader.GetGuid(Strings_ACE.COL_AGENTGUID),
                                AgentName = reader.GetString(Strings_ACE.COL_AGENTNAME)
                            };

                            DateTime startTime = reader.GetDateTime(Strings_ACE.COL_STARTTIME);
                            if(Constants.IsValid(startTime))
                                job.StartTime = startTime;

                            DateTime stopTime = reader.GetDateTime(Strings_ACE.COL_STOPTIME);
                            if(Constants.IsValid(stopTime))
                                job.StopTime = stopTime;

                            job.Invoker = reader.GetIntAsEnum<JobInvokerType>(Strings_ACE.COL_INVOKER, JobInvokerType.InvokeUnknown);
                            job.InvokerInfo = reader.GetString(Strings_ACE.COL_INVOKERINFO);
                            job.ModuleName = reader.GetString(Strings_ACE.COL_MODULENAME);

                            if(!reader.IsDBNull(Strings_ACE.COL_PRIMARYTEAMGUID))
                                job.PrimaryTeamGUID = reader.GetGuid(Strings_ACE.COL_PRIMARYTEAMGUID);

                            jobList.Add(job);
                        }

                        if(count > 0)
                            jobs = jobList;

                        status = new DataOKResult(count);
                        reader.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }
        #endregion GetJobGuidsInRange

        #region GetJob
        /// <summary>
        /// Gets a complete job entity from the srvJob table or return null.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="jobId">The unique id of the job to retrieve.</param>
        /// <param name="includeTasks">A flag which specifies whether to retrieve tasks or not.</param>
        /// <param name="data">The retrieved job data entity or null.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetActiveData(IDbClient dbClient, Guid jobId, bool includeTasks, out JobEntity data)
        {
            return TryGetData(dbClient, jobId, false, includeTasks, out data);
        }

        /// <summary>
        /// Gets a complete job entity from the srvJobHistory table or return null.
        /// /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="jobId">The unique id of the job to retrieve.</param>
        /// <param name="includeTasks">A flag which specifies whether to retrieve tasks or not.</param>
        /// <param name="data">The retrieved job data entity or null.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetHistoryData(IDbClient dbClient, Guid jobId, bool includeTasks, out JobEntity data)
        {
            return TryGetData(dbClient, jobId, true, includeTasks, out data);
        }

        /// <summary>
        /// Gets a complete job entity from the <paramref name="history"/> or return null.
        /// /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="jobId">The unique id of the job to retrieve.</param>
        /// <param name="history">A flag which specifies whether to retrieve the job entity from the history or not.</param>
        /// <param name="includeTasks">A flag which specifies whether to retrieve tasks or not.</param>
        /// <param name="data">The retrieved job data entity or null.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetData(IDbClient dbClient, Guid jobId, bool history, bool includeTasks, out JobEntity data)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);

            data = null;
            Result status;
            IDataReader reader = null;

            string jobTable = history ? Strings_ACE.TABLE_SRVJOBHISTORY : Strings_ACE.TABLE_SRVJOB;
            string joinTable = history ? Strings_ACE.SQL_JOIN_SRVJOBHISTORY : Strings_ACE.SQL_JOIN_SRVJOB;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    string tasksField = includeTasks ? Strings_ACE.SQL_SELECT_TASKS_FIELD : string.Empty;
                    string sql = string.Format(Strings_ACE.SQL_SELECT_JOB_DATA, tasksField, jobTable, joinTable);

                    dbcmd.CommandText = sql;
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_GUIDJOB, jobId);

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        if(reader.Read())
                        {
                            data = new JobEntity
                            {
                                JobGuid = reader.GetGuid(Strings_ACE.COL_JOBGUID),
                                JobStatus = reader.GetIntAsEnum<JobStatusType>(Strings_ACE.COL_STATUS),
                                MasterJobGuid = reader.GetGuid(Strings_ACE.COL_MASTERJOBGUID),
                                IsLocalTime = reader.GetBoolean(Strings_ACE.COL_ISLOCALTIME, true),
                                AgentGuid = reader.GetGuid(Strings_ACE.COL_AGENTGUID),
                                AgentName = reader.GetString(Strings_ACE.COL_AGENTNAME)
                            };

                            if(includeTasks)
                                data.Tasks = reader.GetXmlDocument(Strings_ACE.COL_TASKS, XmlEncodingType.UTF_16);

                            DateTime startTime = reader.GetDateTime(Strings_ACE.COL_STARTTIME);
                            if(Constants.IsValid(startTime))
                                data.StartTime = startTime;

                            DateTime stopTime = reader.GetDateTime(Strings_ACE.COL_STOPTIME);
                            if(Constants.IsValid(stopTime))
                                data.StopTime = stopTime;

                            status = new DataOKResult(1);
                        }
                        else
                        {
                            status = new DataOKResult(0);
                        }
                        reader.Close();

                        if(status.HasRecordsAffected && data != null && includeTasks && !data.TasksLoaded)
                        {
                            XmlDocument masterJobTasks;
                            status = MasterJobDataAccess.TryGetTasks(dbClient, data.MasterJobGuid, history, out masterJobTasks);
                            if(status.HasRecordsAffected)
                            {
                                data.Tasks = masterJobTasks;
                                if(data.TasksLoaded)
                                {
                                    XmlOperations.SetGuidAttributeValue(data.Tasks.DocumentElement, Strings_ACE.COL_MASTERJOBGUID, data.MasterJobGuid);
                                    XmlOperations.SetGuidAttributeValue(data.Tasks.DocumentElement, Strings_ACE.COL_JOBGUID, data.JobGuid);
                                    XmlOperations.SetGuidAttributeValue(data.Tasks.DocumentElement, Strings_ACE.COL_AGENTGUID, data.AgentGuid);
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }

        /// <summary>
        /// Gets a job task entity from the <paramref name="history"/> or return null.
        /// /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="jobId">The unique id of the job to retrieve.</param>
        /// <param name="history">A flag which specifies whether to retrieve the job entity from the history or not.</param>
        /// <param name="tasks">The xml which contains the job tasks or null.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetTasks(IDbClient dbClient, Guid jobId, bool history, out XmlDocument tasks)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);

            tasks = null;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    string sql = history ? Strings_ACE.SQL_SELECT_SRVJOBHISTORY_TASKS : Strings_ACE.SQL_SELECT_SRVJOB_TASKS;

                    dbcmd.CommandText = sql;
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_TASKS_JOBGUID, jobId);

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        if(reader.Read())
                        {
                            tasks = reader.GetXmlDocument(Strings_ACE.COL_TASKS, XmlEncodingType.UTF_16);
                            status = new DataOKResult(1);
                        }
                        else
                        {
                            status = new DataOKResult(0);
                        }
                        reader.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }
        #endregion GetJob

        #region GetCompletedJob

        /// <summary>
        /// Gets the last xml job task xml which is completed.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="masterjobId">The unique id of the master job.</param>
        /// <param name="tasks">The job task xml document</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetLastCompletedTasks(IDbClient dbClient, Guid masterjobId, out XmlDocument tasks)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);

            tasks = null;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_MASTERJOBGUID, masterjobId);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_STATUS_COMPLETED, 4);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_STATUS_COMPLETEDWITHERRORS, 8);

                    string sql = dbClient.GetTopSelectSql(1, Strings_ACE.COL_TASKS, Strings_ACE.TABLE_SRVJOBHISTORY, Strings_ACE.SQL_WHERE_LAST_COMPLETED_TASKS, null, null);
                    dbcmd.CommandText = sql;

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        if(reader.Read())
                        {
                            tasks = reader.GetXmlDocument(Strings_ACE.COL_TASKS, XmlEncodingType.UTF_16);
                            status = new DataOKResult(1);
                        }
                        else
                        {
                            status = new DataOKResult(0);
                        }
                        reader.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }
        #endregion GetJob

        #region FindJob
        /// <summary>
        /// Yields the agents which are bound to the specified master job.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="masterjobId">The id of the master job.</param>
        /// <param name="agentGuids">The agent guids list.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetAgentsOfMasterJob(IDbClient dbClient, Guid masterjobId, out List<Guid> agentGuids)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);

            agentGuids = new List<Guid>();
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    string sql = Strings_ACE.SQL_SELECT_AGENTS_OF_MASTERJOB;

                    dbcmd.CommandText = sql;
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_FIND_MASTERJOBGUID, masterjobId);

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        while(reader.Read())
                        {
                            agentGuids.Add(reader.GetGuid(Strings_ACE.COL_AGENTGUID));
                        }
                        reader.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }

        /// <summary>
        /// Gets the job id of the agent job which hase been targeted for the specified master job and agent.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="masterjobId">The id of the master job.</param>
        /// <param name="agentId">the id of the agent.</param>
        /// <param name="history">The job history.</param>
        /// <param name="jobId">The id of the found job or an empty guid.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryFindJob(IDbClient dbClient, Guid masterjobId, Guid agentId, bool history, out Guid jobId)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);

            jobId = Guid.Empty;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    string sql = history ? Strings_ACE.SQL_FIND_SRVJOBHISTORY : Strings_ACE.SQL_FIND_SRVJOB;

                    dbcmd.CommandText = sql;
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_FIND_MASTERJOBGUID, masterjobId);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_AGENTGUID, agentId);

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        if(reader.Read())
                        {
                            jobId = reader.GetGuid(Strings_ACE.COL_JOBGUID);
                            status = new DataOKResult(1);
                        }
                        else
                        {
                            status = new DataOKResult(0);
                        }
                        reader.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }

        /// <summary>
        /// Gets the agent details for the supplied job.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="jobId">The id of the job.</param>
        /// <param name="history">The job history.</param>
        /// <param name="data">The agent details for the job.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetJobDetails(IDbClient dbClient, Guid jobId, bool history, out JobDetailEntity data)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);

            data = null;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    string sql = history ? Strings_ACE.SQL_SELECT_SRVJOBHISTORY_DETAILS : Strings_ACE.SQL_SELECT_SRVJOB_DETAILS;

                    dbcmd.CommandText = sql;
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_GUIDJOB, jobId);

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        if(reader.Read())
                        {
                            bool isLocalTime = reader.GetBoolean(Strings_ACE.COL_ISLOCALTIME);
                            bool startNow = reader.GetBoolean(Strings_ACE.COL_STARTNOW);
                            DateTime scheduleDateTime = reader.GetString(Strings_ACE.COL_SCHEDULEDATETIME).ToDate(DateTime.MinValue);

                            if(scheduleDateTime != DateTime.MinValue)
                            {
                                if(!startNow && isLocalTime)
                                    scheduleDateTime = scheduleDateTime.Subtract(new TimeSpan(0, 0, reader.GetInt(Strings_ACE.COL_OFFSET)));
                            }

                            data = new JobDetailEntity
                            {
                                JobGuid = jobId,
                                AgentGuid = reader.GetGuid(Strings_ACE.COL_AGENTGUID),
                                MasterJobGuid = reader.GetGuid(Strings_ACE.COL_MASTERJOBGUID),
                                AgentJobStatus = reader.GetIntAsEnum<JobStatusType>(Strings_ACE.COL_AGENTJOBSTATUS),
                                MasterJobStatus = reader.GetIntAsEnum<JobStatusType>(Strings_ACE.COL_MASTERJOBSTATUS),
                                ScheduleDateTimeUtc = scheduleDateTime
                            };
                            status = new DataOKResult(1);
                        }
                        else
                        {
                            status = new DataOKResult(0);
                        }
                        reader.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }
        #endregion FindJob

        #region GetScheduleActiveJobs
        /// <summary>
        /// Get the scheduled or active jobs for debug purposes
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="agentId">The agent id of the jobs</param>
        /// <param name="scheduleEntities">List containing the informations about the scheduled or active jobs</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetSchedule(IDbClient dbClient, Guid agentId, out List<JobScheduleEntity> scheduleEntities)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);

            scheduleEntities = null;
            Result status;
            IDataReader reader = null;

            try
            {
                string sql = Strings_ACE.SQL_SELECT_SCHEDULE_PART1 + JobStatusHelper.NotFinishedStateSql
                           + Strings_ACE.SQL_SELECT_SCHEDULE_PART2 + JobStatusHelper.NotFinishedStateSql
                           + Strings_ACE.SQL_SELECT_SCHEDULE_PART3;

                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandText = sql;
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_SCHEDULE_AGENTGUID, agentId);

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        scheduleEntities = new List<JobScheduleEntity>();
                        while(reader.Read())
                        {
                            JobStatusType agentJobStatus = reader.GetIntAsEnum<JobStatusType>(Strings_ACE.COL_AGENTJOBSTATUS);
                            JobStatusType masterJobStatus = reader.GetIntAsEnum<JobStatusType>(Strings_ACE.COL_MASTERJOBSTATUS);

                            if(masterJobStatus == JobStatusType.Aborting && agentJobStatus != JobStatusType.Active)
                                continue;

                            var scheduleEntity = new JobScheduleEntity
                            {
                                StartNow = reader.GetBoolean(Strings_ACE.COL_STARTNOW),
                                ScheduleDateTime = reader.GetString(Strings_ACE.COL_SCHEDULEDATETIME),
                                IsLocalTime = reader.GetBoolean(Strings_ACE.COL_ISLOCALTIME),
                                JobStatus = agentJobStatus,
                                JobGuid = reader.GetGuid(Strings_ACE.COL_JOBGUID),
                                Flags = reader.GetInt(Strings_ACE.COL_FLAGS, 0).ToAnEnum<MasterJobFlags>(false),
                                ScheduleInParallel = reader.GetBoolean(Strings_ACE.COL_SCHEDULEINPARALLEL),
                                Description = reader.GetString(Strings_ACE.COL_DESCRIPTION)
                            };
                            scheduleEntities.Add(scheduleEntity);
                        }
                        reader.Close();
                        status = new DataOKResult(scheduleEntities.Count);
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }

        /// <summary>
        /// Get the number of running jobs for the specified agent.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="agentId">The id of the agent.</param>
        /// <param name="count">The number of jobs.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryCountActiveJobs(IDbClient dbClient, Guid agentId, out int count)
        {
            count = 0;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    string sql = string.Format(Strings_ACE.SQL_COUNT_ACTIVE_JOBS, JobStatusHelper.ActiveStateSql);

                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.CommandText = sql;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_AGENTGUID, agentId);

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        if(reader.Read())
                        {
                            count = reader.GetInt(Strings_ACE.COL_COUNT);
                            status = new DataOKResult(1);
                        }
                        reader.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }

        /// <summary>
        /// Get the number of running jobs for the specified agent.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="agentId">The id of the agent.</param>
        /// <param name="count">The number of jobs.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryCountActiveJobsInclScheduledNow(IDbClient dbClient, Guid agentId, out int count)
        {
            count = 0;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    string sql = Strings_ACE.SQL_SELECT_SCHEDULED_AND_ACTIVE_JOBS + JobStatusHelper.ScheduledAndActiveStateSql;

                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.CommandText = sql;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_AGENTGUID, agentId);

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        while(reader.Read())
                        {
                            JobStatusType jobStatus = reader.GetIntAsEnum<JobStatusType>(Strings_ACE.COL_STATUS);
                            bool startNow = reader.GetBoolean(Strings_ACE.COL_STARTNOW);

                            if(jobStatus.InScheduledState() && startNow)
                                count++;
                            else if(jobStatus.InActiveState())
                                count++;
                        }
                        reader.Close();
                        status = new DataOKResult(1);
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }
        #endregion #region GetScheduleActiveJobs

        #region JobState
        /// <summary>
        /// Creates a new job entry in SrvJobs.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="newJob">The new job info.</param>
        /// <param name="agentJobId">The id of the new job entity or Guid.Empty</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryCreate(IDbClient dbClient, JobEntity newJob, out Guid agentJobId)
        {
            Result status = null;
            agentJobId = Guid.Empty;

            try
            {
                newJob.JobGuid = Guid.NewGuid();

                using(var dbcmd = dbClient.GetCommand())
                {
                    byte[] tasks = Encoding.Unicode.GetBytes(Strings_ACE.XML_EMPTY_TASKS);

                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.CommandText = Strings_ACE.SQL_INSERT_SRVJOB;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_JOBGUID, newJob.JobGuid);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_JOB_MASTERJOBGUID, newJob.MasterJobGuid);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_JOB_AGENTGUID, newJob.AgentGuid);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_AGENTNAME, newJob.AgentName);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_CREATE_INITIAL_VALUE, 0);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_TASKS, tasks);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_STARTDATETIME, Constants.NullDate);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_STOPDATETIME, Constants.NullDate);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_STATUS, JobStatusType.Scheduled);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_ACTIVETASKGUID, DBNull.Value);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_CURRENTACTIVITY, dbClient.PrepareSQL(string.Empty));

                    status = dbClient.TryExecute(dbcmd, true);
                    if(status.HasRecordsAffected)
                        agentJobId = newJob.JobGuid;
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return status;
        }

        /// <summary>
        /// Starts the job.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="jobId">The id of the job.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryStart(IDbClient dbClient, Guid jobId)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);

            Result status;
            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.CommandText = Strings_ACE.SQL_UPDATE_SRVJOB_START;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_GUIDJOB, jobId);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_ACTIVE_STATUS, 1);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_SCHEDULED_STATUS, 0);

                    status = dbClient.TryExecute(dbcmd, true);
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return status;
        }

        /// <summary>
        /// Finishes the job.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="jobId">The id of the job.</param>
        /// <param name="finishStatus">The finish status of the job.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryFinish(IDbClient dbClient, Guid jobId, JobStatusType finishStatus)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);

            Result status;
            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.CommandText = Strings_ACE.SQL_UPDATE_SRVJOB_FINISH;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_GUIDJOB, jobId);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_STATUS, (int)finishStatus);

                    status = dbClient.TryExecute(dbcmd, true);
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return status;
        }

        /// <summary>
        /// Aborts the job.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="jobEntity">The job entity.</param>
        /// <param name="resultStatus">The result of the abort operation.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryAbort(IDbClient dbClient, JobEntity jobEntity, out JobStatusType resultStatus)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);
            if(jobEntity == null)
                throw new ArgumentNullException(Strings_ACE.ARG_JOBENTITY);

            Result status = null;
            resultStatus = JobStatusType.Unknown;
            bool transactionStarted = false;

            try
            {
                if(!dbClient.TransactionPending)
                {
                    status = dbClient.TryBeginTransaction();
                    transactionStarted = (bool)status;
                }

                if(transactionStarted || dbClient.TransactionPending)
                {
                    using(var dbcmd = dbClient.GetCommand())
                    {
                        dbcmd.CommandType = CommandType.Text;
                        dbcmd.CommandText = Strings_ACE.SQL_UPDATE_SRVJOB_ABORT;
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_GUIDJOB, jobEntity.JobGuid);
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_ABORT_STATUS, 2);
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_ABORT_VALUE, 0);

                        status = dbClient.TryExecute(dbcmd, true);
                    }

                    if(status.HasRecordsAffected)
                    {
                        FinishTasks(dbClient, jobEntity, JobStatusType.Aborted);

                        status = TryCalculateJobFinishStatus(dbClient, jobEntity.JobGuid, out resultStatus);
                        if(status)
                        {
                            using(var dbcmd = dbClient.GetCommand())
                            {
                                dbcmd.CommandType = CommandType.Text;
                                dbcmd.CommandText = Strings_ACE.SQL_UPDATE_SRVJOB_ABORT_FINISH;
                                dbcmd.AddParameterWithValue(Strings_ACE.PARAM_GUIDJOB, jobEntity.JobGuid);
                                dbcmd.AddParameterWithValue(Strings_ACE.PARAM_STATUS, (int)resultStatus);

                                if(jobEntity.Tasks != null)
                                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_TASKS, Encoding.Unicode.GetBytes(jobEntity.Tasks.OuterXml));
                                else
                                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_TASKS, DbType.Binary, DBNull.Value);

                                status = dbClient.TryExecute(dbcmd, true);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                if(transactionStarted && status != null)
                {
                    if(status)
                        status = dbClient.TryCommitTransaction();
                    else
                        dbClient.RollbackTransaction();
                }
            }

            return status;
        }

        /// <summary>
        /// Cancels the job.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="jobEntity">The job entity.</param>
        /// <param name="activateMasterJob">Indicates if the master job should be activated after canceling.</param>
        /// <param name="resultStatus">The result of the cancel operation.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryCancel(IDbClient dbClient, JobEntity jobEntity, bool activateMasterJob, out JobStatusType resultStatus)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);
            if(jobEntity == null)
                throw new ArgumentNullException(Strings_ACE.ARG_JOBENTITY);

            resultStatus = JobStatusType.Unknown;
            Result status;

            try
            {
                FinishTasks(dbClient, jobEntity, JobStatusType.Cancelled);

                if(activateMasterJob)
                    MasterJobDataAccess.TryActivate(dbClient, jobEntity.MasterJobGuid);

                JobStatusType finishStatus;
                status = TryCalculateJobFinishStatus(dbClient, jobEntity.JobGuid, out finishStatus);
                if(status)
                {
                    using(var dbcmd = dbClient.GetCommand())
                    {
                        dbcmd.CommandType = CommandType.Text;
                        dbcmd.CommandText = Strings_ACE.SQL_UPDATE_SRVJOB_FINISH_TASKS;
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_GUIDJOB, jobEntity.JobGuid);
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_CURRENTACTIVITY, dbClient.PrepareSQL(string.Empty, 0));
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_ACTIVETASKGUID, Guid.Empty.ToELROVANString());
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_STARTDATETIME, jobEntity.StartTime);
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_STOPDATETIME, jobEntity.StopTime);
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_STATUS, (int)finishStatus);

                        if(jobEntity.TasksLoaded)
                            dbcmd.AddParameterWithValue(Strings_ACE.PARAM_TASKS, Encoding.Unicode.GetBytes(jobEntity.Tasks.OuterXml));
                        else
                            dbcmd.AddParameterWithValue(Strings_ACE.PARAM_TASKS, DbType.Binary, DBNull.Value);

                        status = dbClient.TryExecute(dbcmd, true);
                        if(status)
                            resultStatus = finishStatus;
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return status;
        }

        /// <summary>
        /// Finishes the job due to a timeout.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="jobEntity">The job entity.</param>
        /// <param name="activateMasterJob">Indicates if the master job should be activated after canceling.</param>
        /// <param name="resultStatus">The result of the timeout operation.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryTimeout(IDbClient dbClient, JobEntity jobEntity, bool activateMasterJob, out JobStatusType resultStatus)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);
            if(jobEntity == null)
                throw new ArgumentNullException(Strings_ACE.ARG_JOBENTITY);

            resultStatus = JobStatusType.Unknown;
            Result status;

            try
            {
                FinishTasks(dbClient, jobEntity, JobStatusType.Timeout);

                if(activateMasterJob)
                    MasterJobDataAccess.TryActivate(dbClient, jobEntity.MasterJobGuid);

                JobStatusType finishStatus;
                status = TryCalculateJobFinishStatus(dbClient, jobEntity.JobGuid, out finishStatus);
                if(status)
                {
                    using(var dbcmd = dbClient.GetCommand())
                    {
                        dbcmd.CommandType = CommandType.Text;
                        dbcmd.CommandText = Strings_ACE.SQL_UPDATE_SRVJOB_FINISH_TASKS;
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_GUIDJOB, jobEntity.JobGuid);
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_CURRENTACTIVITY, dbClient.PrepareSQL(string.Empty, 0));
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_ACTIVETASKGUID, Guid.Empty.ToELROVANString());
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_STARTDATETIME, jobEntity.StartTime);
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_STOPDATETIME, jobEntity.StopTime);
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_STATUS, (int)finishStatus);

                        if(jobEntity.TasksLoaded)
                            dbcmd.AddParameterWithValue(Strings_ACE.PARAM_TASKS, Encoding.Unicode.GetBytes(jobEntity.Tasks.OuterXml));
                        else
                            dbcmd.AddParameterWithValue(Strings_ACE.PARAM_TASKS, DbType.Binary, DBNull.Value);

                        status = dbClient.TryExecute(dbcmd, true);
                        if(status)
                            resultStatus = finishStatus;
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return status;
        }

        /// <summary>
        /// Calculates the finish status, based on the finish status of all of the job's tasks, and updates the passed task xml.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="jobEntity">the job entity</param>
        /// <param name="taskFinishStatus">The finish status for the tasks.</param>
        private static void FinishTasks(IDbClient dbClient, JobEntity jobEntity, JobStatusType taskFinishStatus)
        {
            if(jobEntity.Tasks == null || jobEntity.Tasks.DocumentElement == null)
                return;

            XmlNode tasksNode = jobEntity.Tasks.SelectSingleNode(Strings_ACE.XPATH_TASKS);
            if(tasksNode == null)
                return;

            foreach(XmlNode taskNode in tasksNode.ChildNodes)
            {
                JobStatusType taskStatus = XmlOperations.GetEnumAttributeValue<JobStatusType>(taskNode, Strings_ACE.ATTR_STATUS, JobStatusType.Unknown, false);

                bool unfinished = taskStatus == JobStatusType.Scheduled
                               || taskStatus == JobStatusType.Active
                               || taskStatus == JobStatusType.Aborting
                               || taskStatus == JobStatusType.Unknown;
                if(!unfinished)
                    continue;

                XmlNode propertiesNode = taskNode.SelectSingleNode(Strings_ACE.XPATH_TASK_PROPERTIES);
                if(propertiesNode == null)
                    continue;

                if(!XmlOperations.GetBoolNodeValue(propertiesNode, Strings_ACE.XML_NODE_TASK_FLAG, false))
                    continue;

                Guid taskGuid = XmlOperations.GetGuidNodeValue(propertiesNode, Strings_ACE.XML_NODE_TASKGUID);
                if(!taskGuid.IsValid())
                    continue;

                XmlOperations.SetEnumAttributeValue<JobStatusType>(taskNode, Strings_ACE.ATTR_STATUS, taskFinishStatus);

                var statistic = new JobStatisticEntity
                {
                    TaskGuid = taskGuid,
                    JobGuid = jobEntity.JobGuid,
                    MasterJobGuid = jobEntity.MasterJobGuid,
                    AgentGuid = jobEntity.AgentGuid,
                    TaskStatus = taskFinishStatus
                };
                JobStatsDataAccess.TryUpdate(dbClient, statistic, true);
            }
        }



        /// <summary>
        /// Calculates the job status by using the status history table.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="jobId">The id of the job.</param>
        /// <param name="finishStatus">The finish status.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryCalculateJobFinishStatus(IDbClient dbClient, Guid jobId, out JobStatusType finishStatus)
        {
            Result status = null;
            finishStatus = (JobStatusType)(-2);
            IDataReader reader = null;

            try
            {
                int cancelled = 0;
                int aborted = 0;
                int completed = 0;
                int failedHalted = 0;
                int timedOut = 0;
                int failed = 0;

                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.CommandText = Strings_ACE.SQL_SELECT_JOB_STATUS_HISTORY;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_GUIDJOB, jobId);

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        int rows = 0;
                        while(reader.Read())
                        {
                            JobStatusType taskStatus = reader.GetIntAsEnum<JobStatusType>(Strings_ACE.COL_STATUS);
                            int taskCount = reader.GetInt(Strings_ACE.COL_STATUS_COUNT);

                            switch(taskStatus)
                            {
                                case JobStatusType.Aborted:
                                    aborted += taskCount;
                                    break;
                                case JobStatusType.Completed:
                                    completed += taskCount;
                                    break;
                                case JobStatusType.Failed:
                                    failed += taskCount;
                                    break;
                                case JobStatusType.FailedHalted:
                                    failedHalted += taskCount;
                                    break;
                                case JobStatusType.Cancelled:
                                    cancelled += taskCount;
                                    break;
                                case JobStatusType.Timeout:
                                    timedOut += taskCount;
                                    break;
                            }
                            rows++;
                        }
                        reader.Close();

                        if(timedOut > 0)
                            finishStatus = JobStatusType.Timeout;
                        else if(aborted > 0)
                            finishStatus = JobStatusType.Aborted;
                        else if(failedHalted > 0)
                            finishStatus = JobStatusType.Failed;
                        else if(cancelled > 0)
                            finishStatus = JobStatusType.Cancelled;
                        else if(failed > 0)
                            finishStatus = completed > 0 ? JobStatusType.CompletedWithErrors : JobStatusType.Failed;
                        else
                            finishStatus = JobStatusType.Completed;

                        status = new DataOKResult(rows);
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }



        #endregion JobState

        #region UpdateJob

        /// <summary>
        /// Updates the data of the agent which executes the job.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="jobId">The job id.</param>
        /// <param name="agent">The new agent meta data.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryUpdateAgent(IDbClient dbClient, Guid jobId, IAgentMetaData agent)
        {
            Result status;
            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.CommandText = Strings_ACE.SQL_UPDATE_SRVJOB_AGENT;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_UPDATE_JOBGUID, jobId);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_AGENTGUID, agent.Id);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_UPDATE_AGENTNAME, agent.Name);

                    status = dbClient.TryExecute(dbcmd, true);
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return status;
        }

        /// <summary>
        /// Updates the current activity of the job.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="jobId">The job id.</param>
        /// <param name="activity">The current activity.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryUpdateCurrentActivity(IDbClient dbClient, Guid jobId, string activity)
        {
            Result status;
            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.CommandText = Strings_ACE.SQL_UPDATE_SRVJOB_ACTIVITY;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_CURRENTACTIVITY, dbClient.PrepareSQL(activity.Trim(), 255));
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_JOBGUID, jobId);

                    status = dbClient.TryExecute(dbcmd, true);
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return status;
        }

        /// <summary>
        /// Updates the job's task information.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="jobId">The job id.</param>
        /// <param name="taskInfo">The task info containers the informations to update.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryUpdateTasks(IDbClient dbClient, Guid jobId, JobTaskEntity taskInfo)
        {
            if(taskInfo == null)
                return new DataOKResult(0);

            Result status;
            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    string tasksField = string.Empty;
                    byte[] tasks = null;

                    if(taskInfo.HasTasks)
                    {
                        tasksField = Strings_ACE.SQL_SET_TASKS_FIELD;
                        tasks = Encoding.Unicode.GetBytes(taskInfo.TasksXml.OuterXml);
                    }

                    string sql = string.Format(Strings_ACE.SQL_UPDATE_SRVJOB_TASKS, tasksField);

                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.CommandText = sql;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_GUIDJOB, jobId);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_ACTIVETASK, taskInfo.ActiveTaskGuid);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_ACTIVITY, dbClient.PrepareSQL(taskInfo.Activity, 255));

                    if(taskInfo.HasTasks)
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_TASKS, tasks);

                    status = dbClient.TryExecute(dbcmd, true);
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return status;
        }

        /// <summary>
        /// Updates the <see cref="TblGenericAgentJobs.IsObsolete"/> flag to true or false.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="agentJobId">The agent job id.</param>
        /// <param name="setObsolete">True or False.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryUpdateObsolete(IDbClient dbClient, Guid agentJobId, bool setObsolete)
        {
            Result status;
            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.CommandText = Strings_ACE.SQL_UPDATE_SRVJOB_OBSOLETE;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_JOBGUID, agentJobId);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_ISOBSOLETE, setObsolete);

                    status = dbClient.TryExecute(dbcmd, true);
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return status;
        }

        #region SnapIt
        
        /// <summary>
        /// Updates a job's <see cref="AgentJobChangeSetInfo"/> for SnapIt purposes.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="changeSetInfo">The <see cref="AgentJobChangeSetInfo"/> to assoc with the job.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryUpdateChangeSet(IDbClient dbClient, AgentJobChangeSetInfo changeSetInfo)
        {
            Result status;
            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.CommandText = Strings_ACE.SQL_UPDATE_SRVJOB_CHANGESET;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_CSN, changeSetInfo.CSN);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_JSN, changeSetInfo.JSN);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_JOBGUID, changeSetInfo.AgentJobId);

                    status = dbClient.TryExecute(dbcmd, true);
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return status;
        }

        /// <summary>
        /// Gets a list of all jobs for a specified agent which have a associated change set.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="agentId">The agent id to get the information from.</param>
        /// <param name="changeSetJobs">A list of all jobs for the specified agent which have a associated change set.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetChangeSetJobs(IDbClient dbClient, Guid agentId, out List<AgentJobChangeSetInfo> changeSetJobs)
        {
            changeSetJobs = null;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_AGENTGUID, agentId);
                    dbcmd.CommandText = Strings_ACE.SQL_SELECT_CHANGESET_JOBS;

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        changeSetJobs = new List<AgentJobChangeSetInfo>();
                        while(reader.Read())
                        {
                            var changeSetJob = new AgentJobChangeSetInfo(reader.GetGuid(Strings_ACE.COL_JOBGUID), 0, 0);
                            changeSetJobs.Add(changeSetJob);
                        }
                        reader.Close();
                        status = new DataOKResult(changeSetJobs.Count);
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }

        /// <summary>
        /// Finds jobs which are associated with a given <see cref="ChangeSetInfo"/> Sequence Elements.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="agentId">The agent id to get the information from.</param>
        /// <param name="sequence">The <see cref="ChangeSetInfo"/> to compare.</param>
        /// <param name="changeSetJobs">A list of all jobs which are associated with the given <paramref name="sequence"/></param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetChangeSetJobs(IDbClient dbClient, Guid agentId, ChangeSetInfo sequence, out List<AgentJobChangeSetInfo> changeSetJobs)
        {
            changeSetJobs = null;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_AGENTGUID, agentId);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_CSN, sequence.CSN);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_JSN, sequence.JSN);
                    dbcmd.CommandText = Strings_ACE.SQL_SELECT_CHANGESET_JOBS_BY_SEQUENCE;

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        changeSetJobs = new List<AgentJobChangeSetInfo>();
                        while(reader.Read())
                        {
                            int csn = reader.GetInt(Strings_ACE.COL_CSN);
                            int jsn = reader.GetInt(Strings_ACE.COL_JSN);
                            var changeSetJob = new AgentJobChangeSetInfo(reader.GetGuid(Strings_ACE.COL_JOBGUID), csn, jsn);
                            changeSetJobs.Add(changeSetJob);
                        }
                        reader.Close();
                        status = new DataOKResult(changeSetJobs.Count);
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }

        /// <summary>
        /// Finds jobs which are associated with a given CSN.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="agentId">The agent id to get the information from.</param>
        /// <param name="csn">The CSN to compare.</param>
        /// <param name="changeSetJobs">A list of all jobs which are associated with the given <paramref name="csn"/></param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetChangeSetJobs(IDbClient dbClient, Guid agentId, int csn, out List<AgentJobChangeSetInfo> changeSetJobs)
        {
            changeSetJobs = null;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_AGENTGUID, agentId);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_CSN, csn);
                    dbcmd.CommandText = Strings_ACE.SQL_SELECT_CHANGESET_JOBS_BY_CSN;

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        changeSetJobs = new List<AgentJobChangeSetInfo>();
                        while(reader.Read())
                        {
                            int jobCsn = reader.GetInt(Strings_ACE.COL_CSN);
                            int jobJsn = reader.GetInt(Strings_ACE.COL_JSN);
                            var changeSetJob = new AgentJobChangeSetInfo(reader.GetGuid(Strings_ACE.COL_JOBGUID), jobCsn, jobJsn);
                            changeSetJobs.Add(changeSetJob);
                        }
                        reader.Close();
                        status = new DataOKResult(changeSetJobs.Count);
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }

        /// <summary>
        /// Gets informations about all jobs which are associated with a change set for the specified agent for a job history operation.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="agentId">The agent id to get the information from.</param>
        /// <param name="jobHistory">A list of all jobs and finish status' which are associated with a changeset for the specified agent.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetChangeSetJobHistory(IDbClient dbClient, Guid agentId, out List<ChangeSetJobHistoryInfo> jobHistory)
        {
            jobHistory = null;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_AGENTGUID, agentId);
                    dbcmd.CommandText = Strings_ACE.SQL_SELECT_CHANGESET_JOBHISTORY;

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        jobHistory = new List<ChangeSetJobHistoryInfo>();
                        while(reader.Read())
                        {
                            var historyInfo = new ChangeSetJobHistoryInfo
                            {
                                AgentId = agentId,
                                AgentJobId = reader.GetGuid(Strings_ACE.COL_JOBGUID),
                                MasterJobId = reader.GetGuid(Strings_ACE.COL_MASTERJOBGUID),
                                IsObsolete = reader.GetBoolean(Strings_ACE.COL_ISOBSOLETE),
                                CSN = reader.GetInt(Strings_ACE.COL_CSN, -1)
                            };

                            if(!reader.IsDBNull(Strings_ACE.COL_RUNBOOKMASTERJOBGUID))
                                historyInfo.RunbookMasterJobId = reader.GetGuid(Strings_ACE.COL_RUNBOOKMASTERJOBGUID);

                            jobHistory.Add(historyInfo);
                        }
                        reader.Close();
                        status = new DataOKResult(jobHistory.Count);
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }

        /// <summary>
        /// Gets the tasks for a specified agent which are associated with the given <paramref name="sequence"/>.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="agentId">The agent id to get the information from.</param>
        /// <param name="sequence">The <see cref="ChangeSetInfo"/> element to compare to.</param>
        /// <param name="agentJobTasksXml">The resulting tasks xml document.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetTasksForChangeSet(IDbClient dbClient, Guid agentId, ChangeSetInfo sequence, out XmlDocument agentJobTasksXml)
        {
            agentJobTasksXml = null;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    string sql = string.Format(Strings_ACE.SQL_SELECT_CHANGESET_TASKS, JobStatusHelper.FinishedStateSql);

                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_AGENTGUID, agentId);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_CSN, sequence.CSN);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_JSN, sequence.JSN);
                    dbcmd.CommandText = sql;

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        if(reader.Read())
                        {
                            JobStatusType jobStatus = reader.GetIntAsEnum<JobStatusType>(Strings_ACE.COL_STATUS);
                            if(jobStatus == JobStatusType.Completed || jobStatus == JobStatusType.CompletedWithErrors)
                            {
                                agentJobTasksXml = reader.GetXmlDocument(Strings_ACE.COL_TASKS, XmlEncodingType.UTF_16);
                                status = new DataOKResult(1);
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }

        #endregion

        #endregion

        #region Runbook

        /// <summary>
        /// Gets informations about all jobs which are schedul to be executed as part of a runbook.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="masterJobId">The id of the master job.</param>
        /// <param name="jobs">A list of the jobs and other information.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetScheduledJobs(IDbClient dbClient, Guid masterJobId, out List<AgentJobInfo> jobs)
        {
            jobs = null;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_MASTERJOBGUID, masterJobId);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_SCHEDULED_STATUS, 0);
                    dbcmd.CommandText = Strings_ACE.SQL_SELECT_SCHEDULED_RUNBOOK_JOBS;

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        jobs = new List<AgentJobInfo>();
                        while(reader.Read())
                        {
                            var jobInfo = new AgentJobInfo
                            {
                                MasterJobId = reader.GetGuid(Strings_ACE.COL_MASTERJOBGUID),
                                AgentJobId = reader.GetGuid(Strings_ACE.COL_JOBGUID),
                                IsLocalTime = reader.GetBoolean(Strings_ACE.COL_ISLOCALTIME),
                                IsNow = reader.GetBoolean(Strings_ACE.COL_STARTNOW),
                                UtcDateTime = reader.GetDateTime(Strings_ACE.COL_UTCDATETIME),
                                ScheduleDateTime = reader.GetString(Strings_ACE.COL_SCHEDULEDATETIME).ToDate(DateTime.Now),
                                OffSet = reader.GetInt(Strings_ACE.COL_OFFSET)
                            };
                            jobs.Add(jobInfo);
                        }
                        reader.Close();
                        status = new DataOKResult(jobs.Count);
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }

        /// <summary>
        /// Gets informations about all jobs which are schedul to be executed as part of a runbook which uses the special AAA agent id for job execution.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="runbookJobId">The id of the runbook job.</param>
        /// <param name="jobs">A list of the jobs and other information.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetScheduledRunbookJobsWithSpecialAgent(IDbClient dbClient, Guid runbookJobId, out List<AgentJobInfo> jobs)
        {
            jobs = null;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_RUNBOOKJOBGUID, runbookJobId);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_SCHEDULED_STATUS, 0);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_AAAGUID, Constants.AAAGuid);
                    dbcmd.CommandText = Strings_ACE.SQL_SELECT_SCHEDULED_RUNBOOK_JOBS_SPECIAL_AGENT;

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        jobs = new List<AgentJobInfo>();
                        while(reader.Read())
                        {
                            var jobInfo = new AgentJobInfo
                            {
                                RunbookJobId = reader.GetGuid(Strings_ACE.COL_RUNBOOKMASTERJOBGUID),
                                MasterJobId = reader.GetGuid(Strings_ACE.COL_MASTERJOBGUID),
                                AgentJobId = reader.GetGuid(Strings_ACE.COL_JOBGUID),
                                IsLocalTime = reader.GetBoolean(Strings_ACE.COL_ISLOCALTIME),
                                IsNow = reader.GetBoolean(Strings_ACE.COL_STARTNOW),
                                UtcDateTime = reader.GetDateTime(Strings_ACE.COL_UTCDATETIME),
                                ScheduleDateTime = reader.GetString(Strings_ACE.COL_SCHEDULEDATETIME).ToDate(DateTime.Now),
                                OffSet = 0
                            };
                            jobs.Add(jobInfo);
                        }
                        reader.Close();
                        status = new DataOKResult(jobs.Count);
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }

        /// <summary>
        /// Gets informations about all jobs which are schedul to be executed as part of a runbook.
        /// </summary>
        /// <param name="dbClient">The <see cref="dbClient"/> to use for communication.</param>
        /// <param name="masterJobId">The id of the master job.</param>
        /// <param name="jobs">A list of the jobs and other information.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryGetActiveJobs(IDbClient dbClient, Guid masterJobId, out List<AgentJobInfo> jobs)
        {
            jobs = null;
            Result status;
            IDataReader reader = null;

            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_MASTERJOBGUID, masterJobId);
                    dbcmd.AddParameterWithValue(Strings_ACE.PARAM_ACTIVE_STATUS, 1);
                    dbcmd.CommandText = Strings_ACE.SQL_SELECT_ACTIVE_RUNBOOK_JOBS;

                    status = dbClient.TryExecuteReader(dbcmd, out reader, true);
                    if(status)
                    {
                        jobs = new List<AgentJobInfo>();
                        while(reader.Read())
                        {
                            var jobInfo = new AgentJobInfo
                            {
                                MasterJobId = reader.GetGuid(Strings_ACE.COL_MASTERJOBGUID),
                                AgentJobId = reader.GetGuid(Strings_ACE.COL_JOBGUID),
                                IsLocalTime = reader.GetBoolean(Strings_ACE.COL_ISLOCALTIME),
                                IsNow = reader.GetBoolean(Strings_ACE.COL_STARTNOW),
                                UtcDateTime = reader.GetDateTime(Strings_ACE.COL_UTCDATETIME),
                                ScheduleDateTime = reader.GetString(Strings_ACE.COL_SCHEDULEDATETIME).ToDate(DateTime.Now),
                                OffSet = reader.GetInt(Strings_ACE.COL_OFFSET)
                            };
                            jobs.Add(jobInfo);
                        }
                        reader.Close();
                        status = new DataOKResult(jobs.Count);
                    }
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                dbClient.CloseReader(ref reader);
            }

            return status;
        }

        #endregion

        #region JobResults

        /// <summary>
        /// Selects job ids into a temp table based on the supplied filter.
        /// </summary>
        /// <param name="dbClient">The dbClient to use for communication.</param>
        /// <param name="filter">The <see cref="JobResultsSettings"/> to use for the filtering.</param>
        /// <param name="selectedAgentIds">The optional list of agent ids to use for the filtering.</param>
        /// <param name="tempTableName">The name of the temp table.</param>
        /// <param name="batchSize">The number of records to select.</param>
        /// <param name="history">Indicates if the JobResult summary is for history.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success as well as the number of records affected.</returns>
        public static Result TrySelectIntoTempTable(IDbClient dbClient, JobResultsSettings filter, List<Guid> selectedAgentIds, string tempTableName, Int32 batchSize, bool history)
        {
            Result status;
            string SQL_WHERE_SRVJOBORHISTORY = history ? Strings_ACE.SQL_WHERE_SRVJOBHISTORY : Strings_ACE.SQL_WHERE_SRVJOB ;

            StringBuilder sbWhere = new StringBuilder();
            sbWhere.Append(string.Format(Strings_ACE.SQL_WHERE_JOBRESULTS_MAIN, JobStatusHelper.FinishedStateSql)); // JobState: FinishedState
            
            switch(filter.JobType)
            {
                case JobResultsType.Recurring:
                    sbWhere.Append(Strings_ACE.SQL_WHERE_JOBRESULTS_RECURRING);
                    break;
                case JobResultsType.NonRecurring:
                    sbWhere.Append(Strings_ACE.SQL_WHERE_JOBRESULTS_SINGLE);
                    break;
                case JobResultsType.All:
                default:
                    sbWhere.Append(Strings_ACE.SQL_WHERE_JOBRESULTS_ALL);
                    break;
            }

            status = AddFilterAndExecute(dbClient, filter, selectedAgentIds, tempTableName, batchSize, Strings_ACE.SQL_SELECT_V_JOBRESULTS_SUMMARY_ALL, SQL_WHERE_SRVJOBORHISTORY, sbWhere);

            Result status2;
            if(filter.JobType == JobResultsType.Recurring || filter.JobType == JobResultsType.NonRecurring)
            {
                if(filter.JobType == JobResultsType.Recurring)
                    SQL_WHERE_SRVJOBORHISTORY = history ? Strings_ACE.SQL_WHERE_SRVJOBHISTORY_SCHEDULE_ONLY : Strings_ACE.SQL_WHERE_SRVJOB_SCHEDULE_ONLY;
                else
                    SQL_WHERE_SRVJOBORHISTORY = history ? Strings_ACE.SQL_WHERE_SRVJOBHISTORY_SCHEDULE_EXCLUDED_ONLY : Strings_ACE.SQL_WHERE_SRVJOB_SCHEDULE_EXCLUDED_ONLY;

                sbWhere = new StringBuilder();
                sbWhere.Append(string.Format(Strings_ACE.SQL_WHERE_JOBRESULTS_MAIN, JobStatusHelper.FinishedStateSql)); // JobState: FinishedState

                status2 = AddFilterAndExecute(dbClient, filter, selectedAgentIds, tempTableName, batchSize, Strings_ACE.SQL_SELECT_V_JOBRESULTS_SUMMARY_ALL, SQL_WHERE_SRVJOBORHISTORY, sbWhere);
            }
            else
            {
                status2 = new DataOKResult(0);
            }

            // Calculate result
            if(status2 && status)
                return new DataOKResult(status2.RecordsAffected + status.RecordsAffected);
            else
                return new FailedResult("Multiple queries failed.");
        }

        /// <summary>
        /// Adds filters and executes a query.
        /// </summary>
        /// <param name="dbClient">The dbClient to use for communication.</param>
        /// <param name="filter">The <see cref="JobResultsSettings"/> to use for the filtering.</param>
        /// <param name="selectedAgentIds">The optional list of agent ids to use for the filtering.</param>
        /// <param name="tempTableName">The name of the temp table.</param>
        /// <param name="batchSize">The number of records to select.</param>
        /// <param name="SQL_SELECT">The base Select query</param>
        /// <param name="SQL_FROM">The base From query</param>
        /// <param name="sbWhere">The base Where query</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success as well as the number of records affected.</returns>
		private static Result AddFilterAndExecute(IDbClient dbClient, JobResultsSettings filter, List<Guid> selectedAgentIds, String tempTableName, Int32 batchSize, String SQL_SELECT, String SQL_FROM, StringBuilder sbWhere)
        {
            try
            {
                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;

                    if(filter.StatusType == JobResultsStatusType.Obsolete || (int)filter.StatusType == 0)
                    {
                        sbWhere.Append(Strings_ACE.SQL_WHERE_JOBRESULTS_STATUSTYPE);
                        var state = filter.StatusType == JobResultsStatusType.Obsolete ? 1 : 0;
                        dbcmd.AddParameterWithValue(Strings_ACE.JOBRESULTS_PARAM_STATUSTYPE, state);
                    }

                    sbWhere.Append(Strings_ACE.SQL_WHERE_JOBRESULTS_COMMON);

                    dbcmd.AddParameterWithValue(Strings_ACE.JOBRESULTS_PARAM_OLDERTHANUTCDATE, filter.OlderThanUtcDate);

                    if(filter.WhoScope != JobResultsWhoScopeType.AllAgents)
                    {
                        ELROVANDiagnostics.TraceInfo(Strings_ACE.DAL_JOBRESULTS_OPERATION_SELECT_INTO_RESULT_TABLE, selectedAgentIds.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));

                        if(selectedAgentIds.Count > 0)
                        {
                            sbWhere.Append(string.Format(Strings_ACE.SQL_WHERE_JOBRESULTS_AGENTFILTER, HelperMethods.ConcatToSql(selectedAgentIds)));
                        }
                        else
                        {
                            sbWhere.Append(string.Format(Strings_ACE.SQL_WHERE_JOBRESULTS_AGENTFILTER_EMPTY, Guid.Empty.ToELROVANString()));
                        }
                    }

                    // Execute insert
                    string SQL_INSERT_SELECT_TOP_BATCH = dbClient.GetTopSelectSql(batchSize, SQL_SELECT, SQL_FROM, sbWhere.ToString(), null, null);
                    dbcmd.CommandText = string.Format(Strings_ACE.SQL_INSERT_INTO_TEMP_TABLE, tempTableName , SQL_INSERT_SELECT_TOP_BATCH);
                    
                    return dbClient.TryExecute(dbcmd, true);
                }
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return new FailedResult(ex);
            }
        }

        /// <summary>
        /// Selected information is deleted from the data tables.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="tempTableName">The name of the temp table.</param>
        /// <param name="history">Indicates if the JobResult summary is for history.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success as well as the number of records affected.</returns>
		public static Result TryDeleteSelectedInTempTable(IDbClient dbClient, String tempTableName, bool history)
        {
            Result status;

            try
            {
                string SQL_DELETE_SELECT_TOP_BATCH;

                if(history == false)
                    SQL_DELETE_SELECT_TOP_BATCH = string.Format(Strings_ACE.SQL_DELETE_RECORDS_FROM_SRVJOB_OUTER, tempTableName);
                else
                    SQL_DELETE_SELECT_TOP_BATCH = string.Format(Strings_ACE.SQL_DELETE_RECORDS_FROM_SRVJOBHISTORY_OUTER, tempTableName);

                using(var dbcmd = dbClient.GetCommand())
                {
                    dbcmd.CommandType = CommandType.Text;
                    dbcmd.CommandText = SQL_DELETE_SELECT_TOP_BATCH;

                    status = dbClient.TryExecute(dbcmd, true);
                } // using(var dbcmd = dbClient.GetCommand())
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return new FailedResult(ex);
            }

            return status;
        }
        #endregion #region JobResults

        /// <summary>
        /// Deletes the active and finished agent jobs of an agent.
        /// </summary>
        /// <param name="dbClient">The <see cref="IDbClient"/> to use for communication.</param>
        /// <param name="agentId">The id of the agent.</param>
        /// <returns>Returns a <see cref="Result"/> containing informations about possible error or success.</returns>
        public static Result TryDeleteForAgent(IDbClient dbClient, Guid agentId)
        {
            if(dbClient == null)
                throw new ArgumentNullException(Strings_ACE.ARG_DBCLIENT);

            Result status = Result.OKResult;
            try
            {
                foreach(string sql in new[] { Strings_ACE.SQL_DELETE_SRVJOB_FOR_AGENT, Strings_ACE.SQL_DELETE_SRVJOBHISTORY_FOR_AGENT })
                {
                    using(var dbcmd = dbClient.GetCommand())
                    {
                        dbcmd.CommandType = CommandType.Text;
                        dbcmd.CommandText = sql;
                        dbcmd.AddParameterWithValue(Strings_ACE.PARAM_AGENTGUID, agentId);

                        status = dbClient.TryExecute(dbcmd, true);
                    }
                    if(!status)
                        break;
                }
            }
            catch(Exception ex)
            {
                status = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return status;
        }
    }
}
