/*
 * Loads a master job, from active or history data according to the history flag, and the agent
 * jobs under it, always through a client the caller supplies. TryLoad creates the job whenever
 * records are reported. TryGetAgentJobs wraps each returned entity in an AgentJob and reports
 * their count.
 */
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs
{
	public class MasterJob : MasterJobBase
	{
		public bool IsRunBook => base.Entity.IsRunBook;

		public bool IsRunBookJob => base.Entity.IsRunBookJob;

		public Guid? RunBookJobGuid => base.Entity.RunBookJobGuid;

		/// <summary>
		/// Private, so instances come only from TryLoad.
		/// </summary>
		private MasterJob(MasterJobEntity masterJobEntity)
			: base(masterJobEntity)
		{
		}

		public static Result TryLoad(IDbClient dbClient, Guid masterJobId, bool history, out MasterJob masterJob)
		{
			masterJob = null;
			MasterJobEntity data = default(MasterJobEntity);
			// history picks the source: true reads history data, false reads active data.
			Result result = (!history) ? MasterJobDataAccess.TryGetActiveData(dbClient, masterJobId, false, out data) : MasterJobDataAccess.TryGetHistoryData(dbClient, masterJobId, false, out data);
			if (result.HasRecordsAffected)
			{
				// Unlike TryGetAgentJobs, nothing here catches exceptions; they reach the caller.
				masterJob = new MasterJob(data);
			}
			return result;
		}

		public static Result TryGetAgentJobs(IDbClient dbClient, Guid masterJobId, JobStatusType withStatus, bool history, out IEnumerable<AgentJob> agentJobs)
		{
			// Left null on failure rather than set to an empty sequence.
			agentJobs = null;
			try
			{
				List<JobEntity> data;
				Result result = MasterJobDataAccess.TryGetAgentJobs(dbClient, masterJobId, history, false, withStatus, out data);
				if (result)
				{
					List<AgentJob> value = new List<AgentJob>();
					foreach (JobEntity jobEntity in data)
					{
						AgentJob item = new AgentJob(jobEntity);
						value.Add(item);
					}
					agentJobs = value;
					// Counts the wrapped jobs: three entities give DataOKResult(3), and an empty
					// list gives DataOKResult(0).
					result = new DataOKResult(value.Count);
				}
				return result;
			}
			catch (Exception ex)
			{
				Result result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
		}
	}
}
