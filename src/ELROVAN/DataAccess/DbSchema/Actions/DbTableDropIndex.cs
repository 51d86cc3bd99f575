using System;
using System.Data;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.Properties;

namespace ELROVAN.DataAccess.DbSchema.Actions
{
    /// <summary>
    /// Represents a database revision actions that drops an index in a table
    /// </summary>
    public class DbTableDropIndex : DbTableRevision
    {
        /// <summary>
        /// The index that will be dropped
        /// </summary>
        public string IndexName { get; private set; }

        /// <summary>
        /// Creates a new instance of <see cref="DbTableDropIndex"/>
        /// </summary>
        /// <param name="dbLevel">The level that corresponds to this database schema revision</param>
        /// <param name="tableName">The table name</param>
        /// <param name="indexName">The index name that this action will drop</param>
        public DbTableDropIndex(int dbLevel, string tableName, string indexName)
            : base(dbLevel, tableName)
        {
            IndexName = indexName;
        }

        /// <summary>
        /// Generates the SQL that this database schema revision action represents taking into account the database type <paramref name="dbType"/> for different creations scripts if needed
        /// </summary>
        /// <param name="dbType">The <see cref="ELROVAN.DataAccess.DbType"/> for which the statement is generated</param>
        protected override string GetSqlForDbType(DbType dbType)
        {
            string statement;
            switch (dbType)
            {
                case DbType.MYSQL:
                    statement = string.Format("DROP INDEX {0} ON {1}", IndexName, TableName);
                    break;
                case DbType.DB2:
                case DbType.ORACLE:
                    statement = string.Format("DROP INDEX {0}", IndexName);
                    break;
                default:
                    statement = string.Format("DROP INDEX {0} ON {1}", IndexName, TableName);
                    break;
            }
            return statement;
        }

        /// <summary>
        /// Validates the current database schema status with respect to information in this action
        /// </summary>
        protected override Result TryExecuteImpl(IDbClient dbClient)
        {
            Result result;
            try
            {

                bool indexExists;
                result = dbClient.TryIndexExists(TableName, IndexName, out indexExists);
                if (result)
                {
                    if (!indexExists)
                        return new DataOKResult(0); //If it doesnt exists then there is no need to drop it

                    result = base.TryExecuteImpl(dbClient);
                    if (!result)
                        result = new FailedResult(string.Format(Resources.ErrorDroppingTableIndex, IndexName, TableName, result.Error));
                }
                else
                {
                    result = new FailedResult(string.Format(Resources.ErrorCheckingIndexExists, IndexName, TableName, result.Error));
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
