/*
 * Wraps one lazily created ADO.NET connection and at most one pending transaction. Vendor
 * subclasses supply the connection, session setup, SQL mapping, error classification and the
 * metadata query texts. Every command passes through TryPrepareCommand, which connects on demand,
 * binds the connection and current transaction, maps the text and logs it. Failures pass through
 * ToFailedResult, which sorts them into deadlock, lost connection or plain failure. Transactions
 * nest by counting: inner begins and commits only move a counter, and an inner rollback marks the
 * whole for rollback. The outermost commit or rollback first lets BeforeTransactionCompletion
 * handlers vote, then ends the transaction and raises TransactionStateChanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Data.Common;
using System.IO;
using GalvoMex;
using GalvoMex.DataAccess;
using GalvoMex.Diagnostics.Performance;

namespace ELROVAN.DataAccess.DbClient
{
    /// <summary>
    /// ADO.NET database client: one connection, at most one pending transaction. The vendor classes supply the
    /// connection, the metadata queries and the recognition of lost connections and deadlocks.
    /// </summary>
    public abstract class BaseDbClient : IDbClient
    {
        #region Parameter names of the metadata queries

        /// <summary>
        /// The vendor metadata SQL must use exactly these names, because TryCount and
        /// TryQueryFirstColumn bind the values under them.
        /// </summary>
        protected const string PARAM_TABLE_NAME = "@tableName";
        protected const string PARAM_COLUMN_NAME = "@columnName";
        protected const string PARAM_INDEX_NAME = "@indexName";
        protected const string PARAM_DATABASE_NAME = "@databaseName";
        protected const string PARAM_LOGIN_NAME = "@loginName";

        #endregion

        /// <summary>
        /// Static, so every client instance in the process shares it and lines appended to the same
        /// log file by different clients are not interleaved.
        /// </summary>
        private static readonly object _logLock = new object();

        private readonly IConnectionSettings _connectionSettings;
        private readonly ITableNameProvider _tableNameProvider;
        private readonly IRESPerformanceCounter _dbClientCounter;
        /// <summary>
        /// Written in brackets into each SQL log line.
        /// </summary>
        private readonly Guid _ownerId;
        /// <summary>
        /// Created by GetCommand or TryConnect without being opened, reused across reconnects, and
        /// disposed and cleared only in Dispose.
        /// </summary>
        private DbConnection _connection;
        /// <summary>
        /// Non-null exactly while a transaction is pending. EndTransaction clears it, and so does
        /// ToFailedResult when the connection is lost.
        /// </summary>
        private DbTransaction _transaction;
        // Transactions begun while one is pending nest in it: only the outermost one commits; a rollback inside rolls it back.
        private int _nestedTransactions;
        /// <summary>
        /// Set by a rollback inside a nested transaction so that the outermost commit rolls back
        /// instead. It is reset when a new outermost transaction begins.
        /// </summary>
        private bool _nestedRollback;
        private ISqlSyntaxHelper _syntaxHelper;
        /// <summary>
        /// Makes the counter go up once per connected period and down once in Disconnect, so a
        /// reconnect after a lost connection is not counted twice.
        /// </summary>
        private bool _counted;

        /// <summary>
        /// Raised when a transaction starts, is committed or is rolled back.
        /// </summary>
        public event EventHandler<TransactionStateChangedEventArgs> TransactionStateChanged;

        /// <summary>
        /// Raised before a transaction is committed or rolled back; a handler may vote for the other outcome.
        /// </summary>
        public event EventHandler<BeforeTransactionCompletionEventArgs> BeforeTransactionCompletion;

        /// <param name="connectionSettings">Where and as whom to connect.</param>
        /// <param name="tableNameProvider">The tables of the datastore (may be null).</param>
        /// <param name="dbClientCounter">Counts the open connections (may be null).</param>
        /// <param name="ownerId">The pool or component the client works for; shown in the SQL log.</param>
        protected BaseDbClient(IConnectionSettings connectionSettings, ITableNameProvider tableNameProvider,
            IRESPerformanceCounter dbClientCounter, Guid ownerId)
        {
            if (connectionSettings == null)
            {
                throw new ArgumentNullException("connectionSettings");
            }

            _connectionSettings = connectionSettings;
            _tableNameProvider = tableNameProvider;
            _dbClientCounter = dbClientCounter;
            _ownerId = ownerId;
        }

        #region Properties

        public abstract DbType Type { get; }

        public IConnectionSettings ConnectionSettings { get { return _connectionSettings; } }

        public string Server { get { return _connectionSettings.Server; } }

        public string DatabaseName { get { return _connectionSettings.DatabaseName; } }

        public bool ProtocolEncryption { get { return _connectionSettings.ProtocolEncryption; } }

        public ITableNameProvider TableNameProvider { get { return _tableNameProvider; } }

        public bool IsConnected
        {
            get { return _connection != null && _connection.State == ConnectionState.Open; }
        }

        public bool TransactionPending { get { return _transaction != null; } }

        protected ISqlSyntaxHelper SyntaxHelper
        {
            // Created from Type on first use and cached for the life of the client.
            get { return _syntaxHelper ?? (_syntaxHelper = SqlSyntaxHelperFactory.Create(Type, this)); }
        }

        #endregion

        #region Vendor specifics

        /// <summary>
        /// A new, closed connection for the settings of this client.
        /// </summary>
        protected abstract DbConnection CreateConnection();

        /// <summary>
        /// Prepares the session of a connection that has just been opened.
        /// </summary>
        protected virtual void OnConnected(DbConnection connection) { }

        /// <summary>
        /// Turns the SQL the data access layer writes into SQL the server understands.
        /// </summary>
        protected virtual string MapCommandText(string commandText) { return commandText; }

        /// <summary>
        /// Default is false. With both defaults, ToFailedResult treats only a DbException left with
        /// a non-open connection as a lost connection.
        /// </summary>
        protected virtual bool IsDeadlock(Exception exception) { return false; }

        protected virtual bool IsConnectionLost(Exception exception) { return false; }

        /// <summary>Counts the tables named @tableName.</summary>
        protected abstract string TableExistsSql { get; }

        /// <summary>Counts the columns @columnName of table @tableName.</summary>
        protected abstract string ColumnExistsSql { get; }

        /// <summary>Counts the indexes @indexName of table @tableName.</summary>
        protected abstract string IndexExistsSql { get; }

        /// <summary>Counts the databases named @databaseName.</summary>
        protected abstract string DatabaseNameExistsSql { get; }

        /// <summary>Counts the logins named @loginName.</summary>
        protected abstract string LoginAccountExistsSql { get; }

        /// <summary>Lists the user databases of the server.</summary>
        protected abstract string DatabaseNamesSql { get; }

        /// <summary>Returns the current UTC date and time of the server.</summary>
        protected abstract string UtcDateTimeSql { get; }

        /// <summary>Returns the creation date of table @tableName, in UTC.</summary>
        protected abstract string TableCreationDateSql { get; }

        #endregion

        #region Connection

        /// <summary>
        /// Does nothing when the connection is already open. A connection in any other non-closed
        /// state, such as broken, is closed first because Open needs a closed connection.
        /// </summary>
        public Result TryConnect()
        {
            Result result;
            try
            {
                if (!IsConnected)
                {
                    if (_connection == null)
                    {
                        _connection = CreateConnection();
                    }
                    else if (_connection.State != ConnectionState.Closed)
                    {
                        _connection.Close();
                    }

                    _connection.Open();
                    // Runs after every open, including reopens, so session settings are applied
                    // again on each new session.
                    OnConnected(_connection);

                    if (!_counted && _dbClientCounter != null)
                    {
                        _dbClientCounter.Increment();
                        _counted = true;
                    }
                }
                result = Result.OKResult;
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError("Unable to connect to {0} database '{1}' on '{2}': {3}", Type, DatabaseName, Server, ex.Message);
                // Leaves the connection closed but not disposed, so the next attempt can reopen
                // it.
                CloseConnection();
                result = ex is DbException ? new NotConnectedResult(ex) : new FailedResult(ex);
            }
            return result;
        }

        public void Disconnect()
        {
            if (_transaction != null)
            {
                // Clearing the nesting count makes RollbackTransaction end the real transaction.
                // With two nested begins the count is 2, and the rollback would otherwise only
                // decrement it.
                _nestedTransactions = 0;
                RollbackTransaction();
            }
            CloseConnection();
            if (_counted && _dbClientCounter != null)
            {
                _dbClientCounter.Decrement();
                _counted = false;
            }
        }

        /// <summary>
        /// Close errors are only traced, so Disconnect and the failure paths that call this always
        /// continue.
        /// </summary>
        private void CloseConnection()
        {
            try
            {
                if (_connection != null && _connection.State != ConnectionState.Closed)
                {
                    _connection.Close();
                }
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceWarning("Closing the database connection failed: {0}", ex.Message);
            }
        }

        public void Dispose()
        {
            // Disconnect comes first so a pending transaction is rolled back and the counter
            // decremented before the connection is disposed. The field is then cleared so a later
            // GetCommand creates a fresh connection.
            Disconnect();
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Commands

        public IDbCommand GetCommand()
        {
            if (_connection == null)
            {
                _connection = CreateConnection();
            }
            // The command is created on a connection that may still be closed. TryPrepareCommand
            // opens it and binds the command again before execution.
            return _connection.CreateCommand();
        }

        /// <summary>
        /// useTransaction is passed on only as the trace level of a failure, where false traces a
        /// warning. The command still joins any pending transaction.
        /// </summary>
        public Result TryExecute(IDbCommand command, bool useTransaction = true)
        {
            Result result;
            try
            {
                result = TryPrepareCommand(command);
                if (result)
                {
                    int recordsAffected = command.ExecuteNonQuery();
                    // Drivers report -1 for statements without a row count, so the count is
                    // clamped to 0.
                    result = new DataOKResult(Math.Max(recordsAffected, 0));
                }
            }
            catch (Exception ex)
            {
                result = ToFailedResult(ex, command, useTransaction);
            }
            return result;
        }

        public Result TryExecuteReader(IDbCommand command, out IDataReader reader, bool closeConnection = false)
        {
            reader = null;
            Result result;
            try
            {
                result = TryPrepareCommand(command);
                if (result)
                {
                    // CloseConnection is used only without a pending transaction, because closing
                    // the reader would otherwise close the connection the transaction runs on.
                    CommandBehavior behavior = closeConnection && _transaction == null
                        ? CommandBehavior.CloseConnection
                        : CommandBehavior.Default;
                    reader = command.ExecuteReader(behavior);
                    result = new DataOKResult(Math.Max(reader.RecordsAffected, 0));
                }
            }
            catch (Exception ex)
            {
                // The reader can already exist when the failure comes after ExecuteReader, for
                // instance from RecordsAffected, so it is closed before the result is built.
                CloseReader(ref reader);
                result = ToFailedResult(ex, command, true);
            }
            return result;
        }

        /// <summary>
        /// Clears the caller's variable, so calling it again, or on a reader that was never opened,
        /// does nothing. Close or dispose errors are only traced.
        /// </summary>
        public void CloseReader(ref IDataReader reader)
        {
            if (reader == null)
            {
                return;
            }
            try
            {
                if (!reader.IsClosed)
                {
                    reader.Close();
                }
                reader.Dispose();
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceWarning("Closing a data reader failed: {0}", ex.Message);
            }
            reader = null;
        }

        /// <summary>
        /// Connects when needed, binds the command to the connection and the pending transaction and maps its text.
        /// </summary>
        private Result TryPrepareCommand(IDbCommand command)
        {
            if (command == null)
            {
                // TryExecute and TryExecuteReader catch this and return it as a FailedResult.
                throw new ArgumentNullException("command");
            }

            Result result = TryConnect();
            if (result)
            {
                command.Connection = _connection;
                // Assigned even when null, so a command reused after a commit does not keep a
                // reference to the ended transaction.
                command.Transaction = _transaction;
                if (command.CommandType == CommandType.Text && !string.IsNullOrEmpty(command.CommandText))
                {
                    // Runs each time the command is prepared, so a command executed twice has its
                    // already mapped text passed through MapCommandText again.
                    command.CommandText = MapCommandText(command.CommandText);
                    // text that is only a procedure's name (Insert_Agent, sj_MasterJobWhoGet...) calls it with the parameters
                    if (command.Parameters.Count > 0 && Regex.IsMatch(command.CommandText, @"^\s*[A-Za-z_][\w.]*\s*$"))
                    {
                        // For example, " dbo.Insert_Agent " with one parameter becomes
                        // "dbo.Insert_Agent" as a stored procedure. "SELECT 1" contains a space
                        // and stays text, and a bare name without parameters also stays text.
                        command.CommandText = command.CommandText.Trim();
                        command.CommandType = CommandType.StoredProcedure;
                    }
                }
                // Logged after mapping, so the log shows the text actually sent to the server.
                LogStatement(command);
            }
            return result;
        }

        /// <param name="traceAsError">False where the caller expects and handles the failure (traced as a warning).</param>
        private Result ToFailedResult(Exception ex, IDbCommand command, bool traceAsError)
        {
            // The command is null for failures of transaction and metadata calls, and then the
            // trace carries no SQL.
            string sql = command == null ? string.Empty : command.CommandText;
            if (traceAsError)
            {
                ELROVANDiagnostics.TraceError("SQL failed on {0} ({1}): {2}\r\n{3}", Server, Type, ex.Message, sql);
            }
            else
            {
                ELROVANDiagnostics.TraceWarning("SQL failed on {0} ({1}): {2}\r\n{3}", Server, Type, ex.Message, sql);
            }

            // A deadlock is checked first and leaves the pending transaction in place, so the
            // caller decides whether to roll back or retry.
            if (IsDeadlock(ex))
            {
                return new DeadlockResult(ex.Message);
            }

            if (IsConnectionLost(ex) || (ex is DbException && !IsConnected))
            {
                // The transaction is dropped without rollback, dispose or events because its
                // connection is gone. The next TryBeginTransaction resets the nested rollback
                // flag.
                _transaction = null;
                _nestedTransactions = 0;
                CloseConnection();
                return new NotConnectedResult(ex);
            }

            return new FailedResult(ex);
        }

        private void LogStatement(IDbCommand command)
        {
            // Statements are logged only when the flag is set and a log location is given.
            if (!_connectionSettings.LogIndividualSQLStatements || string.IsNullOrEmpty(_connectionSettings.LogLocation))
            {
                return;
            }
            try
            {
                lock (_logLock)
                {
                    // Each line holds the local time with milliseconds, the owner id and the
                    // statement text.
                    File.AppendAllText(_connectionSettings.LogLocation, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}",
                        DateTime.Now, _ownerId, command.CommandText, Environment.NewLine));
                }
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceWarning("Unable to write the SQL log '{0}': {1}", _connectionSettings.LogLocation, ex.Message);
            }
        }

        /// <summary>
        /// Replaces null characters with spaces and, when length is positive, truncates; for
        /// example "ab\0cd" with length 3 gives "ab ". Null stays null except on Oracle.
        /// </summary>
        public string PrepareSQL(string data, int length = 0)
        {
            string prepared = data;
            if (!string.IsNullOrEmpty(prepared))
            {
                prepared = prepared.Replace('\0', ' ');
                if (length > 0 && prepared.Length > length)
                {
                    prepared = prepared.Substring(0, length);
                }
            }

            if (Type == DbType.ORACLE && string.IsNullOrEmpty(prepared))
            {
                // Oracle stores an empty string as NULL
                prepared = " ";
            }
            return prepared;
        }

        #endregion

        #region Transactions

        public Result TryBeginTransaction()
        {
            Result result;
            try
            {
                // A nested begin only raises the count and returns OK without connecting or
                // raising an event.
                if (_transaction != null)
                {
                    _nestedTransactions++;
                    return Result.OKResult;
                }
                // Cleared here so a rollback mark from an earlier transaction cannot fail this
                // one.
                _nestedRollback = false;
                result = TryConnect();
                if (result)
                {
                    _transaction = _connection.BeginTransaction();
                    OnTransactionStateChanged(DbTransactionState.Pending);
                }
            }
            catch (Exception ex)
            {
                // Failures of BeginTransaction are classified like SQL failures, so a lost
                // connection clears the client's state.
                result = ToFailedResult(ex, null, true);
            }
            return result;
        }

        /// <summary>
        /// For example, begin, begin, commit, commit drops the count from 1 to 0 and then commits.
        /// Begin, begin, rollback, commit marks the rollback and makes the final commit roll back
        /// and fail.
        /// </summary>
        public Result TryCommitTransaction()
        {
            if (_transaction == null)
            {
                return new FailedResult("No transaction is pending on this database client.");
            }

            if (_nestedTransactions > 0)
            {
                _nestedTransactions--;
                return Result.OKResult;
            }

            if (_nestedRollback)
            {
                EndTransaction(TransactionOutcome.Rollback);
                return new FailedResult("The transaction was rolled back by a transaction nested in it.");
            }

            // Handlers of BeforeTransactionCompletion are asked only for the outermost commit, and
            // a Rollback vote turns it into a failed rollback.
            if (VoteOutcome(TransactionOutcome.Commit) == TransactionOutcome.Rollback)
            {
                EndTransaction(TransactionOutcome.Rollback);
                return new FailedResult("The transaction was rolled back on request of a participant.");
            }

            Result result;
            try
            {
                // EndTransaction clears the pending transaction before committing, so even when
                // Commit throws, no transaction is left pending and listeners are told RolledBack.
                EndTransaction(TransactionOutcome.Commit);
                result = Result.OKResult;
            }
            catch (Exception ex)
            {
                result = ToFailedResult(ex, null, true);
            }
            return result;
        }

        /// <summary>
        /// Does nothing without a pending transaction. An inner call only decrements the count and
        /// marks the outer transaction for rollback.
        /// </summary>
        public void RollbackTransaction()
        {
            if (_transaction == null)
            {
                return;
            }
            if (_nestedTransactions > 0)
            {
                _nestedTransactions--;
                _nestedRollback = true;
                return;
            }
            // Handlers are informed, but their vote is ignored here; the rollback always happens.
            VoteOutcome(TransactionOutcome.Rollback);
            try
            {
                EndTransaction(TransactionOutcome.Rollback);
            }
            catch (Exception ex)
            {
                // The pending transaction is already cleared at this point, so a failed rollback
                // leaves the client able to begin a new one.
                ELROVANDiagnostics.TraceWarning("Rolling back the transaction failed: {0}", ex.Message);
            }
        }

        /// <summary>
        /// VotedOutcome starts as the proposal, and every handler sees the same arguments, so the
        /// value left by the last handler that sets it wins.
        /// </summary>
        private TransactionOutcome VoteOutcome(TransactionOutcome proposedOutcome)
        {
            var handler = BeforeTransactionCompletion;
            if (handler == null)
            {
                return proposedOutcome;
            }
            var args = new BeforeTransactionCompletionEventArgs(this, proposedOutcome) { VotedOutcome = proposedOutcome };
            handler(this, args);
            return args.VotedOutcome;
        }

        private void EndTransaction(TransactionOutcome outcome)
        {
            DbTransaction transaction = _transaction;
            // The field is cleared before Commit or Rollback, so a throw from either still leaves
            // no pending transaction.
            _transaction = null;
            bool committed = false;
            try
            {
                if (outcome == TransactionOutcome.Commit)
                {
                    transaction.Commit();
                    committed = true;
                }
                else
                {
                    transaction.Rollback();
                }
            }
            finally
            {
                transaction.Dispose();
                // The transaction is reported as Committed only when Commit returned. A Commit
                // that threw is reported as RolledBack.
                OnTransactionStateChanged(committed ? DbTransactionState.Committed : DbTransactionState.RolledBack);
            }
        }

        private void OnTransactionStateChanged(DbTransactionState state)
        {
            var handler = TransactionStateChanged;
            if (handler != null)
            {
                handler(this, new TransactionStateChangedEventArgs(state));
            }
        }

        #endregion

        #region Metadata

        public Result TryGetServerVersion(out string serverVersion)
        {
            serverVersion = null;
            Result result;
            try
            {
                result = TryConnect();
                if (result)
                {
                    // ServerVersion needs an open connection, which is why TryConnect runs first.
                    serverVersion = _connection.ServerVersion;
                }
            }
            catch (Exception ex)
            {
                result = ToFailedResult(ex, null, true);
            }
            return result;
        }

        public Result TryTableExists(string tableName, out bool exists)
        {
            // Names are looked up unquoted, so "[Agents]" or "`Agents`" is matched as "Agents".
            // Login names are passed as given.
            return TryCount(TableExistsSql, out exists, PARAM_TABLE_NAME, Unquote(tableName));
        }

        public Result TryColumnExists(string tableName, string columnName, out bool exists)
        {
            return TryCount(ColumnExistsSql, out exists, PARAM_TABLE_NAME, Unquote(tableName), PARAM_COLUMN_NAME, Unquote(columnName));
        }

        public Result TryIndexExists(string tableName, string indexName, out bool exists)
        {
            return TryCount(IndexExistsSql, out exists, PARAM_TABLE_NAME, Unquote(tableName), PARAM_INDEX_NAME, Unquote(indexName));
        }

        public Result TryDatabaseNameExists(string databaseName, out bool exists)
        {
            return TryCount(DatabaseNameExistsSql, out exists, PARAM_DATABASE_NAME, Unquote(databaseName));
        }

        public Result TryLoginAccountExists(string loginName, out bool exists)
        {
            return TryCount(LoginAccountExistsSql, out exists, PARAM_LOGIN_NAME, loginName);
        }

        public Result TryGetDatabaseNames(out List<string> databaseNames)
        {
            // Stays empty when the query fails.
            databaseNames = new List<string>();
            List<object> values;
            Result result = TryQueryFirstColumn(DatabaseNamesSql, out values);
            if (result)
            {
                foreach (object value in values)
                {
                    databaseNames.Add(Convert.ToString(value));
                }
            }
            return result;
        }

        public Result TryGetUtcDateTime(out DateTime utcDateTime)
        {
            utcDateTime = DateTime.MinValue;
            List<object> values;
            Result result = TryQueryFirstColumn(UtcDateTimeSql, out values);
            if (result)
            {
                if (values.Count == 0 || values[0] == null)
                {
                    return new FailedResult("The database server returned no date and time.");
                }
                // The server value is labelled UTC as it stands, without any conversion.
                utcDateTime = DateTime.SpecifyKind(Convert.ToDateTime(values[0]), DateTimeKind.Utc);
            }
            return result;
        }

        public Result TryGetTableCreationDate(string tableName, out DateTime creationDate)
        {
            creationDate = DateTime.MinValue;
            List<object> values;
            Result result = TryQueryFirstColumn(TableCreationDateSql, out values, PARAM_TABLE_NAME, Unquote(tableName));
            if (result)
            {
                if (values.Count == 0 || values[0] == null)
                {
                    return new FailedResult("The creation date of table '{0}' is unknown.", tableName);
                }
                creationDate = DateTime.SpecifyKind(Convert.ToDateTime(values[0]), DateTimeKind.Utc);
                // Success reports one record, whereas TryGetUtcDateTime returns the query's own
                // result.
                result = new DataOKResult(1);
            }
            return result;
        }

        /// <summary>
        /// The number of whole days since the table was created.
        /// </summary>
        /// <exception cref="InvalidOperationException">The creation date cannot be read.</exception>
        public int GetTableAgeInDays(string tableName)
        {
            DateTime creationDate;
            Result result = TryGetTableCreationDate(tableName, out creationDate);
            if (!result)
            {
                throw new InvalidOperationException(string.Format("The age of table '{0}' cannot be determined: {1}", tableName, result.Error));
            }
            // The cast truncates toward zero, so 2.9 days gives 2 and a creation date less than a
            // day old gives 0.
            return (int)DateTime.UtcNow.Subtract(creationDate).TotalDays;
        }

        private Result TryCount(string sql, out bool exists, params object[] parameters)
        {
            exists = false;
            List<object> values;
            Result result = TryQueryFirstColumn(sql, out values, parameters);
            if (result)
            {
                // No rows or a NULL count gives false. Convert.ToInt64 also accepts numeric types
                // such as decimal, so counts of any numeric column type work.
                exists = values.Count > 0 && values[0] != null && Convert.ToInt64(values[0]) > 0;
            }
            return result;
        }

        /// <summary>
        /// Runs a query and returns the first column of all its rows (DBNull as null).
        /// </summary>
        /// <param name="parameters">Pairs of parameter name and value.</param>
        protected Result TryQueryFirstColumn(string sql, out List<object> values, params object[] parameters)
        {
            // The list is empty when the query fails and holds one entry per row otherwise.
            values = new List<object>();
            IDataReader reader = null;
            Result result;
            try
            {
                using (IDbCommand command = GetCommand())
                {
                    command.CommandText = sql;
                    // Reads the parameters in name and value pairs and ignores a trailing odd
                    // element. With three elements, only the first pair is bound.
                    for (int i = 0; i + 1 < parameters.Length; i += 2)
                    {
                        // A null value is bound as DBNull, so it reaches the server as SQL NULL.
                        command.AddParameterWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
                    }
                    // The connection stays open after the reader closes, for later use by this
                    // client.
                    result = TryExecuteReader(command, out reader);
                    if (result)
                    {
                        while (reader.Read())
                        {
                            values.Add(reader.IsDBNull(0) ? null : reader.GetValue(0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Also catches failures during Read and GetValue, which happen outside
                // TryExecuteReader.
                result = ToFailedResult(ex, null, true);
            }
            finally
            {
                CloseReader(ref reader);
            }
            return result;
        }

        /// <summary>
        /// A table, column or index name without the quotes of any dialect ([name], `name`, "name").
        /// </summary>
        protected static string Unquote(string name)
        {
            // Trims whitespace and then any bracket, backtick or double quote at either end; for
            // example " \"Agents\" " gives "Agents".
            return name == null ? null : name.Trim().Trim('[', ']', '`', '"');
        }

        #endregion

        #region SQL syntax

        /// <summary>
        /// These methods only build SQL text through the vendor syntax helper and execute nothing.
        /// </summary>
        public string GetTopSelectSql(int top, string select, string from, string where = null, string orderBy = null, string groupBy = null)
        {
            return SyntaxHelper.TopSelect(top, select, from, where, orderBy, groupBy);
        }

        public string GetUTCDateDiffSql(string columnName, DbOperatorType operatorType, int interval, DbIntervalType intervalType)
        {
            return SyntaxHelper.UTCDateDiff(columnName, operatorType, interval, intervalType);
        }

        public string GetUTCDateDiffSql(string columnName, DbOperatorType operatorType, string interval, DbIntervalType intervalType)
        {
            return SyntaxHelper.UTCDateDiff(columnName, operatorType, interval, intervalType);
        }

        public string GetDateAddSql(string columnName, DbIntervalType intervalType, int interval)
        {
            return SyntaxHelper.DateAdd(columnName, intervalType, interval);
        }

        #endregion
    }
}
