using System;
using System.Collections.Generic;
using ELROVAN.DataAccess.DbClient;
using GalvoMex;
using System.Data;
using System.Linq;

namespace ELROVAN.DataAccess.DbSchema.Actions
{
    /// <summary>
    /// Represents an action that can perform a database revision in a specific database supported
    /// </summary>
    public abstract class DbTableRevision
    {
        private readonly List<DbType> _exclusiveFor;
        
        /// <summary>
        /// The level that corresponds to this database revision
        /// </summary>
        public int DbLevel { get; private set; }

        /// <summary>
        /// The table name which affects the method
        /// </summary>
        public string TableName { get; private set; }

        /// <summary>
        /// The database types for which this revision is specific and not applicable to all of the others
        /// </summary>
        public IList<DbType> ExclusiveFor { get { return _exclusiveFor; } }

        /// <summary>
        /// Creates a new instance of <see cref="DbTableRevision"/>
        /// </summary>
        /// <param name="dbLevel">The level that corresponds to this database revision</param>
        /// <param name="tableName">The table name which affects the method</param>
        protected internal DbTableRevision(int dbLevel, string tableName)
        {
            DbLevel = dbLevel;
            TableName = tableName;
            _exclusiveFor = new List<DbType>();
        }

        internal Result TryExecute(IDbClient dbClient)
        {
            if (_exclusiveFor.Any() && !_exclusiveFor.Contains(dbClient.Type))
                return Result.OKResult;
            
            return TryExecuteImpl(dbClient);
        }
    
        /// <summary>
        /// Executes the database schema revision taking into account the database type <paramref name="dbType"/> for different creations scripts if needed
        /// </summary>
        protected virtual Result TryExecuteImpl(IDbClient dbClient)
        {
            Result result;
            using (IDbCommand dbCommand = dbClient.GetCommand())
            {
                dbCommand.CommandText = GetSqlForDbType(dbClient.Type);
                result = dbClient.TryExecute(dbCommand, true);
            }
            return result;
        }

        /// <summary>
        /// Generates the SQL that this database schema revision action represents taking into account the database type <paramref name="dbType"/> for different creations scripts if needed
        /// </summary>
        /// <param name="dbType">The <see cref="DbType"/> for which the statement is generated</param>
        protected abstract string GetSqlForDbType(DbType dbType);
        
    }
}
