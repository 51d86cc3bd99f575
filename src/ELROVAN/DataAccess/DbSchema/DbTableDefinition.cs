/*
 * Base class for the schema of a single table. Subclasses supply the columns, primary key, indexes
 * and revisions, and the constructor takes the table name from the DbTableAttribute on the
 * concrete class. TryCreateTable builds one CREATE TABLE statement for the client's database type
 * and runs it. It then creates the indexes and finally calls the TrySetDefaults hook, stopping at
 * the first failed Result. Each statement runs in its own command from dbClient.GetCommand, which
 * is disposed when that statement finishes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Data;
using GalvoMex;
using ELROVAN.DataAccess.DbSchema.ColumnDefinitions;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.DbSchema.Actions;

namespace ELROVAN.DataAccess.DbSchema
{

    public abstract class DbTableDefinition
    {

        /// <summary>Determines whether the table exists.</summary>
        public Result TryExists(IDbClient dbClient, out bool exists)
        {

            return dbClient.TryTableExists(TableName, out exists);
        }

        /// <summary>Creates a table.</summary>
        public Result TryCreateTable(IDbClient dbClient)
        {
            string sql = GetCreateTableSql(dbClient.Type);
            using (IDbCommand dbCommand = dbClient.GetCommand())
            {
                dbCommand.CommandText = sql;
                // Result is used as a bool here. A failed CREATE skips the index and default
                // steps, and that failure is returned.
                var result = dbClient.TryExecute(dbCommand, true);
                if (result)
                {
                    // A level of -1 means every index whose DbLevel is 0 or higher is considered
                    // for creation.
                    result = TryCreateIndexes(dbClient, -1);
                }
                if (result)
                {
                    // isNewTable is passed as true because the table was just created by this
                    // method.
                    result = TrySetDefaults(dbClient, -1, true);
                }

                return result;
            }
        }

        /// <summary>
        /// Creates missing indexes whose DbLevel is above currentDbLevel. It returns OK when there
        /// is nothing to do, and otherwise returns the first failed Result, which also stops the
        /// loop.
        /// </summary>
        private Result TryCreateIndexes(IDbClient dbClient, int currentDbLevel)
        {
            Result result = Result.OKResult;

            foreach (DbIndexDefinition indexDef in Indexes)
            {
                // For example, with currentDbLevel 3, an index of level 3 is skipped and one of
                // level 4 is checked for existence.
                if (indexDef.DbLevel <= currentDbLevel)
                {
                    continue;
                }
                bool indexExists = false;
                result = dbClient.TryIndexExists(
                    indexDef.TableName,
                    indexDef.Name,
                    out indexExists);

                if (!result)
                {
                    break;
                }
                if (indexExists)
                {
                    continue;
                }
                string sql = indexDef.GetDefinitionSql(dbClient.Type);
                // Indexes that produce no SQL for this database type are skipped without error.
                if (string.IsNullOrEmpty(sql))
                {
                    continue;
                }
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandText = sql;
                    result = dbClient.TryExecute(dbCommand, true);
                }
                if (!result)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Hook that runs after index creation. TryCreateTable passes -1 and true, and the base
        /// version does nothing and returns OK.
        /// </summary>
        protected virtual Result TrySetDefaults(IDbClient dbClient, int currentDbLevel, bool isNewTable)
        {
            return Result.OKResult;
        }

        /// <summary>Returns an SQL-Script for table creation.</summary>
        /// <returns>Script.</returns>
        private string GetCreateTableSql(DbType dbType)
        {
            StringBuilder sbCommandText = new StringBuilder();
            // Each column is followed by ", ", which separates the last column from the primary
            // key clause when there is one. Otherwise it is trimmed, so columns A and B with no
            // key give " CREATE TABLE T (  A...,  B... )".
            sbCommandText.AppendFormat(" CREATE TABLE {0} ( ", TableName);
            foreach (DbColumnDefinition dbColumnDefinition in Columns)
            {
                string columnSql = dbColumnDefinition.GetDefinitionSql(dbType);
                // Columns limited to other database types return an empty string and are left out
                // entirely.
                if (!string.IsNullOrEmpty(columnSql))
                {
                    sbCommandText.AppendFormat(" {0}, ", columnSql);
                }
            }
            if (PrimaryKey != null)
            {
                sbCommandText.AppendFormat(" {0}", PrimaryKey.GetDefinitionSql(dbType));
            }
            else if (sbCommandText.ToString().EndsWith(", "))
            {
                // Only reached when there is no primary key. With no columns at all, nothing is
                // trimmed and the statement becomes " CREATE TABLE T (  )".
                sbCommandText.Length -= 2;
            }
            sbCommandText.Append(" )");
            return sbCommandText.ToString();
        }

        /// <summary> 
        /// Definition of database table columns
        /// </summary>
        /// <remarks>
        /// When any columns are no longer required, do not delete the entry in this array, but mark it as nullable.
        /// </remarks>
        public abstract IEnumerable<DbColumnDefinition> Columns { get; }

        public abstract DbPrimaryKeyDefinition PrimaryKey { get; }
        public abstract IEnumerable<DbIndexDefinition> Indexes { get; }
        public abstract IEnumerable<DbTableRevision> GetTableRevisions { get; }

        protected DbTableDefinition()
        {
            // Without the attribute the constructor throws ApplicationException, so every instance
            // that is built takes its TableName from the attribute.
            DbTableAttribute dbTableAttribute = this.GetType().GetFirstCustomAttribute<DbTableAttribute>(false);
            if (dbTableAttribute == null)
            {
                throw new ApplicationException(this.GetType() + " class doesn't have the DbTableAttribute.");
            }
            this.TableName = dbTableAttribute.TableName;
        }

        public string TableName { get; private set; }
    }
}
