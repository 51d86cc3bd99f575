/*
 * Describes an unbounded Unicode text column. It maps the column to each database's large text
 * type and can add an N'' default literal.
 */
namespace ELROVAN.DataAccess.DbSchema.ColumnDefinitions
{
    public class DbNationalVarCharMaxColumnDefinition : DbColumnDefinition
    {
        public string DefaultValue { get; private set; }

        public DbNationalVarCharMaxColumnDefinition(string name, bool isNullable, string defaultValue = null)
            : base(name, isNullable)
        {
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
                case DbType.MSSQL:
                case DbType.MSSQLAZURE:
                    return "NVARCHAR(max)";
                case DbType.ORACLE:
                    return "long";
                case DbType.DB2:
                    return "clob(1M) for bit data";
                case DbType.MYSQL:
                    return "text";
            }
            // Any database type not listed above gets the same NVARCHAR(max) as MSSQL.
            return "NVARCHAR(max)";
        }
    }
}
