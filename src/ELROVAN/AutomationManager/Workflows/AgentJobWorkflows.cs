/*
 * Drives agent jobs through their database lifecycle, and selects and removes old job data in
 * batches. TryUpdate moves a job along as its tasks report progress: it checks that the master job
 * is running, starts the job, records task statistics, and when the job has finished it sets the
 * final status, updates the change set and may finish the master job. Other methods assign an
 * agent, or abort, cancel or time out a job, and then ask the master job to finish if it is
 * complete. The selection and cleanup methods fill or empty temp tables and write each row count
 * as progress text on the executing job through TryUpdateCurrentActivity. Every method returns a
 * Result and turns exceptions into a FailedResult. The overloads without a client borrow one from
 * ClientPool and give it back.
 */
using System;
using System.Globalization;
using System.Linq;
using ELROVAN.AutomationManager.DataAccess.Files;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;

namespace ELROVAN.AutomationManager.Workflows
{
	/// <summary>
	/// Has no fields, so each call works only on its arguments and on the database through the
	/// client it is given or borrows.
	/// </summary>
	public static class AgentJobWorkflows
	{
		/// <summary>
		/// Pooled overload: borrows a client, passes it to the client overload, and gives the
		/// client back in the finally block.
		/// </summary>
		public static Result TryUpdate(JobEntity agentJob, JobTaskEntity currentTask, int jsn, bool processSI, bool setStopDateTime, out AgentJobStatusResult agentJobStatus)
		{
			// Initialize
			Result returnValue = Result.OKResult;
			// Set first so the out value exists on every return path; it stays Failed when no
			// client is available or an exception is caught, so callers must check the Result as
			// well.
			agentJobStatus = AgentJobStatusResult.Failed;

			var dbClient = default(IDbClient);

			try
			{
				// If the pool hands out no client, its failed result is returned and the update is
				// skipped.
				returnValue = ClientPool.TryGetClient(out dbClient);

				if (returnValue == true)
				{
					returnValue = TryUpdate(dbClient, agentJob, currentTask, jsn, processSI, setStopDateTime, out agentJobStatus);
				}
			}
			catch (Exception ex)
			{
				returnValue = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				// A null client means none was handed out, so there is nothing to give back.
				if (dbClient != null)
				{
					ClientPool.ReturnClient(ref dbClient);
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Runs the update steps in a fixed order: check the master job, clear the activity text,
		/// start the job, write task statistics and task data, and finish the job if it is done.
		/// Any failed step returns at once, and earlier writes are not undone because no
		/// transaction is opened here. The out status is NotActive when the master job is not
		/// running. It is Active only when both jobs are active, and Finished for every other
		/// successful run.
		/// </summary>
		public static Result TryUpdate(IDbClient dbClient, JobEntity agentJob, JobTaskEntity currentTask, int jsn, bool processSI, bool setStopDateTime, out AgentJobStatusResult agentJobStatus)
		{
			// Only read inside the finished-state branch, where it becomes the status written by
			// TryFinish.
			var jobStatus = default(JobStatusType);

			// Initialize
			Result returnValue = Result.OKResult;
			agentJobStatus = AgentJobStatusResult.Failed;

			try
			{
				// Stays false unless this job is Active and its master job reports Active, so a
				// master in Aborting lets the update run but ends as Finished.
				var activeJob = false;

				if (agentJob.JobStatus == JobStatusType.Active)
				{
					var masterJobStatus = JobStatusType.Planned;
					// Tries to activate the master job and reports its resulting status through
					// the out value, which replaces the Planned placeholder.
					returnValue = MasterJobWorkflows.TryActivate(dbClient, agentJob.MasterJobGuid, out masterJobStatus);

					if (returnValue == false)
					{
						return returnValue;
					}

					// Example: a master reported as Planned gives NotActive and an OK result, and
					// neither the task nor the statistics are written.
					if (masterJobStatus != JobStatusType.Active && masterJobStatus != JobStatusType.Aborting)
					{
						agentJobStatus = AgentJobStatusResult.NotActive;
						return Result.OKResult;
					}

					activeJob = masterJobStatus == JobStatusType.Active;
				}

				if (activeJob == true && currentTask.ActiveTaskStatus == JobStatusType.Active)
				{
					// The cleared text goes with currentTask into TryUpdateTasks below, but only
					// when the task has a guid.
					currentTask.Activity = Strings.Empty;
				}

				// The job record is started only when both the job and its current task are in an
				// active state; a failed start ends the update.
				if (agentJob.JobStatus.InActiveState() == true)
				{
					if (currentTask.ActiveTaskStatus.InActiveState() == true)
					{
						returnValue = JobsDataAccess.TryStart(dbClient, agentJob.JobGuid);

						if (returnValue == false)
						{
							return returnValue;
						}
					}
				}

				// An empty task guid means there is no task to record, so the statistics and task
				// writes are skipped, while the finish handling below still runs.
				if (currentTask.ActiveTaskGuid != Guid.Empty)
				{
					var jobStatistic = new JobStatisticEntity
						{
							TaskGuid = currentTask.ActiveTaskGuid,
							JobGuid = agentJob.JobGuid,
							MasterJobGuid = agentJob.MasterJobGuid,
							AgentGuid = agentJob.AgentGuid,
							TaskStatus = currentTask.ActiveTaskStatus
						};

					// Statistics are written before the task data, and setStopDateTime is passed
					// through unchanged.
					returnValue = JobStatsDataAccess.TryUpdate(dbClient, jobStatistic, setStopDateTime);

					if (returnValue == false)
					{
						return returnValue;
					}

					returnValue = JobsDataAccess.TryUpdateTasks(dbClient, agentJob.JobGuid, currentTask);

					if (returnValue == false)
					{
						return returnValue;
					}
				}

				// The finish branch: works out the final status, writes it, then updates the
				// change set and the master job.
				if (agentJob.JobStatus.InFinishedState() == true)
				{
					ELROVANDiagnostics.TraceDebugWithCategory(Strings.CategoryTypeJobs, Strings.AgentJobWorkflows_TryUpdate_Debug_TryCalculateFinishStatus,
						agentJob.JobGuid.ToELROVANString(),
						agentJob.JobStatus.ToString());

					// An Aborted job keeps that status; any other finished status is recalculated
					// by the data layer.
					if (agentJob.JobStatus == JobStatusType.Aborted)
					{
						jobStatus = JobStatusType.Aborted;
					}
					else
					{
						returnValue = JobsDataAccess.TryCalculateJobFinishStatus(dbClient, agentJob.JobGuid, out jobStatus);

						if (returnValue == false)
						{
							return returnValue;
						}
					}

					returnValue = JobsDataAccess.TryFinish(dbClient, agentJob.JobGuid, jobStatus);

					if (returnValue == false)
					{
						return returnValue;
					}

					ELROVANDiagnostics.TraceDebugWithCategory(Strings.CategoryTypeJobs, Strings.AgentJobWorkflows_TryUpdate_Debug_TryFinished,
						agentJob.JobGuid.ToELROVANString(),
						jobStatus.ToString());

					// The change set is updated with jsn and processSI before the master job is
					// touched, and the master finish check runs only if this succeeds. Either
					// failure is returned.
					returnValue = ChangeSetWorkflows.TryUpdateChangeSet(dbClient, agentJob.AgentGuid, jsn, agentJob.JobGuid, processSI);

					if (returnValue == true)
					{
						// Passes the task XML from the current task so that the master job can
						// judge whether it is complete.
						returnValue = MasterJobWorkflows.TryFinishIfCompleted(dbClient, agentJob.MasterJobGuid, currentTask.TasksXml);
					}

					if (returnValue == false)
					{
						return returnValue;
					}
				}

				// Reached only when no step failed or returned early.
				agentJobStatus = activeJob == true ? AgentJobStatusResult.Active : AgentJobStatusResult.Finished;
			}
			catch (Exception ex)
			{
				// The out status is still Failed here, because it is only set on the NotActive
				// return and on the success path above.
				returnValue = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return returnValue;
		}

		/// <summary>
		/// Pooled overload: borrows a client, writes the activity text, and gives the client back
		/// in the finally block.
		/// </summary>
		public static Result TryUpdateCurrentActivity(Guid agentJobId, string activity)
		{
			Result returnValue = Result.OKResult;

			var dbClient = default(IDbClient);

			try
			{
				returnValue = ClientPool.TryGetClient(out dbClient);

				if (returnValue == true)
				{
					returnValue = TryUpdateCurrentActivity(dbClient, agentJobId, activity);
				}
			}
			catch (Exception ex)
			{
				returnValue = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				ClientPool.ReturnClient(ref dbClient);
			}

			return returnValue;
		}

		/// <summary>
		/// Writes the job's current activity text and turns any exception into a FailedResult. The
		/// selection and cleanup methods below ignore its result, so a failed progress write never
		/// stops them.
		/// </summary>
		public static Result TryUpdateCurrentActivity(IDbClient dbClient, Guid agentJobId, string activity)
		{
			Result returnValue = Result.OKResult;

			try
			{
				returnValue = JobsDataAccess.TryUpdateCurrentActivity(dbClient, agentJobId, activity);
			}
			catch (Exception ex)
			{
				returnValue = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return returnValue;
		}

		/// <summary>
		/// The master job is updated only when the agent-job update changed rows. When no rows
		/// changed, that update's result is returned unchanged. No transaction is opened here.
		/// </summary>
		public static Result TryAssignAgent(IDbClient dbClient, Guid agentJobId, Guid masterJobId, IAgentMetaData agent)
		{
			Result returnValue = Result.OKResult;

			try
			{
				returnValue = JobsDataAccess.TryUpdateAgent(dbClient, agentJobId, agent);

				if (returnValue.HasRecordsAffected == true)
				{
					returnValue = MasterJobWorkflows.TryAssignAgent(dbClient, masterJobId, agent);
				}
			}
			catch (Exception ex)
			{
				returnValue = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return returnValue;
		}

		/// <summary>
		/// Aborts inside a transaction of its own. A null client throws instead of returning a
		/// result, and a failed begin is returned without running anything.
		/// </summary>
		public static Result TryAbort(IDbClient dbClient, JobEntity agentJob)
		{
			if (dbClient == null)
			{
				throw new ArgumentNullException(Strings.ArgumentNull_dbClient);
			}

			var returnValue = dbClient.TryBeginTransaction();

			if (returnValue == true)
			{
				try
				{
					// Placeholder for the out value; the status it receives is not used
					// afterwards.
					var status = JobStatusType.Planned;

					returnValue = JobsDataAccess.TryAbort(dbClient, agentJob, out status);

					if (returnValue.HasRecordsAffected == true)
					{
						// The result of the master finish check is ignored, so it cannot cause a
						// rollback of the abort.
						MasterJobWorkflows.TryFinishIfCompleted(dbClient, agentJob.MasterJobGuid, null);
					}
				}
				catch (Exception ex)
				{
					returnValue = new FailedResult(ex);
					ExceptionHandler.HandleException(ex);
				}
				finally
				{
					// Also runs after a caught exception; a FailedResult at that point rolls back.
					// On success the commit result replaces the abort result.
					if (returnValue)
					{
						returnValue = dbClient.TryCommitTransaction();
					}
					else
					{
						dbClient.RollbackTransaction();
					}
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Loads the active job data and cancels it, with no transaction of its own. If no record
		/// is found, the load result is returned and nothing is cancelled.
		/// </summary>
		public static Result TryCancel(IDbClient dbClient, Guid agentJobId, DateTime stopDateTime, bool activateMasterJob)
		{
			if (dbClient == null)
			{
				throw new ArgumentNullException(Strings.ArgumentNull_dbClient);
			}

			Result returnValue = Result.OKResult;

			try
			{
				var agentJob = new JobEntity();

				returnValue = JobsDataAccess.TryGetActiveData(dbClient, agentJobId, true, out agentJob);

				if (returnValue.HasRecordsAffected == true)
				{
					// Start and stop times are both set to stopDateTime before the cancel is
					// written.
					agentJob.StartTime = stopDateTime;
					agentJob.StopTime = stopDateTime;

					var newStatus = JobStatusType.Planned;

					returnValue = JobsDataAccess.TryCancel(dbClient, agentJob, activateMasterJob, out newStatus);

					if (returnValue.HasRecordsAffected == true)
					{
						// Ignored result: a failed master finish check does not change the
						// returned cancel result.
						MasterJobWorkflows.TryFinishIfCompleted(dbClient, agentJob.MasterJobGuid, null);
					}
				}
			}
			catch (Exception ex)
			{
				returnValue = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return returnValue;
		}

		/// <summary>
		/// Works like TryCancel but writes a timeout. Both times are set to stopDateTime, and the
		/// master finish check result is ignored.
		/// </summary>
		public static Result TryTimeout(IDbClient dbClient, Guid agentJobId, DateTime stopDateTime, bool activateMasterJob)
		{
			if (dbClient == null)
			{
				throw new ArgumentNullException(Strings.ArgumentNull_dbClient);
			}

			Result returnValue = Result.OKResult;

			try
			{
				var agentJob = new JobEntity();

				returnValue = JobsDataAccess.TryGetActiveData(dbClient, agentJobId, true, out agentJob);

				if (returnValue.HasRecordsAffected == true)
				{
					agentJob.StartTime = stopDateTime;
					agentJob.StopTime = stopDateTime;

					var newStatus = JobStatusType.Planned;

					returnValue = JobsDataAccess.TryTimeout(dbClient, agentJob, activateMasterJob, out newStatus);

					if (returnValue.HasRecordsAffected == true)
					{
						MasterJobWorkflows.TryFinishIfCompleted(dbClient, agentJob.MasterJobGuid, null);
					}
				}
			}
			catch (Exception ex)
			{
				returnValue = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return returnValue;
		}

		/// <summary>
		/// Fills the temp table with Who entries in batches of 20. Each batch writes its own row
		/// count as progress, and the returned result is that of the last batch.
		/// </summary>
		public static Result TrySelectJobs(IDbClient dbClient, Guid executingJobId, JobResultsSettings filter, string tempTableName, int batchSize, bool history)
		{
			if (history == false)
			{
				ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TrySelectJobs_Info_TrySelectJobsStart);
			}
			else
			{
				ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TrySelectJobs_Info_TrySelectJobsHistoryStart);
			}

			// Initialize
			Result returnValue = Result.OKResult;

			try
			{
				var partialBatchCount = 0;
				var batchCount = 0;

				// The All scope runs one pass. Other scopes round up: 45 entries give DivRem 2
				// with remainder 5, so 3 batches of 20, 20 and 5. Zero entries give zero batches.
				switch (filter.WhoScope)
				{
					case JobResultsWhoScopeType.All:
						batchCount = 1;
						break;
					default:
						batchCount = Math.DivRem(filter.Who.Count, 20, out partialBatchCount);
						if(partialBatchCount > 0)
							batchCount++;
						break;
				}

				// Starts as OK with zero records, so a run with no batches still returns a data
				// result.
				returnValue = new DataOKResult(0);

				for (var i = 0; i < batchCount; i++)
				{
					// With the All scope, the single pass still takes the first 20 Who entries
					// from the list.
					var who = filter.Who.Skip(i*20).Take(20).ToList();
					ELROVANDiagnostics.TraceDebug(Strings.AgentJobWorkflows_TrySelectJobs_Debug_TrySelectIntoTempTable, DateTime.Now.ToString(CultureInfo.InvariantCulture));

					returnValue = JobsDataAccess.TrySelectIntoTempTable(dbClient, filter, who, tempTableName, batchSize, history);

					ELROVANDiagnostics.TraceDebug(Strings.AgentJobWorkflows_TrySelectJobs_Debug_TrySelectIntoTempTableStop, DateTime.Now.ToString(CultureInfo.InvariantCulture));

					// A failed batch returns at once; the batches before it stay in the temp
					// table.
					if (returnValue == false)
					{
						return returnValue;
					}

					if (history == false)
					{
						TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(Strings.AgentJobWorkflows_TrySelectJobs_InProgress_SelectedRows, returnValue.RecordsAffected));
					}
					else
					{
						TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(Strings.AgentJobWorkflows_TrySelectJobs_InProgress_SelectedHistoryRows, returnValue.RecordsAffected));
					}
				}
			}
			catch (Exception ex)
			{
				returnValue = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			if (!history)
			{
				ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TrySelectJobs_Info_TrySelectJobsEnd);
			}
			else
			{
				ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TrySelectJobs_Info_TrySelectJobsHistoryEnd);
			}

			return returnValue;
		}

		/// <summary>
		/// Team version of TrySelectJobs. The number of batches always comes from the Who count, so
		/// an empty list selects nothing and returns zero records. The end trace is in the finally
		/// block, so it is written even after an early return.
		/// </summary>
		public static Result TrySelectJobsForTeams(IDbClient dbClient, Guid executingJobId, JobResultsSettings filter, string tempTableName, int batchSize, bool history)
		{
			if (history == false)
			{
				ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TrySelectJobsForTeams_Info_TrySelectJobsTeamsStartFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
			}
			else
			{
				ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TrySelectJobsForTeams_Info_TrySelectJobsTeamsHistoryStartFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
			}

			// Initialize
			Result returnValue = Result.OKResult;

			try
			{
				var partialBatchCount = 0;
				var batchCount = Math.DivRem(filter.Who.Count, 20, out partialBatchCount);
				if (partialBatchCount > 0)
					batchCount++;

				returnValue = new DataOKResult(0);

				if (batchCount > 0)
				{
					for (var i = 0; i < batchCount; i++)
					{
						var who = filter.Who.Skip(i * 20).Take(20).ToList();

						ELROVANDiagnostics.TraceDebug(Strings.AgentJobWorkflows_TrySelectJobs_Debug_TrySelectIntoTempTable, DateTime.Now.ToString(CultureInfo.InvariantCulture));

						// Example: 25 entries give batches of 20 and 5, each passed to the team
						// data access with the same filter, table, batchSize and history flag.
						returnValue = TeamJobsDataAccess.TrySelectIntoTempTable(dbClient, filter, who, tempTableName, batchSize, history);

						ELROVANDiagnostics.TraceDebug(Strings.AgentJobWorkflows_TrySelectJobs_Debug_TrySelectIntoTempTableStop, DateTime.Now.ToString(CultureInfo.InvariantCulture));

						if (returnValue == true)
						{
							if (history == false)
							{
								TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(Strings.AgentJobWorkflows_TrySelectJobs_InProgress_SelectedRows, returnValue.RecordsAffected));
							}
							else
							{
								TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(Strings.AgentJobWorkflows_TrySelectJobs_InProgress_SelectedHistoryRows, returnValue.RecordsAffected));
							}
						}
						else
						{
							return returnValue;
						}
					}
				}
			}
			catch (Exception ex)
			{
				returnValue = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				if (history == false)
				{
					ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TrySelectJobsForTeams_Info_TrySelectJobsTeamsEndFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
				}
				else
				{
					ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TrySelectJobsForTeams_Info_TrySelectJobsTeamsHistoryEndFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Deletes the jobs marked in the temp table, from history tables when history is true. The
		/// deleted count is written as progress only when the delete succeeds.
		/// </summary>
		public static Result TryCleanupSelectedJobs(IDbClient dbClient, Guid executingJobId, string tempTableName, bool history)
		{
			if (history == false)
			{
				ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TryCleanupSelectedJobs_Info_TryCleanupSelectedJobsStartFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
			}
			else
			{
				ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TryCleanupSelectedJobs_Info_TryCleanupSelectedJobsHistoryStartFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
			}

			// Initialize
			Result returnValue = Result.OKResult;

			try
			{
				returnValue = JobsDataAccess.TryDeleteSelectedInTempTable(dbClient, tempTableName, history);

				if (returnValue == true)
				{
					if (history == false)
					{
						TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(Strings.AgentJobWorkflows_TryCleanupSelectedJobs_InProgress_DeletedRows, returnValue.RecordsAffected));
					}
					else
					{
						TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(Strings.AgentJobWorkflows_TryCleanupSelectedJobs_InProgress_DeletedHistoryRows, returnValue.RecordsAffected));
					}
				}
			}
			catch (Exception ex)
			{
				returnValue = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				if (history == false)
				{
					ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TryCleanupSelectedJobs_Info_TryCleanupSelectedJobsEndFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
				}
				else
				{
					ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TryCleanupSelectedJobs_Info_TryCleanupSelectedJobsHistoryEndFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Deletes the logs marked in the temp table and writes the deleted count as progress on
		/// success. This method has no history variant.
		/// </summary>
		public static Result TryCleanupSelectedLogs(IDbClient dbClient, Guid executingJobId, string tempTableName)
		{
			ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TryCleanupSelectedLogs_Info_TryCleanupSelectedLogsStartFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));

			// Initialize
			Result returnValue = Result.OKResult;

			try
			{
				returnValue = LogsDataAccess.TryDeleteSelectedInTempTable(dbClient, tempTableName);

				if (returnValue == true)
				{
					TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(Strings.AgentJobWorkflows_TryCleanupSelectedLogs_InProgress_DeletedRows, returnValue.RecordsAffected));
				}
			}
			catch (Exception ex)
			{
				returnValue = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TryCleanupSelectedLogs_Info_TryCleanupSelectedLogsEndFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
			}

			return returnValue;
		}

		/// <summary>
		/// Deletes the job statistics marked in the temp table, switching to the history tables
		/// through the flag. Progress is written only on success.
		/// </summary>
		public static Result TryCleanupSelectedJobStats(IDbClient dbClient, Guid executingJobId, string tempTableName, bool history)
		{
			if (history == false)
			{
				ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TryCleanupSelectedJobStats_Info_TryCleanupSelectedJobStatsStartFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
			}
			else
			{
				ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TryCleanupSelectedJobStats_Info_TryCleanupSelectedJobStatsHistoryStartFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
			}

			// Initialize
			Result returnValue = Result.OKResult;

			try
			{
				returnValue = JobStatsDataAccess.TryDeleteSelectedInTempTable(dbClient, tempTableName, history);

				if (returnValue == true)
				{
					if (history == false)
					{
						TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(Strings.AgentJobWorkflows_TryCleanupSelectedJobStats_InProgress_DeletedRows, returnValue.RecordsAffected));
					}
					else
					{
						TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(Strings.AgentJobWorkflows_TryCleanupSelectedJobStats_InProgress_DeletedHistoryRows, returnValue.RecordsAffected));
					}
				}
			}
			catch (Exception ex)
			{
				returnValue = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				if (history == false)
				{
					ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TryCleanupSelectedJobStats_Info_TryCleanupSelectedJobStatsEndFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
				}
				else
				{
					ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TryCleanupSelectedJobStats_Info_TryCleanupSelectedJobStatsHistoryEndFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Runs the file cleanup, which takes no temp table or filter, and writes the deleted count
		/// on the executing job when it succeeds.
		/// </summary>
		public static Result TryCleanupFiles(IDbClient dbClient, Guid executingJobId)
		{
			ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TryCleanupFiles_Info_TryCleanupFilesStartFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));

			// Initialize
			Result returnValue = Result.OKResult;

			try
			{
				returnValue = FilesDataAccess.TryCleanup(dbClient);

				if (returnValue == true)
				{
					TryUpdateCurrentActivity(dbClient, executingJobId, string.Format(Strings.AgentJobWorkflows_TryCleanupFiles_InProgress_DeletedRows, returnValue.RecordsAffected));
				}
			}
			catch (Exception ex)
			{
				returnValue = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				ELROVANDiagnostics.TraceInfo(Strings.AgentJobWorkflows_TryCleanupFiles_Info_TryCleanupFilesEndFormatted, DateTime.Now.ToString(CultureInfo.InvariantCulture));
			}

			return returnValue;
		}
	}
}
