/*
 * Gives the vendors whose ADO.NET provider is not installed a client class each, so code can
 * create them, read their descriptions and build their SQL; the shared base throws
 * NotSupportedException whenever a connection is asked for. Each vendor class reports Enabled as
 * false and carries its own SQL for the existence checks, database lists and server dates. The
 * Oracle client also has a query for the folder of a data file.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using GalvoMex;
using GalvoMex.Diagnostics.Performance;

namespace ELROVAN.DataAccess.DbClient
{
    /// <summary>
    /// Base of the vendors whose ADO.NET provider is not part of this installation: the clients can be created,
    /// but connecting fails with a message that names the missing provider.
    /// </summary>
    public abstract class UnavailableVendorClient : BaseDbClient
    {
        /// <summary>
        /// Only used in the NotSupportedException message.
        /// </summary>
        private readonly string _providerName;

        protected UnavailableVendorClient(string providerName, IConnectionSettings connectionSettings, ITableNameProvider tableNameProvider,
            IRESPerformanceCounter dbClientCounter, Guid ownerId)
            : base(connectionSettings, tableNameProvider, dbClientCounter, ownerId)
        {
            _providerName = providerName;
        }

        protected override DbConnection CreateConnection()
        {
            // Type is the override of the concrete class, so the message names the vendor, for
            // example ORACLE, together with the provider name given to the constructor.
            throw new NotSupportedException(string.Format(
                "{0} databases cannot be used: the {1} provider is not installed with this application.", Type, _providerName));
        }
    }

    /// <summary>
    /// Database client for Oracle.
    /// </summary>
    public class OracleClient : UnavailableVendorClient
    {
        /// <summary>
        /// Static, shared by all OracleClient instances; a null value falls back to the resource
        /// text.
        /// </summary>
        private static string _description;

        public OracleClient(IConnectionSettings connectionSettings, ITableNameProvider tableNameProvider = null,
            IRESPerformanceCounter dbClientCounter = null, Guid ownerId = default(Guid))
            : base("Oracle Data Provider", connectionSettings, tableNameProvider, dbClientCounter, ownerId)
        {
        }

        /// <summary>
        /// False for this vendor, unlike the SQL Server and MySQL clients.
        /// </summary>
        public static bool Enabled { get { return false; } }

        public static string Description
        {
            get { return _description ?? Properties.Resources.ORACLE_Description; }
            set { _description = value; }
        }

        public override DbType Type { get { return DbType.ORACLE; } }

        /// <summary>
        /// UPPER on both sides makes name matching ignore case; Oracle stores unquoted names in
        /// upper case.
        /// </summary>
        protected override string TableExistsSql { get { return "SELECT COUNT(*) FROM user_tables WHERE UPPER(table_name) = UPPER(@tableName)"; } }
        protected override string ColumnExistsSql { get { return "SELECT COUNT(*) FROM user_tab_columns WHERE UPPER(table_name) = UPPER(@tableName) AND UPPER(column_name) = UPPER(@columnName)"; } }
        protected override string IndexExistsSql { get { return "SELECT COUNT(*) FROM user_indexes WHERE UPPER(table_name) = UPPER(@tableName) AND UPPER(index_name) = UPPER(@indexName)"; } }
        /// <summary>
        /// Tablespaces stand in for databases here: a name exists if a tablespace of that name
        /// exists.
        /// </summary>
        protected override string DatabaseNameExistsSql { get { return "SELECT COUNT(*) FROM dba_tablespaces WHERE UPPER(tablespace_name) = UPPER(@databaseName)"; } }
        protected override string LoginAccountExistsSql { get { return "SELECT COUNT(*) FROM all_users WHERE UPPER(username) = UPPER(@loginName)"; } }
        protected override string DatabaseNamesSql { get { return "SELECT tablespace_name FROM dba_tablespaces ORDER BY tablespace_name"; } }
        /// <summary>
        /// sys_extract_utc turns the server timestamp to UTC, and the cast to DATE drops fractions
        /// of a second.
        /// </summary>
        protected override string UtcDateTimeSql { get { return "SELECT CAST(sys_extract_utc(systimestamp) AS DATE) FROM dual"; } }
        /// <summary>
        /// The object's created value is cast to TIMESTAMP so sys_extract_utc can take it, then
        /// cast back to DATE.
        /// </summary>
        protected override string TableCreationDateSql { get { return "SELECT CAST(sys_extract_utc(CAST(created AS TIMESTAMP)) AS DATE) FROM user_objects WHERE object_type = 'TABLE' AND UPPER(object_name) = UPPER(@tableName)"; } }

        /// <summary>
        /// The folder of the first data file of the database.
        /// </summary>
        public Result TryGetDefaultDataLocation(out string location)
        {
            location = null;
            List<object> values;
            // INSTR with -1 searches from the end, and GREATEST takes the later of the last '/'
            // and the last '\', so both path styles work. For /u01/oradata/ORCL/system01.dbf the
            // result is /u01/oradata/ORCL/. ROWNUM = 1 takes whichever row Oracle returns first,
            // since there is no ORDER BY.
            Result result = TryQueryFirstColumn(
                "SELECT SUBSTR(file_name, 1, GREATEST(INSTR(file_name, '/', -1), INSTR(file_name, '\\', -1))) FROM dba_data_files WHERE ROWNUM = 1", out values);
            if (result)
            {
                // A query that ran but gave no row or a null value becomes a failure, and location
                // stays null.
                if (values.Count == 0 || values[0] == null)
                {
                    return new FailedResult("The database has no data file.");
                }
                location = Convert.ToString(values[0]);
            }
            return result;
        }
    }

    /// <summary>
    /// Database client for IBM DB2.
    /// </summary>
    public class DB2Client : UnavailableVendorClient
    {
        private static string _description;

        public DB2Client(IConnectionSettings connectionSettings, ITableNameProvider tableNameProvider = null,
            IRESPerformanceCounter dbClientCounter = null, Guid ownerId = default(Guid))
            : base("IBM DB2 .NET", connectionSettings, tableNameProvider, dbClientCounter, ownerId)
        {
        }

        /// <summary>
        /// False for this vendor as well, so it is not offered as usable.
        /// </summary>
        public static bool Enabled { get { return false; } }

        public static string Description
        {
            get { return _description ?? Properties.Resources.DB2_Description; }
            set { _description = value; }
        }

        public override DbType Type { get { return DbType.DB2; } }

        /// <summary>
        /// DB2 stores unquoted names in upper case, so the parameters are compared after UPPER;
        /// CURRENT SCHEMA limits the check to the session's schema.
        /// </summary>
        protected override string TableExistsSql { get { return "SELECT COUNT(*) FROM SYSCAT.TABLES WHERE TABSCHEMA = CURRENT SCHEMA AND TABNAME = UPPER(@tableName)"; } }
        protected override string ColumnExistsSql { get { return "SELECT COUNT(*) FROM SYSCAT.COLUMNS WHERE TABSCHEMA = CURRENT SCHEMA AND TABNAME = UPPER(@tableName) AND COLNAME = UPPER(@columnName)"; } }
        protected override string IndexExistsSql { get { return "SELECT COUNT(*) FROM SYSCAT.INDEXES WHERE TABSCHEMA = CURRENT SCHEMA AND TABNAME = UPPER(@tableName) AND INDNAME = UPPER(@indexName)"; } }
        protected override string DatabaseNameExistsSql { get { return "SELECT COUNT(*) FROM SYSCAT.SCHEMATA WHERE SCHEMANAME = UPPER(@databaseName)"; } }
        /// <summary>
        /// A login counts as existing when it has been granted any database authority.
        /// </summary>
        protected override string LoginAccountExistsSql { get { return "SELECT COUNT(*) FROM SYSCAT.DBAUTH WHERE GRANTEE = UPPER(@loginName)"; } }
        protected override string DatabaseNamesSql { get { return "SELECT SCHEMANAME FROM SYSCAT.SCHEMATA ORDER BY SCHEMANAME"; } }
        /// <summary>
        /// Subtracting CURRENT TIMEZONE, the session offset from UTC, turns local time into UTC;
        /// CREATE_TIME below is converted the same way.
        /// </summary>
        protected override string UtcDateTimeSql { get { return "SELECT CURRENT TIMESTAMP - CURRENT TIMEZONE FROM SYSIBM.SYSDUMMY1"; } }
        protected override string TableCreationDateSql { get { return "SELECT CREATE_TIME - CURRENT TIMEZONE FROM SYSCAT.TABLES WHERE TABSCHEMA = CURRENT SCHEMA AND TABNAME = UPPER(@tableName)"; } }
    }

    /// <summary>
    /// Database client for Microsoft SQL Server Compact.
    /// </summary>
    public class MsSqlCeClient : UnavailableVendorClient
    {
        private static string _description;

        public MsSqlCeClient(IConnectionSettings connectionSettings, ITableNameProvider tableNameProvider = null,
            IRESPerformanceCounter dbClientCounter = null, Guid ownerId = default(Guid))
            : base("SQL Server Compact", connectionSettings, tableNameProvider, dbClientCounter, ownerId)
        {
        }

        /// <summary>
        /// False for this vendor as well, so it is not offered as usable.
        /// </summary>
        public static bool Enabled { get { return false; } }

        public static string Description
        {
            get { return _description ?? Properties.Resources.MsSqlCe_Description; }
            set { _description = value; }
        }

        public override DbType Type { get { return DbType.MSSQLCE; } }

        protected override string TableExistsSql { get { return "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @tableName"; } }
        protected override string ColumnExistsSql { get { return "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName AND COLUMN_NAME = @columnName"; } }
        protected override string IndexExistsSql { get { return "SELECT COUNT(*) FROM INFORMATION_SCHEMA.INDEXES WHERE TABLE_NAME = @tableName AND INDEX_NAME = @indexName"; } }
        /// <summary>
        /// WHERE 1 = 0 makes the count always 0, so a database-name check always reports false; the
        /// login check below works the same way.
        /// </summary>
        protected override string DatabaseNameExistsSql { get { return "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE 1 = 0 AND TABLE_NAME = @databaseName"; } }
        protected override string LoginAccountExistsSql { get { return "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE 1 = 0 AND TABLE_NAME = @loginName"; } }
        /// <summary>
        /// Also gated by WHERE 1 = 0, so the list of database names is always empty.
        /// </summary>
        protected override string DatabaseNamesSql { get { return "SELECT TABLE_CATALOG FROM INFORMATION_SCHEMA.TABLES WHERE 1 = 0"; } }
        protected override string UtcDateTimeSql { get { return "SELECT GETDATE()"; } }
        protected override string TableCreationDateSql { get { return "SELECT DATE_CREATED FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @tableName"; } }
    }
}
