/*
 * Builds CREATE INDEX statements for each vendor. GetDefinitionSql asks DbHelper for the
 * clustering keyword and the filegroup suffix for the given DbType. Each column renders its own
 * part, and the results are joined into the column list. An index limited through ExclusiveFor
 * renders as an empty string for every other vendor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELROVAN.DataAccess.DbSchema
{
    using System.Collections.Generic;
    using System.Linq;

    internal static class DbHelper
    {
        /// <summary>
        /// Only Oracle yields true.
        /// </summary>
        public static bool UseParenthesis(DbType dbType)
        {
            return dbType == DbType.ORACLE;
        }

        /// <summary>
        /// Vendors not listed, MSSQL among them, get the ON PRIMARY suffix; its leading space lets
        /// it follow the closing parenthesis directly.
        /// </summary>
        public static string GetOnPrimarySql(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.MSSQLAZURE:
                case DbType.MYSQL:
                case DbType.DB2:
                case DbType.ORACLE:
                    return string.Empty;

                default:
                    return " ON PRIMARY";
            }
        }

        /// <summary>
        /// The trailing space lets the keyword sit directly before INDEX. Unlike in
        /// GetOnPrimarySql, Azure keeps the keyword here.
        /// </summary>
        public static string GetClusteredSql(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.MYSQL:
                case DbType.DB2:
                case DbType.ORACLE:
                    return string.Empty;

                default:
                    return "CLUSTERED ";
            }
        }

        public static string GetNonClusteredSql(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.MYSQL:
                case DbType.DB2:
                case DbType.ORACLE:
                    return string.Empty;

                default:
                    return "NONCLUSTERED ";
            }
        }
    }

    public class DbIndexDefinition
    {
        public int DbLevel { get; private set; }

        public string TableName { get; private set; }

        public string Name { get; private set; }

        public IEnumerable<DbIndexColumnDefinition> Columns { get; private set; }

        public bool IsClustered { get; private set; }

        /// <summary>
        /// An empty list means the index applies to every vendor; adding entries restricts it to
        /// exactly those vendors.
        /// </summary>
        public IList<DbType> ExclusiveFor { get { return _exclusiveFor; } }
        readonly List<DbType> _exclusiveFor = new List<DbType>();

        /// <summary>
        /// Each name becomes an ascending column definition, and DbLevel is 0.
        /// </summary>
        public DbIndexDefinition(string tableName, string name, bool isClustered = false, params string[] columnNames)
            : this(0, tableName, name, isClustered, columnNames.Select(columnName => new DbIndexColumnDefinition(columnName, DbSortOrder.Ascending)).ToArray())
        {
        }

        public DbIndexDefinition(string tableName, string name, bool isClustered = false, params DbIndexColumnDefinition[] columns)
            : this(0, tableName, name, isClustered, columns)
        {
        }

        public DbIndexDefinition(int dbLevel, string tableName, string name, bool isClustered = false, params DbIndexColumnDefinition[] columns)
        {
            this.DbLevel = dbLevel;
            this.TableName = tableName;
            this.Name = name;
            // The columns are copied into a new list, so later changes to the caller's array don't
            // alter this index.
            this.Columns = new List<DbIndexColumnDefinition>(columns);
            this.IsClustered = isClustered;
        }

        internal string GetDefinitionSql(DbType dbType)
        {
            if (this.ExclusiveFor.Any())
            {
                if (!this.ExclusiveFor.Contains(dbType))
                {
                    return string.Empty;
                }
            }

            var clustered = this.IsClustered ? DbHelper.GetClusteredSql(dbType) : DbHelper.GetNonClusteredSql(dbType);
            var columns = string.Join(", ", this.Columns.Select(column => column.GetDefinitionSql(dbType)));
            var onPrimary = DbHelper.GetOnPrimarySql(dbType);

            // MySQL, DB2 and Oracle get bare identifiers, while other vendors get square brackets.
            // For example, MSSQL with clustered IX_A on table T, column A, gives "CREATE CLUSTERED
            // INDEX [IX_A] ON [T] (A ASC) ON PRIMARY".
            var format = dbType == DbType.MYSQL || dbType == DbType.DB2 || dbType == DbType.ORACLE
                ? "CREATE {0}INDEX {1} ON {2} ({3}){4}"
                : "CREATE {0}INDEX [{1}] ON [{2}] ({3}){4}";

            return string.Format(format, clustered, this.Name, this.TableName, columns, onPrimary);
        }
    }
}
