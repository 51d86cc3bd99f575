/*
 * Wraps one agent job entity as a Job with read-only properties, and loads such jobs from active
 * or history data. Each load has two forms: one borrows a pooled client, catches exceptions and
 * returns the client in finally, and the other uses a client the caller supplies and catches
 * nothing. A job is built only when the query reports affected records and the entity is non-null.
 * The query's Result is passed back unchanged either way. TryGetMasterJobStatus fetches just a
 * status value.
 */
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Xml;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs
{
	public class AgentJob : Job
	{
		/// <summary>
		/// Assigned once, in the constructor; the read-only properties below all read through it.
		/// </summary>
		public JobEntity Entity
		{
			get;
			private set;
		}

		public Guid AgentId => Entity.AgentGuid;

		public string AgentName => Entity.AgentName;

		public DateTime? StartDateTime => Entity.StartTime;

		public DateTime? StopDateTime => Entity.StopTime;

		public JobStatusType Status => Entity.JobStatus;

		public XmlDocument Tasks => Entity.Tasks;

		/// <summary>
		/// A null jobEntity throws NullReferenceException before the base constructor runs, because
		/// JobGuid is read for it.
		/// </summary>
		public AgentJob(JobEntity jobEntity)
			: base(jobEntity.JobGuid)
		{
			Entity = jobEntity;
		}

		public static Result TryLoadActive(Guid agentJobId, bool includeTasks, out AgentJob agentJob)
		{
			agentJob = null;
			IDbClient dbClient = null;
			Result result;
			try
			{
				result = ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					// Exceptions thrown inside this call are caught below and become a
					// FailedResult.
					result = TryLoadActive(dbClient, agentJobId, includeTasks, out agentJob);
				}
			}
			catch (Exception exception)
			{
				result = new FailedResult(exception);
				ExceptionHandler.HandleException(exception);
			}
			finally
			{
				// The client goes back to the pool on every path.
				ClientPool.ReturnClient(ref dbClient);
			}
			return result;
		}

		/// <summary>
		/// No try/catch here, so exceptions reach the caller, who also owns dbClient.
		/// </summary>
		public static Result TryLoadActive(IDbClient dbClient, Guid agentJobId, bool includeTasks, out AgentJob agentJob)
		{
			agentJob = null;
			JobEntity data = default(JobEntity);
			Result result = JobsDataAccess.TryGetActiveData(dbClient, agentJobId, includeTasks, out data);
			// A successful result without records, or with a null entity, leaves agentJob null
			// while still returning that result, so callers must check both.
			if (result.HasRecordsAffected && data != null)
			{
				agentJob = new AgentJob(data);
			}
			return result;
		}

		public static Result TryLoadHistory(Guid agentJobId, bool includeTasks, out AgentJob agentJob)
		{
			agentJob = null;
			IDbClient dbClient = null;
			Result result;
			try
			{
				result = ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = TryLoadHistory(dbClient, agentJobId, includeTasks, out agentJob);
				}
			}
			catch (Exception exception)
			{
				result = new FailedResult(exception);
				ExceptionHandler.HandleException(exception);
			}
			finally
			{
				ClientPool.ReturnClient(ref dbClient);
			}
			return result;
		}

		/// <summary>
		/// Same rules as TryLoadActive, but reads history data through TryGetHistoryData.
		/// </summary>
		public static Result TryLoadHistory(IDbClient dbClient, Guid agentJobId, bool includeTasks, out AgentJob agentJob)
		{
			agentJob = null;
			JobEntity data = default(JobEntity);
			Result result = JobsDataAccess.TryGetHistoryData(dbClient, agentJobId, includeTasks, out data);
			if (result.HasRecordsAffected && data != null)
			{
				agentJob = new AgentJob(data);
			}
			return result;
		}

		public static Result TryGetMasterJobStatus(Guid agentJobId, out JobStatusType masterjobStatus)
		{
			// Remains Unknown when no client is obtained or the call throws.
			masterjobStatus = JobStatusType.Unknown;
			IDbClient dbClient = null;
			Result result;
			try
			{
				result = ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					// The status comes straight from the data layer, without loading an AgentJob.
					result = JobsDataAccess.TryGetMasterJobStatus(dbClient, agentJobId, out masterjobStatus);
				}
			}
			catch (Exception exception)
			{
				result = new FailedResult(exception);
				ExceptionHandler.HandleException(exception);
			}
			finally
			{
				ClientPool.ReturnClient(ref dbClient);
			}
			return result;
		}
	}
}
