/*
 * Agent carrying its complete stored entity, built by copying the entity's identity, name, licence
 * flag, time offset and status into the base Agent. The client-less TryLoad rents a pooled
 * database client and delegates to the client overload. It returns the client in finally, even
 * after a failure.
 */
using System;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Identification;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
	public class FullAgent : Agent
	{
		public AgentFullEntity FullEntity
		{
			get;
			private set;
		}

		public static Result TryLoad(Guid agentId, out FullAgent agent)
		{
			Result result;
			IDbClient dbClient = null;
			agent = null;

			try
			{
				result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = FullAgent.TryLoad(dbClient, agentId, out agent);
				}
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}

			return result;
		}

		public FullAgent(AgentFullEntity agentEntity)
			: base(agentEntity.IdentityInfo, agentEntity.Name, agentEntity.IsLicensed, agentEntity.WTCOffset, agentEntity.Status)
		{
			FullEntity = agentEntity;
		}

		public static Result TryLoad(IDbClient dbClient, Guid agentId, out FullAgent agent)
		{
			agent = null;

			AgentFullEntity fullAgent;
			Result result = AgentDataAccess.TryGetFullData(dbClient, agentId, out fullAgent);
			// The agent is created only when the lookup reports records. Otherwise it stays null
			// and the lookup's result is returned unchanged.
			if (result.HasRecordsAffected)
			{
				agent = new FullAgent(fullAgent);
			}

			return result;
		}
	}
}
