/*
 * Produces vendor-specific SQL fragments for schema objects: the primary key constraint clause,
 * the zero-date default of a date-time column, and the statement that adds a default to an
 * existing column. Before that statement is built, the default value is turned into a SQL literal.
 */
using System;
using System.Globalization;
using System.Linq;
using ELROVAN.DataAccess.DbSchema.ColumnDefinitions;

namespace ELROVAN.DataAccess.DbSchema
{
    public partial class DbPrimaryKeyDefinition
    {
        /// <summary>
        /// The clustered or nonclustered keyword comes from DbHelper for the vendor. For example,
        /// name PK_T with columns A and B gives CONSTRAINT PK_T PRIMARY KEY &lt;keyword&gt;(A, B).
        /// </summary>
        internal string GetDefinitionSql(DbType dbType)
        {
            string clustered = IsClustered ? DbHelper.GetClusteredSql(dbType) : DbHelper.GetNonClusteredSql(dbType);
            return string.Format("CONSTRAINT {0} PRIMARY KEY {1}({2})", Name, clustered, string.Join(", ", ColumnNames));
        }
    }

    namespace ColumnDefinitions
    {
        public partial class DbDateTimeColumnDefinition
        {
            /// <summary>
            /// The zero date of the vendor as default, when <see cref="UseZeroDefaultDate"/> is set.
            /// </summary>
            protected override string GetDefaultValueSql(DbType dbType)
            {
                // Without the flag, no DEFAULT clause is emitted at all.
                if (!UseZeroDefaultDate)
                {
                    return string.Empty;
                }

                switch (dbType)
                {
                    case DbType.MYSQL:
                        return "DEFAULT '0000-00-00 00:00:00'";
                    case DbType.DB2:
                        return "DEFAULT '0001-01-01-00.00.00'";
                    case DbType.ORACLE:
                        return "DEFAULT TIMESTAMP '0001-01-01 00:00:00'";
                    // Every type not listed above, including all SQL Server variants, gets this
                    // default.
                    default:
                        return "DEFAULT '1900-01-01T00:00:00'";
                }
            }
        }
    }

    namespace Actions
    {
        public partial class DbAddColumnDefault
        {
            protected override string GetSqlForDbType(DbType dbType)
            {
                string value = ToSqlLiteral(DefaultValue);
                switch (dbType)
                {
                    case DbType.MYSQL:
                    case DbType.DB2:
                        return string.Format("ALTER TABLE {0} ALTER COLUMN {1} SET DEFAULT {2}", TableName, ColumnDefinition.Name, value);
                    case DbType.ORACLE:
                        return string.Format("ALTER TABLE {0} MODIFY {1} DEFAULT {2}", TableName, ColumnDefinition.Name, value);
                    default:
                        // Other vendors need a named constraint. For example, table T, column C
                        // and value 5 give ALTER TABLE T ADD CONSTRAINT DF_T_C DEFAULT 5 FOR C.
                        return string.Format("ALTER TABLE {0} ADD CONSTRAINT DF_{0}_{1} DEFAULT {2} FOR {1}", TableName, ColumnDefinition.Name, value);
                }
            }

            /// <summary>
            /// Formats with the invariant culture, so decimal separators and dates do not depend on
            /// the current culture.
            /// </summary>
            private static string ToSqlLiteral(object value)
            {
                if (value == null || value is DBNull)
                {
                    return "NULL";
                }
                if (value is bool)
                {
                    // Booleans become the numbers 1 and 0.
                    return (bool)value ? "1" : "0";
                }
                if (value is DateTime)
                {
                    return string.Format(CultureInfo.InvariantCulture, "'{0:yyyy-MM-dd HH:mm:ss}'", value);
                }
                // This check must come before the IFormattable one, because enums are IFormattable
                // and would otherwise be written by name. Here DbSortOrder.Descending becomes 1.
                if (value is Enum)
                {
                    return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture);
                }
                // Guid is IFormattable but is excluded so that it falls through to the quoted form
                // below.
                if (value is IFormattable && !(value is Guid))
                {
                    return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
                }
                // Everything else is quoted, with embedded single quotes doubled; for example,
                // it's becomes 'it''s'.
                return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }
    }
}
