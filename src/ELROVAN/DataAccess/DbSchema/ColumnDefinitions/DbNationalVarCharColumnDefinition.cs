/*
 * Describes a bounded Unicode text column. It turns the character length into a type for each
 * database and wraps an optional default value in an N'' literal.
 */
using System;

namespace ELROVAN.DataAccess.DbSchema.ColumnDefinitions
{
    public class DbNationalVarCharColumnDefinition : DbColumnDefinition
    {
        public string DefaultValue { get; private set; }
        public int Length { get; private set; }

        public DbNationalVarCharColumnDefinition(string name, int length, bool isNullable, string defaultValue = null)
            : base(name, isNullable)
        {
            this.Length = length;
            this.DefaultValue = defaultValue;
        }

        protected override string GetDefaultValueSql(DbType dbType)
        {
            // Only a null DefaultValue leaves out the clause; an empty string still produces
            // DEFAULT N''.
            if (this.DefaultValue != null)
            {
                return string.Format("DEFAULT N'{0}'", this.DefaultValue);
            }
            return string.Empty;
        }

        internal override string GetDataTypeSql(DbType dbType)
        {
            switch (dbType)
            {
                // Oracle and DB2 sizes are three times Length, capped at 4000 and 32000. For
                // example, Length 100 gives NVARCHAR2(300) and varchar(300), while Length 2000
                // gives NVARCHAR2(4000) but varchar(6000).
                case DbType.ORACLE:
                    return string.Format("NVARCHAR2({0})", Math.Min(this.Length * 3, 4000));
                case DbType.DB2:
                    return string.Format("varchar({0}) for bit data", Math.Min(this.Length * 3, 32000));
                case DbType.MYSQL:
                    // MySQL and the fallback below use Length as given, without the tripling.
                    return string.Format("varchar({0})", this.Length);
            }
            return string.Format("NVARCHAR({0})", this.Length);
        }
    }
}
