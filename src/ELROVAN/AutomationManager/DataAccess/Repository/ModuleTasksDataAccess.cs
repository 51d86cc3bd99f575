/*
 * Reads the module GUIDs linked to one task type from the ModuleTasksModule table and returns them
 * as entities tagged with that task type. Success yields a result carrying the row count.
 * Exceptions become a failed result, and the reader is handed to CloseReader in every case.
 */
namespace ELROVAN.AutomationManager.DataAccess.Repository
{

	using ELROVAN.AutomationManager.Entities.Repository;
	using GalvoMex;
	using GalvoMex.DataAccess;
	using ELROVAN.DataAccess;
	using ELROVAN.DataAccess.DbClient;
	using System;
	using System.Collections.Generic;
	using System.Data;

	public static class ModuleTasksDataAccess
	{
		public static Result TryGetModulesForTaskType(IDbClient dbClient, Guid taskTypeId, out IEnumerable<ModuleTasksModuleEntity> entities) {
			Result result = null;
			entities = null;
			IDataReader reader = null;
			try {
				using (IDbCommand dbCommand = dbClient.GetCommand()) {
					dbCommand.CommandType = CommandType.Text;
					dbCommand.CommandText = "SELECT [ModuleGuid] FROM [ModuleTasksModule] WHERE [TaskTypeId] = @taskTypeId";
					dbCommand.AddParameterWithValue("@taskTypeId", taskTypeId);
					result = dbClient.TryExecuteReader(dbCommand, out reader, closeConnection: true);
					// When the query fails, its result is returned unchanged and entities stays
					// null.
					if (result) {
						var moduleTasksModuleEntities = new List<ModuleTasksModuleEntity>();
						while (reader.Read()) {
							var entity = new ModuleTasksModuleEntity() {
								TaskTypeId = taskTypeId,
								ModuleGuid = reader.GetGuid("ModuleGuid")
							};
							moduleTasksModuleEntities.Add(entity);
						}
						reader.Close();
						entities = moduleTasksModuleEntities;
						// For example, three matching rows give a count of 3; no rows still
						// succeed with an empty list.
						result = new DataOKResult(moduleTasksModuleEntities.Count);
					}
				}
			} catch (Exception e) {
				// Entities may stay null here.
				result = new FailedResult(e);
				ExceptionHandler.HandleException(e);
			} finally {
				dbClient.CloseReader(ref reader);
			}
			return result;
		}
	}

}
