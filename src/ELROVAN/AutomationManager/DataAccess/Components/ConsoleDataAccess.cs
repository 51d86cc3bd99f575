/*
 * Marks console sessions as logged off when they have no logoff date and their logon date meets a
 * time condition that dbClient builds from an interval.
 */
using System;
using System.Data;

using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Components
{
    public static class ConsoleDataAccess
    {
        public static Result TryCheckActive(IDbClient dbClient, int interval, DbIntervalType intervalType)
        {
            Result result;

            try
            {
                // The client turns the column, the GreaterThan operator, the interval and its type
                // into one SQL condition, which is added after the LogoffDate check.
                string utcDateDiff = dbClient.GetUTCDateDiffSql("[ActivityInterface].[Console].[LogonDate]", 
                                                                DbOperatorType.GreaterThan, interval, intervalType);
                string where = "WHERE [ActivityInterface].[Console].[LogoffDate] IS NULL\r\n" +
                    "  AND " + utcDateDiff;

                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    // Only the [Logoff] flag is set. [LogoffDate] stays null.
                    dbCommand.CommandText =
                        "UPDATE [ActivityInterface].[Console] SET [ActivityInterface].[Console].[Logoff] = 1\r\n" +
                        where;

                    result = dbClient.TryExecute(dbCommand, true);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }
    }
}
