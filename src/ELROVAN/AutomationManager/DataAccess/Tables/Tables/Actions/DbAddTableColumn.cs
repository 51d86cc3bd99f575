using ELROVAN.AutomationManager.DataAccess.Tables.Properties;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using System;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions
{
    /// <summary>
    /// Adds a table column if it doesn't exist
    /// </summary>
    internal class DbAddTableColumn : DbTableRevision
    {
        /// <summary>
        /// The name of the column being added
        /// </summary>
        private string ColumnName { get; set; }

        /// <summary>
        /// Initializes the instace
        /// </summary>
        /// <param name="dbLevel">The minimum database revision level for the action.</param>
        /// <param name="tableName">The name of the database table to be modified</param>
        /// <param name="columnName">The name of the column to be added</param>
        /// <param name="sql">The SQl command to be used to modify the table</param>
        public DbAddTableColumn(int dbLevel, string tableName, string columnName, string sql) : base(dbLevel, tableName, sql)
        {
            ColumnName = columnName;
        }

        /// <summary>
        /// Executes the the <c>INSERT</c>/<c>UPDATE</c> command command handled by this object
        /// </summary>
        /// <param name="dbClient">The database client to be used to execute the command</param>
        /// <returns>An object specifying that the command has been successfully executed or details about the failure of the command execution.</returns>
        public override Result TryExecute(IDbClient dbClient)
        {
            Result result;
            try
            {
                // See if the column has already been created
                result = dbClient.TryColumnExists(TableName, ColumnName, out bool columnExists);
                if(result)
                {
                    // Add ths table if it doesn't exist
                    if (!columnExists)
                    {
                        // Create the table
                        result = base.TryExecute(dbClient);
                        if (!result)
                        {
                            // Error updating table
                            result = new FailedResult(string.Format(global::ELROVAN.AutomationManager.DataAccess.Tables.Properties.Resources.ErrorUpdatingTableDefinition, TableName, result.Error));
                        }
                    }
                }
                else
                {
                    result = new FailedResult(string.Format(global::ELROVAN.AutomationManager.DataAccess.Tables.Properties.Resources.ErrorCheckingTableColumnExists, ColumnName, TableName, result.Error));
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
    }
}
