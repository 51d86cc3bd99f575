/*
 * Supplies the MySQL and MariaDB flavour of BaseDbClient through MySqlConnector. It builds a
 * MySqlConnection from the connection settings, splitting a port off the server text, and sends
 * each command text through DatabaseTableHelper before it runs. It decides whether an exception
 * was a deadlock or a lost connection from MySqlException codes and inner socket or IO errors, and
 * it supplies information_schema queries, scoped to the current database, for the existence
 * checks, database list and dates the base class runs.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Net.Sockets;
using ELROVAN.AutomationManager.DataAccess;
using GalvoMex.Diagnostics.Performance;
using MySqlConnector;

namespace ELROVAN.DataAccess.DbClient
{
    /// <summary>
    /// Database client for MySQL and MariaDB (MySqlConnector). The T-SQL of the data access layer is mapped
    /// to MySQL by <see cref="DatabaseTableHelper.MapCommandText"/> before it is run.
    /// </summary>
    public class MySqlClient : BaseDbClient
    {
        /// <summary>
        /// Static, shared by all MySqlClient instances; null falls back to the resource text.
        /// </summary>
        private static string _description;

        public MySqlClient(IConnectionSettings connectionSettings, ITableNameProvider tableNameProvider = null,
            IRESPerformanceCounter dbClientCounter = null, Guid ownerId = default(Guid))
            : base(connectionSettings, tableNameProvider, dbClientCounter, ownerId)
        {
        }

        /// <summary>
        /// Whether this vendor can be used on this installation.
        /// </summary>
        public static bool Enabled { get { return true; } }

        public static string Description
        {
            get { return _description ?? Properties.Resources.MYSQL_Description; }
            set { _description = value; }
        }

        public override DbType Type { get { return DbType.MYSQL; } }

        protected override DbConnection CreateConnection()
        {
            var builder = new MySqlConnectionStringBuilder();
            string server = ConnectionSettings.Server ?? string.Empty;
            // The last ':' or ',' is taken, so both host:port and host,port are accepted.
            int separator = server.LastIndexOfAny(new[] { ':', ',' });
            uint port;
            // A separator at index 0 or text after it that is not a number leaves the whole text
            // as the server. dbhost,3307 gives server dbhost and port 3307, while dbhost keeps the
            // driver's default port.
            if (separator > 0 && uint.TryParse(server.Substring(separator + 1), out port))
            {
                builder.Server = server.Substring(0, separator);
                builder.Port = port;
            }
            else
            {
                builder.Server = server;
            }
            if (!string.IsNullOrEmpty(ConnectionSettings.DatabaseName))
            {
                builder.Database = ConnectionSettings.DatabaseName;
            }
            // Only user name and password sign-in is set here; the Windows authentication setting
            // is not read.
            builder.UserID = ConnectionSettings.UserName ?? string.Empty;
            builder.Password = ConnectionSettings.GetPassword();
            // Encryption maps to Required, so the connection fails rather than falling back to
            // plain text; otherwise SSL is turned off.
            builder.SslMode = ConnectionSettings.ProtocolEncryption ? MySqlSslMode.Required : MySqlSslMode.None;
            // Zero dates such as 0000-00-00 are read as DateTime.MinValue instead of failing the
            // read.
            builder.ConvertZeroDateTime = true;
            return new MySqlConnection(builder.ConnectionString);
        }

        protected override string MapCommandText(string commandText)
        {
            return DatabaseTableHelper.MapCommandText(DbType.MYSQL, commandText);
        }

        protected override bool IsDeadlock(Exception exception)
        {
            var mySqlException = exception as MySqlException;
            // Only a MySqlException with the LockDeadlock code counts; any other exception is not
            // a deadlock.
            return mySqlException != null && mySqlException.ErrorCode == MySqlErrorCode.LockDeadlock;
        }

        protected override bool IsConnectionLost(Exception exception)
        {
            var mySqlException = exception as MySqlException;
            if (mySqlException != null)
            {
                // Failing to reach the host, too many connections and a server shutdown all count
                // as a lost connection.
                switch (mySqlException.ErrorCode)
                {
                    case MySqlErrorCode.UnableToConnectToHost:
                    case MySqlErrorCode.ConnectionCountError:
                    case MySqlErrorCode.ServerShutdown:
                        return true;
                }
                // 2006: server has gone away, 2013: lost connection during query
                if (mySqlException.Number == 2006 || mySqlException.Number == 2013)
                {
                    return true;
                }
            }
            // Reached for other MySQL errors and for non-MySQL exceptions: a socket or IO error
            // wrapped as the inner exception also counts as lost.
            return exception != null && (exception.InnerException is IOException || exception.InnerException is SocketException);
        }

        protected override string TableExistsSql
        {
            // DATABASE() limits the search to the database of this connection, since
            // information_schema covers all of them.
            get { return "SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @tableName"; }
        }

        protected override string ColumnExistsSql
        {
            get { return "SELECT COUNT(*) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @tableName AND COLUMN_NAME = @columnName"; }
        }

        protected override string IndexExistsSql
        {
            get { return "SELECT COUNT(*) FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @tableName AND INDEX_NAME = @indexName"; }
        }

        protected override string DatabaseNameExistsSql
        {
            get { return "SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @databaseName"; }
        }

        protected override string LoginAccountExistsSql
        {
            // Matches the user name on any host entry in mysql.user.
            get { return "SELECT COUNT(*) FROM mysql.user WHERE User = @loginName"; }
        }

        protected override string DatabaseNamesSql
        {
            // Leaves out the four system schemas, so only user databases are listed.
            get { return "SELECT SCHEMA_NAME FROM information_schema.SCHEMATA WHERE SCHEMA_NAME NOT IN ('information_schema', 'mysql', 'performance_schema', 'sys') ORDER BY SCHEMA_NAME"; }
        }

        protected override string UtcDateTimeSql
        {
            get { return "SELECT UTC_TIMESTAMP()"; }
        }

        protected override string TableCreationDateSql
        {
            // CREATE_TIME is in the time zone of the session; a view has none: the oldest table of the database is taken
            get { return "SELECT TIMESTAMPADD(SECOND, TIMESTAMPDIFF(SECOND, NOW(), UTC_TIMESTAMP()), COALESCE(CREATE_TIME, (SELECT MIN(CREATE_TIME) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE()))) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @tableName"; }
        }
    }
}
