using System;
using System.Collections.Generic;
using System.Data;
using ELROVAN.DataAccess.DbSchema.ColumnDefinitions;
using GalvoMex.Validation;
using System.Text;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess.Properties;

namespace ELROVAN.DataAccess.DbSchema.Actions
{
    /// <summary>
    /// Represents a database revision actions that adds a default to a column
    /// For SQL Server this will be added checking any existing constraint for the column
    /// </summary>
    public partial class DbAddColumnDefault : DbTableRevision
    {
        /// <summary>
        /// The column the default will be applied
        /// </summary>
        public DbColumnDefinition ColumnDefinition { get; private set; }

        /// <summary>
        /// The default value that will be applied
        /// </summary>
        public object DefaultValue { get; set; }


        /// <summary>
        /// Creates a new instance of <see cref="DbAddColumnDefault"/>
        /// </summary>
        /// <param name="dbLevel">The level that corresponds to this database schema revision</param>
        /// <param name="tableName">The table name</param>
        /// <param name="columnDefinition">The definition of the column which <paramref name="defaultValue"/> will be applied to</param>
        /// <param name="defaultValue">The default value that will be applied</param>
        public DbAddColumnDefault(int dbLevel, string tableName, DbColumnDefinition columnDefinition, object defaultValue)
            : base(dbLevel, tableName)
        {
            ColumnDefinition = columnDefinition;
            DefaultValue = defaultValue;
        }
        
        /// <summary>
        /// Inserts a default constraint for the correspopding column
        /// For SQL Server this will be added checking any existing constraint for the column
        /// </summary>
        protected override Result TryExecuteImpl(IDbClient dbClient)
        {
            Result result;
            try
            {
                List<string> constraints;
                result = GetColumnConstraints(dbClient, TableName, ColumnDefinition, out constraints);
                if (!result) return result;

                if (constraints.Count == 0)
                {
                    result = base.TryExecuteImpl(dbClient);
                }
                else
                {
                    result = new FailedResult(string.Format(Resources.ErrorAddingConstraintForColumn,
                        TableName, ColumnDefinition.Name));
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        private static Result GetColumnConstraints(IDbClient dbClient, string tableName,
                                                    DbColumnDefinition columnDefinition, out List<string> constraints)
        {
            Result result;
            constraints = new List<string>(1);
            using (IDbCommand dbCommand = dbClient.GetCommand())
            {
                StringBuilder sqlBuilder = new StringBuilder("select dc.name from sys.tables dt ");
                sqlBuilder.Append("inner join sys.default_constraints dc on dt.object_id = dc.parent_object_id ");
                sqlBuilder.Append("inner join sys.columns cols on cols.name = @memberName ");
                sqlBuilder.Append("and cols.object_id = dt.object_id and dc.parent_column_id = cols.column_id where dt.name = @tableName");
                    
                dbCommand.CommandText = sqlBuilder.ToString();
                if (dbClient.Type == DbType.MYSQL)
                {
                    // MySQL has no named default constraints: report the column when it has a default
                    dbCommand.CommandText = "select COLUMN_NAME as name from information_schema.COLUMNS where TABLE_SCHEMA = DATABASE() " +
                        "and TABLE_NAME = @tableName and COLUMN_NAME = @memberName and COLUMN_DEFAULT is not null and COLUMN_DEFAULT <> 'NULL'";
                }
                dbCommand.AddParameterWithValue("@tableName", tableName);
                dbCommand.AddParameterWithValue("@memberName", columnDefinition.Name);

                IDataReader dataReader;
                result = dbClient.TryExecuteReader(dbCommand, out dataReader, true);
                if (result)
                {
                    while (dataReader.Read())
                    {
                        constraints.Add(dataReader.GetString("name"));
                    }
                }
                if (dataReader != null) dataReader.Close();
            }
            return result;
        }
    }
}
