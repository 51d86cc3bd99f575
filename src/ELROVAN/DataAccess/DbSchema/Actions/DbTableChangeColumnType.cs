using System;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.DbSchema.ColumnDefinitions;
using GalvoMex;
using ELROVAN.DataAccess.Properties;

namespace ELROVAN.DataAccess.DbSchema.Actions
{
    /// <summary>
    /// Represents a database revision actions that changes a column type to a table
    /// </summary>
    public class DbTableChangeColumnType : DbTableRevision
    {
        /// <summary>
        /// The column definition which Table name and type will change
        /// </summary>
        public DbColumnDefinition ColumnDefinition { get; private set; }

        /// <summary>
        /// Creates a new instance of <see cref="DbTableChangeColumnType"/>
        /// </summary>
        /// <param name="dbLevel">The level that corresponds to this database schema revision</param>
        /// <param name="tableName">The table name</param>
        /// <param name="columnDefinition">The definition of the column to alter</param>
        public DbTableChangeColumnType(int dbLevel, string tableName, DbColumnDefinition columnDefinition)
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
            string columnDataTypeSql = ColumnDefinition.GetDataTypeSql(dbType);
            string alterStatement;
                switch (dbType)
                {
                    case DbType.MYSQL:
                        alterStatement = string.Format("ALTER TABLE {0} MODIFY {1} {2}",
                                                       TableName, ColumnDefinition.Name, columnDataTypeSql);
                        break;
                    case DbType.DB2:
                        alterStatement = string.Format("ALTER TABLE {0} ALTER COLUMN {1} SET DATA TYPE {2}",
                                                       TableName, ColumnDefinition.Name, columnDataTypeSql);
                        break;
                    case DbType.ORACLE:
                        alterStatement = string.Format("MODIFY {0} ({1} {2})",
                                                       TableName, ColumnDefinition.Name, columnDataTypeSql);
                        break;
                    default:
                        alterStatement = string.Format("ALTER TABLE {0} ALTER COLUMN {1} {2}", 
                                                       TableName, ColumnDefinition.Name, columnDataTypeSql);
                        break;
                }
                return alterStatement;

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
                    if (hasCollumn)
                    {
                        result = base.TryExecuteImpl(dbClient);
                        if (!result)
                            result = new FailedResult(string.Format(Resources.ErrorUpdatingTableDefinition, TableName, result.Error));
                    }
                    else
                    {
                        result = new FailedResult(string.Format(Resources.ErrorModifyingColumnDataTypeColumnNotExists,
                                                   ColumnDefinition.Name, TableName));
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
