using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using System;

namespace ELROVAN.AutomationManager.DataAccess.Tables.Tables.Actions
{
    /// <summary>
    /// Base class for objects that handle actions on a database table
    /// </summary>
    internal abstract class DbTableAction
    {
        /// <summary>
        /// The name of the table being modified
        /// </summary>
        public string TableName { get; private set; }
        /// <summary>
        /// The SQL to be used to modify the table
        /// </summary>
        protected string Sql { get; private set; }

        /// <summary>
        /// Initializes the instance
        /// </summary>
        /// <param name="tableName">The name of the table being modified</param>
        /// <param name="sql">the SQL to be used to modify the table</param>
        protected DbTableAction(string tableName, string sql)
        {
            TableName = tableName;
            Sql = sql;
        }

        /// <summary>
        /// Tries to execute the database SQL
        /// </summary>
        /// <param name="dbClient">The database client to be used to execute the SQL</param>
        /// <returns>An object specifying that the command has been successfully executed or details about the failure of the command execution.</returns>
        public virtual Result TryExecute(IDbClient dbClient)
        {
            Result result = null;

            // Create the command
            using (var command = dbClient.GetCommand())
            {
                // Map the parameters appropriately for the database type
                string commandText = DatabaseTableHelper.MapCommandText(dbClient.Type, Sql);
                command.CommandText = commandText;

                // Execute the q query
                result = dbClient.TryExecute(command, true);
            }
            return result;
        }
    }
}
