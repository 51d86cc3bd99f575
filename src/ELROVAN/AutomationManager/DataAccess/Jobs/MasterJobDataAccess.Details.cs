/*
 * Reads details of one master job by its id (scheduler data, who-it-targets data, description,
 * agent ids and agent jobs) and also lists the ids of master jobs whose status is not finished.
 * Each method gets a command from the IDbClient, runs it through TryExecuteReader, maps rows into
 * its out value and returns a Result. On success that Result is a DataOKResult carrying the row or
 * item count; a caught exception becomes a FailedResult and is passed to ExceptionHandler. The
 * reader is closed after reading and again through CloseReader in finally, so it is released on
 * every path. TryGetAgentJobs reads job ids first and only then loads each job through
 * JobsDataAccess.TryGetData.
 */
using ELROVAN.AutomationManager.Entities.Jobs;
using System;
using System.Collections.Generic;
using System.Data;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    public static partial class MasterJobDataAccess
    {
        #region public static GalvoMex.Result TryGetSchedulerData(ELROVAN.DataAccess.DbClient.IDbClient dbClient, System.Guid masterjobId, out ELROVAN.AutomationManager.Entities.Jobs.MasterJobSchedulerEntity data)
        /// <summary>
        /// Reads at most the first returned row into a new MasterJobSchedulerEntity. A DataOKResult
        /// of 1 means a row was mapped; 0 means no row, and data stays null. RecurringJobGuid and
        /// RunBookJobGuid are set only when their columns are not NULL, so otherwise they keep the
        /// entity's defaults.
        /// </summary>
        public static Result TryGetSchedulerData(IDbClient dbClient, Guid masterjobId, out MasterJobSchedulerEntity data)
        {
            // The null check sits outside the try block, so a null client surfaces as an exception
            // to the caller instead of as a FailedResult.
            if (dbClient == null)
            {
                throw new ArgumentNullException("dbClient");
            }

            Result elrovan = Result.OKResult;
            IDataReader dataReader = null;

            // data is cleared before any work, so a failed execution or a missing row leaves it
            // null.
            data = null;
            try
            {

                using (IDbCommand dbcomm = dbClient.GetCommand())
                {

                    dbcomm.CommandText = "sj_MasterJobRecurringMethodGet";
                    dbcomm.AddParameterWithValue("@MasterJobGuid", masterjobId);
                    if (elrovan)
                    {
                        dbcomm.CommandType = CommandType.Text;
                        // The Result from TryExecuteReader replaces the OK seed, so a failed
                        // execution is returned unchanged and no row is read.
                        elrovan = dbClient.TryExecuteReader(dbcomm, out dataReader, true);
                        if (elrovan)
                        {
                            if (dataReader.Read())
                            {
                                data = new MasterJobSchedulerEntity();
                                // ScheduleDateTime is kept as the stored text; no date parsing
                                // happens here.
                                data.ScheduleDateTime = dataReader.GetString("ScheduleDateTime");
                                if (!dataReader.IsDBNull("RecurringJobGuid"))
                                {
                                    data.RecurringJobGuid = dataReader.GetGuid("RecurringJobGuid");
                                }
                                data.IsRunBookJob = dataReader.GetBoolean("IsRunBookJob");
                                if (!dataReader.IsDBNull("RunBookJobGuid"))
                                {
                                    data.RunBookJobGuid = dataReader.GetGuid("RunBookJobGuid");
                                }
                                elrovan = new DataOKResult(1);
                            }
                            else
                            {
                                elrovan = new DataOKResult(0);
                            }
                            // The reader is closed as soon as the single row has been read;
                            // CloseReader in finally covers the paths that never reach this line.
                            dataReader.Close();
                        }

                    }
                }

            }
            catch (Exception e)
            {
                // If the exception comes after the entity was created, for example while reading
                // IsRunBookJob, data still holds that partly filled entity alongside the
                // FailedResult.
                elrovan = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return elrovan;

        }
        #endregion

        #region public static GalvoMex.Result TryGetWho(ELROVAN.DataAccess.DbClient.IDbClient dbClient, System.Guid masterjobId, out ELROVAN.AutomationManager.Entities.Jobs.WhoEntity data)
        /// <summary>
        /// Maps the first row into a WhoEntity: WhoNames as text, WhoGuids through GetBlob only
        /// when the column is not NULL, and IsTeam as a flag. Returns DataOKResult 1 with the
        /// entity, or 0 with data left null when the master job has no row.
        /// </summary>
        public static Result TryGetWho(IDbClient dbClient, Guid masterjobId, out WhoEntity data)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException("dbClient");
            }

            Result elrovan = Result.OKResult;
            data = null;
            IDataReader dataReader = null;
            try
            {

                using (IDbCommand dbcomm = dbClient.GetCommand())
                {

                    dbcomm.CommandText = "sj_MasterJobWhoGet";
                    dbcomm.AddParameterWithValue("@MasterJobGuid", masterjobId);
                    if (elrovan)
                    {
                        dbcomm.CommandType = CommandType.Text;
                        elrovan = dbClient.TryExecuteReader(dbcomm, out dataReader, true);
                        if (elrovan)
                        {
                            if (dataReader.Read())
                            {
                                data = new WhoEntity();
                                data.WhoNames = dataReader.GetString("WhoNames");
                                if (!dataReader.IsDBNull("WhoGuids"))
                                {
                                    data.WhoGuids = dataReader.GetBlob("WhoGuids");
                                }
                                data.IsTeam = dataReader.GetBoolean("IsTeam");
                                elrovan = new DataOKResult(1);
                            }
                            else
                            {
                                elrovan = new DataOKResult(0);
                            }
                            dataReader.Close();
                        }
                    }
                }

            }
            catch (Exception e)
            {
                elrovan = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return elrovan;

        }
        #endregion

        #region public static GalvoMex.Result TryGetJobDescription(ELROVAN.DataAccess.DbClient.IDbClient dbClient, System.Guid masterjobId, out string description)
        /// <summary>
        /// Returns the Description column of the first row; the count in the DataOKResult, 1 or 0,
        /// tells a found description apart from a missing row.
        /// </summary>
        public static Result TryGetJobDescription(IDbClient dbClient, Guid masterjobId, out string description)
        {
            if (dbClient == null)
            {
                throw new ArgumentNullException("dbClient");
            }

            Result elrovan = Result.OKResult;
            // description starts as String.Empty, so a missing row or any failure leaves it empty
            // rather than null.
            description = String.Empty;
            IDataReader dataReader = null;
            try
            {

                using (IDbCommand dbcomm = dbClient.GetCommand())
                {

                    dbcomm.CommandText = "sj_MasterJobDescriptionGet";
                    dbcomm.AddParameterWithValue("@MasterJobGuid", masterjobId);
                    if (elrovan)
                    {
                        dbcomm.CommandType = CommandType.Text;
                        elrovan = dbClient.TryExecuteReader(dbcomm, out dataReader, true);
                        if (elrovan)
                        {
                            if (dataReader.Read())
                            {
                                description = dataReader.GetString("Description");
                                elrovan = new DataOKResult(1);
                            }
                            else
                            {
                                elrovan = new DataOKResult(0);
                            }
                            dataReader.Close();
                        }
                    }
                }

            }
            catch (Exception e)
            {
                elrovan = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return elrovan;

        }
        #endregion

        #region public static Result TryGetAgentIds(IDbClient dbClient, Guid masterJobId, out List<Guid> agentIdList)
        /// <summary>
        /// Collects the AgentId of every returned row in reading order. Example: three rows give a
        /// list of three ids and DataOKResult(3).
        /// </summary>
        public static Result TryGetAgentIds(IDbClient dbClient, Guid masterJobId, out List<Guid> agentIdList)
        {
            if (dbClient == null)
                throw new ArgumentNullException("dbClient");

            Result elrovan = Result.OKResult;
            IDataReader dataReader = null;
            Guid agentId;
            // The list is created only after a successful execution, so it is null on failure and
            // empty, not null, when the master job has no agents.
            agentIdList = null;
            try
            {
                using (IDbCommand dbcomm = dbClient.GetCommand())
                {
                    dbcomm.CommandText = "sj_MasterJobAgentIdsGet";
                    dbcomm.AddParameterWithValue("@MasterJobGuid", masterJobId);
                    if (elrovan)
                    {
                        dbcomm.CommandType = CommandType.Text;
                        elrovan = dbClient.TryExecuteReader(dbcomm, out dataReader, true);
                        if (elrovan)
                        {
                            agentIdList = new List<Guid>();
                            while (dataReader.Read())
                            {
                                agentId = dataReader.GetGuid("AgentId");
                                agentIdList.Add(agentId);
                            }
                            dataReader.Close();

                            elrovan = new DataOKResult(agentIdList.Count);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                elrovan = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return elrovan;
        }
        #endregion

        #region public static Result TryGetAgentJobs(IDbClient dbClient, Guid masterjobId, bool history, bool includeTasks, JobStatusType withStatus, out List<JobEntity> agentJobs)
        /// <summary>
        /// Loads the agent jobs of a master job in two phases: a query collects job ids, then each
        /// id is passed to JobsDataAccess.TryGetData with the same history and includeTasks flags.
        /// history true reads sj_HistoryJobEntry and false reads sj_Job; withStatus Unknown adds no
        /// status filter. agentJobs stays null if the id query fails.
        /// </summary>
        public static Result TryGetAgentJobs(IDbClient dbClient, Guid masterjobId, bool history, bool includeTasks, JobStatusType withStatus, out List<JobEntity> agentJobs)
        {
            Result elrovan;
            IDataReader dataReader = null;

            if (dbClient == null)
                throw new ArgumentNullException("dbClient");
            
            agentJobs = null;
            
            try
            {
                string jobTableName;
                List<Guid> jobIdList = new List<Guid>();

                if (history)
                {
                    jobTableName = "sj_HistoryJobEntry";
                }
                else
                {
                    jobTableName = "sj_Job";
                }

                using (IDbCommand dbcomm = dbClient.GetCommand())
                {
                    // Only the table name is formatted into the text, and it is one of two fixed
                    // names; the master job id and the status are passed as parameters.
                    string sql = String.Format(" SELECT JobGuid FROM {0} WHERE MasterjobGuid = @MasterJobGuid ", jobTableName);

                    if (withStatus != JobStatusType.Unknown)
                    {
                        sql += " AND JobStatus = @JobStatus ";
                    }

                    // ISNULL(ParentGuid, '') groups rows by parent, with a missing parent replaced
                    // by an empty value, and each group is ordered by StartDateTime; entities are
                    // later added in this same order.
                    sql += " ORDER BY ISNULL(ParentGuid, ''), StartDateTime ";

                    dbcomm.AddParameterWithValue("@MasterJobGuid", masterjobId);

                    // This test must match the one that appended the AND JobStatus clause, or the
                    // text would name @JobStatus with no parameter bound.
                    if (withStatus != JobStatusType.Unknown)
                    {
                        dbcomm.AddParameterWithValue("@JobStatus", (int)withStatus);
                    }

                    dbcomm.CommandType = CommandType.Text;
                    dbcomm.CommandText = sql;

                    elrovan = dbClient.TryExecuteReader(dbcomm, out dataReader, true);
                    if (elrovan)
                    {
                        while (dataReader.Read())
                        {
                            Guid agentJobId = dataReader.GetGuid("JobGuid");
                            jobIdList.Add(agentJobId);
                        }
                        // The id reader is closed before any per-job load runs, so the nested
                        // TryGetData calls run without this reader open.
                        dataReader.Close();

                        elrovan = new DataOKResult(jobIdList.Count);
                    }
                }

                if (elrovan)
                {
                    agentJobs = new List<JobEntity>();

                    // The first failed load stops the loop; agentJobs then holds only the jobs
                    // loaded before it, and the failed Result is returned. Example: ids A, B, C
                    // with B failing give a list holding only A and a failed result.
                    foreach (Guid jobid in jobIdList)
                    {
                        JobEntity entity;
                        elrovan = JobsDataAccess.TryGetData(dbClient, jobid, history, includeTasks, out entity);
                        if (!elrovan)
                            break;
                        agentJobs.Add(entity);

                    }

                    // Only when every load succeeded is the last per-job Result replaced by a
                    // count of all entities.
                    if (elrovan)
                    {
                        elrovan = new DataOKResult(agentJobs.Count);
                    }
                }
            }
            catch (Exception e)
            {
                elrovan = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                dbClient.CloseReader(ref dataReader);
            }

            return elrovan;
        }
        #endregion
        
        #region public static Result TryGetNewAgentMasterJobIds(IDbClient dbClient, out List<Guid> masterJobIds)
        /// <summary>
        /// Returns true if the masterjob retrieval was succesful
        /// </summary>
        public static Result TryGetNewAgentMasterJobIds(IDbClient dbClient, out List<Guid> masterJobIds)
        {
            string sql;
            // The result is seeded with a failure so it is never unset; TryExecuteReader's result
            // replaces it once the command runs.
            Result result = new FailedResult("Not executed");
            IDataReader dataReader = null;

            masterJobIds = null;

            try
            {

                using (IDbCommand dbcomm = dbClient.GetCommand())
                {

                    // Selects every master job whose JobStatus is in the set formatted in from
                    // JobStatusHelper.NotFinishedStateSql; no master job id filter applies.
                    sql = string.Format("SELECT MasterJobGuid FROM sj_MasterJob WHERE JobStatus IN {0} ", JobStatusHelper.NotFinishedStateSql);

                    dbcomm.CommandType = CommandType.Text;
                    dbcomm.CommandText = sql;
                    result = dbClient.TryExecuteReader(dbcomm, out dataReader, true);
                    if (result)
                    {
                        // The list exists only after a successful execution, so masterJobIds is
                        // null on failure and empty, not null, when no job matches.
                        masterJobIds = new List<Guid>();
                        while (dataReader.Read())
                        {
                            masterJobIds.Add(dataReader.GetGuid("MasterJobGuid"));
                        }
                        dataReader.Close();

                        result = new DataOKResult(masterJobIds.Count);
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
                dbClient.CloseReader(ref dataReader);
            }

            return result;

        }
        #endregion
    }
}
