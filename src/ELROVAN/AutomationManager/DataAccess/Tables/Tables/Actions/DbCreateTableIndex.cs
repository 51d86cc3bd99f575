using ELROVAN.AutomationManager.DataAccess.Tables.Properties;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions
{
    /// <summary>
    /// Creates an index on an existing database table if it doesn't already exit
    /// </summary>
    internal class DbCreateTableIndex : DbTableRevision
    {
        /// <summary>
        /// Gets the name of the table index to create
        /// </summary>
        public string IndexName { get; private set; }

        public  int MinimumDBLevel { get; private set; }

        /// <summary>
        /// Foe backwards compatability
        /// </summary>
        public DbCreateTableIndex(string tableName, string indexName, string sql) : this(0, tableName, indexName, sql)
        {
            MinimumDBLevel = 0;
        }

        /// <summary>
        /// Foe backwards compatability
        /// </summary>
        public DbCreateTableIndex(string tableName, string indexName, string sql, int minimumDBLevel) : this(0, tableName, indexName, sql)
        {
            MinimumDBLevel = minimumDBLevel;
        }

        /// <summary>
        /// Initializes the instace
        /// </summary>
        /// <param name="dbLevel">The minimum database revision level for the action.</param>
        /// <param name="tableName">The name of the database table to be modified</param>
        /// <param name="indexName">the name of the index to be created</param>
        /// <param name="sql">The SQl command to be used to modify the table</param>

        public DbCreateTableIndex(int dbLevel, string tableName, string indexName, string sql)
            : base(dbLevel, tableName, string.Format("CREATE INDEX {0} ON {1} ({2})", indexName, tableName, sql.Trim().TrimStart('(').TrimEnd(')')))
        {
            IndexName = indexName;
            MinimumDBLevel = 0;
        }

        /// <summary>
        /// Executes the the <c>CREATE TABLE INDEX</c> command command handled by this object
        /// </summary>
        /// <param name="dbClient">The database client to be used to execute the command</param>
        /// <returns>An object specifying that the command has been successfully executed or details about the failure of the command execution.</returns>
        public override Result TryExecute(IDbClient dbClient)
        {
            // See if the index already exists
            Result result = dbClient.TryIndexExists(TableName, IndexName, out bool indexExists);
            if (result)
            {
                // Create the index if it doesn't already exists
                if (!indexExists)
                {
                    result = base.TryExecute(dbClient);
                    if (!result)
                    {
                        // Error creating index
                        result = new FailedResult(string.Format(global::ELROVAN.AutomationManager.DataAccess.Tables.Properties.Resources.ErrorCreatingTableIndex, IndexName, TableName, result.Error));
                    }
                }
            }
            else
            {
                result = new FailedResult(string.Format(global::ELROVAN.AutomationManager.DataAccess.Tables.Properties.Resources.ErrorCheckingTableIndexExists, IndexName, TableName, result.Error));
            }

            return result;
        }
    }
}
