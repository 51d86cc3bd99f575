/*
 * Abstract base for column definitions. Subclasses supply the data type and the default clause for
 * each database type. GetDefinitionSql joins these with the column name and a null clause through
 * a resource format string. It returns an empty string when the column is limited to other
 * database types, and callers take that empty string as "leave this column out".
 */
using GalvoMex;
using System;
using System.Linq;
using ELROVAN.DataAccess.Properties;
using System.Collections.Generic;

namespace ELROVAN.DataAccess.DbSchema.ColumnDefinitions
{

    public abstract class DbColumnDefinition
    {
        public string Name { get; private set; }
        public bool IsNullable { get; private set; }

        public IList<DbType> ExclusiveFor
        {
            get { return _exclusiveFor; }
        }

        private readonly List<DbType> _exclusiveFor = new List<DbType>();


        protected internal DbColumnDefinition(string name, bool isNullable)
        {
            this.Name = name;
            this.IsNullable = isNullable;
        }


        internal abstract string GetDataTypeSql(DbType dbType);

        protected abstract string GetDefaultValueSql(DbType dbType);

        internal string GetDefinitionSql(DbType dbType)
        {

            // An empty ExclusiveFor list means the column applies to every database type. Once any
            // entry is added, every type not in the list gets an empty definition.
            if (_exclusiveFor.Any())
            {
                if (!_exclusiveFor.Contains(dbType))
                {
                    return string.Empty;
                }
            }

            string defaultValue = GetDefaultValueSql(dbType);

            string nullValue;

            // DB2 gets no explicit NULL for nullable columns, while every other database type
            // states NULL or NOT NULL.
            if (dbType == DbType.DB2)
            {
                nullValue = this.IsNullable ? string.Empty : "NOT NULL";
            }
            else
            {
                nullValue = this.IsNullable ? "NULL" : "NOT NULL";
            }

            // The format string receives four arguments in this order: name, data type, default
            // clause and null clause.
            return string.Format(Resources.ValueColumnDefinition, this.Name, this.GetDataTypeSql(dbType), defaultValue, nullValue);
        }
    }
}
