/*
 * Deletes one agent's property rows with a parameterized text command and returns the database
 * client's Result, or a FailedResult wrapping any thrown exception after reporting it to the
 * exception handler.
 */
using System;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;


namespace ELROVAN.AutomationManager.DataAccess.Components
{
    public static class PropertiesDataAccess
    {
        public static Result TryDeleteForAgent(IDbClient dbClient, Guid agentId)
        {
            Result result;

            try
            {
                using (var command = dbClient.GetCommand())
                {
                    command.CommandType = System.Data.CommandType.Text;
                    command.AddParameterWithValue("@agentId", agentId);
                    // Only rows with type 3 or 4 whose key equals the agent id are removed; rows
                    // of other types are kept.
                    command.CommandText = "delete from properties where (type=3 or type = 4) and properties.[key] = @agentId";
                    result = dbClient.TryExecute(command, true);
                }
            }
            catch (Exception e)
            {
                // Exceptions never propagate, so callers must inspect the returned Result.
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }
    }
}
