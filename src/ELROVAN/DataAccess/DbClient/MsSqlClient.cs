/*
 * Supplies the SQL Server flavour of BaseDbClient: it builds a SqlConnection from the connection
 * settings, tells deadlocks and lost connections apart by SqlException fields, and provides the
 * T-SQL the base class runs for existence checks, database lists and server dates. It also has
 * queries of its own for the server's fixed drives and its default data and log folders, run
 * through GetCommand, TryExecuteReader and TryQueryFirstColumn. MsSqlAzureClient reuses all of
 * this and only changes the type, the description and the encryption setting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using GalvoMex;
using GalvoMex.Diagnostics.Performance;

namespace ELROVAN.DataAccess.DbClient
{
    /// <summary>
    /// Database client for Microsoft SQL Server (System.Data.SqlClient).
    /// </summary>
    public class MsSqlClient : BaseDbClient
    {
        /// <summary>
        /// SQL Server error number 1205, raised when the server picks this session as the deadlock
        /// victim.
        /// </summary>
        private const int SQL_DEADLOCK_VICTIM = 1205;

        /// <summary>
        /// Static, so a value set through Description holds for every MsSqlClient; null falls back
        /// to the resource text.
        /// </summary>
        private static string _description;

        public MsSqlClient(IConnectionSettings connectionSettings, ITableNameProvider tableNameProvider = null,
            IRESPerformanceCounter dbClientCounter = null, Guid ownerId = default(Guid))
            : base(connectionSettings, tableNameProvider, dbClientCounter, ownerId)
        {
        }

        public static bool Enabled { get { return true; } }

        public static string Description
        {
            get { return _description ?? Properties.Resources.MSSQL_Description; }
            set { _description = value; }
        }

        public override DbType Type { get { return DbType.MSSQL; } }

        protected override DbConnection CreateConnection()
        {
            return new SqlConnection(CreateConnectionStringBuilder().ConnectionString);
        }

        /// <summary>
        /// Virtual so a subclass can adjust the builder after the settings are applied;
        /// MsSqlAzureClient uses this to force encryption.
        /// </summary>
        protected virtual SqlConnectionStringBuilder CreateConnectionStringBuilder()
        {
            var builder = new SqlConnectionStringBuilder { DataSource = ConnectionSettings.Server ?? string.Empty };
            // Without an initial catalog, SQL Server opens the login's default database.
            if (!string.IsNullOrEmpty(ConnectionSettings.DatabaseName))
            {
                builder.InitialCatalog = ConnectionSettings.DatabaseName;
            }
            // With Windows authentication no user name or password is put in the connection
            // string.
            if (ConnectionSettings.UseWindowsAuthentication)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = ConnectionSettings.UserName ?? string.Empty;
                builder.Password = ConnectionSettings.GetPassword();
            }
            builder.Encrypt = ConnectionSettings.ProtocolEncryption;
            return builder;
        }

        protected override bool IsDeadlock(Exception exception)
        {
            var sqlException = exception as SqlException;
            // Any exception that is not a SqlException counts as no deadlock.
            return sqlException != null && sqlException.Number == SQL_DEADLOCK_VICTIM;
        }

        protected override bool IsConnectionLost(Exception exception)
        {
            // severity 20 and above closes the connection
            var sqlException = exception as SqlException;
            return sqlException != null && sqlException.Class >= 20;
        }

        protected override string TableExistsSql
        {
            get { return "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @tableName"; }
        }

        protected override string ColumnExistsSql
        {
            get { return "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName AND COLUMN_NAME = @columnName"; }
        }

        protected override string IndexExistsSql
        {
            get { return "SELECT COUNT(*) FROM sys.indexes WHERE object_id = OBJECT_ID(@tableName) AND name = @indexName"; }
        }

        protected override string DatabaseNameExistsSql
        {
            get { return "SELECT COUNT(*) FROM sys.databases WHERE name = @databaseName"; }
        }

        protected override string LoginAccountExistsSql
        {
            get { return "SELECT COUNT(*) FROM sys.server_principals WHERE name = @loginName"; }
        }

        protected override string DatabaseNamesSql
        {
            // Database ids 1 to 4 are the system databases master, tempdb, model and msdb, so only
            // user databases are listed.
            get { return "SELECT name FROM sys.databases WHERE database_id > 4 ORDER BY name"; }
        }

        protected override string UtcDateTimeSql
        {
            get { return "SELECT GETUTCDATE()"; }
        }

        protected override string TableCreationDateSql
        {
            // create_date is in server local time; adding the GETDATE to GETUTCDATE offset in
            // seconds gives UTC. At UTC+2, GETDATE 12:00 and GETUTCDATE 10:00 give -7200, so a
            // create_date of 08:00 becomes 06:00.
            get { return "SELECT DATEADD(SECOND, DATEDIFF(SECOND, GETDATE(), GETUTCDATE()), create_date) FROM sys.tables WHERE name = @tableName"; }
        }

        /// <summary>
        /// The fixed drives of the server with their free space (xp_fixeddrives).
        /// </summary>
        public Result TryGetServerDrives(out List<DatabaseServerDriveInfo> serverDrives)
        {
            // Created before the try, so on failure the caller gets an empty list rather than
            // null.
            serverDrives = new List<DatabaseServerDriveInfo>();
            IDataReader reader = null;
            Result result;
            try
            {
                using (IDbCommand command = GetCommand())
                {
                    // xp_fixeddrives returns one row per fixed drive: the drive letter, then the
                    // free space in MB.
                    command.CommandText = "EXEC master..xp_fixeddrives";
                    result = TryExecuteReader(command, out reader);
                    // Checking result first keeps the loop from touching a reader that was never
                    // opened.
                    while (result && reader.Read())
                    {
                        serverDrives.Add(new DatabaseServerDriveInfo
                        {
                            DriveRootPath = Convert.ToString(reader.GetValue(0)) + @":\",
                            FreeSpaceMB = Convert.ToDouble(reader.GetValue(1))
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Runs even when reading throws, so the reader is closed on every path.
                CloseReader(ref reader);
            }
            return result;
        }

        /// <summary>
        /// The folder in which the server creates data files by default.
        /// </summary>
        public Result TryGetDefaultDataLocation(out string location)
        {
            // File id 1 of master is its data file; it is the fallback when the server property is
            // missing.
            return TryGetServerPath("InstanceDefaultDataPath", 1, out location);
        }

        /// <summary>
        /// The folder in which the server creates transaction log files by default.
        /// </summary>
        public Result TryGetDefaultTransactionLogLocation(out string location)
        {
            // File id 2 of master is its log file, the fallback for the log folder.
            return TryGetServerPath("InstanceDefaultLogPath", 2, out location);
        }

        /// <summary>
        /// A default path of the server; older servers lack the property, then the folder of the master file is used.
        /// </summary>
        private Result TryGetServerPath(string serverProperty, int masterFileId, out string location)
        {
            location = null;
            List<object> values;
            // SERVERPROPERTY gives NULL where the property is unknown, and ISNULL then takes the
            // folder of the master file. LEFT keeps everything up to the last backslash: for
            // D:\Data\master.mdf, LEN is 18 and the reversed name has its first backslash at 11,
            // so 18 - 11 + 1 = 8 characters give D:\Data\.
            Result result = TryQueryFirstColumn(string.Format(
                "SELECT ISNULL(CAST(SERVERPROPERTY('{0}') AS nvarchar(512)), " +
                "(SELECT LEFT(physical_name, LEN(physical_name) - CHARINDEX('\\', REVERSE(physical_name)) + 1) FROM sys.master_files WHERE database_id = 1 AND file_id = {1}))",
                serverProperty, masterFileId), out values);
            if (result)
            {
                // A query that ran but gave no value is turned into a failure, and location stays
                // null.
                if (values.Count == 0 || values[0] == null)
                {
                    return new FailedResult("The server does not tell its default folder ({0}).", serverProperty);
                }
                location = Convert.ToString(values[0]);
            }
            return result;
        }
    }

    /// <summary>
    /// Database client for Azure SQL Database; connections to it are always encrypted.
    /// </summary>
    public class MsSqlAzureClient : MsSqlClient
    {
        /// <summary>
        /// A separate static field, so the Azure text can be set without changing the MsSqlClient
        /// one.
        /// </summary>
        private static string _description;

        public MsSqlAzureClient(IConnectionSettings connectionSettings, ITableNameProvider tableNameProvider = null,
            IRESPerformanceCounter dbClientCounter = null, Guid ownerId = default(Guid))
            : base(connectionSettings, tableNameProvider, dbClientCounter, ownerId)
        {
        }

        /// <summary>
        /// new hides the base static members, so MsSqlAzureClient.Enabled and Description answer
        /// for Azure.
        /// </summary>
        public static new bool Enabled { get { return true; } }

        public static new string Description
        {
            get { return _description ?? Properties.Resources.MSSQLAZURE_Description; }
            set { _description = value; }
        }

        public override DbType Type { get { return DbType.MSSQLAZURE; } }

        protected override SqlConnectionStringBuilder CreateConnectionStringBuilder()
        {
            SqlConnectionStringBuilder builder = base.CreateConnectionStringBuilder();
            // Overrides whatever ProtocolEncryption holds, after the base has applied the other
            // settings.
            builder.Encrypt = true;
            return builder;
        }
    }
}
