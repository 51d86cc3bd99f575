using System;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.DbSchema.ColumnDefinitions;
using GalvoMex;
using ELROVAN.DataAccess.Properties;

namespace ELROVAN.DataAccess.DbSchema.Actions
{
    /// <summary>
    /// Represents a database revision actions that adds a column to a table
    /// </summary>
    public class DbTableAddColumn : DbTableRevision
    {
        /// <summary>
        /// The column definition that determines the column that will be added
        /// </summary>
        public DbColumnDefinition ColumnDefinition { get; private set; }

        /// <summary>
        /// Creates a new instance of <see cref="DbTableAddColumn"/>
        /// </summary>
        /// <param name="dbLevel">The level that corresponds to this database schema revision</param>
        /// <param name="tableName">The table name</param>
        /// <param name="columnDefinition">The definition of the column to add</param>
        public DbTableAddColumn(int dbLevel, string tableName, DbColumnDefinition columnDefinition)
            : base(dbLevel, tableName)
        {
         
            ColumnDefinition = columnDefinition;
        }

        /// <summary>
        /// Generates the SQL that this database schema revision action represents taking into account the database type <paramref name="dbType"/> for different creations scripts if needed
        /// </summary>
        /// <param name="dbType">The <see cref="ELROVAN.DataAccess.DbType"/> for which the statement is generated</param>
        protected override string GetSqlForDbType(DbType dbType)
        {
            bool useParenthesis = DbHelper.UseParenthesis(dbType);
            string statement = ColumnDefinition.GetDefinitionSql(dbType);
            if (useParenthesis) statement = string.Format(" ({0})", statement);
            return string.Format("ALTER TABLE {0} ADD {1}", TableName, statement);
        }

        /// <summary>
        /// Validates the current database schema status with respect to information in this action
        /// </summary>
        protected override Result TryExecuteImpl(IDbClient dbClient)
        {
            Result result;
            try
            {
                
                    bool hasCollumn;
                    result = dbClient.TryColumnExists(TableName, ColumnDefinition.Name, out hasCollumn);
                    if (result)
                    {
                        if (!hasCollumn)
                        {
                            result = base.TryExecuteImpl(dbClient);
                            if (!result)
                                result = new FailedResult(string.Format(Resources.ErrorUpdatingTableDefinition,TableName, result.Error));
                        }
                    }
                    else
                    {
                        result = new FailedResult(string.Format(Resources.ErrorCheckingTableColumnExists,
                                                    ColumnDefinition.Name, TableName, result.Error));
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
