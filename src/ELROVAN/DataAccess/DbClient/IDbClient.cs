using System;
using System.Collections.Generic;
using System.Data;
using GalvoMex;

namespace ELROVAN.DataAccess.DbClient
{
    /// <summary>
    /// A connection to a datastore. Obtained from <see cref="DbClientPool"/> or <see cref="DbClientFactory"/>.
    /// </summary>
    public interface IDbClient : IDisposable, IDbServerInfoProvider
    {
        DbType Type { get; }
        string Server { get; }
        string DatabaseName { get; }
        bool ProtocolEncryption { get; }
        IConnectionSettings ConnectionSettings { get; }
        ITableNameProvider TableNameProvider { get; }
        bool IsConnected { get; }
        bool TransactionPending { get; }

        Result TryConnect();
        void Disconnect();

        /// <summary>
        /// A new command on the connection of this client.
        /// </summary>
        IDbCommand GetCommand();

        /// <summary>
        /// Runs a command that returns no rows. The result is a DataOKResult with the records affected, a
        /// NotConnectedResult when the connection is lost, a DeadlockResult when the server chose it as deadlock victim.
        /// </summary>
        /// <param name="useTransaction">False for a statement whose failure the caller expects and handles (a duplicate
        /// key): the failure is traced as a warning. A pending transaction always takes the command (one per connection).</param>
        Result TryExecute(IDbCommand command, bool useTransaction = true);

        /// <summary>
        /// Runs a command that returns rows; close the reader with <see cref="CloseReader"/>.
        /// </summary>
        /// <param name="closeConnection">Whether closing the reader closes the connection (reopened on the next command).</param>
        Result TryExecuteReader(IDbCommand command, out IDataReader reader, bool closeConnection = false);

        void CloseReader(ref IDataReader reader);

        /// <summary>
        /// Makes a string fit for a parameter: no NUL characters, at most <paramref name="length"/> characters (0: any).
        /// </summary>
        string PrepareSQL(string data, int length = 0);

        Result TryBeginTransaction();
        Result TryCommitTransaction();
        void RollbackTransaction();

        Result TryTableExists(string tableName, out bool exists);
        Result TryColumnExists(string tableName, string columnName, out bool exists);
        Result TryIndexExists(string tableName, string indexName, out bool exists);
        Result TryDatabaseNameExists(string databaseName, out bool exists);
        Result TryLoginAccountExists(string loginName, out bool exists);
        Result TryGetDatabaseNames(out List<string> databaseNames);
        Result TryGetUtcDateTime(out DateTime utcDateTime);
        Result TryGetTableCreationDate(string tableName, out DateTime creationDate);
        int GetTableAgeInDays(string tableName);

        string GetTopSelectSql(int top, string select, string from, string where = null, string orderBy = null, string groupBy = null);
        string GetUTCDateDiffSql(string columnName, DbOperatorType operatorType, int interval, DbIntervalType intervalType);
        string GetUTCDateDiffSql(string columnName, DbOperatorType operatorType, string interval, DbIntervalType intervalType);
        string GetDateAddSql(string columnName, DbIntervalType intervalType, int interval);
    }
}
