/*
 * Caches change information per team id and refreshes it from the database. The indexer and
 * TryReload share one lock, and a reload replaces the whole dictionary in one assignment, so a
 * reader sees either the old or the new map, never a mix. The client-less TryReload rents a pooled
 * client and returns it in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.Entities.Components;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
	public class TeamChangeInfoList
	{
		private readonly object _teamChangeInfoListLock = new object();
		private Dictionary<Guid, TeamChangeInfo> _teamChangeInfoList = new Dictionary<Guid, TeamChangeInfo>();

		public TeamChangeInfo this[Guid teamId]
		{
			get
			{
				lock (_teamChangeInfoListLock)
				{
					// Unknown team ids yield TeamChangeInfo.Empty rather than null or an
					// exception.
					if (!_teamChangeInfoList.TryGetValue(teamId, out TeamChangeInfo result))
					{
						result = TeamChangeInfo.Empty;
					}

					return result;
				}
			}
		}

		public Result TryReload()
		{
			Result result;
			IDbClient dbClient = null;

			try
			{  
				result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = TryReload(dbClient);
				}
			}
			catch (System.Exception ex)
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

		public Result TryReload(IDbClient dbClient)
		{
			Result result;
			IDataReader dataReader = null;

			try
			{
				result = TeamDataAccess.TryGetChangeInfoList(dbClient, out Dictionary<Guid, TeamChangeInfo> teamChangeInfoList);
				// A failed load leaves the previous dictionary in place.
				if (result)
				{
					lock (_teamChangeInfoListLock)
					{
						_teamChangeInfoList = teamChangeInfoList;
					}
				}
			}
			catch (System.Exception ex)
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
	}
}
