/*
 * Finds which boot-time jobs apply to one agent and keeps per-agent job bookkeeping.
 * TryGetEveryBootJobs reads unfinished master jobs with an EveryBoot schedule, loads the agent's
 * teams and their enabled parent teams only when a job read is marked as team-targeted, and then
 * TryGetEveryBootJobsToSchedule keeps the jobs whose target list names the agent or one of those
 * teams. The other methods write a new schedule guid for a set of agents, insert change-set rows,
 * and read or write the agent's last job, turning exceptions into a FailedResult after
 * ExceptionHandler.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Entities.SnapshotIntelligence;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

#endregion

namespace ELROVAN.AutomationManager.DataAccess.Components
{
    public static partial class AgentDataAccess
    {
        /// <summary>
        /// bootJobs stays null when the query fails or finds no job, so a successful
        /// DataOKResult(0) still comes with a null list.
        /// </summary>
        public static Result TryGetEveryBootJobs(IDbClient dbClient, Guid agentId, bool resumed, out List<Guid> bootJobs)
        {
            Result result = null;

            bootJobs = null;

            List<MasterJobEntity> everyBootJobs = new List<MasterJobEntity>();

            bool containsTeams = false;

            List<TeamEntity> teams = null;

            IDataReader dataReader = null;

            try
            {
                using IDbCommand cmd = dbClient.GetCommand();

                string commandText = $"SELECT masterjobguid, EveryBootContainsTeams, EveryBootWho FROM mastjob WHERE jobstatus IN {JobStatusHelper.NotFinishedStateSql} AND EveryBoot LIKE @EveryBoot";

                cmd.CommandText = commandText;

                // the schedules WhenEveryBoot writes: a boot runs the jobs of every boot and of every boot or resume, a resume only the latter
                cmd.AddParameterWithValue("@EveryBoot", resumed ? "AtEveryBootOrResume" : "AtEveryBoot%");

                cmd.CommandType = CommandType.Text;

                result = dbClient.TryExecuteReader(cmd, out dataReader, true);

                if (result)
                {
                    while (dataReader.Read())
                    {
                        MasterJobEntity masterJob = new MasterJobEntity();

                        masterJob.IsTeam = dataReader.GetBoolean("EveryBootContainsTeams");

                        if (masterJob.IsTeam)
                        {
                            containsTeams = true;
                        }

                        masterJob.MasterJobGuid = dataReader.GetGuid("masterjobguid");

                        // EveryBootWho holds target ids separated by ';', e.g. "id1; id2" gives
                        // two Guids after Trim; a job without a value is not kept, because the add
                        // is inside this check.
                        if (!dataReader.IsDBNull("EveryBootWho"))
                        {
                            string[] whoGuids = dataReader.GetBlob("EveryBootWho").Split(';');

                            for (int i = 0; i < whoGuids.Length; i++)
                            {
                                Guid whoGuid = whoGuids[i].Trim().ToGuid();

                                masterJob.WhoGuids.Add(whoGuid);
                            }

                            everyBootJobs.Add(masterJob);
                        }
                    }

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

            // Teams are loaded only when some job read had EveryBootContainsTeams set, so
            // agent-targeted jobs alone need no team queries.
            if (result)
            {
                if (everyBootJobs.Count > 0)
                {
                    if (result && containsTeams)
                    {
                        result = TryGetDirectAndIndirectTeams(dbClient, agentId, out teams);
                    }

                    if (result)
                    {
                        result = TryGetEveryBootJobsToSchedule(dbClient, everyBootJobs, agentId, teams, out bootJobs);
                    }
                }
                else
                {
                    result = new DataOKResult(0);
                }
            }

            return result;
        }

        /// <summary>
        /// Starts with the agent's teams from TryGetTeams and appends the enabled parent teams of
        /// each enabled team.
        /// </summary>
        private static Result TryGetDirectAndIndirectTeams(IDbClient dbClient, Guid agentId, out List<TeamEntity> teams)
        {
            Result result;

            teams = null;

            try
            {
                result = TryGetTeams(dbClient, agentId, out teams);

                if (result.HasRecordsAffected)
                {
                    // teams.Count is read again on every pass, so parents appended here are
                    // visited in turn and their own parents pulled in; the Id check stops a team
                    // being added twice, which also ends the loop when teams form a cycle.
                    // Disabled direct teams stay in the list; only their parents are not looked
                    // up.
                    for (int j = 0; j < teams.Count; j++)
                    {
                        TeamEntity team = teams[j];

                        if (team.Enabled)
                        {
                            List<TeamEntity> parentTeams = null;

                            // result is overwritten by each lookup, so the method returns the
                            // Result of the last parent lookup whenever an enabled team was
                            // visited.
                            result = TeamDataAccess.TryGetParentTeams(dbClient, team.Id, out parentTeams);

                            if (result.HasRecordsAffected)
                            {
                                foreach (TeamEntity parentTeam in parentTeams)
                                {
                                    if (parentTeam.Enabled)
                                    {
                                        if (!teams.Any(t => t.Id == parentTeam.Id))
                                        {
                                            teams.Add(parentTeam);
                                        }
                                    }
                                }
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

            return result;
        }

        /// <summary>
        /// A job is kept when any of its WhoGuids matches: for team jobs an Id in teams (a null
        /// teams list matches nothing), otherwise the agent id itself. E.g. a team job with
        /// WhoGuids {T1, T2} and teams {T2} is kept; an agent job naming only another agent is not.
        /// The result counts the kept jobs.
        /// </summary>
        private static Result TryGetEveryBootJobsToSchedule(IDbClient dbClient, List<MasterJobEntity> everybootJobs, Guid agentId, List<TeamEntity> teams, out List<Guid> bootJobs)
        {
            bootJobs = new List<Guid>();

            Result result;

            try
            {
                foreach (MasterJobEntity everyBootJob in everybootJobs)
                {
                    bool jobToBeScheduled = false;

                    foreach (Guid whoGuid in everyBootJob.WhoGuids)
                    {
                        if (everyBootJob.IsTeam)
                        {
                            if (teams?.Any(t => t.Id == whoGuid) == true)
                            {
                                jobToBeScheduled = true;
                            }
                        }
                        else
                        {
                            if (agentId == whoGuid)
                            {
                                jobToBeScheduled = true;
                            }
                        }

                        if (jobToBeScheduled)
                        {
                            break;
                        }
                    }

                    if (jobToBeScheduled)
                    {
                        bootJobs.Add(everyBootJob.MasterJobGuid);
                    }
                }

                result = new DataOKResult(bootJobs.Count);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);

                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Gives every listed agent the same new schedule guid, created once per call.
        /// </summary>
        public static Result TryUpdateScheduleGuid(IDbClient dbClient, IEnumerable<Guid> agentIds)
        {
            Result result = null;

            string commandText = default;

            try
            {
                using IDbCommand cmd = dbClient.GetCommand();

                // Builds a list like 'id1','id2', with a trailing comma that Shorten with Length -
                // 1 leaves out; the ids go into the SQL text, while the schedule guid is a
                // parameter.
                string agentIdInValues = agentIds.Aggregate(string.Empty, (current, agentId) => $"{current}'{agentId}',");

                commandText = $"UPDATE agent SET scheduleguid = @ScheduleGuid WHERE agentid IN ({agentIdInValues.Shorten(agentIdInValues.Length - 1)})";

                cmd.CommandText = commandText;

                cmd.CommandType = CommandType.Text;

                cmd.AddParameterWithValue("@ScheduleGuid", Guid.NewGuid());

                result = dbClient.TryExecute(cmd, true);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);

                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        public static Result TryUpdateChangeSet(IDbClient dbClient, Guid agentId, AgentJobChangeSetInfo changeSetInfo)
        {
            Result result = null;

            try
            {
                using IDbCommand cmd = dbClient.GetCommand();

                cmd.CommandType = CommandType.Text;

                // Each call inserts a new row; nothing here checks for an existing one.
                cmd.CommandText = $"INSERT INTO [ChangeSet] ([AgentJobId],[AgentId],[JSN]) VALUES (@AgentJobId, @AgentId, @JSN)";

                cmd.AddParameterWithValue("@JSN", changeSetInfo.JSN);

                cmd.AddParameterWithValue("@AgentJobId", changeSetInfo.AgentJobId);

                cmd.AddParameterWithValue("@AgentId", agentId);

                result = dbClient.TryExecute(cmd, true);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);

                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        public static Result TryGetLastJobInfo(IDbClient dbClient, Guid agentId, out LastJobInfo lastJobInfo)
        {
            Result result = null;

            LastJobInfo agentLastJobInfo = null;

            lastJobInfo = agentLastJobInfo;

            IDataReader dataReader = null;

            try
            {
                using IDbCommand cmd = dbClient.GetCommand();

                cmd.CommandType = CommandType.Text;

                // The LEFT JOIN returns the agent's row even when agentlastjob matches no mastjob
                // row; no row at all means the agent id is unknown, and then lastJobInfo stays
                // null and the reader's Result is returned instead of DataOKResult(1).
                cmd.CommandText =
                    $"SELECT m.[masterjobguid] AS [AgentLastJobGuid], m.[alias] AS [AgentLastJobName] FROM [agent] AS a LEFT JOIN [mastjob] AS m ON a.[agentlastjob] = m.[masterjobguid] WHERE a.[agentid] = @AgentId";

                cmd.AddParameterWithValue("@AgentId", agentId);

                result = dbClient.TryExecuteReader(cmd, out dataReader, true);

                if (result)
                {
                    if (dataReader.Read())
                    {
                        lastJobInfo = new LastJobInfo()
                        {
                            LastJobId = dataReader.GetGuid("AgentLastJobGuid"),
                            Name = dataReader.GetString("AgentLastJobName")
                        };

                        result = new DataOKResult(1);
                    }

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

        public static Result TryUpdateLastJobInfo(IDbClient dbClient, Guid agentId, Guid lastJobId)
        {
            Result result;

            try
            {
                using IDbCommand cmd = dbClient.GetCommand();

                cmd.CommandType = CommandType.Text;

                cmd.CommandText =
                    $"UPDATE agent SET agentlastjob = @AgentLastJobId WHERE agentid = @AgentId";

                cmd.AddParameterWithValue("@AgentId", agentId);

                // An id that fails IsValid clears agentlastjob to NULL rather than storing it.
                if (lastJobId.IsValid())
                {
                    ELROVANDiagnostics.TraceInfo(nameof(AgentDataAccess), $"AgentLastJobId = '{lastJobId}'");

                    cmd.AddParameterWithValue("@AgentLastJobId", lastJobId);
                }
                else
                {
                    ELROVANDiagnostics.TraceInfo(nameof(AgentDataAccess), $"AgentLastJobId = 'NULL'");

                    cmd.AddParameterWithValue("@AgentLastJobId", DBNull.Value);
                }

                result = dbClient.TryExecute(cmd, true);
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
