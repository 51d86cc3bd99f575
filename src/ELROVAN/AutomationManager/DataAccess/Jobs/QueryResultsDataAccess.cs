/*
 * Writes and removes rows of the _RESAGENTQUERYRESULTS table, each row holding one variable/value
 * pair that an agent reported for a query within a master job. Each method builds a text command
 * from the given IDbClient, runs it with TryExecute and returns that Result. Any exception is
 * passed to ExceptionHandler and returned as a FailedResult rather than thrown, so callers must
 * check the Result. Rows are added one at a time and removed in bulk, either by master job ids
 * listed in a temp table or by agent.
 */
using ELROVAN.AutomationManager.Entities.Query;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Data;
using System.Data.SqlClient;

namespace ELROVAN.AutomationManager.DataAccess.Jobs
{
    public static class QueryResultsDataAccess
    {
        /// <summary>
        /// The order argument is stored as elementOrder, so the caller decides where this pair sits
        /// among the agent's results for the query.
        /// </summary>
        public static Result TryInsertQueryResult(IDbClient client, QueryResultEntity queryResult, int order)
        {
            Result result = null;
    
            try
            {
                using (IDbCommand cmd = client.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "INSERT INTO  _RESAGENTQUERYRESULTS " +
                                        "(" +
                                        "   [MasterJobId], [AgentID], [AgentName], [QueryID], [VAR], [VAL], [elementOrder], [ID] " +
                                        ") " +
                                        "VALUES " +
                                        "(" +
                                        "@masterJobId, @agentId, @agentName, @queryId, @var, @val, @order, @id" +
                                        ")";

                    cmd.AddParameterWithValue("@masterJobId", queryResult.MasterJobID);
                    cmd.AddParameterWithValue("@agentId", queryResult.AgentID);
                    cmd.AddParameterWithValue("@agentName", queryResult.AgentName);
                    cmd.AddParameterWithValue("@queryId", queryResult.QueryID);
                    // Var and Val are passed through client.PrepareSQL with 256 before being
                    // bound, while the other values are bound as given.
                    cmd.AddParameterWithValue("@var", client.PrepareSQL(queryResult.Var, 256));
                    cmd.AddParameterWithValue("@val", client.PrepareSQL(queryResult.Val, 256));
                    cmd.AddParameterWithValue("@order", order);
                    // Each call creates a new Guid for ID, so inserting the same result twice
                    // yields two rows with distinct IDs rather than a key conflict.
                    cmd.AddParameterWithValue("@id", Guid.NewGuid());

                    result = client.TryExecute(cmd, true);
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// Deletes the query results of the master jobs whose ids (column Guid) are in the temporary table.
        /// </summary>
        public static Result TryDeleteSelectedInTempTable(IDbClient dbClient, string tempTableName)
        {
            Result result = null;

            try
            {
                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // The table name is an identifier, so it is formatted into the text rather
                    // than bound as a parameter. The table must exist and have a Guid column, and
                    // an empty table deletes nothing.
                    cmd.CommandText = string.Format("DELETE FROM _RESAGENTQUERYRESULTS WHERE MasterJobId IN (SELECT Guid FROM {0})", tempTableName);
                    result = dbClient.TryExecute(cmd, true);
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        public static Result TryDeleteQueryResultsForAgent(IDbClient dbClient, Guid agentId)
        {
            Result result = null;

            try
            {
                using (IDbCommand cmd = dbClient.GetCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Removes the agent's rows under every master job and query, not just one of
                    // them.
                    cmd.CommandText = "DELETE FROM _RESAGENTQUERYRESULTS WHERE AgentId=@agentId";

                    cmd.AddParameterWithValue("@agentId", agentId);

                    result = dbClient.TryExecute(cmd, true);
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }
    }
}
