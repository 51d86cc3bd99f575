using ELROVAN.AutomationManager.DataAccess.Tables.Properties;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions
{
    /// <summary>
    /// Changes an existing table or executes a statement that alters a column on all tables of a given database type
    /// </summary>
    internal class DbChangeTable : DbTableRevision
    {
        /// <summary>
        /// Optional list of database types that define which database types the table should be updated in.
        /// </summary>
        private IEnumerable<DbType> ForDbType { get; set; }

        /// <summary>
        /// Initializes the instance with the database type to to update and the table name and update SQL
        /// </summary>
        /// <param name="dbLevel">The minimum database revision level for the action.</param>
        /// <param name="tableName">The name of the table</param>
        /// <param name="sql">The SQl command to be used to modify the table</param>
        public DbChangeTable(int dbLevel, string tableName, string sql) : base(dbLevel, tableName, sql)
        {
            ForDbType = null;
        }

        /// <summary>
        /// Initializes the instance with the database type to to update and the table name and update SQL
        /// </summary>
        /// <param name="dbLevel">The minimum database revision level for the action.</param>
        /// <param name="tableName">The name of the table</param>
        /// <param name="sql">The SQl command to be used to modify the table</param>
        /// <param name="forDbType">The database type that the update should be applied to</param>
        public DbChangeTable(int dbLevel, string tableName, string sql, DbType forDbType) : this(dbLevel, tableName, sql)
        {
            ForDbType = new List<DbType> { forDbType };
        }

        /// <summary>
        /// Initializes the instance with the database types to to update and the table name and update SQL
        /// </summary>
        /// <param name="dbLevel">The minimum database revision level for the action.</param>
        /// <param name="tableName">The name of the table</param>
        /// <param name="sql">The SQl command to be used to modify the table</param>
        /// <param name="forDbType">An enumerable of the database types that the update should be applied to</param>
        public DbChangeTable(int dbLevel, string tableName, string sql, IEnumerable<DbType> forDbType) : this(dbLevel, tableName, sql)
        {
            ForDbType = forDbType;
        }

        /// <summary>
        /// Determines if the action should be executed for a given database type
        /// </summary>
        /// <param name="dbType">The database type being executed against</param>
        /// <returns><c>true</c> if the action should be executed for thae given datababse type; otherwise <c>false</c>.</returns>
        private bool ExecuteForDbType(DbType dbType)
        {
            // Always execute if there are no database types specified
            return (ForDbType == null) || ForDbType.Any(t => t == dbType);
        }

        /// <summary>
        /// Executes the the <c>INSERT</c>/<c>UPDATE</c> command command handled by this object.  The command will only be executed if the database type of the client matches the database type speicified in the constructor
        /// </summary>
        /// <param name="dbClient">The database client to be used to execute the command</param>
        /// <returns>An object specifying that the command has been successfully executed or details about the failure of the command execution.</returns>
        public override Result TryExecute(IDbClient dbClient)
        {
            Result result = Result.OKResult;

            if (ExecuteForDbType(dbClient.Type))
            {
                result = base.TryExecute(dbClient);
                if (!result)
                {
                    // Error updating table
                    result = new FailedResult(string.Format(global::ELROVAN.AutomationManager.DataAccess.Tables.Properties.Resources.ErrorUpdatingTableDefinition, TableName, result.Error));
                }
            }

            return result;
        }
    }
}
