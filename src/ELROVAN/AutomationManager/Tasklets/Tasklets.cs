/*
 * Builds tasklets from stored entities and saves them back through the data-access layer, using
 * one save call per tasklet.
 */
using System.Collections.Generic;
using ELROVAN.AutomationManager.DataAccess.Tasklets;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Tasklets
{
	public class Tasklets : List<Tasklet>
	{
		/// <summary>
		/// Appends only enabled tasklets without clearing the list first, and skips entities for
		/// which FromEntity returns null. If the lookup fails, the list is left unchanged.
		/// </summary>
		public Result TryFillTasklets(IDbClient dbClient)
		{
			Result result = TaskletsDataAccess.TryGetTaskletEntities(dbClient, enabledOnly: true, out var taskletEntities);
			if (result)
			{
				foreach (ELROVAN.AutomationManager.Entities.Tasklets.TaskletEntity item in taskletEntities)
				{
					Tasklet tasklet = Tasklet.FromEntity(item);
					if (tasklet != null)
					{
						Add(tasklet);
					}
				}
			}
			return result;
		}

		public Result TrySaveTasklets(IDbClient dbClient)
		{
			Result result = Result.OKResult;
			foreach (Tasklet item in this)
			{
				Result itemResult = TaskletsDataAccess.TrySaveTasklet(dbClient, item.Entity);
				// Every tasklet is still saved after a failure, but only the first failing result
				// is kept and returned.
				if (result)
				{
					result = itemResult;
				}
			}
			return result;
		}
	}
}
