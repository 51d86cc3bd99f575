/*
 * Builds the vendor database client that matches the DatabaseType of the connection settings and
 * returns it unconnected. The public overload passes no connection counter and an empty owner id.
 * Null settings and constructor exceptions become a FailedResult and are also passed to the
 * exception handler. An unknown type returns a FailedResult without that handler.
 */
using System;
using GalvoMex;
using GalvoMex.Diagnostics.Performance;

namespace ELROVAN.DataAccess.DbClient
{
    /// <summary>
    /// Creates the database client of the vendor the connection settings name.
    /// </summary>
    public static class DbClientFactory
    {
        /// <summary>
        /// A new, not yet connected client.
        /// </summary>
        public static Result TryCreate(IConnectionSettings connectionSettings, ITableNameProvider tableNameProvider, out IDbClient dbClient)
        {
            // Guid.Empty is what the SQL log of such a client shows as its owner.
            return TryCreate(connectionSettings, tableNameProvider, null, Guid.Empty, out dbClient);
        }

        internal static Result TryCreate(IConnectionSettings connectionSettings, ITableNameProvider tableNameProvider,
            IRESPerformanceCounter dbClientCounter, Guid ownerId, out IDbClient dbClient)
        {
            dbClient = null;
            Result result;
            try
            {
                if (connectionSettings == null)
                {
                    // Thrown only to be caught below, so null settings yield a FailedResult
                    // instead of an exception.
                    throw new ArgumentNullException("connectionSettings");
                }

                switch (connectionSettings.DatabaseType)
                {
                    case DbType.MSSQL:
                        dbClient = new MsSqlClient(connectionSettings, tableNameProvider, dbClientCounter, ownerId);
                        break;
                    case DbType.MSSQLAZURE:
                        dbClient = new MsSqlAzureClient(connectionSettings, tableNameProvider, dbClientCounter, ownerId);
                        break;
                    case DbType.MYSQL:
                        dbClient = new MySqlClient(connectionSettings, tableNameProvider, dbClientCounter, ownerId);
                        break;
                    case DbType.ORACLE:
                        dbClient = new OracleClient(connectionSettings, tableNameProvider, dbClientCounter, ownerId);
                        break;
                    case DbType.DB2:
                        dbClient = new DB2Client(connectionSettings, tableNameProvider, dbClientCounter, ownerId);
                        break;
                    case DbType.MSSQLCE:
                        dbClient = new MsSqlCeClient(connectionSettings, tableNameProvider, dbClientCounter, ownerId);
                        break;
                    default:
                        // dbClient stays null here, and the exception handler is not called.
                        return new FailedResult("Unknown database type '{0}'.", connectionSettings.DatabaseType);
                }
                result = Result.OKResult;
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                // The same exception is both returned in the result and passed to the handler.
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }
    }
}
