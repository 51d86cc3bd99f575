/*
 * Describes a boolean column for table creation SQL. It maps the column to an integer or bit type
 * for each database and can add a DEFAULT clause from a nullable bool.
 */
using GalvoMex;

namespace ELROVAN.DataAccess.DbSchema.ColumnDefinitions
{
    public class DbBitColumnDefinition : DbColumnDefinition
    {
        public bool? DefaultValue { get; private set; }

        public DbBitColumnDefinition(string name, bool isNullable, bool? defaultValue = null)
            : base(name, isNullable)
        {
            this.DefaultValue = defaultValue;
        }

        protected override string GetDefaultValueSql(DbType dbType)
        {
            // When DefaultValue is null the empty string is returned, so the column definition
            // gets no DEFAULT clause.
            if (this.DefaultValue.HasValue)
            {
                return string.Format("DEFAULT {0}", this.DefaultValue.Value.ToBoolString(GalvoMex.ExtensionMethods.BooleanStringRepresentation.OneZero));
            }
            return string.Empty;
        }

        internal override string GetDataTypeSql(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.MYSQL:
                    return "tinyint(1)";
                case DbType.DB2:
                    return "smallint";
                case DbType.ORACLE:
                    return "NUMBER (1)";
            }
            // MSSQL, MSSQLAZURE and any other database type not listed above all get bit.
            return "bit";
        }
    }
}
